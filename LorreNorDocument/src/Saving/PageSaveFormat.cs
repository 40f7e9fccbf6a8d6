using System.IO;
using SkiaSharp;

namespace LorreNor.Document.Saving
{
    /// <summary>
    /// Writes the document as one page the size of its bounds into a Skia document.
    /// </summary>
    public abstract class PageSaveFormat : SaveFormat
    {
        protected PageSaveFormat(Document document, string file) : base(document, file)
        {
        }

        /// <summary>
        /// Returns null where Skia has no backend for the format.
        /// </summary>
        protected abstract SKDocument CreateDocument(Stream stream);

        /// <summary>
        /// The pages are written to memory first, so a format that cannot be written leaves no
        /// empty file behind.
        /// </summary>
        public override void SaveSync()
        {
            SKRect bounds = _document.Bounds;
            var stream = new MemoryStream();
            using (var document = CreateDocument(stream))
            {
                if (document == null)
                    throw new System.NotSupportedException("SkiaSharp cannot write " + GetType().Name.Replace("SaveFormat", "") + " files on this system.");
                DrawDocument(document.BeginPage(bounds.Width, bounds.Height), bounds);
                document.EndPage();
                document.Close();
            }
            File.WriteAllBytes(_file, stream.ToArray());
        }
    }

    public class PDFSaveFormat : PageSaveFormat
    {
        public PDFSaveFormat(Document document, string file) : base(document, file)
        {
        }

        protected override SKDocument CreateDocument(Stream stream) => SKDocument.CreatePdf(stream);
    }

    /// <summary>
    /// Skia's XPS backend exists on Windows only; elsewhere saving throws NotSupportedException.
    /// </summary>
    public class XPSSaveFormat : PageSaveFormat
    {
        public XPSSaveFormat(Document document, string file) : base(document, file)
        {
        }

        protected override SKDocument CreateDocument(Stream stream) => SKDocument.CreateXps(stream);
    }
}
