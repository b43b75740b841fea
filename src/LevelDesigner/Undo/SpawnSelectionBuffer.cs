namespace LevelDesigner.Undo
{
    /// <summary>
    /// Undo step for a selection buffer that appeared on a section: restoring it removes the
    /// floating buffer again. Its reciprocal is a DestroySelectionBuffer, which brings the buffer
    /// back.
    /// </summary>
    public class SpawnSelectionBuffer : UndoState
    {
        private int sectionIdx;

        public SpawnSelectionBuffer(UndoQueue undoQueue, SectionViewLogic section) : base(undoQueue, Type.SpawnSelectionBuffer)
        {
            sectionIdx = undoQueue.document.sections.IndexOf(section);
        }

        public override void Restore()
        {
            undoQueue.document.sections[sectionIdx].DestroySelectionBuffer();
        }

        public override UndoState GetReciprocal()
        {
            // Taken before Restore, so it clones the buffer that Restore is about to remove.
            return new DestroySelectionBuffer(undoQueue, undoQueue.document.sections[sectionIdx])
                .SetFriendlyName(friendlyName)
                .MakeMinorStep(minorStep);
        }
    }
}
