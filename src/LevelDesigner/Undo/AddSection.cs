using UnityEngine;

namespace LevelDesigner.Undo
{
  /// <summary>
  /// Undo step for an added section: it removes the last section, which assumes the added section
  /// was appended at the end.
  /// </summary>
  public class AddSection : UndoState
  {
    public AddSection (UndoQueue undoQueue) : base (undoQueue, UndoState.Type.AddSection) {}
    
    public override void Restore() {
      undoQueue.document.levelDesigner.DeleteSection (undoQueue.document.sections.Count - 1);
    }
    
    public override UndoState GetReciprocal ()
    {
      // Redo rebuilds the section from the current section, which must be the one just added.
      return new DeleteSection (undoQueue, undoQueue.document.CurrentSection).SetFriendlyName (friendlyName).MakeMinorStep (minorStep);
    }
  }
}
