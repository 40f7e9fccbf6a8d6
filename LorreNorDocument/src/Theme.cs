/*
 * Holds a named set of bubble, connection and background styles. A theme can be turned into
 * actions on a document or a selection, previewed as a small cached icon, and written to or read
 * from a binary .theme file. SaveObject and ReadObject share one fixed field order, so a field
 * added to one must go into the other at the same place. Themes come from the constructor's
 * defaults, from a file or folder, or from a document's current default bubble and connection.
 */
using LorreNor.Common;
using LorreNor.Document.Actions;
using LorreNor.Shapes;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LorreNor.Document
{
    public class Theme : ISavable
    {
        // Bubble styles
        public SKColor BubbleFillColor { get; set; }
        public FillStyle BubbleFillStyle { get; set; }
        public SKColor BubbleBorderColor { get; set; }
        public BorderStyle BubbleBorderStyle { get; set; }
        public float BubbleBorderThickness { get; set; }

        // Connection styles
        public IConnectionStyle ConnectionStyle { get; set; }
        public SKColor ConnectionColor { get; set; }
        public float ConnectionThickness { get; set; }

        // Document style
        public SKColor Background { get; set; }

        private SKImage _icon;

        public Theme()
        {
            Name = "Default Theme";
            BubbleFillColor = new SKColor(130, 213, 255);
            BubbleFillStyle = FillStyle.RadialGradientLight;
            BubbleBorderColor = new SKColor(47, 138, 191);
            BubbleBorderStyle = BorderStyle.Solid;
            BubbleBorderThickness = 6.0f;

            ConnectionStyle = new SmoothConnectionStyle();
            ConnectionColor = SKColors.DarkBlue;
            ConnectionThickness = 6.0f;

            Background = SKColors.White;
        }

        public string Name { get; set; }

        public IAction ApplyTheme(Document document)
        {
            // The background change and the per-item changes go into one compound action, with
            // bubbles and connections treated as one selection.
            return new CompoundAction(
                new SetDocumentBackgroundColorAction(document, Background),
                ApplyTheme(document.Bubbles.Concat<ISelectable>(document.Connections))
            );
        }

        public IAction ApplyTheme(IEnumerable<ISelectable> selection)
        {
            List<IAction> actions = new List<IAction>();
            selection.ForEach(item =>
            {
                // Items that are neither bubbles nor connections add no action.
                if(item is Bubble)
                {
                    actions.Add(new SetBubbleFillAction(item as Bubble, BubbleFillColor, BubbleFillStyle));
                    actions.Add(new SetBubbleBorderAction(item as Bubble, BubbleBorderColor, BubbleBorderThickness, BubbleBorderStyle));
                }
                else if(item is Connection)
                {
                    // Each connection gets its own clone of the style, so connections do not share
                    // the theme's instance or each other's.
                    actions.Add(new SetConnectionStyleAction(item as Connection, (ConnectionStyle.Clone() as IConnectionStyle), ConnectionColor, ConnectionThickness));
                }
            });

            return new CompoundAction(actions.ToArray());
        }

        public SKImage Icon
        {
            get
            {
                // The icon is built on first use and then kept; nothing in this class clears it,
                // so bubble properties changed afterwards do not show in it.
                if(_icon == null)
                {
                    SKBitmap b = new SKBitmap(20, 20);
                    SKCanvas canvas = new SKCanvas(b);
                    canvas.Clear(SKColors.Transparent);

                    SKPath bubble = new SKPath();
                    // A radius of 9 centred in the 20-pixel bitmap leaves a one-pixel margin. The
                    // fill bounds below use the same box, so the gradient spans the circle
                    // exactly.
                    bubble.AddCircle(10.0f, 10.0f, 9.0f);

                    SKPaint fill = new SKPaint() { IsAntialias = true };
                    BubbleFillStyle.ApplyFill(BubbleFillColor, new SKRect(1, 1, 19, 19), fill);

                    SKPaint border = new SKPaint() { IsAntialias = true };
                    border.Color = BubbleBorderColor;
                    border.IsStroke = true;
                    border.StrokeWidth = 2.0f;
                    BubbleBorderStyle.ApplyEffect(border);

                    // The fill is drawn first and the border after, so the stroke lies on top of
                    // the fill's edge.
                    canvas.DrawPath(bubble, fill);
                    canvas.DrawPath(bubble, border);

                    _icon = SKImage.FromBitmap(b);
                }
                return _icon;
            }
        }

        public void Save(string file)
        {
            using (var writer = new BinaryWriter(File.OpenWrite(file)))
            {
                SaveObject(writer, null);
            }
        }

        public void SaveObject(BinaryWriter writer, Int32? version)
        {
            // Layout: the name is a length-prefixed string, each color is three one-byte channels
            // without alpha, enums are 32-bit ints, and thicknesses are 32-bit floats.
            writer.Write(Name);
            writer.Write(BubbleFillColor.Red);
            writer.Write(BubbleFillColor.Green);
            writer.Write(BubbleFillColor.Blue);
            writer.Write((int)BubbleFillStyle);
            writer.Write(BubbleBorderColor.Red);
            writer.Write(BubbleBorderColor.Green);
            writer.Write(BubbleBorderColor.Blue);
            writer.Write((int)BubbleBorderStyle);
            writer.Write(BubbleBorderThickness);

            if (ConnectionStyle is StraightConnectionStyle)
            {
                // The literal is an int, so the tag takes four bytes, matching ReadInt32 in
                // ReadObject; only the straight and dashed tags are followed by an arrow flag.
                writer.Write(0x00);
                writer.Write(((StraightConnectionStyle) ConnectionStyle).HasArrow);
            }
            else if (ConnectionStyle is DashedConnectionStyle)
            {
                writer.Write(0x01);
                writer.Write(((DashedConnectionStyle) ConnectionStyle).HasArrow);
            }
            else if (ConnectionStyle is SmoothConnectionStyle)
            {
                writer.Write(0x02);
            }
            else if (ConnectionStyle is TrunkConnectionStyle)
            {
                writer.Write(0x03);
            }
            
            writer.Write(ConnectionColor.Red);
            writer.Write(ConnectionColor.Green);
            writer.Write(ConnectionColor.Blue);
            writer.Write(ConnectionThickness);

            writer.Write(Background.Red);
            writer.Write(Background.Green);
            writer.Write(Background.Blue);
        }

        public void ReadObject(BinaryReader reader)
        {
            Name = reader.ReadString();
            // C# evaluates arguments left to right, so red, green and blue are read in the order
            // they were written; alpha is not stored and comes back as 255.
            BubbleFillColor = new SKColor(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            BubbleFillStyle = (FillStyle)reader.ReadInt32();
            BubbleBorderColor = new SKColor(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            BubbleBorderStyle = (BorderStyle)reader.ReadInt32();
            BubbleBorderThickness = reader.ReadSingle();

            int connectionType = reader.ReadInt32();
            // A tag outside 0 to 3 reads no arrow flag and leaves ConnectionStyle as it was, which
            // after LoadFromFile is the constructor's smooth style.
            switch (connectionType)
            {
                case 0x00:
                    ConnectionStyle = new StraightConnectionStyle();
                    ((StraightConnectionStyle) ConnectionStyle).HasArrow = reader.ReadBoolean();
                    break;
                case 0x01:
                    ConnectionStyle = new DashedConnectionStyle();
                    ((DashedConnectionStyle) ConnectionStyle).HasArrow = reader.ReadBoolean();
                    break;
                case 0x02:
                    ConnectionStyle = new SmoothConnectionStyle();
                    break;
                case 0x03:
                    ConnectionStyle = new TrunkConnectionStyle();
                    break;
            }
            
            ConnectionColor = new SKColor(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            ConnectionThickness = reader.ReadSingle();

            Background = new SKColor(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
        }

        public static Theme LoadFromFile(string file)
        {
            // BinaryReader reads the little-endian layout that BinaryWriter wrote in Save; the
            // reader and its file are closed once the theme is returned.
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                Theme theme = new Theme();
                theme.ReadObject(reader);
                return theme;
            }
        }

        public static Theme FromDocument(string name, DocumentController document)
        {
            // Values come from the controller's fresh default bubble and connection, and the
            // background from the document's fill color. The connection style is cloned, so the
            // theme does not share it with the document.
            Bubble b = document.FreshDefaultBubble;
            Connection c = document.FreshDefaultConnection;
            return new Theme
            {
                Name = name,

                BubbleFillColor = b.FillColor,
                BubbleFillStyle = b.FillStyle,
                BubbleBorderColor = b.BorderColor,
                BubbleBorderStyle = b.BorderStyle,
                BubbleBorderThickness = b.BorderThickness,

                ConnectionStyle = c.ConnectionStyle.Clone() as IConnectionStyle,
                ConnectionColor = c.LineColor,
                ConnectionThickness = c.LineThickness,

                Background = document.GetDocument().Fill.Color
            };
        }

        public static List<Theme> LoadFromDirectory(string path)
        {
            List<Theme> themes = new List<Theme>();

            // Only files ending in .theme directly inside the folder are read, in the order
            // Directory.GetFiles returns them, which need not be sorted.
            var files = Directory.GetFiles(path, "*.theme", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                // An exception from any one file propagates out of the loop, so no list is
                // returned for the folder.
                var theme = LoadFromFile(file);
                themes.Add(theme);
            }
            return themes;
        }
    }
}
