/*
 * Holds a diagram of bubbles and the connections between them, along with a background paint and
 * page guides, and draws and serializes it. Drawing clears to the fill colour, then paints the
 * guides, the connections and the bubbles in that order, so bubbles cover the lines that meet
 * them. ReadObject consumes fields in exactly the order SaveObject writes them: fill, guides,
 * bubble count and bubbles, then connection count and connections. Bounds come from the guides'
 * page size when guides are on, and from the bubbles' outlines otherwise.
 */
using LorreNor.Common;
using LorreNor.Shapes;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LorreNor.Document
{
    public class Document : ISavable, IDrawable
    {
        /// <summary>
        /// Starts with empty bubble and connection lists, a white fill, the name "New Document" and
        /// default guides.
        /// </summary>
        public Document()
        {
            Connections = new List<Connection>();
            Bubbles = new List<Bubble>();
            Fill = new SKPaintSavable { Color = SKColors.White };
            Name = "New Document";
            Guides = new DocumentGuide();
        }

        public string Name { get; set; }

        public SKPaintSavable Fill { get; set; }
        public DocumentGuide Guides { get; set; }

        public SKRect Bounds
        {
            get
            {
                // With guides on, the page always starts at the origin, whatever lies outside it.
                if (Guides.UseGuides)
                {
                    return new SKRect(0, 0, Guides.Width, Guides.Height);
                }

                // Without guides, each bubble's shape box is grown by its border thickness. For
                // example, a shape whose left edge is at x=10 with a border of 2 gives a left
                // bound of 8. At least one bubble is needed, since Enumerable.Min and Max throw on
                // an empty sequence.
                return new SKRect(
                    Bubbles.Min(bubble => bubble.Shape.Bounds.Left - bubble.BorderThickness),
                    Bubbles.Min(bubble => bubble.Shape.Bounds.Top - bubble.BorderThickness),
                    Bubbles.Max(bubble => bubble.Shape.Bounds.Right + bubble.BorderThickness),
                    Bubbles.Max(bubble => bubble.Shape.Bounds.Bottom + bubble.BorderThickness)
                );
            }
        }

        public List<Bubble> Bubbles { get; set; }

        /// <summary>
        /// The id must exist, because First throws when no bubble matches.
        /// </summary>
        public Bubble GetBubbleByID(Guid id) => Bubbles.Where(b => b.ID == id).First();

        public List<Connection> Connections { get; set; }

        public IEnumerable<Connection> GetConnectionsToBubble(Bubble bubble)
            => Connections.Where(c => c.Bubble1 == bubble || c.Bubble2 == bubble);

        /// <summary>
        /// Matches the pair in either direction and returns null when the two bubbles aren't
        /// joined.
        /// </summary>
        public Connection FindConnection(Bubble bubble1, Bubble bubble2)
            => Connections.Where(c => (c.Bubble1 == bubble1 && c.Bubble2 == bubble2) ||
                    (c.Bubble2 == bubble1 && c.Bubble1 == bubble2)).FirstOrDefault();

        public void Draw(SKCanvas canvas)
        {

            canvas.Clear(Fill.Color);

            Guides.Draw(canvas);

            foreach (Connection connection in Connections)
            {
                connection.Draw(canvas);
            }

            foreach (Bubble bubble in Bubbles)
            {
                bubble.Draw(canvas);
            }
        }

        /// <summary>
        /// Reading replaces the fill and guides with new objects and clears both lists, so nothing
        /// from the previous content survives.
        /// </summary>
        public void ReadObject(BinaryReader reader)
        {
            Fill = new SKPaintSavable();
            Fill.ReadObject(reader);

            Guides = new DocumentGuide();
            Guides.ReadObject(reader);
            Bubbles.Clear();
            int numBubbles = reader.ReadInt32();
			for ( int i = 0; i < numBubbles; i++)
            {
                Bubble b = new Bubble();
                b.ReadObject(reader);
                Bubbles.Add(b);
            }
            Connections.Clear();
            int numConnections = reader.ReadInt32();
            for (int i = 0; i < numConnections; i++)
            {
                // Bubbles are read first, so the list handed to each Connection already holds
                // every bubble of the file.
                Connection c = new Connection(Bubbles);
                c.ReadObject(reader);
                Connections.Add(c);
            }
        }

        /// <summary>
        /// The version argument is only passed down to each part. ReadObject takes none, so the
        /// parts must be written in the order it reads them.
        /// </summary>
        public void SaveObject(BinaryWriter writer, int? version)
        {
            Fill.SaveObject(writer, version);
            Guides.SaveObject(writer, version);
            writer.Write(Bubbles.Count);
            foreach (Bubble bubble in Bubbles)
            {
                bubble.SaveObject(writer, version);
            }
            writer.Write(Connections.Count);
            foreach (Connection connection in Connections)
            {
                connection.SaveObject(writer, version);
            }
        }
    }
}
