/*
 * Undo step for the current section's two point-five offset flags. Restore copies the stored flags
 * back and refreshes the section list toggles. The reciprocal captures the section's present flags
 * in a new array.
 */
namespace LevelDesigner.Undo
{
  public class ChangePointFiveOffsets : UndoState
  {
    private bool [] pointFiveOffset = new bool [2];

    public ChangePointFiveOffsets (UndoQueue undoQueue, bool [] pointFiveOffset) : base (undoQueue, UndoState.Type.ChangePointFiveOffsets)
    {
      // Keeps the caller's array itself, so later writes to that array change what Restore
      // applies.
      this.pointFiveOffset = pointFiveOffset;
    }

    public override void Restore ()
    {
      Document d = undoQueue.document;

      for (int i = 0; i < 2; i++)
      {
        d.CurrentSection.pointFiveOffset [i] = pointFiveOffset [i];
      }
      d.levelDesigner.sectionListLogic.UpdatePointFiveToggles (d);
    }

    public override UndoState GetReciprocal ()
    {
      SectionViewLogic section = undoQueue.document.CurrentSection;
      bool [] reciprocal = new bool[] {
        section.pointFiveOffset [0],
        section.pointFiveOffset [1]
      };
      return new ChangePointFiveOffsets (undoQueue, reciprocal);
    }
  }
}
