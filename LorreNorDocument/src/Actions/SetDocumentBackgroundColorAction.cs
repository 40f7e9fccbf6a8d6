/*
 * Sets the color of the document's background Fill. It keeps the color found there at construction
 * so that Unexecute can write it back.
 */
using SkiaSharp;

namespace LorreNor.Document.Actions {
    class SetDocumentBackgroundColorAction : IAction {
        Document _document;

        SKColor _color;
        SKColor _oldColor;

        public SetDocumentBackgroundColorAction(Document document, SKColor color) {
            _document = document;

            _color = color;
            _oldColor = document.Fill.Color;
        }

        public void Execute() {
            _document.Fill.Color = _color;
        }

        public void Unexecute() {
            _document.Fill.Color = _oldColor;
        }
    }
}
