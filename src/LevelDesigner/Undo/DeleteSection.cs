/*
 * Undo step for a deleted section. It keeps the section's index, a full snapshot of its contents
 * and a clone of its prefs, which stays null if the section had none.
 */
using UnityEngine;

namespace LevelDesigner.Undo
{
  public class DeleteSection : UndoState
  {
    private SelectionBuffer selectionBuffer = null;
    private Game.SectionPrefs sectionPrefs = null;
    private int sectionIdx = -1;
    
    public DeleteSection (UndoQueue undoQueue, SectionViewLogic section) : base (undoQueue, UndoState.Type.DeleteSection)
    {
      sectionIdx = undoQueue.document.sections.IndexOf (section);
      selectionBuffer = section.BackupAsSelectionBuffer ();
      if(section.sectionPrefs != null)
        sectionPrefs = section.sectionPrefs.MakeClone<Game.SectionPrefs> ();
    }
    
    public override void Restore ()
    {
      // Rebuilds the section at its old index from the saved snapshot and prefs.
      undoQueue.document.levelDesigner.CreateSection (sectionIdx, selectionBuffer, sectionPrefs);
    }
    
    public override UndoState GetReciprocal ()
    {
      // Redo removes the section again from that same index.
      return new AddSection (undoQueue, sectionIdx).SetFriendlyName (friendlyName).MakeMinorStep (minorStep);
    }

  }
}
