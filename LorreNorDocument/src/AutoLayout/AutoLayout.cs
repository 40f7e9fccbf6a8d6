using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace LorreNor.Document.AutoLayout
{
    /// <summary>
    /// Arranges the bubbles of a document. The connections are walked from the first bubble of
    /// each connected group, so every group becomes a tree; a subclass places the bubbles of one
    /// tree, and the groups are then set side by side from the map's top-left corner.
    /// </summary>
    public abstract class AutoLayout
    {
        /// <summary>
        /// The horizontal space between two connected groups.
        /// </summary>
        private const float GROUP_SPACING = 100;

        protected readonly Document _document;

        protected AutoLayout(Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Returns the new top-left of every bubble; the document itself is not changed.
        /// </summary>
        public Dictionary<Bubble, SKPoint> Run()
        {
            var locations = new Dictionary<Bubble, SKPoint>();
            if (_document.Bubbles.Count == 0)
                return locations;

            float left = _document.Bubbles.Min(b => b.GetBounds().Left);
            float top = _document.Bubbles.Min(b => b.GetBounds().Top);
            foreach (var root in Walk())
            {
                Dictionary<Bubble, SKPoint> centres = PlaceTree(root);
                float minX = centres.Min(c => c.Value.X - c.Key.GetBounds().Width / 2);
                float minY = centres.Min(c => c.Value.Y - c.Key.GetBounds().Height / 2);
                float maxX = centres.Max(c => c.Value.X + c.Key.GetBounds().Width / 2);
                foreach (var centre in centres)
                {
                    SKRect bounds = centre.Key.GetBounds();
                    locations[centre.Key] = new SKPoint(
                        left + centre.Value.X - bounds.Width / 2 - minX,
                        top + centre.Value.Y - bounds.Height / 2 - minY);
                }
                left += maxX - minX + GROUP_SPACING;
            }
            return locations;
        }

        /// <summary>
        /// Returns the centre of every bubble of the tree, anywhere on the plane.
        /// </summary>
        protected abstract Dictionary<Bubble, SKPoint> PlaceTree(Node root);

        /// <summary>
        /// A bubble and the bubbles first reached through it.
        /// </summary>
        protected class Node
        {
            public Bubble Bubble;
            public List<Node> Children = new List<Node>();

            public float Width => Bubble.GetBounds().Width;
        }

        /// <summary>
        /// Breadth first over the connections, in either direction, so each bubble sits at its
        /// shortest distance from its group's first bubble. Returns one root per group.
        /// </summary>
        private List<Node> Walk()
        {
            var roots = new List<Node>();
            var visited = new HashSet<Bubble>();
            foreach (Bubble first in _document.Bubbles)
            {
                if (!visited.Add(first))
                    continue;
                var root = new Node { Bubble = first };
                var queue = new Queue<Node>();
                queue.Enqueue(root);
                while (queue.Count > 0)
                {
                    Node node = queue.Dequeue();
                    foreach (Connection connection in _document.GetConnectionsToBubble(node.Bubble))
                    {
                        Bubble other = connection.Bubble1 == node.Bubble ? connection.Bubble2 : connection.Bubble1;
                        if (visited.Add(other))
                        {
                            var child = new Node { Bubble = other };
                            node.Children.Add(child);
                            queue.Enqueue(child);
                        }
                    }
                }
                roots.Add(root);
            }
            return roots;
        }
    }
}
