using LorreNor.Common;
using SkiaSharp;
using System.IO;

namespace LorreNor.Document.Saving
{
    public class ImageSaveFormat : SaveFormat
    {
        SKEncodedImageFormat _format;

        public ImageSaveFormat(Document document, string file, SKEncodedImageFormat format) : base(document, file)
        {
            _format = format;
        }

        public override void SaveSync()
        {
            // Get a bitmap for the document
            SKRect bounds = _document.Bounds;
            // Bounds are truncated to whole pixels for the bitmap size.
            SKBitmap bitmap = new SKBitmap((int)bounds.Width, (int)bounds.Height);
            SKCanvas canvas = new SKCanvas(bitmap);
            
            // Draw the document without its guides
            canvas.Translate(-bounds.Left, -bounds.Top);
            DocumentGuide old = _document.Guides;
            // Guides are swapped for a disabled guide during drawing and then restored, so the
            // exported image has no guide rectangle.
            _document.Guides = new DocumentGuide();
            _document.Draw(canvas);
            _document.Guides = old;


            // Save the image
            SKData skData = SKImage.FromBitmap(bitmap).Encode(_format, 100);
            Stream stream = File.Create(_file);
            skData.SaveTo(stream);
            stream.Close();
        }
    }
}
