/*
 * Reversible step that removes one bubble from the document's bubble list on Execute and adds it
 * back on Unexecute.
 */
using System.Collections.Generic;

namespace LorreNor.Document.Actions {
    class DeleteBubbleAction : IAction {
        Bubble _bubble;
        Document _document;

        public DeleteBubbleAction(Bubble bubble, Document document) {
            _bubble = bubble;
            _document = document;
        }

        public void Execute() {
            _document.Bubbles.Remove(_bubble);
        }

        public void Unexecute() {
            _document.Bubbles.Add(_bubble);
        }
    }
}
