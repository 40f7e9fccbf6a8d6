/*
 * Draws selection frames on the canvas and lets the user resize a bubble by dragging a handle on
 * its frame. PositionWireframe fills a nine-entry array of handle rectangles for one bubble;
 * drawing and hit-testing both read this array, so it holds the handles of whichever bubble was
 * positioned last. A drag runs in three calls: OnMouseDown picks the handle and narrows the
 * selection to its bubble, OnMouseMove applies each small step at once while summing them, and
 * OnMouseUp reverses those steps and applies their sum in one call with the last flag cleared.
 * Handle sizes and line widths are divided by the canvas scale so they stay constant on screen.
 */
using LorreNor.Document;
using SkiaSharp;
using WpfCursor = System.Windows.Input.Cursor;
using WpfCursors = System.Windows.Input.Cursors;
using System.Linq;

namespace LorreNor.Desktop
{
    /// <summary>
    /// Wireframe surrounding selected bubbles for transforming size and previews.
    /// </summary>
    class Wireframe
    {
        /*
         *  Width and height of each wireframe button.
         */
        const float WIREFRAME_BUTTON_SIZE = 8f;

        // painting variables
        private static SKPaint WIREFRAME_PAINT = new SKPaint()
        {
            Color = SKColors.DarkGray,
            StrokeWidth = 1,
            IsStroke = true,
            IsAntialias = true
        };
        /// <summary>
        /// Fill for the square handles; WIREFRAME_PAINT draws their outline on top.
        /// </summary>
        private static SKPaint WIREFRAME_BUTTON_PAINT = new SKPaint()
        {
            Color = SKColors.White,
            IsAntialias = true
        };
        /// <summary>
        /// Line and circle outline for connection frames; DrawConnectionWireframe resets its
        /// StrokeWidth to one screen pixel on each call.
        /// </summary>
        private static SKPaint WIREFRAME_CONNECTION_PAINT = new SKPaint()
        {
            Color = SKColors.Green,
            StrokeWidth = 1,
            IsStroke = true,
            IsAntialias = true
        };
        /// <summary>
        /// Fill of the circles drawn at each end of a connection frame.
        /// </summary>
        private static SKPaint WIREFRAME_CONNECTION_BUTTON_PAINT = new SKPaint()
        {
            Color = SKColors.LimeGreen,
            IsAntialias = true
        };

        /// <summary>
        /// Supplies the document controller, the scale and the cursor used throughout.
        /// </summary>
        private Canvas _canvas;
        /// <summary>
        /// Handle rectangles in document units, laid out as in PositionWireframe; only indexes 0 to
        /// 7 are drawn.
        /// </summary>
        private SKRect[] _wireframeButtons;
        /// <summary>
        /// Index of the handle being dragged, or -1 when no drag is under way.
        /// </summary>
        private int _selectedButton = -1;
        /// <summary>
        /// Mouse position at the last event, so each move is measured from the previous one.
        /// </summary>
        private float _mouseX;
        private float _mouseY;
        /// <summary>
        /// Running totals of position and size change during one drag; OnMouseUp undoes and
        /// reapplies them.
        /// </summary>
        private float _dx;
        private float _dy;
        private float _dw;
        private float _dh;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="canvas">canvas this is being drawn to</param>
        public Wireframe(Canvas canvas)
        {
            _canvas = canvas;

            // Nine slots: eight drawn handles plus one hidden above the top edge.
            _wireframeButtons = new SKRect[9];
        }

