using SkiaSharp;
using LorreNor.Common;
using LorreNor.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LorreNor.Document
{
    /// <summary>
    /// The component object that represents a connection (edge) in a graph.
    /// </summary>
    public class Connection : ISavable, ICloneable, IDrawable, ISelectable
    {
        /// <summary>
        /// Use this overload when loading: ReadObject resolves bubble IDs against this collection.
        /// </summary>
        public Connection(IEnumerable<Bubble> bubbles = null)
        {
            ConnectionStyle = new StraightConnectionStyle();
            Text = "";
            TextPaint = new SKPaintSavable()
            {
                Color = SKColors.Black,
                IsAntialias = true,
                TextSize = 16
            };
            LineColor = SKColors.Black;
            LineThickness = 4;
            _bubbles = bubbles;

        }
        public Connection(Bubble bubble1, Bubble bubble2)
        {
            ConnectionStyle = new StraightConnectionStyle();
            Text = "";
            TextPaint = new SKPaintSavable()
            {
                Color = SKColors.Black,
                IsAntialias = true,
                TextSize = 16
            };
            LineColor = SKColors.Black;
            LineThickness = 5;
            SetConnectingBubbles(bubble1, bubble2);
        }

        private Bubble _bubble1;
        private Bubble _bubble2;
        IEnumerable<Bubble> _bubbles;
        public void SetConnectingBubbles(Bubble bubble1, Bubble bubble2)
        {
            _bubble1 = bubble1;
            _bubble2 = bubble2;
        }

        public Bubble Bubble1 { get { return _bubble1; } }
        public Bubble Bubble2 { get { return _bubble2; } }
        /// <summary>
        /// The paint that represents the line of the connection.
        /// </summary>
        private SKPaint _linePaint = new SKPaint()
        {
            IsAntialias = true,
            IsStroke = false
        };
        /// <summary>
        /// The style of the connection line.
        /// </summary>
        public IConnectionStyle ConnectionStyle { get; set; }
        /// <summary>
        /// The text of the connection.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// The paint that represents the text.
        /// </summary>
        public SKPaintSavable TextPaint { get; set; }
        /// <summary>
        /// The color of the connection.
        /// </summary>
        public SKColor LineColor { get { return _linePaint.Color; } set { _linePaint.Color = value; TextPaint.Color = value; } }

        /// <summary>
        /// The thickness of the connection.
        /// </summary>
        public float LineThickness { get; set; }

        /// <summary>
        /// The line runs between the two bubble centres. With an arrow, the end is moved to just
        /// outside Bubble2's bounding rectangle, and CreateArrowHead returns through p2 where the
        /// line should stop under the head.
        /// </summary>
        public void Draw(SKCanvas canvas)
        {
            SKPoint p1 = new SKPoint(Bubble1.Shape.Bounds.MidX, Bubble1.Shape.Bounds.MidY);
            SKPoint p2 = new SKPoint(Bubble2.Shape.Bounds.MidX, Bubble2.Shape.Bounds.MidY);

            bool hasArrow = false;
            SKPath arrowHead = null;
            if (ConnectionStyle is IArrowConnection)
            {
                var arrow = ConnectionStyle as IArrowConnection;
                hasArrow = arrow.HasArrow;
                if (hasArrow)
                {
                    p2 = FindBoundsEdge(Bubble2.Shape.Bounds, p1);
                    arrowHead = arrow.CreateArrowHead(p1, p2, LineThickness, out p2);
                }
            }
            using var finalPath = ConnectionStyle.CreatePath(p1, p2, LineThickness);

            canvas.DrawPath(finalPath, _linePaint);

            if (hasArrow)
            {
                canvas.DrawPath(arrowHead, _linePaint);
                arrowHead.Dispose();
            }

            if (Text != null && Text.Length > 0)
            {
                using var path = ConnectionStyle.CreateLine(p1, p2);
                using SKPathMeasure pathMeasure = new SKPathMeasure(path, false, 1);
                float pathLength = pathMeasure.Length;
                float textWidth = TextPaint.MeasureText(Text);
                // Centres the caption along the line: a 300 px path with 100 px of text starts the
                // text at 100. SkiaSharp's DrawTextOnPath applies the horizontal offset twice, so
                // half of it is given. The negative vDist lifts the text two line widths above the
                // line.
                float hDist = (pathLength - textWidth) / 4;
                float vDist = -LineThickness * 2;
                // Straight and dashed lines drawn right to left would show upside-down text. The
                // canvas is turned 180° about the path centre, and the second identical scale
                // undoes it, because (-1)(-1) = 1.
                bool negate = p2.X < p1.X &&
                    (ConnectionStyle is StraightConnectionStyle || ConnectionStyle is DashedConnectionStyle);

                if (negate)
                {
                    canvas.Scale(-1, -1, path.Bounds.MidX, path.Bounds.MidY);
                }
                canvas.DrawTextOnPath(Text, path, hDist, vDist, TextPaint);
                if (negate)
                {
                    canvas.Scale(-1, -1, path.Bounds.MidX, path.Bounds.MidY);
                }
            }
        }
        public object Clone()
        {
            return this.CreateClone();
        }
        #region Serialization
        /// <summary>
        /// Reads the Guid of two bubbles that the connection connects, as well as the type of line the connection is.
        /// </summary>
        public void ReadObject(System.IO.BinaryReader reader)
        {
            if (_bubbles == null)
            {
                throw new Exception("No bubble set object set.");
            }
            var bubbleGuid1 = new Guid(reader.ReadBytes(16));
            _bubble1 = _bubbles.First(bubble => bubble.ID == bubbleGuid1);

            var bubbleGuid2 = new Guid(reader.ReadBytes(16));
            _bubble2 = _bubbles.First(bubble => bubble.ID == bubbleGuid2);

            // The codes 0–3 match SaveObject. Only straight (0) and dashed (1) store an arrow
            // flag, so the reader must not read one for 2 or 3.
            switch (reader.ReadInt32())
            {
                case 0:
                    ConnectionStyle = new StraightConnectionStyle();
                    (ConnectionStyle as IArrowConnection).HasArrow = reader.ReadBoolean();
                    break;
                case 1:
                    ConnectionStyle = new DashedConnectionStyle();
                    (ConnectionStyle as IArrowConnection).HasArrow = reader.ReadBoolean();
                    break;
                case 2:
                    ConnectionStyle = new SmoothConnectionStyle();
                    break;
                case 3:
                    ConnectionStyle = new TrunkConnectionStyle();
                    break;
            }
            Text = reader.ReadString();

            TextPaint = new SKPaintSavable();
            TextPaint.ReadObject(reader);

            // LineColor also sets TextPaint.Color, so it has to come after TextPaint is read. The
            // caption therefore always takes the line colour.
            LineColor = new SKColor(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());

            LineThickness = reader.ReadSingle();
        }
        /// <summary>
        /// Writes the Guid of two bubbles that the connection connects, as well as the type of line the connection is.
        /// </summary>
        public void SaveObject(System.IO.BinaryWriter writer, int? version = null)
        {
            // Bubble GUIDs
            writer.Write(Bubble1.ID.ToByteArray());
            writer.Write(Bubble2.ID.ToByteArray());

            if (ConnectionStyle is StraightConnectionStyle)
            {
                // ConnecionStyle type (StraightLine)
                writer.Write(0);
                writer.Write((ConnectionStyle as IArrowConnection).HasArrow);
            }
            else if (ConnectionStyle is DashedConnectionStyle)
            {
                // ConnecionStyle type (DashedLine)
                writer.Write(1);
                writer.Write((ConnectionStyle as IArrowConnection).HasArrow);
            }
            else if (ConnectionStyle is SmoothConnectionStyle)
            {
                // ConnecionStyle type (SmoothLine)
                writer.Write(2);
            }
            else if (ConnectionStyle is TrunkConnectionStyle)
            {
                // ConnecionStyle type (TruncLine)
                writer.Write(3);
            }
            writer.Write(Text);

            TextPaint.SaveObject(writer, version);

            // Write the colors as bytes
            writer.Write(LineColor.Red);
            writer.Write(LineColor.Green);
            writer.Write(LineColor.Blue);

            writer.Write(LineThickness);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rectangle spanned by the two bubble centres; the arrowhead and caption are not included.
        /// </summary>
        public SKRect GetBounds()
        {
            return new SKRect(
                Math.Min(Bubble1.Shape.Bounds.MidX, Bubble2.Shape.Bounds.MidX), Math.Min(Bubble1.Shape.Bounds.MidY, Bubble2.Shape.Bounds.MidY),
                Math.Max(Bubble1.Shape.Bounds.MidX, Bubble2.Shape.Bounds.MidX), Math.Max(Bubble1.Shape.Bounds.MidY, Bubble2.Shape.Bounds.MidY)
                );
        }
        /// <summary>
        /// Returns the selection path.
        /// </summary>
        public SKPath GetSelectionBounds()
        {
            // The selection path uses the centre-to-centre line without the arrowhead shortening.
            SKPoint p1 = new SKPoint(Bubble1.Shape.Bounds.MidX, Bubble1.Shape.Bounds.MidY);
            SKPoint p2 = new SKPoint(Bubble2.Shape.Bounds.MidX, Bubble2.Shape.Bounds.MidY);

            return ConnectionStyle.CreatePath(p1, p2, LineThickness);
        }

        /// <summary>
        /// Returns a point on the line from firstPoint toward the centre of bounds, stopping 20 px
        /// before the rectangle's edge. The code handles four quadrants, each with its own signs.
        /// Above 45° from horizontal the line leaves through the top or bottom edge, at
        /// (Height/2)/sin from the centre. Otherwise it leaves through a side, at (Width/2)/cos.
        /// Example: a 100 x 100 rectangle centred at (0, 0) with firstPoint at (300, 0) gives angle
        /// 0, hypotenuse 300, edge offset 50 and a result of (70, 0).
        /// </summary>
        private static SKPoint FindBoundsEdge(SKRect bounds, SKPoint firstPoint)
        {
            var center = new SKPoint(bounds.MidX, bounds.MidY);
            var secondPoint = center;

            // second point is above and to the left of the first point
            if (center.X < firstPoint.X)
            {
                if (center.Y < firstPoint.Y)
                {
                    // angle of the triangle - is it between 45 and 90 or 0 and 45?
                    double angle = Math.Atan((firstPoint.Y - center.Y) / (firstPoint.X - center.X));
                    double hypotenuse = Math.Sqrt(Math.Pow(firstPoint.Y - center.Y, 2) + Math.Pow(firstPoint.X - center.X, 2));

                    if (angle * 180 / Math.PI > 45)
                    {
                        double offsetHypotenuse = bounds.Height / 2f / Math.Sin(angle);
                        double boundsHypotenuse = hypotenuse - offsetHypotenuse - 20; // minus 20 to create some space between the arrow and the bubble bounds

                        double xOffset = Math.Cos(angle) * boundsHypotenuse;
                        double yOffset = Math.Sin(angle) * boundsHypotenuse;


                        double xPoint = firstPoint.X - xOffset;
                        double yPoint = firstPoint.Y - yOffset;

                        secondPoint = new SKPoint((float)xPoint, (float)yPoint);

                    }
                    else
                    {
                        double offsetHypotenuse = bounds.Width / 2f / Math.Cos(angle);
                        double boundsHypotenuse = hypotenuse - offsetHypotenuse - 20;

                        double xOffset = Math.Cos(angle) * boundsHypotenuse;
                        double yOffset = Math.Sin(angle) * boundsHypotenuse;


                        double xPoint = firstPoint.X - xOffset;
                        double yPoint = firstPoint.Y - yOffset;

                        secondPoint = new SKPoint((float)xPoint, (float)yPoint);
                    }
                }
                // second point is below and to the left of the first point
                else
                {
                    // angle of the triangle - is it between 45 and 90 or 0 and 45?
                    double angle = Math.Atan((center.Y - firstPoint.Y) / (firstPoint.X - center.X));
                    double hypotenuse = Math.Sqrt(Math.Pow(center.Y - firstPoint.Y, 2) + Math.Pow(firstPoint.X - center.X, 2));

                    if (angle * 180 / Math.PI > 45)
                    {
                        double offsetHypotenuse = bounds.Height / 2f / Math.Sin(angle);
                        double boundsHypotenuse = hypotenuse - offsetHypotenuse - 20; // minus 20 to create some space between the arrow and the bubble bounds

                        double xOffset = Math.Cos(angle) * boundsHypotenuse;
                        double yOffset = Math.Sin(angle) * boundsHypotenuse;


                        double xPoint = firstPoint.X - xOffset;
                        double yPoint = firstPoint.Y + yOffset;

                        secondPoint = new SKPoint((float)xPoint, (float)yPoint);

                    }
                    else
                    {
                        double offsetHypotenuse = bounds.Width / 2f / Math.Cos(angle);
                        double boundsHypotenuse = hypotenuse - offsetHypotenuse - 20;

                        double xOffset = Math.Cos(angle) * boundsHypotenuse;
                        double yOffset = Math.Sin(angle) * boundsHypotenuse;


                        double xPoint = firstPoint.X - xOffset;
                        double yPoint = firstPoint.Y + yOffset;

                        secondPoint = new SKPoint((float)xPoint, (float)yPoint);
                    }
                }
            }
            // second point is above and to the right of the first point
            else if (center.Y < firstPoint.Y)
            {
                // angle of the triangle - is it between 45 and 90 or 0 and 45?
                double angle = Math.Atan((firstPoint.Y - center.Y) / (center.X - firstPoint.X));
                double hypotenuse = Math.Sqrt(Math.Pow(firstPoint.Y - center.Y, 2) + Math.Pow(center.X - firstPoint.X, 2));

                if (angle * 180 / Math.PI > 45)
                {
                    double offsetHypotenuse = bounds.Height / 2f / Math.Sin(angle);
                    double boundsHypotenuse = hypotenuse - offsetHypotenuse - 20; // minus 20 to create some space between the arrow and the bubble bounds

                    double xOffset = Math.Cos(angle) * boundsHypotenuse;
                    double yOffset = Math.Sin(angle) * boundsHypotenuse;


                    double xPoint = firstPoint.X + xOffset;
                    double yPoint = firstPoint.Y - yOffset;

                    secondPoint = new SKPoint((float)xPoint, (float)yPoint);
                }
                else
                {
                    double offsetHypotenuse = bounds.Width / 2f / Math.Cos(angle);
                    double boundsHypotenuse = hypotenuse - offsetHypotenuse - 20;

                    double xOffset = Math.Cos(angle) * boundsHypotenuse;
                    double yOffset = Math.Sin(angle) * boundsHypotenuse;


                    double xPoint = firstPoint.X + xOffset;
                    double yPoint = firstPoint.Y - yOffset;

                    secondPoint = new SKPoint((float)xPoint, (float)yPoint);
                }
            }
            // second point is below and to the right of the first point
            else
            {
                // angle of the triangle - is it between 45 and 90 or 0 and 45?
                double angle = Math.Atan((center.Y - firstPoint.Y) / (center.X - firstPoint.X));
                double hypotenuse = Math.Sqrt(Math.Pow(center.Y - firstPoint.Y, 2) + Math.Pow(center.X - firstPoint.X, 2));

                if (angle * 180 / Math.PI > 45)
                {
                    double offsetHypotenuse = bounds.Height / 2f / Math.Sin(angle);
                    double boundsHypotenuse = hypotenuse - offsetHypotenuse - 20; // minus 20 to create some space between the arrow and the bubble bounds

                    double xOffset = Math.Cos(angle) * boundsHypotenuse;
                    double yOffset = Math.Sin(angle) * boundsHypotenuse;


                    double xPoint = firstPoint.X + xOffset;
                    double yPoint = firstPoint.Y + yOffset;

                    secondPoint = new SKPoint((float)xPoint, (float)yPoint);
                }
                else
                {
                    double offsetHypotenuse = bounds.Width / 2f / Math.Cos(angle);
                    double boundsHypotenuse = hypotenuse - offsetHypotenuse - 20;

                    double xOffset = Math.Cos(angle) * boundsHypotenuse;
                    double yOffset = Math.Sin(angle) * boundsHypotenuse;


                    double xPoint = firstPoint.X + xOffset;
                    double yPoint = firstPoint.Y + yOffset;

                    secondPoint = new SKPoint((float)xPoint, (float)yPoint);
                }
            }

            return secondPoint;
        }
        #endregion

    }
}
