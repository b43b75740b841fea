/*
 * Makes a rectangular selection by dragging with the left button over the section's background
 * grid. StartSelection builds the undo state, keeps the existing selection if Shift is held and
 * clears it otherwise, and records the start cell. While the button stays down the end cell
 * follows the mouse, and the rectangle shows both as selectionGrid tool-modifier tiles and as a UI
 * box in screen space. On release the undo state is pushed and the modifier is applied. A right
 * click deselects everything.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LevelDesigner.Tools
{
public class SelectionRectangle : LevelDesigner.Tools.Tool
{

  bool dragging = false;
  Vector2 dragStartScreen;
  /// <summary>
  /// Held from the start of the drag until release; it is pushed only when the drag ends.
  /// </summary>
  Undo.UndoState dragUndoState;
  int[] dragStartPos = new int[] {
    -1,
    -1
  };
  int[] dragEndPos = new int[] {
    -1,
    -1
  };
  /// <summary>
  /// The old copies start equal to the current ones, so nothing is redrawn until a drag changes a
  /// corner.
  /// </summary>
  int[] oldDragStartPos = new int[] {
    -1,
    -1
  };
  int[] oldDragEndPos = new int[] {
    -1,
    -1
  };

  public SelectionRectangle (LevelDesignerRootLogic levelDesignerRootLogic) : base (levelDesignerRootLogic)
  {
  }

  public override void OnEnable () {}

  public override void Update ()
  {
    UpdateMouse ();

    bool endDrag = false;
    Document document = levelDesignerRootLogic.CurrentDocument;

    // Selection rectangle logic
    if ((!ignoreMouse [0]) || (!ignoreMouse [1])) {
      if (document != null && document.CurrentSection != null) {
        SpriteGrid grid = document.CurrentSection.bgGrid;
        int[] position = grid.GridPositionUnderMouse ();
        // While dragging, an out-of-bounds cell is still accepted and then clamped, so the
        // rectangle stops at the grid edge.
        if (position != null && (grid.InBounds (position) || dragging)) {
          int[] clampedPosition = grid.GetClampedPosition (position);
          if (!ignoreMouse [0]) { // Left mouse
            if (mouseWasDown [0]) {
              if (!dragging) {
                StartSelection (clampedPosition);
              } else {
                dragEndPos [0] = clampedPosition [0];
                dragEndPos [1] = clampedPosition [1];
              }
              UpdateDragRectangle ();
            } else if (dragging) {
              endDrag = true;
              dragging = false;
            }
          }
          if (!ignoreMouse [1] && mouseWasDown [1]) { // Right mouse
            levelDesignerRootLogic.DeselectAll ();
          }
        }
      }
    }

    if (endDrag) {
      // The undo state was made when the drag started, so it holds the selection as it was
      // before the rectangle.
      document.undoQueue.PushUndoState (dragUndoState);

      // Applies the tool-modifier rectangle to the selection grid and hides the UI box.
      document.CurrentSection.selectionGrid.ApplyToolModifier ();
      levelDesignerRootLogic.selectionDragRectangle.SetActive (false);
    } else if (dragStartPos [0] != oldDragStartPos [0]
                || dragStartPos [1] != oldDragStartPos [1]
                || dragEndPos [0] != oldDragEndPos [0]
                || dragEndPos [1] != oldDragEndPos [1]) {
      // Drag buffer changed- clear old buffer and make new one
      oldDragEndPos [0] = dragEndPos [0];
      oldDragEndPos [1] = dragEndPos [1];
      oldDragStartPos [0] = dragStartPos [0];
      oldDragStartPos [1] = dragStartPos [1];
      // Old modifier tiles are cleared first, so shrinking the rectangle leaves nothing behind.
      document.CurrentSection.selectionGrid.ClearAllToolModifierTiles ();
      document.CurrentSection.selectionGrid.SetToolModifierRectangle (dragStartPos, dragEndPos, 1);
    }

  }

  public override void OnDisable () {}

  void StartSelection (int[] pos)
  {
    Document document = levelDesignerRootLogic.CurrentDocument;
    dragUndoState = new Undo.ChangeSelection (document.undoQueue, document.CurrentSection).SetFriendlyName ("Rectangular Selection");
    // With Shift held the existing selection is kept and the rectangle adds to it; otherwise the
    // selection is cleared first.
    if (Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift)) {
      document.CurrentSection.ApplyCurrentSelectionBuffer ();
    } else {
      document.CurrentSection.DeselectTiles ();
    }
    dragging = true;
    dragStartPos [0] = pos [0];
    dragStartPos [1] = pos [1];
    dragEndPos [0] = pos [0];
    dragEndPos [1] = pos [1];
    dragStartScreen = Input.mousePosition;
    levelDesignerRootLogic.selectionDragRectangle.SetActive (true);
    UpdateDragRectangle ();
    // Draws the first one-cell rectangle right away; the comparison in Update then sees the new
    // corners and redraws it that same frame.
    document.CurrentSection.selectionGrid.SetToolModifierRectangle (dragStartPos, dragEndPos, 1);
  }

  void UpdateDragRectangle ()
  {
    if (dragging) {
      RectTransform rect = (RectTransform)levelDesignerRootLogic.selectionDragRectangle.transform;
      RectTransform canvasRect = levelDesignerRootLogic.mainCanvasGroup.GetComponent <RectTransform> ();
      // The corners are ordered so the box can be dragged in any direction from its start.
      Vector2 surfaceMinMousePoint = new Vector2 (
        Mathf.Min (dragStartScreen.x, Input.mousePosition.x),
        Mathf.Min (dragStartScreen.y, Input.mousePosition.y));
      Vector2 surfaceMaxMousePoint = new Vector2 (
        Mathf.Max (dragStartScreen.x, Input.mousePosition.x),
        Mathf.Max (dragStartScreen.y, Input.mousePosition.y));
      rect.position = surfaceMinMousePoint;
      // The pixel extent is converted to canvas units using canvasRect.sizeDelta over the screen
      // size, so the box matches on a canvas that is scaled.
      rect.sizeDelta = (surfaceMaxMousePoint - surfaceMinMousePoint).Mul (canvasRect.sizeDelta.Div (new Vector2 (Screen.width, Screen.height)));
    }
  }
}
}
