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

            if(_xs.Count <= 0)
            {
                return;
            }

            var ol = _xs[0];
            var ot = _ys[0];
            var op = _paints[0];
            
            // X and Y are put in swapped here, but both are set again before every draw.
            var opoint = new SKPoint(ot, ol);

            // concatenate same lines to an own string
            var sb = new System.Text.StringBuilder();

            for (int i = 0; i < _xs.Count; i++)
            {
                // A run ends when the baseline or the paint changes, so each DrawText call uses
                // one line and one format.
                if (ol != _ys[i] || op != _paints[i])
                {
                    opoint.X = ot;
                    opoint.Y = ol;
                    // new line
                    canvas.DrawText(sb.ToString(), opoint, op);
                    sb.Clear();

                    ol = _ys[i];
                    ot = _xs[i];
                    op = _paints[i];
                }

                // A newline keeps its position but is not drawn.
                if(_text[i] != '\n')
                    sb.Append(_text[i]);
            }

            // render remaining characters
            if (sb.Length > 0)
            {
                opoint.X = ot;
                opoint.Y = ol;
                canvas.DrawText(sb.ToString(), opoint, op);
            }
        }

        public object Clone()
        {
            return SavableCloning.CreateClone(this);
        }
    }
}
