/*
 * Applies one relative change to every bubble in a selection, passing the five deltas to each
 * bubble's Shape.Transform and skipping selected items that are not bubbles. Unexecute applies the
 * same deltas negated.
 */
using System.Collections.Generic;

namespace LorreNor.Document.Actions {
    class BubbleTransformationAction : IAction {

        /// <summary>
        /// These are the values given to Transform; for example, dx of 10 is passed as 10 on
        /// Execute and as -10 on Unexecute.
        /// </summary>
        float _dx;
        float _dy;
        float _dw;
        float _dh;
        float _da;

        /// <summary>
        /// A copy of the collection as given, so undo moves the same bubbles after the selection
        /// has changed.
        /// </summary>
        private IReadOnlyCollection<ISelectable> _selected;

        public BubbleTransformationAction(IReadOnlyCollection<ISelectable> selected, float dx, float dy, float dw, float dh, float da) {
            _selected = new List<ISelectable>(selected);

            _dx = dx;
            _dy = dy;
            _dw = dw;
            _dh = dh;
            _da = da;
        }

        public void Execute() {
            foreach (var item in _selected) {
                if (item is Bubble) {
                    (item as Bubble).Shape.Transform(_dx, _dy, _dw, _dh, _da);
                }
            }
        }

        public void Unexecute() {
            foreach (var item in _selected) {
                if (item is Bubble) {
                    (item as Bubble).Shape.Transform(-_dx, -_dy, -_dw, -_dh, -_da);
                }
            }
        }
    }
}
