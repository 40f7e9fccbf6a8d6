/*
 * Extension methods that turn a FillStyle and a base color into a Skia shader. The shader is
 * either solid, or a radial or vertical linear gradient from the color to a lighter or darker
 * shade of it. GetIcon runs ApplyFill over a whole bitmap for a preview, while other code calls
 * ApplyFill directly with its own bounds and paint.
 */
using LorreNor.Common;
using LorreNor.Document.Actions;
using SkiaSharp;
using System;

namespace LorreNor.Document
{
    public static class FillStyleTable
    {
        public static SKBitmap GetIcon(this FillStyle style, SKColor color, int width, int height)
        {
            using SKPaint p = new SKPaint() { IsAntialias = true };
            ApplyFill(style, color, new SKRect(0, 0, width, height), p);
            using SKShader shader = p.Shader;

            SKBitmap bitmap = new SKBitmap(width, height);
            using SKCanvas canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.Transparent);
            canvas.DrawRect(0, 0, width, height, p);
            return bitmap;
        }

        public static void ApplyFill(this FillStyle fillStyle, SKColor color, SKRect bounds, SKPaint paint)
        {
            // A style without a case here leaves paint.Shader as it was.
            switch(fillStyle)
            {
                case FillStyle.Solid:
                    paint.Shader = SKShader.CreateColor(color);
                    break;
                case FillStyle.RadialGradientLight:
                    // Centred on the bounds, with a radius of half the longer side; Mirror tiling
                    // reflects the gradient beyond that radius into the corners.
                    paint.Shader = SKShader.CreateRadialGradient(
                        new SKPoint(bounds.MidX, bounds.MidY), 
                        Math.Max(bounds.Width, bounds.Height) / 2, 
                        new[] { color, LighterColor(color) }, 
                        new[] { 0.0f, 1.0f }, 
                        SKShaderTileMode.Mirror);
                    break;
                case FillStyle.RadialGradientDark:
                    paint.Shader = SKShader.CreateRadialGradient(
                        new SKPoint(bounds.MidX, bounds.MidY),
                        Math.Max(bounds.Width, bounds.Height) / 2,
                        new[] { color, DarkerColor(color) },
                        new[] { 0.0f, 1.0f },
                        SKShaderTileMode.Mirror);
                    break;
                case FillStyle.LinearGradientLight:
                    // Runs top to bottom down the vertical centre line of the bounds.
                    paint.Shader = SKShader.CreateLinearGradient(
                        new SKPoint(bounds.MidX, bounds.Top),
                        new SKPoint(bounds.MidX, bounds.Bottom),
                        new[] { color, LighterColor(color) },
                        new[] { 0.0f, 1.0f },
                        SKShaderTileMode.Mirror);
                    break;
                case FillStyle.LinearGradientDark:
                    paint.Shader = SKShader.CreateLinearGradient(
                        new SKPoint(bounds.MidX, bounds.Top),
                        new SKPoint(bounds.MidX, bounds.Bottom),
                        new[] { color, DarkerColor(color) },
                        new[] { 0.0f, 1.0f },
                        SKShaderTileMode.Mirror);
                    break;
            }
        }

        private static SKColor DarkerColor(SKColor color)
        {
            return OffsetColor(color, false);
        }

        private static SKColor LighterColor(SKColor color)
        {
            return OffsetColor(color, true);
        }

        private static SKColor OffsetColor(SKColor color, bool lighten)
        {
            float h, s, l;
            // Lightness comes out as a percentage, 0 to 100, which is the range the curve below
            // works on.
            color.ToHsl(out h, out s, out l);

            if (lighten)
            { 
                // l becomes 0.0025·(l+80)² + 24, clamped to 0..100. So 50 gives 66.25, 0 gives 40,
                // and 100 gives 105, which is clamped to 100.
                l = (float)Math.Max(0, Math.Min(0.0025 * Math.Pow(l + 80, 2) + 24, 100));
            }
            else
            {
                // Darkening reuses the same curve by flipping lightness around 100 before and
                // after: 50 flips to 50, maps to 66.25, then flips to 33.75.
                l = 100 - l;
                l = (float)Math.Max(0, Math.Min(0.0025 * Math.Pow(l + 80, 2) + 24, 100));
                l = 100 - l;
            }

            return SKColor.FromHsl(h, s, l);
        }
    }
}
