/*
 * Sets the document background Fill's shader to the given bitmap, repeated in both directions.
 * Unexecute restores the earlier shader object.
 */
using SkiaSharp;

namespace LorreNor.Document.Actions {
    class SetDocumentBackgroundImageAction : IAction {
        Document _document;

        SKShader _newShader;
        SKShader _oldShader;

        public SetDocumentBackgroundImageAction(Document document, SKBitmap image) {
            _document = document;

            // The shader is built once here, so each Redo reuses the same shader object.
            _newShader = SKShader.CreateBitmap(image, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat);
            _oldShader = document.Fill.Shader;
        }

        public void Execute() {
            _document.Fill.Shader = _newShader;
        }

        public void Unexecute() {
            _document.Fill.Shader = _oldShader;
        }
    }
}
