using System.Linq;
using LorreNor.Document;
using SkiaSharp;

namespace LorreNor.Desktop
{
    /// <summary>
    /// Links a bubble to the next bubble clicked, drawing a line from it to the pointer meanwhile.
    /// </summary>
    class ConnectionMaker
    {
        private static SKPaint LINK_PAINT = new SKPaint()
        {
            Color = SKColors.DarkGray,
            StrokeWidth = 2,
            IsStroke = true,
            IsAntialias = true,
            PathEffect = SKPathEffect.CreateDash(new float[] { 6, 4 }, 0)
        };

        private Canvas _canvas;
        /// <summary>
        /// The bubble the link starts at; null when no link is being made.
        /// </summary>
        private Bubble _from;
        private SKPoint _pointer;
        /// <summary>
        /// Set when the mouse down that ended a link was handled here, so its mouse up is too.
        /// </summary>
        private bool _handledMouseDown;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="canvas">canvas this is drawn to</param>
        public ConnectionMaker(Canvas canvas)
        {
            _canvas = canvas;
        }

        /// <summary>
        /// Starts a link from the given bubble.
        /// </summary>
        public void Enable(Bubble bubble)
        {
            _from = bubble;
            _pointer = new SKPoint(bubble.GetBounds().MidX, bubble.GetBounds().MidY);
            _canvas.InvalidateVisual();
        }

        /// <summary>
        /// A click on another bubble links the two; a click anywhere else cancels.
        /// </summary>
        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseDown(float mouseX, float mouseY)
        {
            if (_from == null)
            {
                return false;
            }

            Bubble target = _canvas.DocumentController.GetDocument().Bubbles
                .LastOrDefault(bubble => bubble != _from && bubble.GetSelectionBounds().Contains(mouseX, mouseY));
            if (target != null)
            {
                _canvas.DocumentController.AddConnection(_from, target);
            }
            _from = null;
            _handledMouseDown = true;
            return true;
        }

        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseMove(float mouseX, float mouseY)
        {
            if (_from == null)
            {
                return false;
            }
            _pointer = new SKPoint(mouseX, mouseY);
            return true;
        }

        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseUp(float mouseX, float mouseY)
        {
            bool handled = _handledMouseDown;
            _handledMouseDown = false;
            return handled;
        }

        /// <summary>
        /// Draws the pending link from its bubble's centre to the pointer.
        /// </summary>
        public void Draw(SKCanvas canvas)
        {
            if (_from == null)
            {
                return;
            }
            // Dividing by scale keeps the line the same width on screen at any zoom.
            LINK_PAINT.StrokeWidth = 2 / _canvas.Scale;
            canvas.DrawLine(_from.GetBounds().MidX, _from.GetBounds().MidY, _pointer.X, _pointer.Y, LINK_PAINT);
        }
    }
}
