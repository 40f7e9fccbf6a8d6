/*
 * Writes and reads the version 5 .opm file. SaveSync writes the version and the encryption flag,
 * then calls WriteDocument. OpenSync reads the two header fields back and, if either differs from
 * this class, returns with an error in result; otherwise it reads the document through
 * ReadDocument. Subclasses change only IsEncrypted and the two virtual document methods, so every
 * variant keeps the same header.
 */
using System.IO;

namespace LorreNor.Document.Saving
{
    /// <summary>
    /// The current .opm format: Int32 version 5, a Boolean that is true for a password-protected
    /// file, then the document as Document.SaveObject writes it.
    /// </summary>
    public class JalbeTraSaveFormat_5 : JalbeTraSaveFormat
    {
        public JalbeTraSaveFormat_5(string file) : base(null, file)
        {
        }

        public JalbeTraSaveFormat_5(Document document, string file) : base(document, file)
        {
        }

        public override int Version => 5;

        protected virtual bool IsEncrypted => false;

        public override void SaveSync()
        {
            using (var writer = new BinaryWriter(File.Create(_file)))
            {
                writer.Write(Version);
                writer.Write(IsEncrypted);
                WriteDocument(writer);
            }
        }

        protected override void OpenSync(OpenCompleteEventArgs result)
        {
            using (var reader = new BinaryReader(File.OpenRead(_file)))
            {
                result.Version = reader.ReadInt32();
                // Returning here leaves Success false, so OpenAsync reports a failed open without
                // any exception.
                if (result.Version != Version)
                {
                    result.Error = "The file is not a JalbeTra document of version " + Version + ".";
                    return;
                }
                result.IsEncrypted = reader.ReadBoolean();
                // An encrypted file opened with the plain class, or a plain file with the
                // encrypted one, is refused before any document bytes are read.
                if (result.IsEncrypted != IsEncrypted)
                {
                    result.Error = result.IsEncrypted ? "The file is password protected." : "The file is not password protected.";
                    return;
                }
                result.Document = ReadDocument(reader);
                result.Success = true;
            }
        }

        protected virtual void WriteDocument(BinaryWriter writer)
        {
            _document.SaveObject(writer, Version);
        }

        protected virtual Document ReadDocument(BinaryReader reader)
        {
            var document = new Document();
            document.ReadObject(reader);
            return document;
        }
    }
}
