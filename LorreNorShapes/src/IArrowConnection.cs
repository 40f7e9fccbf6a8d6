/*
 * Base for connection styles that can end in an arrow: subclasses build the connector body and
 * text line, and this class adds a triangular arrowhead and the HasArrow flag.
 */
using System;
using System.Linq;

using SkiaSharp;

namespace LorreNor.Shapes
{
    public abstract class IArrowConnection : IConnectionStyle, ICloneable
    {
        public SKPath CreateArrowHead(SKPoint from, SKPoint to, float thickness, out SKPoint newToPoint)
        {
            var direction = SKPoint.Subtract(to, from);
            var len = thickness * 3f;

            float bc = (float)Math.Tan(40f * Math.PI / 180f) / 2f;
            var d = (float)(Math.Sqrt(Math.Pow(to.X - from.X, 2) + Math.Pow(to.Y - from.Y, 2)));
            // The head's base is pulled back from 'to' by len / (2 * bc), and dividing by d turns
            // that into a fraction of the unnormalised direction; e.g. thickness 2 gives len 6 and
            // a base about 7.15 back from the tip.
            float discount = len / (2 * bc * d);

            newToPoint = new SKPoint(to.X + (-discount) * direction.X,
                                     to.Y + (-discount) * direction.Y);

            var perpendicular = new SKPoint(-direction.Y, direction.X);
            // perpendicular has the same length d as direction, so each base corner sits len / 2
            // to one side, making the base len wide.
            float hlen = len / (2 * d);

            var p = new SKPoint(newToPoint.X + hlen * perpendicular.X, newToPoint.Y + hlen * perpendicular.Y);
            var p2 = new SKPoint(newToPoint.X - hlen * perpendicular.X, newToPoint.Y - hlen * perpendicular.Y);

            var head = new SKPath();
            head.MoveTo(to);
            head.LineTo(p);
            head.LineTo(p2);
            head.Close();
            return head;
        }

        public bool HasArrow
        {
            get;
            set;
        }

        public abstract SKPath CreatePath(SKPoint from, SKPoint to, float thickness);
        public abstract SKPath CreateLine(SKPoint from, SKPoint to);

        public abstract object Clone();
    }
}
