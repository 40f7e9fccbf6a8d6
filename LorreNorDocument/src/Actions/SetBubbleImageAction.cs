/*
 * Swaps a bubble's image for a new bitmap and keeps a reference to the image it held at
 * construction, so Unexecute can put that image back.
 */
using SkiaSharp;

namespace LorreNor.Document.Actions {
    class SetBubbleImageAction : IAction {

        private Bubble _bubble;

        private SKBitmap _oldImage;
        private SKBitmap _newImage;

        public SetBubbleImageAction(Bubble bubble, SKBitmap newImage) {
            _bubble = bubble;
            _newImage = newImage;
            _oldImage = bubble.Image;
        }

        public void Execute() {
            _bubble.Image = _newImage;
        }

        public void Unexecute() {
            _bubble.Image = _oldImage;
        }
    }
}
