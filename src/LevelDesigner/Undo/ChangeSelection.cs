/*
 * Undo step that snapshots a section's selection grid and keeps the section's index.
 */
using UnityEngine;

namespace LevelDesigner.Undo
{
	public class ChangeSelection : UndoState
	{
		private int sectionIdx = -1;
		private SelectionBuffer selectionBuffer;

		public ChangeSelection (UndoQueue undoQueue, SectionViewLogic section) : base (undoQueue, UndoState.Type.ChangeSelection)
		{
			sectionIdx = undoQueue.document.sections.IndexOf(section);
			selectionBuffer = section.BackupSelectionGrid ();
		}
			
		public override void Restore ()
		{
			// Restores the section at the stored index, so the section list order must not have
			// changed since the snapshot.
			undoQueue.document.sections[sectionIdx].RestoreSelectionBuffer(selectionBuffer);
		}
		
		public override UndoState GetReciprocal ()
		{
			// The redo snapshot is taken from the current section's selection.
			return new ChangeSelection (undoQueue, undoQueue.document.CurrentSection).SetFriendlyName (friendlyName).MakeMinorStep (minorStep);
		}
	}
}
