/*
 * Reversible step that adds one bubble to the document's bubble list on Execute and removes that
 * same bubble again on Unexecute.
 */
using System.Collections.Generic;

namespace LorreNor.Document.Actions {
    class AddBubbleAction : IAction {
        Bubble _bubble;
        Document _document;

        public AddBubbleAction(Bubble bubble, Document document) {
            _bubble = bubble;
            _document = document;
        }

        public void Execute() {
            _document.Bubbles.Add(_bubble);
        }

        public void Unexecute() {
            _document.Bubbles.Remove(_bubble);
        }
    }
}
