using System;
using System.Threading.Tasks;

namespace LorreNor.Document.Saving
{
    /// <summary>
    /// Writes a document to a file in one format. SaveSync does the writing; SaveAsync runs it on
    /// the thread pool and raises SaveComplete when it is done.
    /// </summary>
    public abstract class SaveFormat
    {
        protected internal Document _document;
        protected internal string _file;

        /// <summary>
        /// Raised on the thread pool, after SaveSync has written the file.
        /// </summary>
        public event EventHandler SaveComplete;

        protected SaveFormat(Document document, string file)
        {
            _document = document;
            _file = file;
        }

        public abstract void SaveSync();

        /// <summary>
        /// The returned task holds any exception SaveSync throws; SaveComplete is then not raised.
        /// </summary>
        public Task SaveAsync()
        {
            return Task.Run(() =>
            {
                SaveSync();
                SaveComplete?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
