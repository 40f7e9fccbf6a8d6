/*
 * Replaces a bubble's rich text and keeps a snapshot of the old text for Unexecute.
 */
using LorreNor.Shapes;

namespace LorreNor.Document.Actions {
    class SetBubbleTextAction : IAction {

        Bubble _bubble;

        RichText _newText;
        RichText _oldText;

        public SetBubbleTextAction(Bubble bubble, RichText newText) {
            _bubble = bubble;

            // The text is cloned so that later edits to the live text leave the snapshot
            // unchanged; bubble.Text must be a RichTextView at this point.
            _oldText = ((bubble.Text as RichTextView).Clone() as RichText);
            _newText = newText;
        }

        public void Execute() {
            _bubble.Text = _newText;
        }

        public void Unexecute() {
            _bubble.Text = _oldText;
        }
    }
}
