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
            using SKBitmap bitmap = new SKBitmap((int)bounds.Width, (int)bounds.Height);
            using SKCanvas canvas = new SKCanvas(bitmap);
            
            // Draw the document without its guides
            DrawDocument(canvas, bounds);

            // Skia encodes no GIF, BMP or WBMP: System.Drawing writes the first two, WriteWbmp the
            // last.
            if (_format == SKEncodedImageFormat.Wbmp)
            {
                WriteWbmp(bitmap);
                return;
            }
            if (_format == SKEncodedImageFormat.Gif || _format == SKEncodedImageFormat.Bmp)
            {
                using (var png = new MemoryStream(SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray()))
                using (var image = System.Drawing.Image.FromStream(png))
                    image.Save(_file, _format == SKEncodedImageFormat.Gif ? System.Drawing.Imaging.ImageFormat.Gif : System.Drawing.Imaging.ImageFormat.Bmp);
                return;
            }

            // Save the image
            using SKImage skImage = SKImage.FromBitmap(bitmap);
            using SKData skData = skImage.Encode(_format, 100);
            using Stream stream = File.Create(_file);
            skData.SaveTo(stream);
            stream.Close();
        }

        /// <summary>
        /// WBMP type 0: two zero bytes, the width and the height as multi-byte integers, then the
        /// rows of 1-bit pixels, most significant bit first, white = 1, each row padded to a byte.
        /// </summary>
        private void WriteWbmp(SKBitmap bitmap)
        {
            using (var stream = File.Create(_file))
            {
                stream.WriteByte(0);
                stream.WriteByte(0);
                WriteMultiByteInteger(stream, bitmap.Width);
                WriteMultiByteInteger(stream, bitmap.Height);
                for (int y = 0; y < bitmap.Height; y++)
                {
                    var row = new byte[(bitmap.Width + 7) / 8];
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        SKColor c = bitmap.GetPixel(x, y);
                        if (c.Red * 299 + c.Green * 587 + c.Blue * 114 >= 128000)
                            row[x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                    stream.Write(row, 0, row.Length);
                }
            }
        }

        /// <summary>
        /// Seven bits a byte, most significant first; every byte but the last has its top bit set.
        /// </summary>
        private static void WriteMultiByteInteger(Stream stream, int value)
        {
            int shift = 0;
            while ((value >> (shift + 7)) > 0)
                shift += 7;
            for (; shift > 0; shift -= 7)
                stream.WriteByte((byte)(0x80 | ((value >> shift) & 0x7F)));
            stream.WriteByte((byte)(value & 0x7F));
        }
    }
}
