using System;
using System.IO;
using LorreNor.Common;
using LorreNor.Shapes;
using SkiaSharp;

namespace LorreNor.Document.Saving
{
    /// <summary>
    /// Reads the older V3 files of the Java version, which are written big endian as Java's
    /// DataOutputStream writes them. Opening is all it does: a document opened from V3 is saved in
    /// the current format. The layout:
    /// <code>
    /// Int32  1                          the format marker
    /// Color  background                 three Int32s: red, green, blue
    /// Int32  bubble count, then for each bubble:
    ///   String shape name               UInt16 byte length, then modified UTF-8
    ///   String text
    ///   Float  x, y, width, height
    ///   Color  fill
    ///   Color  border
    ///   Float  border thickness
    /// Int32  connection count, then for each connection:
    ///   Int32  index of the first bubble, Int32 index of the second
    ///   Color  line
    ///   Float  thickness
    ///   String text
    /// </code>
    /// </summary>
    public class JalbeTraSaveFormat_3 : JalbeTraSaveFormat
    {
        private const int FORMAT_MARKER = 1;

        public JalbeTraSaveFormat_3(string file) : base(null, file)
        {
        }

        public override int Version => 3;

        public override void SaveSync()
        {
            throw new NotSupportedException("V3 files are opened only; the document is saved in the current format.");
        }

        protected override void OpenSync(OpenCompleteEventArgs result)
        {
            using (var reader = new JavaBinaryReader(File.OpenRead(_file)))
            {
                if (reader.ReadInt32() != FORMAT_MARKER)
                {
                    result.Error = "The file is not a JalbeTra V3 document.";
                    return;
                }
                result.Version = Version;

                var document = new Document();
                document.Fill.Color = reader.ReadColor();

                int numBubbles = reader.ReadInt32();
                for (int i = 0; i < numBubbles; i++)
                {
                    var bubble = new Bubble();
                    bubble.Shape = ShapeManager.Instance.GetShape(reader.ReadString());
                    string text = reader.ReadString();
                    bubble.Text = new RichTextView { TextAlignment = TextAlignment.CENTER };
                    bubble.Text.AppendText(text, new SKPaintSavable { Color = SKColors.Black, TextSize = 18 });
                    bubble.Shape.SetBounds(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), 0);
                    bubble.FillColor = reader.ReadColor();
                    bubble.BorderColor = reader.ReadColor();
                    bubble.BorderThickness = reader.ReadSingle();
                    // The dash sizes of the border style follow the thickness it is assigned after.
                    bubble.BorderStyle = bubble.BorderStyle;
                    document.Bubbles.Add(bubble);
                }

                int numConnections = reader.ReadInt32();
                for (int i = 0; i < numConnections; i++)
                {
                    var connection = new Connection(document.Bubbles[reader.ReadInt32()], document.Bubbles[reader.ReadInt32()]);
                    connection.LineColor = reader.ReadColor();
                    connection.LineThickness = reader.ReadSingle();
                    connection.Text = reader.ReadString();
                    document.Connections.Add(connection);
                }

                result.Document = document;
                result.Success = true;
            }
        }
    }
}
