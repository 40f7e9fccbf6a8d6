using System.IO;
using SkiaSharp;

namespace LorreNor.Document.Saving
{
    public class SVGSaveFormat : SaveFormat
    {
        public SVGSaveFormat(Document document, string file) : base(document, file)
        {
        }

        public override void SaveSync()
        {
            SKRect bounds = _document.Bounds;
            using (var stream = File.Create(_file))
            {
                // The SVG is written out when the canvas is disposed.
                using (var canvas = SKSvgCanvas.Create(new SKRect(0, 0, bounds.Width, bounds.Height), stream))
                {
                    // The SVG backend writes the document's own clear as a rectangle in the moved
                    // coordinates, so the whole picture is cleared first.
                    canvas.Clear(_document.Fill.Color);
                    DrawDocument(canvas, bounds);
                }
            }
        }
    }
}
