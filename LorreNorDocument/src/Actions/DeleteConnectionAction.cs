/*
 * Reversible step that removes one connection from the document's connection list on Execute and
 * adds the same object back on Unexecute.
 */
using System.Collections.Generic;

namespace LorreNor.Document.Actions {
    class DeleteConnectionAction : IAction {
        Connection _connection;
        Document _document;

        public DeleteConnectionAction(Connection connection, Document document) {
            _connection = connection;
            _document = document;
        }

        public void Execute() {
            _document.Connections.Remove(_connection);
        }

        public void Unexecute() {
            _document.Connections.Add(_connection);
        }
    }
}
