/*
 * Undo steps for a tile map section's selection buffer. Each step records the section by its index
 * in the document's section list, plus a snapshot taken when it is constructed. Restore looks the
 * section up by that index and puts the snapshot back. GetReciprocal builds the opposite step and
 * copies over the friendly name and minor-step flag. The two buffer-removal steps pair with spawn
 * or create steps built on the document's current section, while a move pairs with another move.
 */
namespace LevelDesigner.Undo
{
	using UnityEngine;

	public class DestroySelectionBuffer : UndoState
	{
		private int sectionIdx;

		private SelectionBuffer selectionBuffer;

		public DestroySelectionBuffer(UndoQueue undoQueue, SectionViewLogic section) : base(undoQueue, Type.DestroySelectionBuffer)
		{
			// The section is kept as an index, so Restore assumes that index still names the same
			// section.
			this.sectionIdx = undoQueue.document.sections.IndexOf(section);
			this.selectionBuffer = section.currentSelectionBuffer.Clone();
		}

		public override void Restore()
		{
			SectionViewLogic section = undoQueue.document.sections[sectionIdx];
			// An existing buffer is only logged here; it is still replaced below.
			if (section.currentSelectionBuffer != null)
			{
				Debug.LogError("Selection buffer is still set.");
			}
			section.currentSelectionBuffer = selectionBuffer;
			section.ApplySelectionBufferOnToolModifier(section.currentSelectionBuffer);
		}

		override public UndoState GetReciprocal()
		{
			return new SpawnSelectionBuffer(undoQueue, undoQueue.document.CurrentSection)
				.SetFriendlyName(friendlyName)
				.MakeMinorStep(minorStep);
		}
	}

	public class FinishSelectionBuffer : UndoState
	{
		private int sectionIdx;

		private SelectionBuffer selectionBuffer;

		public FinishSelectionBuffer(UndoQueue undoQueue, SectionViewLogic section) : base(undoQueue, Type.FinishSelectionBuffer)
		{
			this.sectionIdx = undoQueue.document.sections.IndexOf(section);
			this.selectionBuffer = section.currentSelectionBuffer.Clone();
		}

		public override void Restore()
		{
			SectionViewLogic section = undoQueue.document.sections[sectionIdx];
			if (section.currentSelectionBuffer != null)
			{
				Debug.LogError("Selection buffer is still set.");
			}
			section.currentSelectionBuffer = selectionBuffer;
			// Unlike DestroySelectionBuffer, this clears the restored buffer's masked tiles and
			// wipes the section's selection grid before the buffer is reapplied.
			section.currentSelectionBuffer.ClearTilesWithSelectionMask();
			section.selectionGrid.ClearAllTiles();
			section.ApplySelectionBufferOnToolModifier(section.currentSelectionBuffer);
		}

		override public UndoState GetReciprocal()
		{
			return new CreateSelectionBuffer(undoQueue, undoQueue.document.CurrentSection)
				.SetFriendlyName(friendlyName)
				.MakeMinorStep(minorStep);
		}
	}

	public class MoveSelectionBuffer : UndoState
	{
		private int sectionIdx;

		private int[] originalPosition;

		public MoveSelectionBuffer(UndoQueue undoQueue, SectionViewLogic section) : base(undoQueue, Type.MoveSelectionBuffer)
		{
			this.sectionIdx = undoQueue.document.sections.IndexOf(section);
			// Only the top-left corner is recorded, since undoing a move needs just the offset
			// back to it.
			this.originalPosition = section.currentSelectionBuffer.GetTopLeft();
		}

		public override void Restore()
		{
			var section = undoQueue.document.sections[sectionIdx];

			var currentTopLeft = section.currentSelectionBuffer.GetTopLeft();

			// The buffer's tool-modifier tiles are erased at the current position and reapplied
			// after the move.
			section.EraseToolModifiers(section.currentSelectionBuffer);

			// The buffer moves by the recorded top-left minus the current one. For example, a
			// recorded (2,5) and a current (6,3) give an offset of (-4,2).
			section.currentSelectionBuffer.MoveAll(new int[] {
				originalPosition[0] - currentTopLeft[0],
				originalPosition[1] - currentTopLeft[1]
			});

			section.ApplySelectionBufferOnToolModifier(section.currentSelectionBuffer);
		}

		override public UndoState GetReciprocal()
		{
			// The new step snapshots the buffer's top-left as it stands when this is called.
			var section = undoQueue.document.sections[sectionIdx];
			return new MoveSelectionBuffer(undoQueue, section)
				.SetFriendlyName(friendlyName)
				.MakeMinorStep(minorStep);
		}
	}
}
