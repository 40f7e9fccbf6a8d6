/*
 * Replaces a bubble's shape object with another. The new shape first receives the old shape's
 * bounds and angle, so the bubble keeps its place and size. Unexecute puts the old shape object
 * back.
 */
using SkiaSharp;

namespace LorreNor.Document.Actions {
    class SetBubbleShapeAction : IAction {
        private Bubble _bubble;

        private Shapes.Shape _oldShape;
        private Shapes.Shape _newShape;

        public SetBubbleShapeAction(Bubble bubble, Shapes.Shape newShape) {
            _bubble = bubble;
            _oldShape = bubble.Shape;
            _newShape = newShape;

            _newShape.SetBounds(_oldShape.Bounds.Left, _oldShape.Bounds.Top, _oldShape.Bounds.Width, _oldShape.Bounds.Height, _oldShape.Angle);
        }

        public void Execute() {
            _bubble.Shape = _newShape;
        }

        public void Unexecute() {
            _bubble.Shape = _oldShape;
        }
    }
}
