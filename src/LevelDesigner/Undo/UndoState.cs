namespace LevelDesigner.Undo
{
    /// <summary>
    /// One step in a document's undo history. Restore brings the document back to the state the
    /// step recorded; GetReciprocal, taken just before Restore, records the current state so the
    /// step can be redone. A minor step is undone and redone together with the major step it
    /// belongs to and is left out of the history list.
    /// </summary>
    public abstract class UndoState
    {
        public enum Type
        {
            AddSection,
            ChangePointFiveOffsets,
            ChangeSection,
            ChangeSelection,
            CreateSelectionBuffer,
            DeleteSection,
            DestroySelectionBuffer,
            FinishSelectionBuffer,
            MoveSelectionBuffer,
            SetLevelScene,
            SpawnSelectionBuffer
        }

        public UndoQueue undoQueue;
        public Type type;
        public string friendlyName;
        public bool minorStep;

        protected UndoState(UndoQueue undoQueue, Type type)
        {
            this.undoQueue = undoQueue;
            this.type = type;
        }

        public abstract void Restore();

        public abstract UndoState GetReciprocal();
    }
}
