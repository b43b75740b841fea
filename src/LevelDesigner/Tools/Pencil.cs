/*
 * Runs the pencil tool each frame, editing the current section under the mouse according to the
 * palette's current placeable. Cell types write into sprite grids, while Barrier and Louver write
 * into edge grids. The left button places and the right button clears, and every edit keeps going
 * on each frame while the button is held. The first edit of each press pushes one undo snapshot of
 * the section, which covers the whole stroke until release. A second pass then draws a preview,
 * either the tile highlighter or the edge block quad. OnEnable must run before Update, since it
 * creates both previews.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Game;

namespace LevelDesigner.Tools
{
public class Pencil : LevelDesigner.Tools.Tool
{
  private TileHighlight tileHighlighter = null;
  private SpriteRenderer edgeBlockPreviewQuad = null;

  /// <summary>
  /// Indexed like the base class's mouseWasDown (0 left, 1 right, 2 middle); a flag is set by the
  /// first edit of a press and cleared on the frame the button is seen up, so StartStroke pushes
  /// only one undo state per drag.
  /// </summary>
  private bool[] strokeStarted = new bool[] {false, false, false}; // Left, Right, Middle

  public Pencil (LevelDesignerRootLogic levelDesignerRootLogic) : base (levelDesignerRootLogic)
  {
  }

  public override void OnEnable ()
  {
    // Create highlight quad
    tileHighlighter = new TileHighlight (levelDesignerRootLogic, this);
    tileHighlighter.Initialize ();

    // Set reference to the selectionQuadPrefab instance
    GameObject edgeBlockPreviewQuadObj = (GameObject)GameObject.Instantiate (levelDesignerRootLogic.selectionQuadPrefab);
    edgeBlockPreviewQuad = edgeBlockPreviewQuadObj.GetComponent<SpriteRenderer>();
    edgeBlockPreviewQuad.gameObject.SetActive (false);
  }

  public override void Update ()
  {
    // Must run first: it refreshes mouseWasDown and sets ignoreMouse for a press that began over
    // UI, and that flag holds until the button is released.
    UpdateMouse ();
  
    Document document = levelDesignerRootLogic.CurrentDocument;
    Placeable placeable = levelDesignerRootLogic.objectPaletteLogic.GetCurrentPlaceable ();
    
    // Pencil logic
    if ((!ignoreMouse [0]) || (!ignoreMouse [1])) {
      if (document != null && document.CurrentSection != null) {
      	// Every cell type here is located through bgGrid and handed to PlaceGridObject, which
      	// chooses the grid itself; SlimeTile is listed so that it reaches the slime branch there.
      	switch (placeable.type) {
				case Placeable.Type.BackgroundTile:
				case Placeable.Type.SlimeTile:
				case Placeable.Type.Item:
				case Placeable.Type.Hider:
				case Placeable.Type.Treasure:
				case Placeable.Type.Cage:
				case Placeable.Type.Cover:
				case Placeable.Type.FTSpawner:
                case Placeable.Type.Modifier:
                case Placeable.Type.Obscurity:
                case Placeable.Type.TutorialPath1:
                case Placeable.Type.TutorialPath2:
                case Placeable.Type.TutorialPath3:
                case Placeable.Type.TutorialPath4:
                case Placeable.Type.TutorialFocus1:
                case Placeable.Type.TutorialFocus2:
                case Placeable.Type.TutorialFocus3:
                case Placeable.Type.TutorialFocus4:
					SpriteGrid grid = document.CurrentSection.bgGrid;
					int[] position = grid.GridPositionUnderMouse ();
					if (position != null && grid.InBounds (position)) {
						// Left takes priority, so holding both buttons places and never clears.
						if (!ignoreMouse[0] && mouseWasDown[0]) { // Left mouse
							StartStroke(0);
							// Runs on every held frame, so dragging paints each cell the mouse
							// crosses; passing over the same cell again rewrites the same value.
							PlaceGridObject (position, placeable);
						} else if (!ignoreMouse[1] && mouseWasDown[1]) { // Right mouse
							StartStroke(1);
							// Clears every active sprite-grid layer at this cell, not only the
							// layer of the selected placeable.
							ClearAllGridObjectsAt(position);
						}
					}
					break;
				case Placeable.Type.Barrier:
					EdgeGridEditor barrierGrid = document.CurrentSection.edgeGrids [Game.EdgeBlockLayerType.Barrier];
					EditEdgeBlock(barrierGrid);
					break;
				case Placeable.Type.Louver:
					EdgeGridEditor louverGrid = document.CurrentSection.edgeGrids [Game.EdgeBlockLayerType.Louver];
					// Louvers pass noPlacementOffset as true, matching the forceOffset used by
					// their preview below.
					EditEdgeBlock(louverGrid, true);
					break;
      	}
			}
    }

    // End strokes
    for (int i = 0; i < 3; i++) {
      if (strokeStarted [i] && !mouseWasDown [i]) {
        EndStroke (i);
      }
    }

    // The preview runs separately from editing and is updated even when no button is down.
    switch (placeable.type) {
    case Placeable.Type.BackgroundTile:
    case Placeable.Type.SlimeTile:
    case Placeable.Type.Item:
    case Placeable.Type.Hider:
    case Placeable.Type.Treasure:
    case Placeable.Type.Cage:
    case Placeable.Type.Cover:
    case Placeable.Type.FTSpawner:
    case Placeable.Type.Modifier:
    case Placeable.Type.Obscurity:
    case Placeable.Type.TutorialPath1:
    case Placeable.Type.TutorialPath2:
    case Placeable.Type.TutorialPath3:
    case Placeable.Type.TutorialPath4:
    case Placeable.Type.TutorialFocus1:
    case Placeable.Type.TutorialFocus2:
    case Placeable.Type.TutorialFocus3:
    case Placeable.Type.TutorialFocus4:
      // Hide edge block highlighter
      edgeBlockPreviewQuad.gameObject.SetActive(false);

      // Show highlight
      if ((!EventSystem.current.IsPointerOverGameObject ()) && (!ignoreMouse [0])) {
        // The relative position places the highlight; the bgGrid position only decides its valid
        // or invalid colour.
        int[] position = document.CurrentSection.RelativeGridPositionUnderMouse ();
        int[] gridPosition = document.CurrentSection.bgGrid.GridPositionUnderMouse ();
        if (position != null) {
          tileHighlighter.ShowAtPosition (position, gridPosition);
        }
      } else {
        tileHighlighter.Hide ();
      }
      break;

    case Placeable.Type.Barrier:
      EdgeGridEditor barrierGrid = document.CurrentSection.edgeGrids [Game.EdgeBlockLayerType.Barrier];
      ShowEdgeBlockPreview (barrierGrid);
      break;

    case Placeable.Type.Louver:
      EdgeGridEditor edgeGrid = document.CurrentSection.edgeGrids [Game.EdgeBlockLayerType.Louver];
      LouverGridEditor louverGrid = (LouverGridEditor)edgeGrid;
      // Louvers use a forced offset and a rotation that their grid derives from the palette index.
      ShowEdgeBlockPreview (louverGrid, true, true, louverGrid.LouverPlaceableIdToAngle (placeable.index));
      break;
    }

    if(Input.GetKeyUp(KeyCode.I))
    {
		int[] position = document.CurrentSection.bgGrid.GridPositionUnderMouse ();
		if (position != null)
			Debug.Log("Pencil at pos: "+position[0]+" "+position[1]);
    }
  }

  private void EditEdgeBlock(EdgeGridEditor edgeGrid, bool noPlacementOffset = false) {
    // Place or clear edge block logic
    int[] position;
    bool top;
    Placeable placeable = levelDesignerRootLogic.objectPaletteLogic.GetCurrentPlaceable ();
    // Returns the cell and whether the target is its top edge (top) or the other edge.
    edgeGrid.GetEdgeBlockPositionAtMouse (placeable.index, out position, out top, noPlacementOffset);
    if (position != null && edgeGrid.InBounds (position)) {
      if (!ignoreMouse [0] && mouseWasDown [0]) { // Left mouse
        // Placement happens on the press frame, or while dragging only when the mouse is over
        // sqrt(2)*0.25 ≈ 0.354 grid units from the nearest grid point. For example, (3.1, 4.1) is
        // 0.141 away and places nothing, while (3.5, 4.0) is 0.5 away and places.
        if (Input.GetMouseButtonDown (0) || GetMouseDistanceFromClosestGridPoint () > Mathf.Sqrt (2) * 0.25f) {
          StartStroke (0);
          PlaceEdgeBlockObject (edgeGrid, position, top, placeable);
        }
      } else if (!ignoreMouse [1] && mouseWasDown [1]) { // Right mouse
        // Clearing has no distance check, so it acts on every held frame.
        StartStroke (1);
        ClearEdgeBlockObject (edgeGrid, position, top);
      }
    }
  }

  private void ShowEdgeBlockPreview (EdgeGridEditor edgeGrid,
                                     bool forceOffset = false,
                                     bool forceRotation = false,
                                     float rotationAngle = 0f)
  {
    Document document = levelDesignerRootLogic.CurrentDocument;
    Placeable placeable = levelDesignerRootLogic.objectPaletteLogic.GetCurrentPlaceable ();
    
    // Show edge block highlighter instead
    Vector3 gridPlacementOffset = new Vector3 ();
    // Only one preview shows at a time, so the cell highlighter is hidden while an edge type is
    // selected.
    tileHighlighter.Hide ();
    if ((!EventSystem.current.IsPointerOverGameObject ()) && (!ignoreMouse [0])) {
      int[] position;
      bool top;
      edgeGrid.GetEdgeBlockPositionAtMouse (placeable.index, out position, out top, forceOffset);
      // With forceOffset, the grid supplies the offset for this placeable and edge; without it,
      // 0.5 is added to x for a top edge and to y otherwise. For example, the top edge of cell (2,
      // 3) with zero grid offsets lands at (2.5, 3).
      if (forceOffset) {
        gridPlacementOffset = edgeGrid.EdgeBlockPlaceableIDToGridPlacementOffset (placeable.index, top);
      }
      if (position != null) {
        Vector3 localPosition = new Vector3 (position [0] + edgeGrid.offsetX, position [1] - edgeGrid.offsetY);

        if (forceOffset) {
          localPosition += gridPlacementOffset;
        } else {
          localPosition [top ? 0 : 1] += 0.5f;
        }
        
        // Y is negated because rows count downward in world space; with tile size s, (2.5, 3)
        // becomes (2.5s, -3s).
        Vector3 positionOffset = new Vector3 (localPosition [0] * TileGridResources.tileSize, -localPosition [1] * TileGridResources.tileSize);

        edgeBlockPreviewQuad.gameObject.SetActive (true);
        // Top edges keep the section's rotation, other edges turn 90° about Z, and forced rotation
        // uses the given angle instead.
        if (forceRotation) {
          edgeBlockPreviewQuad.transform.rotation = document.CurrentSection.transform.rotation * Quaternion.AngleAxis (rotationAngle, Vector3.forward);
        } else if (top) {
          edgeBlockPreviewQuad.transform.rotation = document.CurrentSection.transform.rotation;
        } else {
          edgeBlockPreviewQuad.transform.rotation = document.CurrentSection.transform.rotation * Quaternion.AngleAxis (90, Vector3.forward);
        }
        // The offset is rotated by the section's rotation, so the preview follows a rotated
        // section.
        edgeBlockPreviewQuad.transform.position = document.CurrentSection.transform.position + document.CurrentSection.transform.rotation * positionOffset;
        edgeBlockPreviewQuad.sprite = edgeGrid.GetEdgeBlockSprite (placeable.index);
        
        // One above the edge grid's order draws the preview over that grid's blocks.
        edgeBlockPreviewQuad.sortingOrder = edgeGrid.sortingOrder + 1;
        
        // Bounds are checked against the Barrier grid for both edge layers.
        if (document.CurrentSection.edgeGrids [Game.EdgeBlockLayerType.Barrier].InBounds(position)) {
          edgeBlockPreviewQuad.color = levelDesignerRootLogic.selectionQuadValidColor;
        } else {
          edgeBlockPreviewQuad.color = levelDesignerRootLogic.selectionQuadInvalidColor;
        }
      }
    } else {
      edgeBlockPreviewQuad.gameObject.SetActive (false);
    }
  }

  public override void OnDisable ()
  {
    // Only the highlighter is released here; OnEnable must create it again before Update can show
    // or hide it.
    tileHighlighter.Destroy();
    tileHighlighter = null;
  }

  private void PlaceGridObject (int[] gridPos, Placeable placeable)
  {
    Document document = levelDesignerRootLogic.CurrentDocument;
    // Every edit method applies the section's current selection buffer before it changes any
    // tiles.
    document.CurrentSection.ApplyCurrentSelectionBuffer ();
    
    SectionViewLogic section = document.CurrentSection;
		// Rebuilt on every call from the current section's grids. SlimeTile is absent because it
		// has its own branch below.
		Dictionary<Placeable.Type, SpriteGrid> objectToGridDict = new Dictionary<Placeable.Type, SpriteGrid>(){
			{Placeable.Type.BackgroundTile, section.bgGrid},
			{Placeable.Type.Item, section.itemGrid},
			{Placeable.Type.Modifier, section.modifierGrid},
			{Placeable.Type.Hider, section.hiderGrid},
			{Placeable.Type.Treasure, section.treasureGrid},
			{Placeable.Type.Cage, section.cageGrid},
			{Placeable.Type.Cover, section.coverGrid},
			{Placeable.Type.FTSpawner, section.ftSpawnerGrid},
			{Placeable.Type.Obscurity, section.obscurityGrid},
			{Placeable.Type.TutorialPath1, section.tutorialGrid1},
			{Placeable.Type.TutorialPath2, section.tutorialGrid2},
			{Placeable.Type.TutorialPath3, section.tutorialGrid3},
			{Placeable.Type.TutorialPath4, section.tutorialGrid4},
			{Placeable.Type.TutorialFocus1, section.tutorialFocusGrid1},
			{Placeable.Type.TutorialFocus2, section.tutorialFocusGrid2},
			{Placeable.Type.TutorialFocus3, section.tutorialFocusGrid3},
			{Placeable.Type.TutorialFocus4, section.tutorialFocusGrid4}
		};
		
		if (placeable.type == Placeable.Type.SlimeTile)
		{
			// A bgGrid value of 0 or 1 is raised to 2 before the slime tile is set; any other
			// background value is kept.
			int bgTile = document.CurrentSection.bgGrid.GetTile(gridPos);
			if(bgTile == 0 || bgTile == 1)
				document.CurrentSection.bgGrid.SetTile(gridPos, 2);
			document.CurrentSection.slimeGrid.SetTile(gridPos, placeable.index);
			document.Dirty = true;
		}
		else if (objectToGridDict.ContainsKey(placeable.type))
		{
			objectToGridDict[placeable.type].SetTile(gridPos, placeable.index);
			document.Dirty = true;
		}
		else
		{
			// Types missing from the map leave the document's Dirty flag unchanged.
			Debug.LogWarning("Failed to place grid object. SpriteGrid not set for placeable: "+placeable.type+".");
		}
  }

  private void ClearAllGridObjectsAt (int[] gridPos)
  {
    Document document = levelDesignerRootLogic.CurrentDocument;
    document.CurrentSection.ApplyCurrentSelectionBuffer ();
    
    // Only entries that are SpriteGrids and marked active are cleared to 0; any other kind of key
    // is skipped by the as cast. Dirty is set even when nothing was cleared.
    foreach (KeyValuePair<object, bool> row in document.CurrentSection.GetActiveLayerInfo()) {
      SpriteGrid grid = row.Key as SpriteGrid;
      bool layerActive = row.Value;
      
      if(grid != null && layerActive)
      {
        grid.SetTile(gridPos, 0);
      }
    }
    document.Dirty = true;
  }
  
  private void PlaceEdgeBlockObject (EdgeGridEditor edgeGrid, int[] gridPos, bool top, Placeable placeable)
  {
    Document document = levelDesignerRootLogic.CurrentDocument;
    document.CurrentSection.ApplyCurrentSelectionBuffer ();

    // Perform edge block placement				
    edgeGrid.SetEdgeBlock (gridPos, top, placeable);
    document.Dirty = true;
  }
  
  private void ClearEdgeBlockObject (EdgeGridEditor edgeGrid, int[] gridPos, bool top)
  {
    Document document = levelDesignerRootLogic.CurrentDocument;
    document.CurrentSection.ApplyCurrentSelectionBuffer ();
    
    edgeGrid.ClearEdgeBlocks (gridPos, top);
    document.Dirty = true;
  }
  
  /// <summary>
  /// Rounds each coordinate to the nearest integer and returns the straight-line distance to that
  /// point, so the result is at most sqrt(0.5) ≈ 0.707. The distance is always measured on the
  /// Barrier grid, including for louvers.
  /// </summary>
  private float GetMouseDistanceFromClosestGridPoint() {
    Document document = levelDesignerRootLogic.CurrentDocument;
    EdgeGridEditor edgeGrid = document.CurrentSection.edgeGrids [EdgeBlockLayerType.Barrier];
    float[] mousePos = edgeGrid.GridFloatPositionUnderMouse ();
    Vector3 mouseVector = new Vector3 (mousePos [0], mousePos [1]);
    Vector3 closestGridPoint = new Vector3 (Mathf.Round (mousePos [0]), Mathf.Round (mousePos [1]));
    return Vector3.Distance (mouseVector, closestGridPoint);
  }

  private void StartStroke (int button)
  {
    Document document = levelDesignerRootLogic.CurrentDocument;
    if (strokeStarted [button] == false) {
      strokeStarted [button] = true;
      // Built and pushed before the first edit runs, so it holds the section as it was before the
      // stroke.
      Undo.UndoState undoState = new Undo.ChangeSection (document.undoQueue, document.CurrentSection).SetFriendlyName ("Pencil Stroke");
      document.undoQueue.PushUndoState (undoState);
    }
  }

  private void EndStroke (int button)
  {
    strokeStarted [button] = false;
  }
}
}
