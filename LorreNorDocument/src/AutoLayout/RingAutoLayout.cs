using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace LorreNor.Document.AutoLayout
{
    /// <summary>
    /// The first bubble of a group in the middle and each further level on a ring around it. A
    /// ring is wide enough that neighbours on it, and the rings either side, stay at least the
    /// spacing apart beyond the largest bubble's diagonal.
    /// </summary>
    public abstract class RingAutoLayout : AutoLayout
    {
        private readonly float _spacing;

        protected RingAutoLayout(Document document, float spacing) : base(document)
        {
            _spacing = spacing;
        }

        protected override Dictionary<Bubble, SKPoint> PlaceTree(Node root)
        {
            // Two bubbles whose centres are a diagonal apart cannot overlap.
            float step = _document.Bubbles.Max(b => (float)Math.Sqrt(b.GetBounds().Width * b.GetBounds().Width + b.GetBounds().Height * b.GetBounds().Height)) + _spacing;
            var centres = new Dictionary<Bubble, SKPoint> { [root.Bubble] = new SKPoint(0, 0) };

            float radius = 0;
            // A level lists its parents' children in order, so children stay near their parent.
            List<Node> level = root.Children;
            while (level.Count > 0)
            {
                // The chord between neighbours, 2r sin(pi/n), must be at least one step.
                radius = Math.Max(radius + step, level.Count < 2 ? 0 : step / (2 * (float)Math.Sin(Math.PI / level.Count)));
                for (int i = 0; i < level.Count; i++)
                {
                    double angle = 2 * Math.PI * i / level.Count;
                    centres[level[i].Bubble] = new SKPoint(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
                }
                level = level.SelectMany(node => node.Children).ToList();
            }
            return centres;
        }
    }

    /// <summary>
    /// Rings close together.
    /// </summary>
    public class CondensedAutoLayout : RingAutoLayout
    {
        public CondensedAutoLayout(Document document) : base(document, 20)
        {
        }
    }

    /// <summary>
    /// Rings far apart.
    /// </summary>
    public class SpaciousAutoLayout : RingAutoLayout
    {
        public SpaciousAutoLayout(Document document) : base(document, 150)
        {
        }
    }
}
