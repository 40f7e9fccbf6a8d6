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
                    DrawDocument(canvas, bounds);
            }
        }
    }
}
