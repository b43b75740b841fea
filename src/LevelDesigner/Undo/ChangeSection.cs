/*
 * Undo step that snapshots a whole section with BackupAsSelectionBuffer and keeps the section's
 * index.
 */
using UnityEngine;

namespace LevelDesigner.Undo
{
	public class ChangeSection : UndoState
	{
		private int sectionIdx = -1;
		private SelectionBuffer selectionBuffer;

		public ChangeSection (UndoQueue undoQueue, SectionViewLogic section) : base (undoQueue, UndoState.Type.ChangeSection)
		{
			sectionIdx = undoQueue.document.sections.IndexOf(section);
			selectionBuffer = section.BackupAsSelectionBuffer ();
		}
			
		public override void Restore ()
		{
			// Looks the section up by its stored index, so it needs the section list in the same
			// order as when the snapshot was taken.
			undoQueue.document.sections[sectionIdx].RestoreSelectionBuffer(selectionBuffer);
		}
		
		public override UndoState GetReciprocal ()
		{
			// The redo snapshot is taken from the current section.
			return new ChangeSection (undoQueue, undoQueue.document.CurrentSection).SetFriendlyName (friendlyName).MakeMinorStep (minorStep);
		}
	}
}
