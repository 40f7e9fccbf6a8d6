/*
 * Replaces a connection's text string. Unexecute restores the string the connection held when the
 * action was built, so the action must be built before the text changes.
 */
namespace LorreNor.Document.Actions {
    class SetConnectionTextAction : IAction {
        Connection _connection;

        string _newText;
        string _oldText;

        public SetConnectionTextAction(Connection connection, string newText) {
            _connection = connection;

            _oldText = _connection.Text;
            _newText = newText;
        }

        public void Execute() {
            _connection.Text = _newText;
        }

        public void Unexecute() {
            _connection.Text = _oldText;
        }
    }
}
