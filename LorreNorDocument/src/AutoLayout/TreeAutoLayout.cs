using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace LorreNor.Document.AutoLayout
{
    /// <summary>
    /// Each level one row below the one before, and each bubble centred over the span its children
    /// take, so no two subtrees share a column.
    /// </summary>
    public class TreeAutoLayout : AutoLayout
    {
        private const float HORIZONTAL_SPACING = 40;
        private const float VERTICAL_SPACING = 80;

        public TreeAutoLayout(Document document) : base(document)
        {
        }

        protected override Dictionary<Bubble, SKPoint> PlaceTree(Node root)
        {
            // Every row is as high as the tallest bubble of the map.
            float rowHeight = _document.Bubbles.Max(b => b.GetBounds().Height) + VERTICAL_SPACING;
            var centres = new Dictionary<Bubble, SKPoint>();
            Place(root, 0, 0, rowHeight, centres);
            return centres;
        }

        /// <summary>
        /// Places the subtree in the span that starts at left, and returns the span's width.
        /// </summary>
        private float Place(Node node, float left, float y, float rowHeight, Dictionary<Bubble, SKPoint> centres)
        {
            float childrenWidth = 0;
            foreach (Node child in node.Children)
                childrenWidth += Place(child, left + childrenWidth, y + rowHeight, rowHeight, centres);

            float width = System.Math.Max(node.Width + HORIZONTAL_SPACING, childrenWidth);
            centres[node.Bubble] = new SKPoint(left + width / 2, y);
            return width;
        }
    }
}
