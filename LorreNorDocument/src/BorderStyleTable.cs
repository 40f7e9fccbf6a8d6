/*
 * Builds SkiaSharp stroke settings for each border style and draws small preview bitmaps of them.
 * GetIcon makes a black antialiased stroke paint, passes it to ApplyEffect for dashing or jitter,
 * then draws one horizontal line on a transparent bitmap that the caller must dispose.
 */
using SkiaSharp;

namespace LorreNor.Document
{
    /// <summary>
    /// Table of border styles and associated methods.
    /// </summary>
    public static class BorderStyleTable
    {
        #region Icon
        /// <summary>
        /// Returns a border style icon based on the border style.
        /// </summary>
        public static SKBitmap GetIcon(this BorderStyle style, float thickness, int width, int height)
        {
            using SKPaint paint = new SKPaint()
            {
                Color = SKColors.Black,
                IsAntialias = true,
                StrokeWidth = thickness,
                IsStroke = true
            };
            // ApplyEffect must run after StrokeWidth is set, because the dash lengths are derived
            // from it.
            style.ApplyEffect(paint);

            SKBitmap bitmap = new SKBitmap(width, height);

            using SKCanvas canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.Transparent);

            // Zero or negative thickness returns a fully transparent bitmap.
            if (thickness > 0)
            {
                // Integer division: a height of 15 gives y = 7.
                float y = height / 2;
                canvas.DrawLine(0, y, width, y, paint);
            }
            return bitmap;
        }
        #endregion

        #region Paint
        /// <summary>
        /// Applies a paint effect based on the BorderStyle.
        /// </summary>
        /// <param name="style">The BorderStyle.</param>
        /// <param name="paint">The SKPaint object.</param>
        public static void ApplyEffect(this BorderStyle style, SKPaint paint)
        {
            // Values not listed leave the paint unchanged, and Solid keeps whatever cap was set
            // before.
            switch (style)
            {
                case BorderStyle.Solid:
                    paint.PathEffect = null;
                    break;

                case BorderStyle.Dashed:
                    // Dash and gap are both twice the width, so thickness 3 gives 6 on and 6 off.
                    paint.PathEffect = SKPathEffect.CreateDash(new float[] { paint.StrokeWidth * 2, paint.StrokeWidth * 2 }, 0);
                    paint.StrokeCap = SKStrokeCap.Square;
                    break;

                case BorderStyle.Dotted:
                    // Zero-length dashes with round caps leave only dots, spaced at twice the
                    // width.
                    paint.PathEffect = SKPathEffect.CreateDash(new float[] { 0, paint.StrokeWidth * 2 }, 0);
                    paint.StrokeCap = SKStrokeCap.Round;
                    break;

                case BorderStyle.Fuzzy:
                    paint.PathEffect = SKPathEffect.CreateDiscrete(2, 4, 0);
                    paint.StrokeCap = SKStrokeCap.Round;
                    break;
            }
        }
        #endregion
    }
}
