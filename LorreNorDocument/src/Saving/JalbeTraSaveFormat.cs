using System;
using System.Threading.Tasks;

namespace LorreNor.Document.Saving
{
    /// <summary>
    /// Base of the .opm formats, which can open a document as well as save one.
    /// </summary>
    public abstract class JalbeTraSaveFormat : SaveFormat
    {
        /// <summary>
        /// Raised on the thread pool when OpenAsync has finished, whether or not it succeeded.
        /// </summary>
        public event EventHandler<OpenCompleteEventArgs> OpenComplete;

        protected JalbeTraSaveFormat(Document document, string file) : base(document, file)
        {
        }

        /// <summary>
        /// The format version this class reads and writes.
        /// </summary>
        public abstract int Version { get; }

        /// <summary>
        /// Reads _file into result. Success, Document and the header fields are set here; an
        /// exception marks the open as failed with its message.
        /// </summary>
        protected abstract void OpenSync(OpenCompleteEventArgs result);

        /// <summary>
        /// A successful open also makes the document this format saves.
        /// </summary>
        public Task OpenAsync()
        {
            return Task.Run(() =>
            {
                var result = new OpenCompleteEventArgs();
                try
                {
                    OpenSync(result);
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Document = null;
                    result.Error = "The file could not be opened: " + ex.Message;
                }
                if (result.Success)
                    _document = result.Document;
                OpenComplete?.Invoke(this, result);
            });
        }
    }

    public class OpenCompleteEventArgs : EventArgs
    {
        public bool Success { get; set; }
        public Document Document { get; set; }
        public bool IsEncrypted { get; set; }
        /// <summary>
        /// The version found in the file's header.
        /// </summary>
        public int Version { get; set; }
        public string Error { get; set; }
    }
}
