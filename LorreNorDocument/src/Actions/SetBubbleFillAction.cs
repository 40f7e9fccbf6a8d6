/*
 * Sets a bubble's fill color and fill style as one undoable step. The previous pair is read from
 * the bubble in the constructor and written back by Unexecute.
 */
using SkiaSharp;

namespace LorreNor.Document.Actions {
    class SetBubbleFillAction : IAction {
        SKColor _fillColor;
        FillStyle _fillStyle;

        SKColor _oldFillColor;
        FillStyle _oldFillStyle;

        Bubble _bubble;

        public SetBubbleFillAction(Bubble bubble, SKColor fillColor, FillStyle fillStyle) {
            _fillColor = fillColor;
            _fillStyle = fillStyle;

            // Captured before any change, so undo returns to the state the bubble had when the
            // action was built.
            _oldFillColor = bubble.FillColor;
            _oldFillStyle = bubble.FillStyle;

            _bubble = bubble;
        }

        public void Execute() {
            _bubble.FillColor = _fillColor;
            _bubble.FillStyle = _fillStyle;
        }

        public void Unexecute() {
            _bubble.FillColor = _oldFillColor;
            _bubble.FillStyle = _oldFillStyle;
        }
    }
}
