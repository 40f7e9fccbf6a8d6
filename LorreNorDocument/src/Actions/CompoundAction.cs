namespace LorreNor.Document.Actions {
    /// <summary>
    /// Runs its parts as one undo step; Unexecute goes in reverse order.
    /// </summary>
    class CompoundAction : IAction {
        IAction[] _actions;

        public CompoundAction(params IAction[] actions) {
            _actions = actions;
        }

        public void Execute() {
            foreach (IAction action in _actions) {
                action.Execute();
            }
        }

        public void Unexecute() {
            for (int i = _actions.Length - 1; i >= 0; i--) {
                _actions[i].Unexecute();
            }
        }
    }
}
