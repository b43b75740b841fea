using UnityEngine;

namespace LevelDesigner.Undo
{
  /// <summary>
  /// Undo step for an added section: it removes the section at the index it was added at.
  /// </summary>
  public class AddSection : UndoState
  {
    private int sectionIdx = -1;

    public AddSection (UndoQueue undoQueue, int sectionIdx) : base (undoQueue, UndoState.Type.AddSection)
    {
      this.sectionIdx = sectionIdx;
    }
    
    public override void Restore() {
      undoQueue.document.levelDesigner.DeleteSection (sectionIdx);
    }
    
    public override UndoState GetReciprocal ()
    {
      // Redo rebuilds the section from the one that this step removes.
      return new DeleteSection (undoQueue, undoQueue.document.sections[sectionIdx]).SetFriendlyName (friendlyName).MakeMinorStep (minorStep);
    }
  }
}
