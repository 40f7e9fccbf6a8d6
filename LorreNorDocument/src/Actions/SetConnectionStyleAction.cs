/*
 * Sets a connection's line style, color and thickness as one undoable step. The constructor
 * captures the previous three values, and Unexecute restores them.
 */
using SkiaSharp;

namespace LorreNor.Document.Actions {
    class SetConnectionStyleAction : IAction {
        Connection _connection;

        Shapes.IConnectionStyle _style;
        SKColor _color;
        float _thickness;

        Shapes.IConnectionStyle _oldStyle;
        SKColor _oldColor;
        float _oldThickness;

        public SetConnectionStyleAction(Connection connection, Shapes.IConnectionStyle style, 
            SKColor color, float thickness) {
            _connection = connection;

            _style = style;
            _color = color;
            _thickness = thickness;

            // The style is cloned, while the color and thickness are copied by value, so the saved
            // style stays as it was even if the connection's current style object is changed
            // later.
            _oldStyle = (connection.ConnectionStyle.Clone() as Shapes.IConnectionStyle);
            _oldColor = connection.LineColor;
            _oldThickness = connection.LineThickness;
        }

        public void Execute() {
            _connection.LineColor = _color;
            _connection.ConnectionStyle = _style;
            _connection.LineThickness = _thickness;
        }

        public void Unexecute() {
            _connection.LineColor = _oldColor;
            _connection.ConnectionStyle = _oldStyle;
            _connection.LineThickness = _oldThickness;
        }
    }
}
