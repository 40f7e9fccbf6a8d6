/*
 * Edits and draws the text of a RichTextView it is given, reading and changing that view's lists
 * rather than its own inherited ones. The cursor is an index into the view's characters, and moves
 * and typing are bounded by the count of laid-out positions, so it reaches only characters that
 * fit in the path. Deletions remember the removed character's paint in _lastPaint, which typing
 * uses when nothing is laid out. DrawText lays the view out if needed, draws it, then paints the
 * selection highlight and a cursor line over it.
 */
using System;
using System.Linq;
using System.Text;
using LorreNor.Common;
using SkiaSharp;

namespace LorreNor.Shapes
{
    public class RichTextEditor : RichText
    {
        private RichTextView _view;

        /// <summary>
        /// Selection as start index and character count; deselecting clears only the flag and keeps
        /// the range.
        /// </summary>
        private int _selectFrom = 0, _selectLength = 0;
        private bool _isSelection = false;

        private SKPaintSavable _selectionPaint = new SKPaintSavable() { Color = SKColor.Parse("0078d7"), IsAntialias = true};
        /// <summary>
        /// Starts as the view's default paint and is replaced by the paint of each deleted
        /// character.
        /// </summary>
        private SKPaintSavable _lastPaint;

        public RichTextEditor(RichTextView view)
        {
            this._view = view;

            CursorPosition = 0;
            CursorVisible = true;
            _lastPaint = _view._defaultPaint;
        }

        #region Text Selection

        /// <summary>
        /// Selects some portion of text
        /// </summary>
        /// <param name="from">Index of character to select from (deselect if negative)</param>
        /// <param name="length">Length of selected text</param>
        public void SelectText(int from, int length)
        {
            // A negative start clears the selection without changing the stored range; length is
            // stored unchecked.
            if (from < 0)
            {
                _isSelection = false;
                return;
            }
            _isSelection = true;
            _selectFrom = from;
            _selectLength = length;
        }

        public void DeselectText()
        {
            _isSelection = false;
        }

        public bool IsTextSelected
        {
            get { return _isSelection; }
        }

        public int SelectionFrom
        {
            get { return _selectFrom; }
        }

        public int SelectionLength
        {
            get { return _selectLength; }
        }

        public string GetSelectedText()
        {
            var sb = new StringBuilder();
            // Reads the view's characters directly; the range must lie inside the text or the
            // indexer throws.
            for(int i=0;i<SelectionLength;i++)
            {
                var c = _view._text[i + SelectionFrom];
                sb.Append(c);
            }
            return sb.ToString();
        }

        #endregion

        #region Text Editing

        public int CursorPosition
        {
            get; set;
        }

        public bool CursorVisible
        {
            get; set;
        }

        public void DeleteSelection()
        {
            if (IsTextSelected)
            {
                // The first selected character's paint is kept before removal so later typing
                // continues in that format.
                _lastPaint = _view._paints[SelectionFrom];
                _view.RemoveCharRange(SelectionFrom, SelectionLength);
                DeselectText();
                // SelectionFrom still holds the old start, so the cursor lands where the removed
                // text began.
                CursorPosition = SelectionFrom;
            }
        }

        public void TypeText(string text)
        {
            // Typing happens only with the cursor between 0 and the laid-out count, inclusive.
            if (CursorPosition >= 0 && CursorPosition <= _view._xs.Count)
            {
                int pos = NormaliseCursorPosition();
                SKPaintSavable paint;
                // pos is -1 only when nothing is laid out; otherwise text takes the paint of the
                // character at the cursor, or of the last laid-out one when the cursor is at the
                // end.
                if (pos < 0)
                    paint = _lastPaint;
                else
                    paint = _view._paints[pos];
                _view.InsertText(CursorPosition, text, paint);
                CursorPosition += text.Length;
            }
        }

        public void Backspace()
        {
            if (CursorPosition > 0)
            {
                // The character before the cursor is removed and its paint kept for the next typed
                // text.
                _lastPaint = _view._paints[CursorPosition - 1];
                _view.RemoveChar(CursorPosition-1);
                CursorPosition--;
            }
        }

        public void Delete()
        {
            // Removes the character after the cursor; the cursor does not move.
            if (CursorPosition < _view._text.Count)
            {
                _lastPaint = _view._paints[CursorPosition];
                _view.RemoveChar(CursorPosition);
            }
        }

        public void CursorLeft()
        {
            DeselectText();
            if (CursorPosition > 0)
            {
                CursorPosition--;
            }
        }

        public void CursorRight()
        {
            DeselectText();
            // Bounded by laid-out positions, not text length, so the cursor cannot pass text that
            // did not fit.
            if (CursorPosition < _view._xs.Count)
            {
                CursorPosition++;
            }
        }

        public void CursorUp()
        {
            DeselectText();

            // find nearest text character above current
            int pos = NormaliseCursorPosition();
            if (pos < 0)
                return;
            // Targets a point one line height above the current character's left edge and
            // baseline; with nothing laid out the cursor stays.
            var ox = _view._xs[pos];
            var oy = _view._ys[pos] - _view._largestTextSize;

            int ch;
            if(FindNearestCharacter(ox, oy, out ch))
            {
                CursorPosition = ch;
            }
        }

