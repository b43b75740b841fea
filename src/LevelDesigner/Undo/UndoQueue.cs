using System.Collections.Generic;

namespace LevelDesigner.Undo
{
    /// <summary>
    /// Undo and redo history of one document. Both stacks keep their newest step last. Undoing a
    /// step first takes its reciprocal (the current state) onto the redo stack, then restores it;
    /// redo does the same the other way round. A new step clears the redo stack.
    /// </summary>
    public class UndoQueue
    {
        public Document document;
        public List<UndoState> undoStack = new List<UndoState>();
        public List<UndoState> redoStack = new List<UndoState>();

        public UndoQueue(Document document)
        {
            this.document = document;
        }

        public int NumMajorRedoSteps
        {
            get { return redoStack.FindAll(state => !state.minorStep).Count; }
        }

        public void PushUndoState(UndoState undoState)
        {
            undoStack.Add(undoState);
            redoStack.Clear();
            OnHistoryChange(false);
        }

        /// <summary>
        /// Undoes one major step: the minor steps above it, the step itself and the minor steps
        /// pushed just before it. With silent set the history list is not refreshed, for callers
        /// that undo several steps and refresh it once.
        /// </summary>
        public void Undo(bool silent = false)
        {
            if (Step(undoStack, redoStack))
            {
                OnHistoryChange(silent);
            }
        }

        /// <summary>
        /// Redoes one major step with its minor steps, the mirror of Undo.
        /// </summary>
        public void Redo(bool silent = false)
        {
            if (Step(redoStack, undoStack))
            {
                OnHistoryChange(silent);
            }
        }

        public void Purge()
        {
            undoStack.Clear();
            redoStack.Clear();
            OnHistoryChange(false);
        }

        /// <summary>
        /// Drops every step of the given type from both stacks, e.g. steps that refer to a closed
        /// dialog's objects.
        /// </summary>
        public void RemoveUndoStatesOfType<T>() where T : UndoState
        {
            undoStack.RemoveAll(state => state is T);
            redoStack.RemoveAll(state => state is T);
            OnHistoryChange(false);
        }

        private bool Step(List<UndoState> from, List<UndoState> to)
        {
            if (from.Count == 0)
            {
                return false;
            }

            bool majorDone = false;
            while (from.Count > 0)
            {
                UndoState state = from[from.Count - 1];
                if (majorDone && !state.minorStep)
                {
                    break;
                }

                from.RemoveAt(from.Count - 1);
                to.Add(state.GetReciprocal());
                state.Restore();
                majorDone |= !state.minorStep;
            }

            document.Dirty = true;
            return true;
        }

        private void OnHistoryChange(bool silent)
        {
            if (!silent && document.levelDesigner != null && document.levelDesigner.historyDialogLogic != null)
            {
                document.levelDesigner.historyDialogLogic.OnHistoryChange(document);
            }
        }
    }
}
