using System.Linq;
using System.Windows.Input;
using LorreNor.Document;
using WpfCursors = System.Windows.Input.Cursors;

namespace LorreNor.Desktop
{
    /// <summary>
    /// Selects the bubble or connection clicked, and drags the selected bubbles.
    /// </summary>
    class Dragging
    {
        private Canvas _canvas;
        private bool _isDragging;
        private float _mouseX;
        private float _mouseY;
        /// <summary>
        /// Running totals of the preview move, applied once as one step on mouse up.
        /// </summary>
        private float _dx;
        private float _dy;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="canvas">canvas this is dragging on</param>
        public Dragging(Canvas canvas)
        {
            _canvas = canvas;
        }

        /// <summary>
        /// Event handler for a mouse down event. A click on an item selects it, Ctrl adds it to
        /// the selection; a click on an item already selected keeps the selection, so it can all
        /// be dragged.
        /// </summary>
        /// <param name="mouseX">mouse's x position</param>
        /// <param name="mouseY">mouse's y position</param>
        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseDown(float mouseX, float mouseY)
        {
            _isDragging = false;
            // Bubbles are drawn after connections and later bubbles over earlier ones, so the
            // search runs backwards to find the item on top.
            ISelectable hit = _canvas.DocumentController.GetSelectables().Reverse()
                .FirstOrDefault(item => item.GetSelectionBounds().Contains(mouseX, mouseY));
            if (hit == null)
            {
                return false;
            }

            if (!_canvas.DocumentController.GetSelected().Contains(hit))
            {
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    _canvas.DocumentController.Deselect();
                }
                _canvas.DocumentController.SelectObject(hit);
            }

            _isDragging = hit is Bubble;
            _mouseX = mouseX;
            _mouseY = mouseY;
            _dx = 0;
            _dy = 0;
            return true;
        }

        /// <summary>
        /// Event handler for a mouse move event.
        /// </summary>
        /// <param name="mouseX">mouse's x position</param>
        /// <param name="mouseY">mouse's y position</param>
        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseMove(float mouseX, float mouseY)
        {
            if (!_isDragging)
            {
                return false;
            }

            float dx = mouseX - _mouseX;
            float dy = mouseY - _mouseY;
            _mouseX = mouseX;
            _mouseY = mouseY;
            _dx += dx;
            _dy += dy;
            _canvas.DocumentController.ApplyBubbleTransformation(dx, dy, 0, 0, 0, true);
            _canvas.Cursor = WpfCursors.SizeAll;
            return true;
        }

        /// <summary>
        /// Event handler for a mouse up event.
        /// </summary>
        /// <param name="mouseX">mouse's x position</param>
        /// <param name="mouseY">mouse's y position</param>
        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseUp(float mouseX, float mouseY)
        {
            bool moved = _isDragging && (_dx != 0 || _dy != 0);
            if (moved)
            {
                // Undoes the preview and then applies the same total once as a real change, as
                // the wireframe does for resizing.
                _canvas.DocumentController.ApplyBubbleTransformation(-_dx, -_dy, 0, 0, 0, true);
                _canvas.DocumentController.ApplyBubbleTransformation(_dx, _dy, 0, 0, 0, false);
            }

            _isDragging = false;
            return moved;
        }
    }
}
