using System;
using System.Linq;

using SkiaSharp;

namespace LorreNor.Shapes
{
    public class StraightConnectionStyle : IArrowConnection
    {
        /// <summary>
        /// <para>Returns a Connector Path, which extends from point
        /// 'from' to point 'to'. This path can be drawn with
        /// SKPaint into any canvas.</para>
        /// </summary>
        public override SKPath CreatePath(SKPoint from, SKPoint to, float thickness)
        {
            // Builds a horizontal bar of the full length first, then rotates it about 'from' to
            // the real angle.
            var distance = (float)Math.Sqrt(Math.Pow(from.X - to.X, 2) + Math.Pow(from.Y - to.Y, 2));
            var angle = (float)Math.Atan2(to.Y - from.Y, to.X - from.X);

            var path = new SKPath();
            // The bar is centred on the line: thickness/2 above and below from.Y.
            path.AddRect(new SKRect(from.X, from.Y - thickness / 2f, from.X + distance, from.Y + thickness / 2f));
            // Atan2 returns radians, so the rotation uses the radian form of MakeRotation.
            path.Transform(SKMatrix.MakeRotation(angle, from.X, from.Y));
            return path;
        }

        /// <summary>
        /// Creates a line over which the text is drawn.
        /// </summary>
        public override SKPath CreateLine(SKPoint from, SKPoint to)
        {
            var path = new SKPath();
            path.MoveTo(from);
            path.LineTo(to);

            return path;
        }

        public override object Clone()
        {
            return new StraightConnectionStyle()
            {
                HasArrow = this.HasArrow
            };
        }
    }
}
