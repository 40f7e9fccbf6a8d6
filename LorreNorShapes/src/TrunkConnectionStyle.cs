using System;
using System.Linq;

using SkiaSharp;

namespace LorreNor.Shapes
{
    public class TrunkConnectionStyle : IConnectionStyle, ICloneable
    {
        /// <summary>
        /// <para>Returns a Connector Path, which extends from point
        /// 'from' to point 'to'. This path can be drawn with
        /// SKPaint into any canvas.</para>
        /// </summary>
        public SKPath CreatePath(SKPoint from, SKPoint to, float thickness)
        {
            // draw path from from to to

            var path = new SKPath();


            // Half-width of the trunk at its base; the shape tapers to a point at 'to'.
            float distance = thickness * 2;
            
            // The shape starts at the base of the trunk, one distance above 'from'.
            path.MoveTo(from.X, from.Y - distance);
            path.LineTo(from.X + distance, from.Y);
            // The control point (to.X, from.Y) makes the branch leave horizontally and bend toward
            // 'to'.
            path.QuadTo(to.X, from.Y, to.X, to.Y);

            // The direction of the returning control point depends on the quadrant, so the outline
            // does not cross the outgoing edge.
            if((to.X < from.X && to.Y < from.Y) || (to.X > from.X && to.Y > from.Y))
            {
                path.QuadTo(to.X + distance, from.Y - distance, from.X, from.Y - distance);
            }
            else
            {
                path.QuadTo(to.X - distance, from.Y - distance, from.X, from.Y - distance);
            }
            
            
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

            // Same curve as the first edge of CreatePath, so text follows the trunk.
            path.QuadTo(to.X, from.Y, to.X, to.Y);

            return path;
        }

        public object Clone()
        {
            return new TrunkConnectionStyle();
        }
    }
}
