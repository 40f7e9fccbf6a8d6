/*
 * Moves a bubble to an absolute position through SetLocation. It records the top-left corner of
 * the shape's bounds at construction, so Unexecute returns the bubble there.
 */
namespace LorreNor.Document.Actions {
    class SetBubbleLocationAction : IAction {

        private float _oldX;
        private float _oldY;
        private float _x;
        private float _y;
        private Bubble _bubble;

        public SetBubbleLocationAction(Bubble bubble, float x, float y) {
            _oldX = bubble.Shape.Bounds.Left;
            _oldY = bubble.Shape.Bounds.Top;
            _x = x;
            _y = y;
            _bubble = bubble;
        }

        public void Execute() {
            _bubble.SetLocation(_x, _y);
        }

        public void Unexecute() {
            _bubble.SetLocation(_oldX, _oldY);
        }
    }
}
