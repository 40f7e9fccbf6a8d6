/*
 * Border line styles a bubble can carry; SetBubbleBorderAction saves and restores them.
 */
namespace LorreNor.Document {
    public enum BorderStyle {
        Solid,
        Dashed,
        Dotted,
        Fuzzy
    }
}
