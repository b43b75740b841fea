/*
 * Undo step that saves a section's selection grid and keeps the section's index. Its reciprocal is
 * a FinishSelectionBuffer step for the current section.
 */
using UnityEngine;

namespace LevelDesigner.Undo
{
  public class CreateSelectionBuffer : UndoState
  {
    private int sectionIdx = -1;
    private SelectionBuffer selectionBuffer;
    
    public CreateSelectionBuffer (UndoQueue undoQueue, SectionViewLogic section) : base (undoQueue, UndoState.Type.CreateSelectionBuffer)
    {
      sectionIdx = undoQueue.document.sections.IndexOf(section);
      selectionBuffer = section.BackupSelectionGrid ();
    }
    
    public override void Restore ()
    {
      SectionViewLogic section = undoQueue.document.sections[sectionIdx];
      // The current buffer is applied before the saved selection grid is put back.
      section.ApplyCurrentSelectionBuffer ();
      section.RestoreSelectionBuffer (selectionBuffer);
    }
    
    public override UndoState GetReciprocal ()
    {
      return new FinishSelectionBuffer (undoQueue, undoQueue.document.CurrentSection).SetFriendlyName (friendlyName).MakeMinorStep (minorStep);
    }
  }
}
