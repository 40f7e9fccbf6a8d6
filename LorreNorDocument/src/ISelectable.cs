/*
 * Contract for selectable items, which give their bounds as a rectangle and their selection
 * outline as a path.
 */
using SkiaSharp;

namespace LorreNor.Document {
    public interface ISelectable {
        SKRect GetBounds();
        SKPath GetSelectionBounds();
    }
}
