using UnityEngine;
using UnityEngine.EventSystems;

namespace LevelDesigner.Tools
{
  public abstract class Tool
  {
    protected LevelDesignerRootLogic levelDesignerRootLogic = null;
    
    public Tool (LevelDesignerRootLogic levelDesignerRootLogic)
    {
      this.levelDesignerRootLogic = levelDesignerRootLogic;
    }
    
    public abstract void OnEnable ();
    public abstract void Update ();
    public abstract void OnDisable ();
    
    // Don't allow clicks to propagate if mouse down starts when clicking on the UI
    protected bool[] mouseWasDown = new bool[] {false, false, false};
    /// <summary>
    /// Per-button flags; ignoreMouse is latched at press time and cleared only on release, so a
    /// drag begun on UI stays ignored even after leaving it.
    /// </summary>
    protected bool[] ignoreMouse = new bool[] { false, false, false };
    protected void UpdateMouse ()
    {
      bool[] mouseDown = new bool[] {false, false, false};
      for(int i = 0; i< 3; i++)
      {
        mouseDown[i] = Input.GetMouseButton(i);
        if (!mouseWasDown[i]) {
          if (mouseDown [i]) { // Mouse down started
            // Checked only on the press frame, so later pointer movement over UI does not change
            // it.
            ignoreMouse [i] = EventSystem.current.IsPointerOverGameObject ();
          }
        } else { // Mouse was down
          if (!mouseDown[i]) { // Mouse up ended
            ignoreMouse [i] = false;
          }
        }
        mouseWasDown [i] = mouseDown [i];
      }
    }
  }
}
