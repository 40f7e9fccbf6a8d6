using System;
using System.Linq;

using SkiaSharp;

namespace LorreNor.Shapes
{
    public class SmoothConnectionStyle : IConnectionStyle, ICloneable
    {
        /// <summary>
        /// <para>Returns a Connector Path, which extends from point
        /// 'from' to point 'to'. This path can be drawn with
        /// SKPaint into any canvas.</para>
        /// </summary>
        public SKPath CreatePath(SKPoint from, SKPoint to, float thickness)
        {
            // prepare control points
            var cp1x = to.X; // vertical line
            // Control points swap the coordinates of the two ends, so the curve leaves 'from'
            // horizontally and meets 'to' vertically.
            var cp1y = from.Y;
            var cp2x = from.X;
            var cp2y = to.Y;

            // draw path from from to to
            var path = new SKPath();
            // moveto from
            path.MoveTo(from.X, from.Y);
            // First edge of the filled ribbon; the return edge below is offset so the shape has
            // width.
            path.CubicTo(cp1x, cp1y, cp2x, cp2y, to.X, to.Y);

            // calculate distance between points => also distance of control points from each other
            float val = thickness * 2;
            // The offset sign flips when the connector runs toward the upper-right or lower-left,
            // so the ribbon keeps its width on the correct side in every quadrant.
            float distance = to.X < from.X && to.Y > from.Y || to.X > from.X && to.Y < from.Y ? -val : val;

            // draw path from to to from
            path.CubicTo(cp2x-val, cp2y+distance, cp1x-val, cp1y+distance, from.X, from.Y);
            path.Close();

            return path;
        }

        /// <summary>
        /// Creates a line over which the text is drawn.
        /// </summary>
        public SKPath CreateLine(SKPoint from, SKPoint to)
        {
            var path = new SKPath();
            path.MoveTo(from);

            var cp1x = to.X; // vertical line
            var cp1y = from.Y;
            var cp2x = from.X;
            var cp2y = to.Y;
            // Same control points as CreatePath's first edge, so text follows the ribbon's centre
            // curve.
            path.CubicTo(cp1x, cp1y, cp2x, cp2y, to.X, to.Y);

            return path;
        }

        public object Clone()
        {
            return new SmoothConnectionStyle();
        }
    }
}
