/*
 * Changes a bubble's border color, thickness and style together. The constructor records the three
 * previous values so that Unexecute restores all of them.
 */
using SkiaSharp;

namespace LorreNor.Document.Actions {
    class SetBubbleBorderAction : IAction {
        Bubble _bubble;

        SKColor _color;
        float _thickness;
        BorderStyle _style;
        
        SKColor _oldColor;
        float _oldThickness;
        BorderStyle _oldStyle;

        /// <summary>
        /// The old values are read here, not in Execute, so the action must be built before the
        /// bubble's border changes; if it is built afterwards, undo restores the new values.
        /// </summary>
        public SetBubbleBorderAction(Bubble bubble, SKColor color, float thickness, BorderStyle style) {
            _bubble = bubble;
            _color = color;
            _thickness = thickness;
            _style = style;
            
            _oldColor = bubble.BorderColor;
            _oldThickness = bubble.BorderThickness;
            _oldStyle = bubble.BorderStyle;
        }

        public void Execute() {
            _bubble.BorderColor = _color;
            _bubble.BorderThickness = _thickness;
            _bubble.BorderStyle = _style;
        }

        public void Unexecute() {
            _bubble.BorderColor = _oldColor;
            _bubble.BorderThickness = _oldThickness;
            _bubble.BorderStyle = _oldStyle;
        }
    }
}
