/*
 * Lays itself out when flagged and draws its characters in runs, one canvas DrawText call per
 * group of consecutive characters sharing a line y and a paint. Only characters with a layout
 * position are drawn, so text beyond the path's height is not shown. Cloning is delegated to
 * SavableCloning.
 */
using SkiaSharp;
using LorreNor.Common;
using System;

namespace LorreNor.Shapes
{
    public class RichTextView : RichText, ICloneable
    {
        public RichTextView()
        {

        }

        public override void DrawText(SKCanvas canvas, SKPath path)
        {
            if (_invalidated)
            {
                Revalidate(path);
            }

            // No character fits, or the text is empty: nothing is drawn.
            if(_xs.Count <= 0)
            {
                return;
            }

            var runY = _xs[0];
            var runX = _ys[0];
            var runPaint = _paints[0];
            
            var runStart = new SKPoint(runX, runY);

            // concatenate same lines to an own string
            var sb = new System.Text.StringBuilder();

            for (int i = 0; i < _xs.Count; i++)
            {
                // A change of line or paint draws the collected run at its starting point; e.g.
                // red "ab" then blue "c" on one line take two calls.
                if (runY != _ys[i] || runPaint != _paints[i])
                {
                    runStart.X = runX;
                    runStart.Y = runY;
                    // new line
                    canvas.DrawText(sb.ToString(), runStart, runPaint);
                    sb.Clear();

                    runY = _ys[i];
                    runX = _xs[i];
                    runPaint = _paints[i];
                }

                // Newlines hold a position but are not drawn.
                if(_text[i] != '\n')
                    sb.Append(_text[i]);
            }

            // render remaining characters
            if (sb.Length > 0)
            {
                // The last run is still pending after the loop and is drawn here.
                runStart.X = runX;
                runStart.Y = runY;
                canvas.DrawText(sb.ToString(), runStart, runPaint);
            }
        }

        public object Clone()
        {
            return SavableCloning.CreateClone(this);
        }
    }
}
