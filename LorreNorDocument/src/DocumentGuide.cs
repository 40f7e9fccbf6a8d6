/*
 * Holds an optional page-size guide: a width, a height and an on/off flag. It is drawn as a dotted
 * magenta rectangle and written to or read from a document stream. The parameterless constructor
 * gives a switched-off guide and the sized constructor a switched-on one. After construction the
 * sizes change only through ReadObject. Equality and hashing treat every switched-off guide as the
 * same guide, whatever sizes it holds.
 */
using LorreNor.Common;
using SkiaSharp;
using System;
using System.IO;

namespace LorreNor.Document
{
    public class DocumentGuide : ISavable, IDrawable, ICloneable
    {
        private float _width;
        private float _height;
        private bool _useGuides;

        /// <summary>
        /// A zero-length dash with a round cap draws one dot per dash, so the outline comes out as
        /// dots spaced 3 units apart.
        /// </summary>
        private SKPaint guidePaint = new SKPaint
        {
            IsStroke = true,
            IsAntialias = true,
            Color = SKColors.Magenta,
            StrokeWidth = 1,
            PathEffect = SKPathEffect.CreateDash(new float[] { 0, 3 }, 0),
            StrokeCap = SKStrokeCap.Round
        };

        public DocumentGuide()
        {
            _width = 0;
            _height = 0;
            _useGuides = false;
        }

        public DocumentGuide(float width, float height)
        {
            _width = width;
            _height = height;
            _useGuides = true;
        }

        public float Width { get { return _width; } }

        public float Height { get { return _height; } }

        public bool UseGuides { get { return _useGuides; } }

        public void ToInches(int dpi, out int width, out int height)
        {
            // The cast binds before the division, so the width is truncated first and then
            // integer-divided: 850.7 at 100 dpi gives 850 / 100 = 8. A dpi of zero throws
            // DivideByZeroException.
            width = (int) Width / dpi;
            height = (int) Height / dpi;
        }

        public override bool Equals(object obj)
        {
            // If parameter is null or not a DocumentGuide, return false.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // Return true if the fields match:
            DocumentGuide p = (DocumentGuide)obj;
            // && binds tighter than ||, so two guides are equal when all three values match, or
            // when both are switched off whatever their sizes.
            return (p.Width == Width) && (p.Height == Height) && (p.UseGuides == UseGuides) || (!p.UseGuides && !UseGuides);
        }

        public override int GetHashCode()
        {
            // Guides that are off are equal whatever their sizes, so they hash alike too.
            return UseGuides ? Width.GetHashCode() ^ Height.GetHashCode() ^ UseGuides.GetHashCode() : UseGuides.GetHashCode();
        }

        public void Draw(SKCanvas canvas)
        {
            if (UseGuides)
                canvas.DrawRect(1, 1, Width + 1, Height + 1, guidePaint);
        }

        public void ReadObject(BinaryReader reader)
        {
            _useGuides = reader.ReadBoolean();
            // Sizes follow the flag only when it is set; when it is off they are not read and the
            // fields keep whatever they held before.
            if (_useGuides)
            {
                _width = reader.ReadSingle();
                _height = reader.ReadSingle();
            }
        }

        public void SaveObject(BinaryWriter writer, Int32? version)
        {
            writer.Write(UseGuides);
            if (UseGuides)
            {
                writer.Write(Width);
                writer.Write(Height);
            }
        }

        public object Clone()
        {
            // The object initializer can set private fields because it runs inside the class
            // itself; the parameterless constructor's defaults are overwritten at once.
            return new DocumentGuide
            {
                _width = _width,
                _height = _height,
                _useGuides = _useGuides
            };
        }
    }
}
