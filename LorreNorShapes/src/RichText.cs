/*
 * Holds styled text as two parallel lists, one character and one paint per index, and lays it out
 * inside an SKPath before subclasses draw it. Each edit method changes both lists together and
 * sets the invalidation flag; Revalidate then fills _xs and _ys with one position per character
 * that fits, so those lists can be shorter than the text. _paintSet keeps the distinct paints, and
 * removals leave stale entries there until Tidy drops them. SaveObject and ReadObject use the same
 * layout: text, distinct paints, one paint index per character, then alignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SkiaSharp;
using LorreNor.Common;

namespace LorreNor.Shapes
{
    public abstract class RichText : ISavable
    {
        /// <summary>
        /// _text[i] is styled by _paints[i]; both lists must keep the same length and order.
        /// </summary>
        protected internal List<char> _text = new List<char>();
        protected internal List<SKPaintSavable> _paints = new List<SKPaintSavable>();

        /// <summary>
        /// SaveObject writes this set's entries as the paint table that per-character indices refer
        /// to.
        /// </summary>
        protected internal HashSet<SKPaintSavable> _paintSet = new HashSet<SKPaintSavable>();

        /// <summary>
        /// Starts true so the first draw lays the text out.
        /// </summary>
        protected internal bool _invalidated = true;

        /// <summary>
        /// Filled by Revalidate: the left x of each placed character and the bottom y of its line,
        /// indexed like _text.
        /// </summary>
        protected internal List<float> _xs = new List<float>();
        protected internal List<float> _ys = new List<float>();

        protected internal SKPaintSavable _defaultPaint = new SKPaintSavable()
        {
            TextSize = 12,
            Color = SKColors.Black,
            IsAntialias = true
        };

        protected internal bool _mayNeedTidy = false;
        /// <summary>
        /// Line height used by layout: the largest TextSize of any character, or 0 for empty text.
        /// </summary>
        protected internal float _largestTextSize;

        [NonSerialized] private const float _lineSpacing = 5f;

        protected RichText()
        {

        }

        /// <summary>
        /// Draws this text onto the given path using the given canvas.
        /// The path defines the boundaries of this text.
        /// </summary>
        public abstract void DrawText(SKCanvas canvas, SKPath path);

        /// <summary>
        /// pos must be a valid index or the list indexer throws; the replaced paint may now be
        /// unused, hence the tidy flag.
        /// </summary>
        public void FormatChar(int pos, SKPaintSavable paint)
        {
            _mayNeedTidy = true;
            _paintSet.Add(paint);
            _paints[pos] = paint;
            _invalidated = true;
        }

        public void FormatCharRange(int from, int length, SKPaintSavable paint)
        {
            // 'length' is a count, as in RemoveCharRange.
            int end = from + length;
            // Covers indices from through from + length - 1; a length of 0 or less changes
            // nothing.
            while (from < end)
            {
                FormatChar(from, paint);
                from++;
            }
        }

        public void InsertText(int pos, string text, SKPaintSavable paint)
        {
            _invalidated = true;
            _paintSet.Add(paint);

            foreach (var c in text)
            {
                // Each character goes in after the previous one, so the string keeps its order.
                _text.Insert(pos, c);
                _paints.Insert(pos, paint);
                pos++;
            }
        }

        public void AppendText(string text, SKPaintSavable paint)
        {
            _invalidated = true;
            _paintSet.Add(paint);

            foreach (var c in text)
            {
                _text.Add(c);
                _paints.Add(paint);
            }
        }

        public void RemoveChar(int pos)
        {
            _invalidated = true;
            // The removed character's paint stays in _paintSet until Tidy runs.
            _mayNeedTidy = true;

            _text.RemoveAt(pos);
            _paints.RemoveAt(pos);
        }

        public void RemoveCharRange(int from, int length)
        {
            _invalidated = true;
            _mayNeedTidy = true;

            _text.RemoveRange(from, length);
            _paints.RemoveRange(from, length);
        }

        /// <summary>
        /// Replaces all occurrences of given text in this RichText with given replace-string
        /// </summary>
        /// <returns>Number of replaced occurrences</returns>
        public int Replace(string text, string replace)
        {
            // Matching is case-insensitive, and this lowered copy is rebuilt after each
            // replacement so its positions match _text again.
            string str = new string(Text.ToArray()).ToLower();
            int amt = 0;
            int start = 0;
            int pos;
            // An empty search string skips the loop and returns 0.
            while (text.Length > 0 && (pos = str.IndexOf(text.ToLower(), start)) >= 0)
            {
                var paint = _paints[pos]; // keep same format as replaced text

                RemoveCharRange(pos, text.Length);
                InsertText(pos, replace, paint);

                str = new string(Text.ToArray()).ToLower();
                // Searching resumes after the inserted replacement, so it is never matched again;
                // e.g. replacing "a" with "ab" in "aXa" gives "abXa", resumes at index 2, and ends
                // as "abXab" with a count of 2.
                start = pos + replace.Length;

                amt++;
            }

            // Replaced characters' paints may be unused now, so the set is pruned once at the end.
            Tidy();

            return amt;
        }

        public int TextLength
        {
            get { return _text.Count; }
        }

        public IEnumerable<char> Text
        {
            get { return _text; }
        }

        public IEnumerable<SKPaintSavable> Paints
        {
            get { return _paints; }
        }

        public SKPaintSavable MainPaint
        {
            get
            {
                // With no characters a new antialiased paint is returned on each call and not
                // stored.
                if(_paints.Count == 0)
                {
                    return new SKPaintSavable()
                    {
                        IsAntialias = true,
                    };
                }
                // GroupBy keeps first-appearance order and OrderByDescending is stable, so on a
                // tie the paint appearing earliest in the text wins.
                return _paints.GroupBy(i => i).OrderByDescending(grp => grp.Count()).Select(grp => grp.Key).First();
            }
        }

        public void Tidy()
        {
            // Stale entries are collected first because the set cannot be changed while it is
            // enumerated.
            var del = new List<SKPaintSavable>();
            foreach (var set_paint in _paintSet)
            {
                if(!_paints.Contains(set_paint))
                {
                    del.Add(set_paint);
                }
            }

            foreach(var p in del)
            {
                _paintSet.Remove(p);
            }

            _mayNeedTidy = false;
        }

        public bool NeedsTidy
        {
            get { return _mayNeedTidy; }
        }

        public TextAlignment TextAlignment
        {
            get; set;
        }

        /// <summary>
        /// Calculates XPos, YPos and word separators
        /// </summary>
        public void Revalidate(SKPath path)
        {
            _largestTextSize = 0f;
            foreach (var paint in _paints)
            {
                if (paint.TextSize > _largestTextSize)
                {
                    _largestTextSize = paint.TextSize;
                }
            }

            // i is the next character to place and carries over from line to line.
            _xs.Clear();
            _ys.Clear();
            int i = 0;

            // Lines are tried top to bottom while their offset stays within the path's height;
            // characters still unplaced when lines run out get no position.
            for (int line = 0; line * (_largestTextSize + _lineSpacing) < path.TightBounds.Height; line++)
            {
                // calculate dimensions of text line
                var lineDimensions = CalculateLineDimensions(path, line, _largestTextSize);

                float current_x = lineDimensions.Left;
                float current_y = lineDimensions.Bottom;

                // text alignments
                float line_end_x = current_x;

                var line_pos_x = new List<float>();

                // reset every new line
                var current_line = i;
                // last_word_end equal to current_line means no space has been seen on this line
                // yet.
                var last_word_end = i;

                for (; i < _text.Count; i++)
                {
                    if (_text[i] == ' ')
                    {
                        last_word_end = i;
                        // The line's end for alignment is the x before this space, where a wrap
                        // would cut.
                        line_end_x = current_x;
                    }
                    else if (_text[i] == '\n')
                    {
                        // A newline gets a position and is consumed, so the next line starts after
                        // it.
                        line_end_x = current_x;
                        line_pos_x.Add(current_x);
                        i++;
                        break;
                    }

                    line_pos_x.Add(current_x);

                    // Each character advances by its own paint's width, so mixed sizes lay out
                    // correctly.
                    current_x += _paints[i].MeasureText(new string(_text[i], 1));

                    // break line if limit was reached: remove last chars
                    if (current_x > lineDimensions.Right)
                    {
                        // A first word that no lower line is wider for is broken here: the
                        // overflowing character starts the next line.
                        if (last_word_end == current_line && CalculateLineDimensions(path, line + 1, _largestTextSize).Width <= lineDimensions.Width)
                        {
                            // The overflowing character loses its position and i stays on it, so
                            // it starts the next line; line_end_x is its left edge.
                            line_end_x = line_pos_x[line_pos_x.Count - 1];
                            line_pos_x.RemoveAt(line_pos_x.Count - 1);
                            break;
                        }
                        // Drops positions from the last space through the overflowing character
                        // and resumes the next line at that space; with no space seen and a wider
                        // next line, the whole line is dropped and the word moves down. E.g.
                        // current_line 10, space 14, overflow 18 removes 5 positions from offset
                        // 4.
                        line_pos_x.RemoveRange(last_word_end - current_line, i - last_word_end + 1);
                        i = last_word_end;
                        break;
                    }

                    // on last word of text set line_end_x
                    if (i + 1 >= _text.Count)
                    {
                        // Text ending without a wrap ends the line at its last character's right
                        // edge.
                        line_end_x = current_x;
                    }
                }

                // apply text indent
                var text_indent = 0f;

                switch (TextAlignment)
                {
                    case TextAlignment.LEFT: text_indent = 0f; break;

                    // Shifts the line by half the free space between its end and the line's right
                    // edge.
                    case TextAlignment.CENTER: text_indent = (lineDimensions.Right - line_end_x) / 2f; break;

                    case TextAlignment.RIGHT: text_indent = lineDimensions.Right - line_end_x; break;
                }

                foreach (var pos_x in line_pos_x)
                {
                    _xs.Add(pos_x + text_indent);
                    _ys.Add(current_y);
                }

                // stop parsing if everything was parsed
                if (i >= _text.Count)
                {
                    // Once every character is placed, no further lines are measured.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns a line-bounding rect for given line-number and height of the line.
        /// </summary>
        protected SKRect CalculateLineDimensions(SKPath path, int lineNumber, float lineHeight)
        {
            // bottom: must be visible
            float bottom = lineHeight + ((lineHeight + _lineSpacing) * lineNumber) + path.TightBounds.Top;
            // top: must be visible
            float top = bottom - lineHeight;

            float leftInd = 0f;
            // parse line
            bool begin = false;
            float i;
            // Samples every 5 units; the run starts where both the line's top and bottom are
            // inside the path, and only the first contiguous run is used.
            for (i = path.TightBounds.Left; i < path.TightBounds.Right; i += 5)
            {
                // Check for path inclusion
                if (path.Contains(i, bottom) && path.Contains(i, top))
                {
                    if (!begin)
                    {
                        leftInd = i;
                    }
                    begin = true;
                }
                else if (begin)
                {
                    // Steps back to the last inside sample; a run reaching the right bound keeps
                    // the first sample at or past it.
                    i -= 5;
                    break;
                }
            }
            if (!begin)
            {
                // No inside sample gives an all-zero rectangle.
                return new SKRect();
            }
            return new SKRect(leftInd, top, i, bottom);
        }

        /// <summary>
        /// Default object-saving function
        /// </summary>
        public void SaveObject(BinaryWriter writer, int? version)
        {
            string text = String.Concat(_text);
            // save paints
            var paints = _paintSet.ToArray();
            // Indices refer to a snapshot of _paintSet, so each distinct paint is written once
            // however many characters use it; matching is by reference.
            var paintIndices = new int[_paints.Count];
            int i = 0;
            foreach (var paint in _paints)
            {
                for (int j = 0; j < paints.Length; j++)
                {
                    if (ReferenceEquals(paints[j], paint))
                    {
                        paintIndices[i] = j;
                    }
                }
                i++;
            }

            // write text
            writer.Write(text);

            // write paints
            writer.Write(paints.Length);
            foreach(var paint in paints)
            {
                paint.SaveObject(writer, version);
            }
            // One index per character follows in text order, exactly as many as ReadObject reads.
            foreach(var index in paintIndices)
            {
                writer.Write(index);
            }

            // formatting
            writer.Write((int) TextAlignment);
        }

        /// <summary>
        /// Reads in SaveObject's order and appends to the current lists without clearing them.
        /// </summary>
        public void ReadObject(BinaryReader reader)
        {
            // read everything
            var text = reader.ReadString();

            var numPaints = reader.ReadInt32();
            var paints = new SKPaintSavable[numPaints];
            for(var i = 0; i < numPaints; i++)
            {
                var paint = new SKPaintSavable();
                paint.ReadObject(reader);
                paints[i] = paint;
            }

            var paintIndices = new int[text.Length];
            for(var i2 = 0; i2 < text.Length; i2++)
            {
                paintIndices[i2] = reader.ReadInt32();
            }

            TextAlignment = (TextAlignment) reader.ReadInt32();

            // now construct text object
            foreach(var i in paintIndices)
            {
                // Characters saved with the same index share one newly read paint instance.
                _paintSet.Add(paints[i]);
                _paints.Add(paints[i]);
            }

            // Characters are added after their paints so both lists end the same length.
            _text.AddRange(text.ToArray());
        }
    }
}
