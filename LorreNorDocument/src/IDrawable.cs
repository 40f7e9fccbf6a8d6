/*
 * Contract for objects that render themselves onto a SkiaSharp canvas.
 */
using SkiaSharp;

namespace LorreNor.Document {
    internal interface IDrawable {
        void Draw(SKCanvas canvas);
    }
}
