/*
 * Moves selections between the canvas and the system clipboard. Copy writes bubbles and the
 * connections between them into a memory stream under the custom "lorrenorobject" format: two
 * Int32 counts, then every bubble record, then every connection record. Paste reads that layout
 * back in the same order, gives the new bubbles fresh IDs and places the group at the mouse.
 * Without that format, Paste turns clipboard text or an image into a new bubble. GetMousePosition
 * supplies the drop point only when the pointer rests over the canvas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using LorreNor.Document;
using SkiaSharp;
using WpfPoint = System.Windows.Point;
using LorreNor.Common;
using LorreNor.Shapes;

namespace LorreNor.Desktop
{
    /// <summary>
    /// Clipboard backed by the system clipboard, using a private "lorrenorobject" format for
    /// bubbles and connections and falling back to plain text and images.
    /// </summary>
    public class WindowsClipboard : IClipboard
    {
        private Canvas _canvas;

        public WindowsClipboard(Canvas canvas)
        {
            _canvas = canvas;
        }

        /// <summary>
        /// True when plain text, an image or the custom format is present; Paste checks the custom
        /// format before the other two.
        /// </summary>
        public bool CanPaste()
        {
            if (Clipboard.ContainsText() || Clipboard.ContainsImage())
            {
                return true;
            }

            DataObject dataObject = Clipboard.GetDataObject() as DataObject;

            if (dataObject != null && dataObject.GetDataPresent("lorrenorobject"))
            {
                return true;
            }

            return false;
        }

        public void Copy(IEnumerable<ISelectable> selection)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            // The bubble count comes first because Paste reads all bubbles before any connection,
            // and builds each connection with the set of bubbles already read.
            writer.Write(selection.Count(item => item is Bubble));
            // Counts only connections with both ends selected, since Paste can join a connection
            // only to copied bubbles; the write loop below filters alike so the count and records
            // agree.
            writer.Write(selection.Count(item => item is Connection && (selection.Contains((item as Connection).Bubble1) && selection.Contains((item as Connection).Bubble2))));

            foreach (var item in selection.Where(item => item is Bubble))
            {
                (item as Bubble).SaveObject(writer);
            }

            foreach (var item in selection.Where(item => item is Connection))
            {
                if (selection.Contains((item as Connection).Bubble1) && selection.Contains((item as Connection).Bubble2))
                {
                    (item as Connection).SaveObject(writer);
                }
            }

            DataObject dataObject = new DataObject();

            // autoConvert is false, so the stream is not offered in other formats.
            dataObject.SetData("lorrenorobject", stream, false);

            // Passing true leaves the data on the clipboard after the application exits.
            Clipboard.SetDataObject(dataObject, true);
        }

        public ISet<ISelectable> Paste(DocumentController documentController)
        {
            WpfPoint? pos = GetMousePosition();

            DataObject dataObject = Clipboard.GetDataObject() as DataObject;

            if (dataObject != null && dataObject.GetDataPresent("lorrenorobject"))
            {
                // The two counts at the start of the stream fix how many bubble and connection
                // records follow.
                BinaryReader reader = new BinaryReader(dataObject.GetData("lorrenorobject") as MemoryStream);

                int bubbleCount = reader.ReadInt32();
                int connectionCount = reader.ReadInt32();
                HashSet<Bubble> bubbles = new HashSet<Bubble>();
                HashSet<ISelectable> items = new HashSet<ISelectable>();

                for (int i = 0; i < bubbleCount; i++)
                {
                    Bubble bubble = new Bubble();
                    bubble.ReadObject(reader);

                    bubbles.Add(bubble);
                }

                for (int i = 0; i < connectionCount; i++)
                {
                    // Each connection is given the set of bubbles read above, so bubbles must
                    // precede connections in the stream.
                    Connection connection = new Connection(bubbles);
                    connection.ReadObject(reader);

                    items.Add(connection);
                }

                // IDs are reset only after every connection has been read against the bubble set.
                bubbles.ForEach(bubble => { bubble.ResetID(); });
                items.UnionWith(bubbles);

                if (pos != null && bubbles.Count > 0)
                {
                    // Moves the group so its top-left bound lands at the mouse while keeping the
                    // spacing: with bubbles at left 100 and 150 and the mouse at x 40, minX is 100
                    // and the new lefts are 40 and 90.
                    float minX = bubbles.Min(b => b.GetBounds().Left);
                    float minY = bubbles.Min(b => b.GetBounds().Top);

                    bubbles.ForEach(b => { b.SetLocation((float)pos.Value.X - minX + b.GetBounds().Left, (float)pos.Value.Y - minY + b.GetBounds().Top); });
                }

                return items;
            }

            if (Clipboard.ContainsText())
            {
                // Clears the default bubble's text and replaces it with the clipboard text in
                // black, antialiased, size-14 paint.
                Bubble bubble = documentController.FreshDefaultBubble;
                bubble.Text.RemoveCharRange(0, bubble.Text.TextLength);
                bubble.Text.AppendText(Clipboard.GetText(), new SKPaintSavable() { Color = SKColors.Black, IsAntialias = true, TextSize = 14 });

                if (pos != null)
                {
                    bubble.SetLocation((float)pos.Value.X, (float)pos.Value.Y);
                }

                return new HashSet<ISelectable>() { bubble };
            }

            if (Clipboard.ContainsImage())
            {
                Bubble bubble = documentController.FreshDefaultBubble;
                float oldLeft = bubble.GetBounds().Left;
                float oldTop = bubble.GetBounds().Top;
                // Turns the fresh bubble into a borderless rectangle with a solid white fill that
                // holds the image.
                bubble.Shape = ShapeManager.Instance.GetShape("Rectangle");
                bubble.BorderThickness = 0;
                bubble.FillColor = SKColors.White;
                bubble.FillStyle = FillStyle.Solid;
                bubble.Text.RemoveCharRange(0, bubble.Text.TextLength);

                // The WPF clipboard image is encoded to PNG in memory so SkiaSharp can decode it
                // into an SKBitmap.
                PngBitmapEncoder encoder = new PngBitmapEncoder();

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    encoder.Frames.Add(BitmapFrame.Create(Clipboard.GetImage()));
                    encoder.Save(memoryStream);
                    memoryStream.Position = 0;

                    bubble.Image = SKBitmap.Decode(memoryStream);
                    // Sizes the shape to the image's pixel width and height while keeping the
                    // default bubble's top-left corner.
                    bubble.Shape.SetBounds(oldLeft, oldTop, bubble.Image.Width, bubble.Image.Height, 0);

                    memoryStream.Close();
                }

                if (pos != null)
                {
                    bubble.SetLocation((float)pos.Value.X, (float)pos.Value.Y);
                }

                return new HashSet<ISelectable>() { bubble };
            }

            // Nothing usable on the clipboard yields an empty set rather than null.
            return new HashSet<ISelectable>();
        }

        private System.Windows.Point? GetMousePosition()
        {
            // Only a pointer directly over the canvas with both coordinates above zero counts;
            // otherwise null leaves pasted items at their own positions.
            if (Mouse.DirectlyOver == _canvas)
            {
                System.Windows.Point position = Mouse.GetPosition(_canvas);

                if (position.X > 0 && position.Y > 0)
                {
                    return position;
                }
            }

            return null;
        }
    }
}
