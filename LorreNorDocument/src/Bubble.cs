using SkiaSharp;
using LorreNor.Common;
using LorreNor.Shapes;
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace LorreNor.Document
{
    /// <summary>
    /// The component object that represents a bubble (node) in a graph.
    /// </summary>
    [Serializable]
    public class Bubble : ISavable, ICloneable, IDrawable, ISelectable
    {
        #region Fields
        /// <summary>
        /// The unique identifier of the bubble.
        /// </summary>
        private Guid _id;
        /// <summary>
        /// The type of border to fill around the bubble (solid, dotted, etc.)
        /// </summary>
        private BorderStyle _borderStyle;
        /// <summary>
        /// The SKPaint representing the border of the bubble based on the _borderStyle.
        /// </summary>
        private SKPaint _border;
        /// <summary>
        /// The fill style of the bubble (gradient, solid, etc.)
        /// </summary>
        private FillStyle _fillStyle;
        /// <summary>
        /// The SKPaint representing the fill of the bubble based on the _fillStyle.
        /// </summary>
        private SKPaint _fill;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs a new bubble.
        /// </summary>
        public Bubble()
        {
            _id = Guid.NewGuid();

            // _fill and _border must exist before the colour, thickness and style setters below,
            // because those setters write straight into the paints.
            _fill = new SKPaint();
            _fill.IsAntialias = true;
            FillStyle = FillStyle.RadialGradientLight;
            FillColor = new SKColor(130, 213, 255);

            _border = new SKPaint();
            _border.IsAntialias = true;
            _border.IsStroke = true;

            BorderColor = new SKColor(47, 138, 191);
            // Thickness is set before style on purpose: the dash sizes are fixed from the stroke
            // width when BorderStyle is assigned.
            BorderThickness = 5;
            BorderStyle = BorderStyle.Solid;

            Shape = ShapeManager.Instance.GetShape("Circle");

            Text = new RichTextView();
            Text.AppendText("New Bubble",
                new SKPaintSavable()
                {
                    Color = SKColors.Black,
                    TextSize = 18,
                    IsAntialias = true
                });
            Text.TextAlignment = TextAlignment.CENTER;

            // Position (50, 50), size 200 x 200, angle 0.
            Shape.SetBounds(50, 50, 200, 200, 0);
        }
        #endregion

        #region Five Pillars
        /// <summary>
        /// The fill style of the bubble.
        /// </summary>
        public FillStyle FillStyle
        {
            get
            {
                return _fillStyle;
            }
            set
            {
                _fillStyle = value;
            }
        }
        /// <summary>
        /// The color the bubble is filled with.
        /// </summary>
        public SKColor FillColor
        {
            get
            {
                return _fill.Color;
            }
            set
            {
                _fill.Color = value;
            }
        }

        /// <summary>
        /// The border style of the bubble.
        /// </summary>
        public BorderStyle BorderStyle
        {
            get
            {
                return _borderStyle;
            }
            set
            {
                // The effect is applied once, here. Changing BorderThickness later does not
                // rescale the dashes until BorderStyle is assigned again.
                _borderStyle = value;
                value.ApplyEffect(_border);
            }
        }
        /// <summary>
        /// The border color of the bubble.
        /// </summary>
        public SKColor BorderColor
        {
            get
            {
                return _border.Color;
            }
            set
            {
                _border.Color = value;
            }
        }
        /// <summary>
        /// The border thickness of the bubble.
        /// </summary>
        public float BorderThickness
        {
            get
            {
                return _border.StrokeWidth;
            }
            set
            {
                _border.StrokeWidth = value;
            }
        }
        #endregion
        /// <summary>
        /// The text of the bubble.
        /// </summary>
        public RichText Text { get; set; }
        /// <summary>
        /// The image of the bubble.
        /// </summary>
        public SKBitmap Image { get; set; }
        /// <summary>
        /// The shape of the bubble.
        /// </summary>
        public Shape Shape { get; set; }
        /// <summary>
        /// The unique identifier.
        /// </summary>
        public Guid ID { get { return _id; } }
        /// <summary>
        /// Resets the unique identifier.
        /// </summary>
        public void ResetID()
        {
            _id = Guid.NewGuid();
        }


        /// <summary>
        /// The angle the bubble is turned.
        /// </summary>
        public float Angle
        {
            get
            {
                return Shape.Angle;
            }
            // Keeps the current position and size and changes only the rotation.
            set
            {
                Shape.SetBounds(GetBounds().Left, GetBounds().Top, GetBounds().Width, GetBounds().Height, value);
            }
        }

        #region Methods
        /// <summary>
        /// Sets the size of the bubble.
        /// </summary>
        public void SetSize(float width, float height)
        {
            Shape.SetBounds(GetBounds().Left, GetBounds().Top, width, height, Shape.Angle);
        }
        /// <summary>
        /// Sets the location of the bubble.
        /// </summary>
        public void SetLocation(float x, float y)
        {
            Shape.SetBounds(x, y, GetBounds().Width, GetBounds().Height, Shape.Angle);
        }
        #endregion

        #region Interface Methods
        public SKRect GetBounds()
        {
            return Shape.Bounds;
        }
        /// <summary>
        /// Returns the selection path.
        /// </summary>
        public SKPath GetSelectionBounds()
        {
            return Shape.Path;
        }
        /// <summary>
        /// Paint order is fill, image, border, then text. This puts the border over the image edge
        /// and the text on top of everything.
        /// </summary>
        public void Draw(SKCanvas canvas)
        {
            #region Fill
            _fillStyle.ApplyFill(FillColor, Shape.Bounds, _fill);
            canvas.DrawPath(Shape.Path, _fill);
            #endregion

            #region Image
            // The image is scaled to fit inside the bounds with its aspect ratio kept, then
            // centred. Example: 200 x 200 bounds and a 400 x 100 image give scale 0.5, a 200 x 50
            // result and yPos 75.
            if (Image != null)
            {
                // Calculate the scale factors for width and height
                float scaleX = Shape.Bounds.Width / Image.Width;
                float scaleY = Shape.Bounds.Height / Image.Height;

                // Choose the smaller scale factor to maintain aspect ratio
                float scale = Math.Min(scaleX, scaleY);

                // Calculate the scaled width and height of the image
                float scaledWidth = Image.Width * scale;
                float scaledHeight = Image.Height * scale;

                // Calculate the position to center the image
                float xPos = (Shape.Bounds.Width - scaledWidth) / 2;
                float yPos = (Shape.Bounds.Height - scaledHeight) / 2;

                // Draw the image onto a new bitmap with the same dimensions as the shape
                using SKBitmap imageCut = new SKBitmap((int)Shape.Bounds.Width, (int)Shape.Bounds.Height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
                using SKCanvas maskCanvas = new SKCanvas(imageCut);
                maskCanvas.Clear(SKColors.Transparent);
                using SKPath path = new SKPath(Shape.Path);
                using SKPaint imagePaint = new SKPaint() { IsAntialias = true };
                path.Transform(SKMatrix.MakeTranslation(-Shape.Bounds.Left, -Shape.Bounds.Top));
                // Clip the canvas to the actual bubble before drawing the image
                maskCanvas.ClipPath(path, SKClipOperation.Intersect, false);
                maskCanvas.DrawBitmap(Image, new SKRect(xPos, yPos, xPos + scaledWidth, yPos + scaledHeight), imagePaint);


                // Draw the image onto the canvas at the bubble's bounds
                canvas.DrawBitmap(imageCut, Shape.Bounds.Left, Shape.Bounds.Top);
            }
            #endregion

            #region Border
            if (_border.StrokeWidth > 0)
            {
                canvas.DrawPath(Shape.Path, _border);
            }
            #endregion

            #region Text
            Text.DrawText(canvas, Shape.Path);
            #endregion
        }
        #endregion

        #region Save Object
        /// <inheritdoc/>
        public void ReadObject(BinaryReader reader)
        {
            _id = new Guid(reader.ReadBytes(16));
            Shape = ShapeManager.Instance.GetShape(reader.ReadString());

            Shape.SetBounds(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

            Text = new RichTextView();
            Text.ReadObject(reader);
            // Read the image as a byte array and convert it to an SKBitmap
            if (reader.ReadBoolean())
            {
                Image = SKBitmap.Decode(reader.ReadBytes(reader.ReadInt32()));
            }
            // Read the colors as bytes and create new SKColor objects
            FillColor = new SKColor(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());

            FillStyle = (FillStyle)reader.ReadInt32();

            BorderColor = new SKColor(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());

            // Thickness is read before the style so that the dash effect is built from the loaded
            // width.
            BorderThickness = reader.ReadSingle();

            BorderStyle = (BorderStyle)reader.ReadInt32();

            Console.WriteLine(_id.GetHashCode());
        }
        /// <inheritdoc/>
        public void SaveObject(BinaryWriter writer, int? version = null)
        {
            // Write the guid as a byte array
            writer.Write(ID.ToByteArray());
            // Write the shape name
            writer.Write(Shape.Name);
            // Write the bounds as floats
            writer.Write(Shape.Bounds.Left);
            writer.Write(Shape.Bounds.Top);
            writer.Write(Shape.Bounds.Width);
            writer.Write(Shape.Bounds.Height);
            writer.Write(Shape.Angle);

            Text.SaveObject(writer, version);

            // Write the image as a byte array or indicate that it's null
            bool HasImage = Image != null;
            writer.Write(HasImage);
            if (HasImage)
            {
                using var pixels = SKImage.FromPixels(Image.PeekPixels());
                // SkiaSharp's parameterless Encode produces PNG.
                using var PngEncoded = pixels.Encode();
                writer.Write(PngEncoded.ToArray().Length);
                writer.Write(PngEncoded.ToArray());
            }


            // Write the colors as bytes
            writer.Write(FillColor.Red);
            writer.Write(FillColor.Green);
            writer.Write(FillColor.Blue);

            // Write the fill style as an int
            writer.Write((int)FillStyle);

            // Write the border color as bytes
            writer.Write(BorderColor.Red);
            writer.Write(BorderColor.Green);
            writer.Write(BorderColor.Blue);
            writer.Write(BorderThickness);
            // Write the border style as an int
            writer.Write((int)BorderStyle);
        }
        #endregion

        /// <summary>
        /// A clone gets a fresh ID, so it never Equals the original and hashes differently.
        /// </summary>
        public object Clone()
        {
            Bubble bubble = this.CreateClone();
            bubble._id = Guid.NewGuid();
            return bubble;
        }
        /// <summary>
        /// Equality and hashing use only the ID, so two bubbles that look identical are still
        /// different unless they share an ID.
        /// </summary>
        override public int GetHashCode()
        {
            return _id.GetHashCode();
        }
        override public bool Equals(object obj)
        {
            return obj != null && obj is Bubble && (obj as Bubble).ID == (this.ID);
        }
    }
}
