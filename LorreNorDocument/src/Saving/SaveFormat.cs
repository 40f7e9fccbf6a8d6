using System;
using System.Threading.Tasks;
using SkiaSharp;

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
        /// Draws the document without its guides, moved so that its bounds start at the canvas's
        /// origin.
        /// </summary>
        protected void DrawDocument(SKCanvas canvas, SKRect bounds)
        {
            canvas.Translate(-bounds.Left, -bounds.Top);
            DocumentGuide old = _document.Guides;
            // Guides are swapped for a disabled guide during drawing and then restored, so the
            // export has no guide rectangle.
            _document.Guides = new DocumentGuide();
            _document.Draw(canvas);
            _document.Guides = old;
        }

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
