/*
 * Action with no effect on the document: Execute adds one to State and Unexecute subtracts one, so
 * State holds the net count of runs.
 */
namespace LorreNor.Document.Actions {
    public class BlankAction : IAction {

        int _state = 0;

        public int State {
            get {
                return _state;
            }
        }

        public void Execute() {
            _state++;
        }

        public void Unexecute() {
            _state--;
        }
    }
}
