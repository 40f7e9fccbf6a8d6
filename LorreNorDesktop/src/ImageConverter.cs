/*
 * Turns SkiaSharp bitmaps and images into WPF image sources by encoding them to PNG in memory and
 * loading that PNG into a BitmapImage. The bitmap overload wraps the bitmap in a temporary SKImage
 * first.
 */
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Interop;
using SkiaSharp;

namespace LorreNor.Desktop
{
    public static class ImageConverter
    {
        public static ImageSource FromSKBitmap(SKBitmap original)
        {
            using var image = SKImage.FromBitmap(original);
            return FromSKImage(image);
        }
        public static ImageSource FromSKImage(SKImage original)
        {
            var bi = new BitmapImage();
            var ms = new MemoryStream();
            using var png = original.Encode(SKEncodedImageFormat.Png, 100);
            png.SaveTo(ms);
            // Rewinds after writing so BitmapImage reads the PNG from its first byte.
            ms.Position = 0;
            bi.BeginInit();
            bi.StreamSource = ms;
            bi.EndInit();
            return bi;
        }
    }
}
