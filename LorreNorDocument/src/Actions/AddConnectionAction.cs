/*
 * Reversible step that appends one connection to the document's connection list on Execute and
 * removes that same connection object on Unexecute.
 */
using System.Collections.Generic;

namespace LorreNor.Document.Actions {
    class AddConnectionAction : IAction {
        Connection _connection;
        Document _document;

        public AddConnectionAction(Connection connection, Document document) {
            _connection = connection;
            _document = document;
        }

        public void Execute() {
            _document.Connections.Add(_connection);
        }

        public void Unexecute() {
            _document.Connections.Remove(_connection);
        }
    }
}