        /// <summary>
        /// Event handler for a mouse down event.
        /// </summary>
        /// <param name="mouseX">mouse's x position</param>
        /// <param name="mouseY">mouse's y position</param>
        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseDown(float mouseX, float mouseY)
        {
            // Cleared first so a press that misses every handle leaves no drag active.
            _selectedButton = -1;
            ISelectable selectedItem = null;

            foreach (var item in _canvas.DocumentController.GetSelected())
            {
                if (item is Bubble)
                {
                    // Handles are computed for each selected bubble in turn and tested from 0 to
                    // 8; the first hit wins and stops both loops.
                    PositionWireframe(item);

                    for (int i = 0; i < 9; i++)
                    {
                        if (_wireframeButtons[i].Contains(mouseX, mouseY))
                        {
                            _selectedButton = i;
                            selectedItem = item;
                            _mouseX = mouseX;
                            _mouseY = mouseY;
                            // Totals restart at zero so OnMouseUp reverses only this drag.
                            _dx = 0;
                            _dy = 0;
                            _dw = 0;
                            _dh = 0;
                            break;
                        }
                    }
                }

                if (_selectedButton != -1)
                {
                    break;
                }
            }

            if(_selectedButton != -1)
            {
                // Leaves only the grabbed bubble selected, since OnMouseMove transforms the
                // selection and reads its first item.
                _canvas.DocumentController.Deselect();
                _canvas.DocumentController.SelectObject(selectedItem);

                // True tells the caller the press was taken by a handle.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Event handler for a mouse move event.
        /// </summary>
        /// <param name="mouseX">mouse's x position</param>
        /// <param name="mouseY">mouse's y position</param>
        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseMove(float mouseX, float mouseY)
        {
            if (_selectedButton != -1)
            {
                // Movement since the previous event, not since the press.
                float dx = mouseX - _mouseX;
                float dy = mouseY - _mouseY;
                _mouseX = mouseX;
                _mouseY = mouseY;
                // Factors for this step: sx and sy scale the move of the left and top edges,
                // swidth and sheight scale the change in width and height. For handle 0 a step of
                // dx 5, dy 3 moves the bubble by 5 and 3 and shrinks it by 5 and 3, so the right
                // and bottom edges stay put.
                float sx = 0;
                float sy = 0;
                float swidth = 0;
                float sheight = 0;
                WpfCursor cursor = null;

                // Handle 8 has no case, so all factors stay 0 and the cursor stays null.
                switch (_selectedButton)
                {
                    case 0:
                        sx = 1;
                        sy = 1;
                        swidth = -1;
                        sheight = -1;
                        cursor = WpfCursors.SizeNWSE;
                        break;
                    case 1:
                        sx = 0;
                        sy = 1;
                        swidth = 0;
                        sheight = -1;
                        cursor = WpfCursors.SizeNS;
                        break;
                    case 2:
                        sx = 0;
                        sy = 1;
                        swidth = 1;
                        sheight = -1;
                        cursor = WpfCursors.SizeNESW;
                        break;
                    // The right middle handle only widens by dx, leaving the left edge fixed.
                    case 3:
                        sx = 0;
                        sy = 0;
                        swidth = 1;
                        sheight = 0;
                        cursor = WpfCursors.SizeWE;
                        break;
                    case 4:
                        sx = 0;
                        sy = 0;
                        swidth = 1;
                        sheight = 1;
                        cursor = WpfCursors.SizeNWSE;
                        break;
                    case 5:
                        sx = 0;
                        sy = 0;
                        swidth = 0;
                        sheight = 1;
                        cursor = WpfCursors.SizeNS;
                        break;
                    case 6:
                        sx = 1;
                        sy = 0;
                        swidth = -1;
                        sheight = 1;
                        cursor = WpfCursors.SizeNESW;
                        break;
                    case 7:
                        sx = 1;
                        sy = 0;
                        swidth = -1;
                        sheight = 0;
                        cursor = WpfCursors.SizeWE;
                        break;
                }

                if (_canvas.DocumentController.GetSelected().Count > 0)
                {
                    Bubble previewBubble = _canvas.DocumentController.GetSelected().First() as Bubble;

                    // Keeps each side at least 20 units: if this step would take the width below
                    // 20, both the horizontal move and the resize are cancelled so the opposite
                    // edge does not shift. With width 22 and handle 7 dragged right by 5, 22 - 5 =
                    // 17, so nothing changes horizontally.
                    if (previewBubble.Shape.Bounds.Width + dx * swidth < 20)
                    {
                        sx = 0;
                        swidth = 0;
                    }

                    if (previewBubble.Shape.Bounds.Height + dy * sheight < 20)
                    {
                        sy = 0;
                        sheight = 0;
                    }

                    // Applied with the flag set while dragging; the same steps are summed below
                    // for OnMouseUp.
                    _canvas.DocumentController.ApplyBubbleTransformation(dx * sx, dy * sy, dx * swidth, dy * sheight, 0, true);

                    _dx += dx * sx;
                    _dy += dy * sy;
                    _dw += dx * swidth;
                    _dh += dy * sheight;

                    _canvas.Cursor = cursor;
                }
                else
                {
                    // If the selection was emptied mid-drag, the drag ends.
                    _selectedButton = -1;
                }

                return true;
            }
            else if (_canvas.DocumentController.IsSelected())
            {
                // if they werent dragging, just change the cursor
                foreach (var item in _canvas.DocumentController.GetSelected())
                {
                    // Only the first selected bubble is checked, and it is tested against the
                    // rectangles left by the last PositionWireframe call, usually from drawing,
                    // rather than recomputed here.
                    if (item is Bubble)
                    {
                        for (int i = 0; i < 9; i++)
                        {
                            if (_wireframeButtons[i].Contains(mouseX, mouseY))
                            {
                                WpfCursor cursor = null;

                                switch (i)
                                {
                                    case 0:
                                        cursor = WpfCursors.SizeNWSE;
                                        break;
                                    case 1:
                                        cursor = WpfCursors.SizeNS;
                                        break;
                                    case 2:
                                        cursor = WpfCursors.SizeNESW;
                                        break;
                                    case 3:
                                        cursor = WpfCursors.SizeWE;
                                        break;
                                    case 4:
                                        cursor = WpfCursors.SizeNWSE;
                                        break;
                                    case 5:
                                        cursor = WpfCursors.SizeNS;
                                        break;
                                    case 6:
                                        cursor = WpfCursors.SizeNESW;
                                        break;
                                    case 7:
                                        cursor = WpfCursors.SizeWE;
                                        break;
                                }

                                // Shows the resize cursor for the hovered handle; handle 8 leaves
                                // it null.
                                _canvas.Cursor = cursor;
                                return true;
                            }
                        }
                        break;
                    }
                }
            }

            // False lets the caller handle moves that are neither drags nor over a handle.
            return false;
        }

        /// <summary>
        /// Event handler for a mouse up event.
        /// </summary>
        /// <param name="mouseX">mouse's x position</param>
        /// <param name="mouseY">mouse's y position</param>
        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseUp(float mouseX, float mouseY)
        {
            if (_selectedButton != -1)
            {
                // Undoes the summed preview steps with the flag still set, then applies the same
                // totals once with the flag cleared.
                _canvas.DocumentController.ApplyBubbleTransformation(-_dx, -_dy, -_dw, -_dh, 0, true);
                _canvas.DocumentController.ApplyBubbleTransformation(_dx, _dy, _dw, _dh, 0, false);
            }

            _selectedButton = -1;
            // Always false, so the caller goes on with its own mouse-up handling even after a
            // drag.
            return false;
        }

        /// <summary>
        /// Draws a connection wireframe between its bubble1 and bubble2, as well as circles at their midpoints.
        /// </summary>
        /// <param name="canvas">canvas to draw to</param>
        /// <param name="item">connection to draw the wireframe for</param>
        public void DrawConnectionWireframe(SKCanvas canvas, Connection item)
        {
            // Dividing by the scale keeps the line one screen pixel wide at any zoom; at scale 2
            // the width is 0.5 units.
            WIREFRAME_CONNECTION_PAINT.StrokeWidth = 1 / _canvas.Scale;

            // The line runs between the centres of the two bubbles' shapes, shaped by the
            // connection's own style.
            var line = item.ConnectionStyle.CreateLine
            (
                new SKPoint(item.Bubble1.Shape.Bounds.MidX, item.Bubble1.Shape.Bounds.MidY),
                new SKPoint(item.Bubble2.Shape.Bounds.MidX, item.Bubble2.Shape.Bounds.MidY)
            );

            canvas.DrawPath(line, WIREFRAME_CONNECTION_PAINT);

            // Each end gets a filled circle and then its outline, radius 4 in document units, so
            // the circles grow and shrink with zoom.
            canvas.DrawCircle(item.Bubble1.Shape.Bounds.MidX, item.Bubble1.Shape.Bounds.MidY, 4, WIREFRAME_CONNECTION_BUTTON_PAINT);
            canvas.DrawCircle(item.Bubble1.Shape.Bounds.MidX, item.Bubble1.Shape.Bounds.MidY, 4, WIREFRAME_CONNECTION_PAINT);
            canvas.DrawCircle(item.Bubble2.Shape.Bounds.MidX, item.Bubble2.Shape.Bounds.MidY, 4, WIREFRAME_CONNECTION_BUTTON_PAINT);
            canvas.DrawCircle(item.Bubble2.Shape.Bounds.MidX, item.Bubble2.Shape.Bounds.MidY, 4, WIREFRAME_CONNECTION_PAINT);
        }

        /// <summary>
        /// Draws a bubble wireframe surrounding the given bubble.
        /// </summary>
        /// <param name="canvas">the canvas the draw to</param>
        /// <param name="item">the bubble to draw the wireframe around</param>
        /// <param name="isSearchResult">whether or not the given bubble is a search result</param>
        public void DrawBubbleWireframe(SKCanvas canvas, Bubble item, bool isSearchResult)
        {
            WIREFRAME_PAINT.StrokeWidth = 1 / _canvas.Scale;

            // Red is set on the shared paint and restored at the end, so later frames draw in dark
            // grey.
            if (isSearchResult)
            {
                WIREFRAME_PAINT.Color = SKColors.Red;
            }

            canvas.DrawRect(item.GetBounds(), WIREFRAME_PAINT);
            // Also leaves _wireframeButtons holding this bubble's handles, which the hover test in
            // OnMouseMove reads.
            PositionWireframe(item);

            for (int i = 0; i < 9; i++)
            {
                // Index 8 is skipped: OnMouseDown can hit it, but it is never drawn.
                if (i != 8)
                {
                    // White fill first, then the outline over it, so each handle hides the frame
                    // line beneath it.
                    canvas.DrawRect(_wireframeButtons[i], WIREFRAME_BUTTON_PAINT);
                    canvas.DrawRect(_wireframeButtons[i], WIREFRAME_PAINT);
                }
            }

            WIREFRAME_PAINT.Color = SKColors.DarkGray;
        }

        /// <summary>
        /// Positions a wireframe around the given bubbles bounds.
        /// </summary>
        /// <param name="item">the bubble which the wireframe should be drawn around</param>
        private void PositionWireframe(ISelectable item)
        {
            // Half the on-screen handle size in document units: at scale 2 it is 2, giving 4-unit
            // handles that show as 8 pixels. The hidden handle 8 sits 20 unscaled units above the
            // top middle.
            float scaledWireframeButtonSize = WIREFRAME_BUTTON_SIZE / _canvas.Scale / 2f;

            // 0 1 2
            // 7   3
            // 6 5 4

            // top left
            _wireframeButtons[0] = new SKRect(item.GetBounds().Left - scaledWireframeButtonSize, item.GetBounds().Top - scaledWireframeButtonSize,
                                              item.GetBounds().Left + scaledWireframeButtonSize, item.GetBounds().Top + scaledWireframeButtonSize);

            // top middle
            _wireframeButtons[1] = new SKRect(item.GetBounds().Left + item.GetBounds().Width / 2 - scaledWireframeButtonSize, item.GetBounds().Top - scaledWireframeButtonSize,
                                              item.GetBounds().Left + item.GetBounds().Width / 2 + scaledWireframeButtonSize, item.GetBounds().Top + scaledWireframeButtonSize);
            // top right
            _wireframeButtons[2] = new SKRect(item.GetBounds().Right - scaledWireframeButtonSize, item.GetBounds().Top - scaledWireframeButtonSize,
                                              item.GetBounds().Right + scaledWireframeButtonSize, item.GetBounds().Top + scaledWireframeButtonSize);

            // right middle
            _wireframeButtons[3] = new SKRect(item.GetBounds().Right - scaledWireframeButtonSize, item.GetBounds().Top + item.GetBounds().Height / 2 - scaledWireframeButtonSize,
                                              item.GetBounds().Right + scaledWireframeButtonSize, item.GetBounds().Top + item.GetBounds().Height / 2 + scaledWireframeButtonSize);

            // right bottom
            _wireframeButtons[4] = new SKRect(item.GetBounds().Right - scaledWireframeButtonSize, item.GetBounds().Bottom - scaledWireframeButtonSize,
                                              item.GetBounds().Right + scaledWireframeButtonSize, item.GetBounds().Bottom + scaledWireframeButtonSize);

            // bottom middle
            _wireframeButtons[5] = new SKRect(item.GetBounds().Left + item.GetBounds().Width / 2 - scaledWireframeButtonSize, item.GetBounds().Bottom - scaledWireframeButtonSize,
                                              item.GetBounds().Left + item.GetBounds().Width / 2 + scaledWireframeButtonSize, item.GetBounds().Bottom + scaledWireframeButtonSize);

            // bottom left
            _wireframeButtons[6] = new SKRect(item.GetBounds().Left - scaledWireframeButtonSize, item.GetBounds().Bottom - scaledWireframeButtonSize,
                                              item.GetBounds().Left + scaledWireframeButtonSize, item.GetBounds().Bottom + scaledWireframeButtonSize);

            // left middle
            _wireframeButtons[7] = new SKRect(item.GetBounds().Left - scaledWireframeButtonSize, item.GetBounds().Top + item.GetBounds().Height / 2 - scaledWireframeButtonSize,
                                              item.GetBounds().Left + scaledWireframeButtonSize, item.GetBounds().Top + item.GetBounds().Height / 2 + scaledWireframeButtonSize);

            // above top middle (not drawn)
            _wireframeButtons[8] = new SKRect(item.GetBounds().Left + item.GetBounds().Width / 2 - scaledWireframeButtonSize, item.GetBounds().Top - scaledWireframeButtonSize - 20,
                                              item.GetBounds().Left + item.GetBounds().Width / 2 + scaledWireframeButtonSize, item.GetBounds().Top + scaledWireframeButtonSize - 20);
        }
    }
}
