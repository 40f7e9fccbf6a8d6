/*
 * Contract for an undoable document change: Execute applies it and Unexecute reverses it.
 */
namespace LorreNor.Document.Actions {
    public interface IAction {
        void Execute();
        void Unexecute();
    }
}
