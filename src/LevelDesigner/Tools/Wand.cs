/*
 * Selects a connected region with one left click on an in-bounds cell of the background grid. It
 * pushes a selection undo state and picks a grid from the layer list's state. grid.WandSelectTiles
 * then collects cell indices from the clicked cell, and those indices are written into
 * selectionGrid as 1. Holding Shift adds to the selection; otherwise it replaces the selection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelDesigner.Tools
{
  public class Wand : Tool
  {
    public Wand (LevelDesignerRootLogic levelDesignerRootLogic) : base (levelDesignerRootLogic) { }

    public override void OnEnable () {}

    public override void Update ()
    {
      UpdateMouse ();

      Document document = levelDesignerRootLogic.CurrentDocument;

      // Wand logic
      if ((!ignoreMouse [0]) && (document != null) && (document.CurrentSection != null)) {
				SpriteGrid grid = document.CurrentSection.bgGrid;
				int[] position = grid.GridPositionUnderMouse ();
				if (position != null && grid.InBounds(position)) {
					// GetMouseButtonDown fires only on the press frame, so each click runs one
					// fill.
					if (!ignoreMouse [0] && Input.GetMouseButtonDown (0)) { // Left mouse
						FloodfillSelect (position);
					}
				}
      }
    }

    public override void OnDisable () {}
    
    public void FloodfillSelect (int[] gridPos)
    {
      Document document = levelDesignerRootLogic.CurrentDocument;
      Undo.UndoState undoState = new Undo.ChangeSelection (document.undoQueue, document.CurrentSection).SetFriendlyName ("Wand Selection");
      // Pushed before the selection changes, so it holds the previous selection.
      document.undoQueue.PushUndoState (undoState);
      
      SpriteGrid grid = null;
      switch (levelDesignerRootLogic.layerListLogic.activeLayerState) {
      default:
        break;
      // In All mode the slime grid is used if the clicked cell has a nonzero slime tile; every
      // other case uses bgGrid.
      case ActiveLayerState.All:
				if ( document.CurrentSection.slimeGrid.GetTile (gridPos) != 0) {
        	grid = document.CurrentSection.slimeGrid;
				} else if (document.CurrentSection.bgGrid.GetTile (gridPos) != 0) {
        	grid = document.CurrentSection.bgGrid;
				} else {
					grid = document.CurrentSection.bgGrid;
				}
        break;
      // List index 0 selects bgGrid and 1 selects slimeGrid; any other index leaves grid null and
      // shows the popup.
      case ActiveLayerState.Selected:
        switch (levelDesignerRootLogic.layerListLogic.listBoxLogic.SelectedEntryIndex) {
        default:
          break;
        case 0:
          grid = document.CurrentSection.bgGrid;
          break;
        case 1:
          grid = document.CurrentSection.slimeGrid;
          break;
        }
        break;
      case ActiveLayerState.Visible:
        // Prefer the fancier slimeGrid when performing selections based on visibility
        if (document.CurrentSection.slimeGrid.Visible) {
          // If neither grid is visible, grid stays null.
          grid = document.CurrentSection.slimeGrid;
        } else if (document.CurrentSection.bgGrid.Visible) {
          grid = document.CurrentSection.bgGrid;
        }
        break;
      }
      
      if(grid == null)
      {
        ErrorPopup.PopupMessage("Operation affects no layers.");
        return;
      }
      
      // The clicked cell's tile value is passed in with two empty sets, which WandSelectTiles
      // fills; selectedTiles ends up holding integer cell indices.
      int startTile = grid.GetTile (gridPos);
      HashSet<int> visitedTiles = new HashSet<int> ();    // Prevent tiles from being visited twice (creating infinite loops that crash Unity!)
      HashSet<int> selectedTiles = new HashSet<int> ();   // Results of the selection
      grid.WandSelectTiles (gridPos [0],
                         gridPos [1],
                         startTile,
                         visitedTiles,
                         selectedTiles);
      
      // An empty result leaves the current selection untouched.
      if (selectedTiles.Count > 0) {
        PerformSelection (selectedTiles);
      }
    }
    
    void PerformSelection (HashSet<int> selectedTiles)
    {
      // Despite its name, this variable holds the current section.
      SectionViewLogic document = levelDesignerRootLogic.CurrentDocument.CurrentSection;
      SpriteGrid selection = document.selectionGrid;
      
      // Deselect all if shift not held
      if (Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift)) {
        // Append to the current selection
        document.ApplyCurrentSelectionBuffer ();
      } else {
        // Remove selection from all points
        document.DeselectTiles ();
      }
      
      // Apply selection
      foreach (int selectedPos in selectedTiles) {
        selection.SetTile (selectedPos, 1);
      }
    }
  }
}
