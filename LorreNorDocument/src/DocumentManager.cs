/*
 * Keeps open documents in a static list with a matching list of controllers. Every add and remove
 * touches both lists at the same index, so one index always names a document and its controller.
 * New documents start with one bubble. Loading first tries the current format, then falls back
 * inside the OpenComplete callback to the encrypted reader or to the older, byte-swapped format.
 * Results reach the caller only through the complete and error delegates.
 */
using LorreNor.Document.Saving;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace LorreNor.Document
{
    public static class DocumentManager
    {
        private static List<Document> _documents = new List<Document>();
        private static List<DocumentController> _controllers = new List<DocumentController>();

        public static Document GetDocument(int n)
        {
            // ElementAt on a List indexes directly and throws ArgumentOutOfRangeException for an
            // index outside 0 to Count - 1.
            return _documents.ElementAt(n);
        }

        public static DocumentController GetDocumentController(int n)
        {
            return _controllers.ElementAt(n);
        }

        public static int NumberOfDocuments { get { return _controllers.Count; } }

        public static int CreateNewDocument()
        {
            Document newDoc = new Document();

            Bubble b = new Bubble();
            b.SetLocation(400, 100);
            newDoc.Bubbles.Add(b);

            AddDocument(newDoc);
            // The new document was just appended, so its index is the last one.
            return _documents.Count - 1;
        }

        public static void AddDocument(Document doc, JalbeTraSaveFormat saver = null)
        {
            DocumentController controller = new DocumentController(doc, saver);
            _documents.Add(doc);
            _controllers.Add(controller);
        }

        public static void CloseDocument(int n)
        {
            // Removing shifts every later document and controller down by one, so an index a
            // caller holds above n now names the entry that followed it.
            _documents.RemoveAt(n);
            _controllers.RemoveAt(n);
        }

        public static void LoadDocument(string file, Func<SecureString> getEncryptedPassword, Action<Document, JalbeTraSaveFormat> complete, Action<string> error)
        {
            JalbeTraSaveFormat_5 saver = new JalbeTraSaveFormat_5(file);
            saver.OpenComplete += (sender, e) =>
            {
                if (e.Success)
                {
                    complete(e.Document, saver);
                }
                else if (e.IsEncrypted)
                {
                    // Prompt for a password
                    SecureString encryptedPassword = getEncryptedPassword();
                    // A null password stops here: neither complete nor error is called.
                    if (encryptedPassword == null)
                        return;

                    JalbeTraEncryptedSaveFormat_5 saverEncrypted = new JalbeTraEncryptedSaveFormat_5(file, encryptedPassword);
                    saverEncrypted.OpenComplete += (sender2, e2) =>
                    {
                        if (e2.Success)
                        {
                            complete(e2.Document, saverEncrypted);
                        }
                        else
                        {
                            error(e2.Error);
                        }
                    };
                    saverEncrypted.OpenAsync();
                }
                else if (e.Version < saver.Version || e.Version > 1000) // This is V3 or back
                {
                    // A version field written in the other byte order reads as a large number. For
                    // example, 0x01000000 (16777216) swaps to 1, which selects the old reader.
                    if (SwapEndianness(e.Version) == 1)
                    {
                        JalbeTraSaveFormat_3 saver3 = new JalbeTraSaveFormat_3(file);
                        saver3.OpenComplete += (sender2, e2) =>
                        {
                            if (e2.Success)
                            {
                                // The document is handed on with a fresh current-format saver for
                                // the same file, so later saves use the current format rather than
                                // the one it was read from.
                                complete(e2.Document, new JalbeTraSaveFormat_5(e2.Document, file));
                            }
                            else
                            {
                                error(e2.Error);
                            }
                        };
                        saver3.OpenAsync();
                    }
                    else
                    {
                        error(e.Error);
                    }
                }
                else
                {
                    error(e.Error);
                }
            };
            saver.OpenAsync();
        }

        private static int SwapEndianness(int value)
        {
            // Masking each byte with 0xff drops the sign bits that >> copies in from a negative
            // value, so the shifts below place clean bytes.
            int b1 = (value >> 0) & 0xff;
            int b2 = (value >> 8) & 0xff;
            int b3 = (value >> 16) & 0xff;
            int b4 = (value >> 24) & 0xff;
            return b1 << 24 | b2 << 16 | b3 << 8 | b4 << 0;
        }
    }
}
