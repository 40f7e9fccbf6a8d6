using System.Linq;
using System.Windows.Input;
using LorreNor.Document;
using LorreNor.Shapes;

namespace LorreNor.Desktop
{
    /// <summary>
    /// Edits a bubble's text in place. A second click on the one selected bubble, without
    /// dragging, opens an editor over a clone of its text; a click outside, or the canvas losing
    /// keyboard focus to a menu, the toolbar or another window, commits the text as one step and
    /// closes the editor, so every other command finds the bubble's real text.
    /// </summary>
    class Editing
    {
        /// <summary>
        /// How far the mouse may move between down and up and still count as a click.
        /// </summary>
        const float CLICK_TOLERANCE = 3f;

        private Canvas _canvas;
        /// <summary>
        /// The selected bubble that the last mouse down hit, before the editor opens.
        /// </summary>
        private Bubble _clickedBubble;
        private float _mouseX;
        private float _mouseY;

        private Bubble _bubble;
        private RichText _originalText;
        private RichTextView _view;
        private RichTextEditor _editor;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="canvas">canvas this is editing on</param>
        public Editing(Canvas canvas)
        {
            _canvas = canvas;
            // Key handling runs on the canvas, before the main window's shortcuts see the keys.
            _canvas.KeyDown += OnKeyDown;
            _canvas.TextInput += OnTextInput;
            _canvas.LostKeyboardFocus += (sender, e) => { if (IsEditorShown) CloseEditor(); };
        }

        public bool IsEditorShown => _editor != null;

        /// <summary>
        /// Event handler for a mouse down event. With the editor open, a click inside the bubble
        /// moves the cursor and a click outside commits and closes it.
        /// </summary>
        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseDown(float mouseX, float mouseY)
        {
            if (IsEditorShown)
            {
                if (_bubble.GetSelectionBounds().Contains(mouseX, mouseY))
                {
                    if (_editor.FindNearestCharacter(mouseX, mouseY, out int character))
                    {
                        _editor.CursorPosition = character;
                    }
                    return true;
                }
                CloseEditor();
                // The click goes on to select or drag what it hit.
                return false;
            }

            var selected = _canvas.DocumentController.GetSelected();
            _clickedBubble = selected.Count == 1 && selected.First() is Bubble bubble && bubble.GetSelectionBounds().Contains(mouseX, mouseY) ? bubble : null;
            _mouseX = mouseX;
            _mouseY = mouseY;
            return false;
        }

        /// <summary>
        /// Mouse moves are left to dragging and resizing.
        /// </summary>
        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseMove(float mouseX, float mouseY)
        {
            return false;
        }

        /// <summary>
        /// Event handler for a mouse up event: opens the editor after a click on the one selected
        /// bubble.
        /// </summary>
        /// <returns>Whether the event was handled.</returns>
        public bool OnMouseUp(float mouseX, float mouseY)
        {
            Bubble clicked = _clickedBubble;
            _clickedBubble = null;
            if (IsEditorShown || clicked == null
                || System.Math.Abs(mouseX - _mouseX) > CLICK_TOLERANCE || System.Math.Abs(mouseY - _mouseY) > CLICK_TOLERANCE)
            {
                return false;
            }

            OpenEditor(clicked);
            return true;
        }

        /// <summary>
        /// The editor stands in for the bubble's text while it is open, so the bubble draws it,
        /// with its cursor, where its text was.
        /// </summary>
        private void OpenEditor(Bubble bubble)
        {
            _bubble = bubble;
            _originalText = bubble.Text;
            _view = (bubble.Text as RichTextView).Clone() as RichTextView;
            _editor = new RichTextEditor(_view) { TextAlignment = _view.TextAlignment };
            _editor.CursorPosition = _view.TextLength;
            bubble.Text = _editor;

            _canvas.Focusable = true;
            _canvas.Focus();
        }

        private void CloseEditor()
        {
            _bubble.Text = _originalText;
            if (!_view.Text.SequenceEqual(_originalText.Text))
            {
                // SetBubbleText acts on the selected bubble.
                _canvas.DocumentController.Deselect();
                _canvas.DocumentController.SelectObject(_bubble);
                _canvas.DocumentController.SetBubbleText(_view);
            }
            _editor = null;
            _bubble = null;
            _canvas.InvalidateVisual();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsEditorShown)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Back:
                    _editor.Backspace();
                    break;
                case Key.Delete:
                    _editor.Delete();
                    break;
                case Key.Left:
                    _editor.CursorLeft();
                    break;
                case Key.Right:
                    _editor.CursorRight();
                    break;
                case Key.Up when _view.TextLength > 0:
                    _editor.CursorUp();
                    break;
                case Key.Down when _view.TextLength > 0:
                    _editor.CursorDown();
                    break;
                case Key.Return:
                    _editor.TypeText("\n");
                    break;
                default:
                    // Keys with Ctrl are kept from the main window's shortcuts; the others go on
                    // to arrive as text.
                    e.Handled = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
                    return;
            }
            e.Handled = true;
            _canvas.InvalidateVisual();
        }

        private void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsEditorShown || string.IsNullOrEmpty(e.Text) || char.IsControl(e.Text[0]))
            {
                return;
            }
            _editor.TypeText(e.Text);
            e.Handled = true;
            _canvas.InvalidateVisual();
        }
    }
}