        public void CursorDown()
        {
            DeselectText();

            // find nearest text character below current
            int pos = NormaliseCursorPosition();
            if (pos < 0)
                return;
            var ox = _view._xs[pos];
            var oy = _view._ys[pos] + _view._largestTextSize;

            int ch;
            if (FindNearestCharacter(ox, oy, out ch))
            {
                CursorPosition = ch;
            }
        }

        public bool FindNearestCharacter(float x, float y, out int character)
        {
            var result = -1;

            if(_view._xs.Count <= 0)
            {
                character = -1;
                return false;
            }

            // A positive point left of the second character's x, or the first's when fewer than
            // three are laid out, defaults to index 0.
            if(x > 0 && x < _view._xs[1 % Math.Max(1, _view._xs.Count - 1)] && y > 0)
            {
                result = 0;
            }

            // Each character whose horizontal midpoint is left of the point and whose top
            // (baseline minus TextSize) is above it sets the result to the index after it; the
            // last match in text order wins. E.g. a point just right of character 5's midpoint on
            // its line gives 6 if no later character matches.
            for (int i = 0; i < _view._xs.Count; i++)
            {
                float x1 = _view._xs[i] + _view._paints[i].MeasureText(new string(_view._text[i], 1)) / 2f,
                    y1 = _view._ys[i] - _view._paints[i].TextSize;

                if (x > x1 && y > y1)
                    result = i + 1;
            }

            character = result;
            return result >= 0;
        }
        #endregion

        #region Drawing Overrides

        public override void DrawText(SKCanvas canvas, SKPath path)
        {
            if (_view._invalidated)
            {
                // Layout uses the view's own flag and lists, since those are what the selection
                // and cursor read.
                _view.Revalidate(path);
            }

            _view.DrawText(canvas, path);

            DrawTextSelection(canvas);
            DrawCursor(canvas, path);
        }
        
        private int NormaliseCursorPosition()
        {
            // With no laid-out positions and a non-negative cursor this returns -1, which callers
            // treat as nothing to anchor to.
            if (CursorPosition < 0)
            {
                return 0;
            }
            else
            {
                if (CursorPosition >= _view._xs.Count)
                {
                    return _view._xs.Count - 1;
                }
                else
                {
                    return CursorPosition;
                }
            }
        }

        private void GetTextStart(out float x, out float y, SKPath path)
        {
            var lineDimensions = CalculateLineDimensions(path, 1, _lastPaint.TextSize);
            x = 0;
            switch (TextAlignment)
            {
                case TextAlignment.LEFT: x = 0; break;

                case TextAlignment.CENTER: x = lineDimensions.Width / 2f; break;

                case TextAlignment.RIGHT: x = lineDimensions.Width; break;
            }
            y = lineDimensions.Bottom;
        }

        private void DrawTextSelection(SKCanvas canvas)
        {
            if (IsTextSelected)
            {
                for (int i = SelectionFrom; i < SelectionFrom + SelectionLength; i++)
                {
                    string text = new string(_view._text[i], 1);
                    float width = _view._paints[i].MeasureText(text);
                    float height = _view._paints[i].TextSize;

                    // Covers the character from 2 below its top to 4 below its baseline, one unit
                    // wider than its advance.
                    canvas.DrawRect(_view._xs[i], _view._ys[i] - height + 2, width + 1, height + 2, _selectionPaint);

                    var oldColor = _view._paints[i].Color;

                    // Paints are shared by many characters, so white is set only for this draw and
                    // the old colour restored right after.
                    _view._paints[i].Color = SKColors.White;
                    canvas.DrawText(text, new SKPoint(_view._xs[i], _view._ys[i]), _view._paints[i]);

                    _view._paints[i].Color = oldColor;
                }
            }
        }

        private void DrawCursor(SKCanvas canvas, SKPath path)
        {
            if (!CursorVisible)
                return;

            float x = 0, y = 0;

            // Empty layout puts the cursor at the text start; at or past the end it follows the
            // last laid-out character; otherwise it sits at the left edge of the character at the
            // cursor.
            if (CursorPosition >= 0 && _view._xs.Count == 0)
            {
                GetTextStart(out x, out y, path);
            }
            else if (CursorPosition >= _view._xs.Count)
            {
                var index = _view._xs.Count - 1;
                x = _view._xs[index] + _view._paints[index].MeasureText(new string(_view._text[index], 1));
                y = _view._ys[index];
            }
            else
            {
                x = _view._xs[CursorPosition];
                y = _view._ys[CursorPosition];
            }

            float height = _view._largestTextSize;

            using SKPaint paint = new SKPaint()
            {
                Color = SKColors.Black,
                StrokeWidth = 1,
                IsAntialias = true,
            };

            // Vertical line from 2 below the baseline up by the largest text size.
            canvas.DrawLine(new SKPoint(x, y + 2), new SKPoint(x, y - height + 2), paint);
        }

        #endregion
    }
}
