/*
 * Horizontal text alignment choices; the editor's sample view uses CENTER.
 */
namespace LorreNor.Shapes
{
    public enum TextAlignment
    {
        LEFT,
        CENTER,
        RIGHT
    }
}
