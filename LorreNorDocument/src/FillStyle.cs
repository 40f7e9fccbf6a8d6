/*
 * Fill modes a bubble carries alongside its fill color; SetBubbleFillAction saves and restores
 * them.
 */
namespace LorreNor.Document {
    public enum FillStyle {
        Solid,
        RadialGradientLight,
        RadialGradientDark,
        LinearGradientLight,
        LinearGradientDark,
    }
}
