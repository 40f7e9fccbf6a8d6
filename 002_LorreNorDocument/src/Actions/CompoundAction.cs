namespace LorreNor.Document.Actions {
    /// <summary>
    /// Runs its parts as one undo step; Unexecute goes in the same forward order, not reversed.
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
            foreach (IAction action in _actions) {
                action.Unexecute();
            }
        }
    }
}
