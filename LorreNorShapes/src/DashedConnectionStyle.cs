using System;
using System.Linq;

using SkiaSharp;

namespace LorreNor.Shapes
{
    public class DashedConnectionStyle : IArrowConnection
    {
        /// <summary>
        /// <para>Returns a Connector Path, which extends from point
        /// 'from' to point 'to'. This path can be drawn with
        /// SKPaint into any canvas.</para>
        /// </summary>
        public override SKPath CreatePath(SKPoint from, SKPoint to, float thickness)
        {
            // Dashes are laid out along a horizontal axis starting at 'from' and rotated
            // afterwards, like the straight style.
            var distance = (float)Math.Sqrt(Math.Pow(from.X - to.X, 2) + Math.Pow(from.Y - to.Y, 2));
            var angle = (float)Math.Atan2(to.Y - from.Y, to.X - from.X);

            var path = new SKPath();

            // Each step is 3 * thickness: a 2 * thickness dash then a thickness gap; e.g.
            // thickness 2 gives dashes at 0, 6, 12. A thickness of 0 or less gives no dashes.
            for(float i = 0; thickness > 0 && i<distance; i+=3f*thickness)
            {
                var rect = new SKPath();
                // The last dash may reach past 'distance' by up to 2 * thickness, because only its
                // start is checked.
                rect.AddRect(new SKRect(from.X + i, from.Y - thickness / 2f, from.X + i + (2f * thickness), from.Y + thickness / 2f));
                path.AddPath(rect, SKPathAddMode.Append);
            }

            path.Close();
            // Rotation goes last so every dash turns about the same 'from' point.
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
            return new DashedConnectionStyle()
            {
                HasArrow = this.HasArrow
            };
        }
    }
}
