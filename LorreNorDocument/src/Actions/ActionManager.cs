/*
 * Keeps undo and redo lists of IAction objects for the document. RunAction records a new action in
 * the history and clears the redo list. Undo moves the newest history entry to the redo list and
 * reverses it, and Redo moves it back and applies it again. Both lists are capped at ACTION_LIMIT
 * by dropping their oldest entries, and each recorded change refreshes LastActionTime.
 */
using System;
using System.Collections.Generic;
using LorreNor.Common;

namespace LorreNor.Document.Actions {
    public class ActionManager {
        /// <summary>
        /// Shared by every manager; with 20, recording a 21st action drops the oldest history
        /// entry.
        /// </summary>
        public static int ACTION_LIMIT = 20;

        List<IAction> _history = new List<IAction>();
        List<IAction> _future = new List<IAction>();
        private long _lastAction = 0;

        /// <summary>
        /// A silent run executes the action without recording it, so it cannot be undone and leaves
        /// the redo list and LastActionTime as they were.
        /// </summary>
        public void RunAction(IAction action, bool silent = false) {
            if (!silent) {
                _future.Clear();
                _history.Add(action);

                Prune();

                UpdateLastAction();
            }

            action.Execute();
            Debug.Write(this, "Run action: " + action.ToString());
        }

        public void Undo() {
            if (CanUndo()) {
                var action = _history[_history.Count - 1];
                _history.RemoveAt(_history.Count - 1);
                _future.Add(action);

                Prune();

                UpdateLastAction();

                action.Unexecute();
            }
        }
        public void Redo() {
            if (CanRedo()) {
                var action = _future[_future.Count - 1];
                _future.RemoveAt(_future.Count - 1);
                _history.Add(action);

                Prune();

                UpdateLastAction();

                action.Execute();
            }
        }

        public bool CanUndo() {
            return _history.Count > 0;
        }

        public bool CanRedo() {
            return _future.Count > 0;
        }

        /// <summary>
        /// A Stopwatch timestamp, which only grows, so it orders edits and saves however long the
        /// machine has been running.
        /// </summary>
        public long LastActionTime {
            get {
                return _lastAction;
            }
        }

        private void UpdateLastAction() {
            _lastAction = System.Diagnostics.Stopwatch.GetTimestamp();
        }

        private void Prune() {
            if (_history.Count > ACTION_LIMIT) {
                _history.RemoveRange(0, _history.Count - ACTION_LIMIT);
            }
            if (_future.Count > ACTION_LIMIT) {
                _future.RemoveRange(0, _future.Count - ACTION_LIMIT);
            }
        }
    }
}
