/*
 * Parses a four-line shape record (name, author, category, SVG path data) into a SkiaSharp path
 * and fits that path into a box. The path is taken to start in a 512 by 512 box at the origin with
 * no rotation. The fields _x, _y, _width, _height and _angle track the box the path has since been
 * moved into. SetBounds turns an absolute box into deltas and Transform applies them to the path
 * in place, so each call builds on the last. Icon renders a cached thumbnail from a clone, leaving
 * the original where it is.
 */
using System;
using System.Linq;

namespace LorreNor.Shapes
{
    public class Shape : ICloneable, IDisposable, IComparable
    {
        private readonly string EXCEPTION_FILE_ERROR = "Shape data not formatted correctly.";

        private SkiaSharp.SKPath _path;
        /// <summary>
        /// The starting box matches the 0 to 512 coordinates that shape path data is written in,
        /// and Transform reads these values to find its rotation centre.
        /// </summary>
        private float _width = 512.0f;
        private float _height = 512.0f;
        private float _x = 0.0f;
        private float _y = 0.0f;
        private float _angle = 0.0f;

        /// <summary>
        /// Leaves the path null; Clone fills it in right after calling this.
        /// </summary>
        public Shape()
        {
        }

        public Shape(ref string data)
        {
            ProcessData(ref data);
        }

        public string Name { get; set; }

        public string Author { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// Set on the first Icon read and kept after that, so later transforms of this shape do not
        /// refresh it.
        /// </summary>
        private SkiaSharp.SKImage _icon = null;

        public SkiaSharp.SKImage Icon
        {
            get
            {
                if (_icon == null)
                {
                    using var bitmap = new SkiaSharp.SKBitmap(20, 20, false);
                    using var canvas = new SkiaSharp.SKCanvas(bitmap);

                    canvas.Clear(SkiaSharp.SKColors.Transparent);

                    using var copy = Clone() as Shape;
                    // Fits the copy into an 18 pixel square with a 1 pixel margin inside the 20
                    // pixel bitmap, turned back upright by angle 0.
                    copy.SetBounds(1,1,18,18,0);
                    canvas.DrawPath(copy.Path, ICON_FILL);
                    canvas.DrawPath(copy.Path, ICON_STROKE);

                    _icon = SkiaSharp.SKImage.FromBitmap(bitmap);
                }
                return _icon;
            }
        }

        public SkiaSharp.SKPath Path => _path;

        public SkiaSharp.SKRect Bounds => _path.TightBounds;

        public float Angle => _angle;

        private static SkiaSharp.SKPaint ICON_FILL = new SkiaSharp.SKPaint()
        {
            IsAntialias = true,
            Color = SkiaSharp.SKColors.LightGray
        };

        private static SkiaSharp.SKPaint ICON_STROKE = new SkiaSharp.SKPaint()
        {
            IsAntialias = true,
            Color = SkiaSharp.SKColors.DarkGray,
            IsStroke = true,
            StrokeWidth = 1f,
        };

        public void SetBounds(float x, float y, float width, float height, float angle)
        {
            var dx = x - this._x;
            var dy = y - this._y;
            var dw = width - this._width;
            var dh = height - this._height;
            // Wrapping keeps the step in 0 to 359: going from 35 to 0 gives (0 - 35 + 360) % 360 =
            // 325, the same end pose as turning by -35.
            var da = (angle - this._angle + 360)%360;
            Transform(dx, dy, dw, dh, da);
        }

        public void Transform(float dx, float dy, float dw, float dh, float da)
        {
            // Scale comes from the path's tight bounds, not from _width, so a path that fills its
            // box lands exactly on the target: width 512 with dw = -78 gives 434 / 512.
            var scaleX = (Bounds.Width + dw)/Bounds.Width;
            var scaleY = (Bounds.Height + dh)/Bounds.Height;
            var matrix = SkiaSharp.SKMatrix.MakeScale(scaleX, scaleY, Bounds.Left, Bounds.Top);
            matrix.TransX += dx;
            matrix.TransY += dy;
            // Rotation is applied after the scale and move, about the centre of the new box.
            SkiaSharp.SKMatrix.PostConcat(ref matrix, SkiaSharp.SKMatrix.MakeRotationDegrees(da, _x+dx+(_width+dw)/2, _y+dy+(_height+dh)/2));
            _path.Transform(matrix);
            this._x = this._x + dx;
            this._y = this._y + dy;
            this._width = this._width + dw;
            this._height = this._height + dh;
            this._angle = this._angle + da;
        }

        private void ProcessData(ref string data)
        {
            // At least three newlines are needed. Only the fourth line is parsed as path data, and
            // any later lines are ignored. Trim also drops a trailing carriage return from the
            // three text lines.
            if (data.Contains('\n') && data.Split('\n').Length > 3)
            {
                var parts = data.Split('\n');
                Name = parts[0].Trim();
                Author = parts[1].Trim();
                Category = parts[2].Trim();
                var shapeData = parts[3];
                _path = SkiaSharp.SKPath.ParseSvgPathData(shapeData);
            }
            else
            {
                throw new InvalidOperationException(EXCEPTION_FILE_ERROR);
            }
        }

        public object Clone()
        {
            var shape = new Shape();
            var path = new SkiaSharp.SKPath(_path);
            shape._path = path;
            shape.Name = Name;
            shape.Author = Author;
            shape.Category = Category;
            shape._x = _x;
            shape._y = _y;
            shape._width = _width;
            shape._height = _height;
            shape._angle = _angle;
            return shape;
        }

        public void Dispose()
        {
            _path.Dispose();
        }
  
        /// <summary>
        /// Orders shapes by Name with the culture-sensitive String.Compare.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as Shape;
            return String.Compare(Name, other.Name);
        }
    }
}
