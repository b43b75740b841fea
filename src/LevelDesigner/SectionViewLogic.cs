/*
 * Manages the editable layers of one level section: a fixed set of sprite grids, one edge grid per
 * EdgeBlockLayerType value, and a selection grid drawn above them. CreateGrids or
 * DeserializeFromJSONDict fills the grid fields, and Initialize supplies the Document. From then
 * on, Update redraws every grid each frame. Layers are addressed by position:
 * AllGridsWithoutSelection, layerNames and a selection buffer's AllGridSelections are walked in
 * step, so their orders must agree. Selection editing moves content between the tool-modifier
 * layers and the grids through SelectionBuffer, and AutocompleteSlimeGrid rebuilds derived slime,
 * background and hider tiles from the placed ones.
 */
using App;
using Game;
using LevelDesigner.Undo;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LevelDesigner
{
  public class SectionViewLogic : MonoBehaviour
  {
    [HideInInspector]
    public Document document;

    // Sprites to use for tools
    public Sprite backgroundTileSprite, slimeSprite, randomSlimeSprite, selectionSprite, blockingSquareSprite, laneSquareSprite, laneCharacterSprite;
    public Sprite generatorSprite, generatorFT10Sprite, generatorFT25Sprite, generatorFT40Sprite, generatorFT50Sprite, passthroughSprite;
    public Sprite itemBombSprite, itemVBombSprite, itemHBombSprite, itemFloodStarSprite;
    public Sprite[] possibleTreasureIconSpritesheet;
    public Sprite definiteFTSpawnSprite, possibleFTSpawnSprite, obscuritySprite;
    public Sprite[] louverIcons;
    public Sprite[] tutorialHelperSprites;
    public Sprite[] tutorialFocusSprites;
    public Sprite unknownTileSprite;

    [HideInInspector]
    public SectionPrefs sectionPrefs = new SectionPrefs();

    // Cached view state
    [HideInInspector]
    public Vector3 cameraPosition;
    [HideInInspector]
    public Quaternion cameraRotation;
    [HideInInspector]
    public float cameraFOV;

    // Grid components
    [HideInInspector]
    public SpriteGrid bgGrid, slimeGrid, modifierGrid, itemGrid, hiderGrid, treasureGrid, cageGrid, coverGrid, ftSpawnerGrid, obscurityGrid;

    /// <summary>
    /// Holds one editor per EdgeBlockLayerType value, keyed by that value. CreateGrids fills it, or
    /// DeserializeFromJSONDict fills it lazily. AllGrids and AllGridsWithoutSelection index the
    /// Barrier and Louver entries directly, so enumerating either one throws while this is null or
    /// lacks one of those keys.
    /// </summary>
    [HideInInspector]
    public Dictionary<EdgeBlockLayerType, EdgeGridEditor> edgeGrids;

    [HideInInspector]
    public SpriteGrid tutorialGrid1, tutorialGrid2, tutorialGrid3, tutorialGrid4;
    [HideInInspector]
    public SpriteGrid tutorialFocusGrid1, tutorialFocusGrid2, tutorialFocusGrid3, tutorialFocusGrid4;
    [HideInInspector]
    public SpriteGrid selectionGrid;

    /// <summary>
    /// Holds content lifted or pasted onto the tool-modifier layers but not yet written into the
    /// grids. ApplyCurrentSelectionBuffer writes it and resets this to null. DestroySelectionBuffer
    /// resets it without writing anything.
    /// </summary>
    public SelectionBuffer currentSelectionBuffer = null;

    /// <summary>
    /// Stores the position before any half-tile shift. UpdateGridOffsets adds the shift on top of
    /// this value, so the shifted transform position is never stored back here.
    /// </summary>
    private Vector3 baseGridPosition;

    // Quick axis toggle
    public bool[] pointFiveOffset = new bool[2];
    /// <summary>
    /// Index 0 of pointFiveOffset enables the X shift and index 1 enables the Y shift. These
    /// amounts count half tiles: an X amount of 3 with the X toggle on shifts the grid by 1.5
    /// tiles. All four values round-trip through the section JSON as integers.
    /// </summary>
    public int pointFiveOffsetXAmount = 1, pointFiveOffsetYAmount = 1;

    /// <summary>
    /// CreateGrids overwrites this with the width and height it gives every grid.
    /// </summary>
    private int radius = 32;

    /// <summary>
    /// Every layer including selectionGrid, which comes last; used for per-frame redraws, hiding
    /// and tool-modifier erasing. Being an iterator, it reads the fields again on each enumeration,
    /// so grids replaced by deserialization are picked up without extra work.
    /// </summary>
    public IEnumerable<Grid> AllGrids
    {
      get
      {
        yield return bgGrid;
        yield return slimeGrid;
        yield return modifierGrid;
        yield return itemGrid;
        yield return hiderGrid;
        yield return treasureGrid;
        yield return cageGrid;
        yield return coverGrid;
        yield return ftSpawnerGrid;
        yield return obscurityGrid;
        yield return edgeGrids[EdgeBlockLayerType.Barrier];
        yield return edgeGrids[EdgeBlockLayerType.Louver];
        yield return tutorialGrid1;
        yield return tutorialGrid2;
        yield return tutorialGrid3;
        yield return tutorialGrid4;
        yield return tutorialFocusGrid1;
        yield return tutorialFocusGrid2;
        yield return tutorialFocusGrid3;
        yield return tutorialFocusGrid4;
        yield return selectionGrid;
      }
    }

    /// <summary>
    /// This is the canonical layer order. Its positions 0 to 19 match layerNames and the serialized
    /// names, the layer indices taken by IsLayerVisible, OnLayerVisibilityToggle and
    /// GetActiveLayerInfo, and the entries of a selection buffer's AllGridSelections.
    /// </summary>
    public IEnumerable<Grid> AllGridsWithoutSelection
    {
      get
      {
        yield return bgGrid;
        yield return slimeGrid;
        yield return modifierGrid;
        yield return itemGrid;
        yield return hiderGrid;
        yield return treasureGrid;
        yield return cageGrid;
        yield return coverGrid;
        yield return ftSpawnerGrid;
        yield return obscurityGrid;
        yield return edgeGrids[EdgeBlockLayerType.Barrier];
        yield return edgeGrids[EdgeBlockLayerType.Louver];
        yield return tutorialGrid1;
        yield return tutorialGrid2;
        yield return tutorialGrid3;
        yield return tutorialGrid4;
        yield return tutorialFocusGrid1;
        yield return tutorialFocusGrid2;
        yield return tutorialFocusGrid3;
        yield return tutorialFocusGrid4;
      }
    }

    /// <summary>
    /// Also leaves out the two edge grids, so from tutorialGrid1 onward each position is two lower
    /// than in AllGridsWithoutSelection. Its positions therefore cannot be used to index
    /// layerNames.
    /// </summary>
    public IEnumerable<SpriteGrid> AllSpriteGridsWithoutSelection
    {
      get
      {
        yield return bgGrid;
        yield return slimeGrid;
        yield return modifierGrid;
        yield return itemGrid;
        yield return hiderGrid;
        yield return treasureGrid;
        yield return cageGrid;
        yield return coverGrid;
        yield return ftSpawnerGrid;
        yield return obscurityGrid;
        yield return tutorialGrid1;
        yield return tutorialGrid2;
        yield return tutorialGrid3;
        yield return tutorialGrid4;
        yield return tutorialFocusGrid1;
        yield return tutorialFocusGrid2;
        yield return tutorialFocusGrid3;
        yield return tutorialFocusGrid4;
      }
    }

    /// <summary>
    /// Must run before serialization, undo pushes, tool-modifier pasting and active-layer queries,
    /// since each of them dereferences document.
    /// </summary>
    public void Initialize(Document document)
    {
      this.document = document;
    }

    public void CreateGrids(int radius = 32)
    {
      this.radius = radius;

      int i = 0;

      // Each grid's last constructor argument is its creation index times 10: bgGrid gets 0,
      // treasureGrid 10, hiderGrid 20, slimeGrid 30, and so on up to tutorialFocusGrid4 at 170.
      // This creation order differs from the AllGrids order, which is the one that serialization
      // and layer indices follow.
      bgGrid = new SpriteGrid(this, radius, radius, Placeable.Type.BackgroundTile, (i++) * 10);
      treasureGrid = new SpriteGrid(this, radius, radius, Placeable.Type.Treasure, (i++) * 10);
      hiderGrid = new SpriteGrid(this, radius, radius, Placeable.Type.Hider, (i++) * 10);
      slimeGrid = new SpriteGrid(this, radius, radius, Placeable.Type.SlimeTile, (i++) * 10);
      modifierGrid = new SpriteGrid(this, radius, radius, Placeable.Type.Modifier, (i++) * 10);

      itemGrid = new SpriteGrid(this, radius, radius, Placeable.Type.Item, (i++) * 10);
      cageGrid = new SpriteGrid(this, radius, radius, Placeable.Type.Cage, (i++) * 10);
      coverGrid = new SpriteGrid(this, radius, radius, Placeable.Type.Cover, (i++) * 10);
      ftSpawnerGrid = new SpriteGrid(this, radius, radius, Placeable.Type.FTSpawner, (i++) * 10);
      obscurityGrid = new SpriteGrid(this, radius, radius, Placeable.Type.Obscurity, (i++) * 10);
      tutorialGrid1 = new SpriteGrid(this, radius, radius, Placeable.Type.TutorialPath1, (i++) * 10);
      tutorialGrid2 = new SpriteGrid(this, radius, radius, Placeable.Type.TutorialPath2, (i++) * 10);
      tutorialGrid3 = new SpriteGrid(this, radius, radius, Placeable.Type.TutorialPath3, (i++) * 10);
      tutorialGrid4 = new SpriteGrid(this, radius, radius, Placeable.Type.TutorialPath4, (i++) * 10);
      tutorialFocusGrid1 = new SpriteGrid(this, radius, radius, Placeable.Type.TutorialFocus1, (i++) * 10);
      tutorialFocusGrid2 = new SpriteGrid(this, radius, radius, Placeable.Type.TutorialFocus2, (i++) * 10);
      tutorialFocusGrid3 = new SpriteGrid(this, radius, radius, Placeable.Type.TutorialFocus3, (i++) * 10);
      tutorialFocusGrid4 = new SpriteGrid(this, radius, radius, Placeable.Type.TutorialFocus4, (i++) * 10);

      edgeGrids = new Dictionary<EdgeBlockLayerType, EdgeGridEditor>();

      // Edge grids continue the same counter, so the first enum value gets 180. selectionGrid
      // takes the next value after the last edge grid, which makes its value the highest of all.
      foreach (EdgeBlockLayerType type in Enum.GetValues(typeof(EdgeBlockLayerType)))
      {
        var grid = EdgeGridEditor.CreateEditorEdgeGrid(type, this, radius, radius, EdgeGridEditor.EdgeGridBlockLayerTypeToPlaceableType(type), (i++) * 10);
        edgeGrids.Add(type, grid);
      }

      selectionGrid = new SpriteGrid(this, radius, radius, Placeable.Type.Selection, (i++) * 10, true, false);
    }

    /// <summary>
    /// CreateGrids or a complete deserialization must have run before the first frame, because
    /// AllGrids dereferences every grid field and edgeGrids.
    /// </summary>
    private void Update()
    {
      foreach (var grid in AllGrids)
      {
        grid.UpdateSprites();
      }
    }

    /// <summary>
    /// Grids go under "grids", named by the layerNames entry at the same position as in
    /// AllGridsWithoutSelection. selectionGrid is never saved. The section prefs and the four
    /// half-tile offset values sit beside "grids" at the top level.
    /// </summary>
    public Dictionary<string, object> SerializeToJSONDict()
    {
      var jsonDict = new Dictionary<string, object>();

      Dictionary<string, object> gridsDict = new Dictionary<string, object>();

      int i = 0;

      foreach (var grid in AllGridsWithoutSelection)
      {
        bool shouldSerialize = true;

        // The result is the same for every grid; the tutorial layers are saved only when the
        // level's tutorialType is not None. The range test below relies on the tutorial types
        // lying between TutorialPath1 and TutorialFocus4 in Placeable.Type's order.
        bool levelIsTutorial = document.levelPrefs.tutorialType != Game.Tutorial.TutorialType.None;

        // Make sure we don't serialize tutorial grids unless the level is a tutorial
        if (grid.GetGridPlaceableType() >= Placeable.Type.TutorialPath1 && grid.GetGridPlaceableType() <= Placeable.Type.TutorialFocus4)
        {
          if (!levelIsTutorial)
          {
            shouldSerialize = false;
          }
        }

        if (shouldSerialize)
        {
          gridsDict.Add(layerNames[i++], grid.SerializeToJSONDict());
        }
        else
        {
          // The index still advances for a skipped grid, keeping it in step with layerNames. For a
          // non-tutorial level, "tutorialGrid1" through "tutorialFocus4" are therefore absent from
          // "grids", and every other name stays correct.
          i++;
        }
      }
      jsonDict.Add("grids", gridsDict);

      // Prefs
      jsonDict.Add("sectionPrefs", sectionPrefs.ConvertToDict());

      // Quick axis toggles
      jsonDict.Add("pointFiveOffsetX", pointFiveOffset[0] ? 1 : 0);
      // Toggles are written as 1 or 0, and DeserializeFromJSONDict treats only exactly 1 as on.
      jsonDict.Add("pointFiveOffsetY", pointFiveOffset[1] ? 1 : 0);
      jsonDict.Add("pointFiveOffsetXAmount", pointFiveOffsetXAmount);
      jsonDict.Add("pointFiveOffsetYAmount", pointFiveOffsetYAmount);

      return jsonDict;
    }

    /// <summary>
    /// A layer is replaced only when its key is present. An absent key leaves the current field as
    /// it was: a non-tutorial save, for example, keeps whatever tutorial grids CreateGrids made. If
    /// "grids" is missing, no layer changes at all. selectionGrid is never read here.
    /// </summary>
    public void DeserializeFromJSONDict(Dictionary<string, object> jsonDict)
    {
      object gridsObj;
      if (jsonDict.TryGetValue("grids", out gridsObj))
      {
        // The "grids" entry must hold a Dictionary<string, object>. For any other type the `as`
        // cast yields null.
        Dictionary<string, object> gridsDict = gridsObj as Dictionary<string, object>;

        if (gridsDict.ContainsKey("bgGrid"))
        {
          bgGrid = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["bgGrid"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("slimeGrid"))
        {
          slimeGrid = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["slimeGrid"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("itemGrid"))
        {
          itemGrid = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["itemGrid"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("modifierGrid"))
        {
          modifierGrid = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["modifierGrid"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("hiderGrid"))
        {
          hiderGrid = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["hiderGrid"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("cageGrid"))
        {
          cageGrid = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["cageGrid"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("treasureGrid"))
        {
          treasureGrid = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["treasureGrid"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("coverGrid"))
        {
          coverGrid = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["coverGrid"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("ftSpawnerGrid"))
        {
          ftSpawnerGrid = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["ftSpawnerGrid"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("obscurityGrid"))
        {
          obscurityGrid = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["obscurityGrid"] as Dictionary<string, object>);
        }

        foreach (EdgeBlockLayerType type in Enum.GetValues(typeof(EdgeBlockLayerType)))
        {
          // Names come from the same EdgeBlockLayerTypeToGridName that builds layerNames, so the
          // keys SerializeToJSONDict writes are found here.
          string gridName = EdgeBlockLayer.EdgeBlockLayerTypeToGridName(type);
          if (gridsDict.ContainsKey(gridName))
          {
            // The dictionary is created lazily so that loading works even before CreateGrids. An
            // existing entry is overwritten rather than added, because Dictionary.Add throws on a
            // duplicate key.
            if (edgeGrids == null)
            {
              edgeGrids = new Dictionary<EdgeBlockLayerType, EdgeGridEditor>();
            }

            var grid = EdgeGridEditor.DeserializeFromJSONDict(type, this, gridsDict[gridName] as Dictionary<string, object>);
            if (!edgeGrids.ContainsKey(type))
            {
              edgeGrids.Add(type, grid);
            }
            else
            {
              edgeGrids[type] = grid;
            }
          }
        }

        if (gridsDict.ContainsKey("tutorialGrid1"))
        {
          tutorialGrid1 = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["tutorialGrid1"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("tutorialGrid2"))
        {
          tutorialGrid2 = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["tutorialGrid2"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("tutorialGrid3"))
        {
          tutorialGrid3 = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["tutorialGrid3"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("tutorialGrid4"))
        {
          tutorialGrid4 = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["tutorialGrid4"] as Dictionary<string, object>);
        }
        // The focus keys are "tutorialFocusN" rather than the field names, matching the entries in
        // layerNames.
        if (gridsDict.ContainsKey("tutorialFocus1"))
        {
          tutorialFocusGrid1 = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["tutorialFocus1"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("tutorialFocus2"))
        {
          tutorialFocusGrid2 = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["tutorialFocus2"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("tutorialFocus3"))
        {
          tutorialFocusGrid3 = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["tutorialFocus3"] as Dictionary<string, object>);
        }
        if (gridsDict.ContainsKey("tutorialFocus4"))
        {
          tutorialFocusGrid4 = SpriteGrid.DeserializeFromJSONDict(this, gridsDict["tutorialFocus4"] as Dictionary<string, object>);
        }
      }

      object sectionPrefsObj;
      if (jsonDict.TryGetValue("sectionPrefs", out sectionPrefsObj))
      {
        // The prefs object is replaced whole, not merged. A missing key keeps the current prefs.
        sectionPrefs = SerializablePrefs.FromDict<SectionPrefs>(sectionPrefsObj as Dictionary<string, object>);
      }


      // Quick axis toggles
      pointFiveOffset[0] = SerializerUtility.IntFromDict(jsonDict, "pointFiveOffsetX") == 1;
      // Unlike the layers, these four values are read with no presence check. This method only
      // stores them; the transform moves when UpdateGridOffsets next runs.
      pointFiveOffset[1] = SerializerUtility.IntFromDict(jsonDict, "pointFiveOffsetY") == 1;
      pointFiveOffsetXAmount = SerializerUtility.IntFromDict(jsonDict, "pointFiveOffsetXAmount");
      pointFiveOffsetYAmount = SerializerUtility.IntFromDict(jsonDict, "pointFiveOffsetYAmount");
    }

    /// <summary>
    /// Returns {column, row} of the tile under the mouse, measured from this RectTransform's local
    /// origin, or null when the screen point cannot be projected onto the rect's plane. The result
    /// is not clamped, so it can be negative or past the grid's width and height.
    /// </summary>
    public int[] RelativeGridPositionUnderMouse()
    {
      Vector2 localPoint = Vector2.zero;
      bool mouseOver = RectTransformUtility.ScreenPointToLocalPointInRectangle(
        transform as RectTransform,  // parent rect
        Input.mousePosition,         // mouse position in screen coordinates
        Camera.main,
        out localPoint         // resulting point
      );

      if (mouseOver)
      {
        // Rows grow downward, so local y is negated. With a tile size of 100, local point (250,
        // -130) gives tile (2, 1), and local x of -10 floors to column -1.
        int tileX = Mathf.FloorToInt((localPoint.x) / TileGridResources.tileSize);
        int tileY = Mathf.FloorToInt((-localPoint.y) / TileGridResources.tileSize);

        return new int[] { tileX, tileY };
      }

      return null;
    }

    /// <summary>
    /// Each layer returns to its own Visible flag, while the selection grid is always shown.
    /// </summary>
    public void ShowLayers()
    {
      foreach (var grid in AllGridsWithoutSelection)
      {
        grid.gameObject.SetActive(grid.Visible);
      }
      selectionGrid.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlike ShowLayers, this also hides the selection grid.
    /// </summary>
    public void HideLayers()
    {
      foreach (var grid in AllGrids)
      {
        grid.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// The index follows AllGridsWithoutSelection. An out-of-range index, or a null grid field,
    /// makes ElementAtOrDefault return null, and nothing happens.
    /// </summary>
    public void OnLayerVisibilityToggle(int idx)
    {
      Grid grid = AllGridsWithoutSelection.ElementAtOrDefault(idx);
      if (grid != null)
      {
        grid.Visible = !grid.Visible;
      }
    }

    /// <summary>
    /// Takes the same index as OnLayerVisibilityToggle; an index with no grid logs an error and
    /// reports the layer as hidden.
    /// </summary>
    public bool IsLayerVisible(int idx)
    {
      Grid grid = AllGridsWithoutSelection.ElementAtOrDefault(idx);
      if (grid != null)
      {
        return grid.Visible;
      }

      Debug.LogError("Layer not found: #" + idx);
      return false;
    }

    /// <summary>
    /// Clears tool-modifier content inside the buffer's rect on every grid, the selection grid
    /// included. The buffer must be non-null, since its rect is read first.
    /// </summary>
    public void EraseToolModifiers(SelectionBuffer buffer)
    {
      var rect = buffer.GetRect();
      foreach (var grid in AllGrids)
      {
        grid.ClearToolModifierInRect(rect);
      }
    }

    /// <summary>
    /// Writes the buffer's stored content into the real grids, masked by its selection-grid
    /// selection. When the buffer has no selection-grid selection, nothing is written at all.
    /// </summary>
    public void ApplySelectionBuffer(SelectionBuffer buffer)
    {
      // Apply selection grid selection in Selection buffer
      if (buffer.selectionGridSelection != null)
      {
        // The selection grid is restored using its own stored selection as the mask.
        buffer.selectionGridSelection.ApplyToSpriteGridWithMask(selectionGrid, buffer.selectionGridSelection);

        // Apply selected grid selections
        var gridSelections = buffer.AllGridSelections.ToList();
        // Each layer is paired with the selection at the same position in AllGridSelections. The
        // two sequences must list layers in the same order, and the list needs at least as many
        // entries as there are layers, or the index throws.
        int i = 0;
        foreach (var grid in AllGridsWithoutSelection)
        {
          var gridSelection = gridSelections[i];

          if (gridSelection != null)
          {
            // A selection is applied only to a grid of the matching kind. Null entries and
            // mismatched pairs are passed over.
            if (gridSelection is SpriteGridSelection && grid is SpriteGrid)
            {
              (gridSelection as SpriteGridSelection).ApplyToSpriteGridWithMask(grid as SpriteGrid, buffer.selectionGridSelection);
            }
            else if (gridSelection is EdgeGridSelection && grid is EdgeGridEditor)
            {
              (gridSelection as EdgeGridSelection).ApplyToEdgeGridWithMask(grid as EdgeGridEditor, buffer.selectionGridSelection);
            }
          }
          i++;
        }

      }
    }

    /// <summary>
    /// Uses the same pairing as ApplySelectionBuffer but draws onto the tool-modifier layers,
    /// previewing the content without writing it. The document is marked dirty even when the buffer
    /// has no selection-grid selection.
    /// </summary>
    public void ApplySelectionBufferOnToolModifier(SelectionBuffer buffer)
    {
      // Apply selection grid selection in Selection buffer
      if (buffer.selectionGridSelection != null)
      {
        buffer.selectionGridSelection.ApplyToSpriteGridToolModifierWithMask(selectionGrid, buffer.selectionGridSelection);

        // Apply selected grid selections
        var gridSelections = buffer.AllGridSelections.ToList();
        int i = 0;
        foreach (var grid in AllGridsWithoutSelection)
        {
          var gridSelection = gridSelections[i];

          if (gridSelection != null)
          {
            if (gridSelection is SpriteGridSelection && grid is SpriteGrid)
            {
              (gridSelection as SpriteGridSelection).ApplyToSpriteGridToolModifierWithMask(grid as SpriteGrid, buffer.selectionGridSelection);
            }
            else if (gridSelection is EdgeGridSelection && grid is EdgeGridEditor)
            {
              (gridSelection as EdgeGridSelection).ApplyToEdgeGridToolModifierWithMask(grid as EdgeGridEditor, buffer.selectionGridSelection);
            }
          }
          i++;
        }

      }

      document.Dirty = true;
    }

    /// <summary>
    /// Order matters: the content is written first, then the preview in the same rect is erased,
    /// and the buffer is dropped last. Skipping the erase would leave the preview drawn over the
    /// written tiles.
    /// </summary>
    public void ApplyCurrentSelectionBuffer()
    {
      if (currentSelectionBuffer != null)
      {
        ApplySelectionBuffer(currentSelectionBuffer);

        // Erase the tool modifer for the currentSelectedBuffer
        EraseToolModifiers(currentSelectionBuffer);

        currentSelectionBuffer = null;
      }
    }

    public void SelectAllTiles()
    {
      selectionGrid.SetToolModifierRectangle(new int[] { 0, 0 }, new int[] { selectionGrid.width - 1, selectionGrid.height - 1 }, 1);
    }

    /// <summary>
    /// With a pending buffer, an undo step is recorded and the buffer is written. Without one, only
    /// the selection grid's tool-modifier marks are discarded. Either way, the selection grid's own
    /// tiles are cleared afterward.
    /// </summary>
    public void DeselectTiles()
    {
      if (currentSelectionBuffer != null)
      {
        // Push undo state
        var undoState = new LevelDesigner.Undo.FinishSelectionBuffer(this.document.undoQueue, this)
                                                          .SetFriendlyName("Finish Selection Buffer");
        // The undo step is created and pushed while currentSelectionBuffer is still set, because
        // ApplyCurrentSelectionBuffer resets it to null.
        this.document.undoQueue.PushUndoState(undoState);

        // Then apply current selection buffer
        this.ApplyCurrentSelectionBuffer();
      }
      else
      {
        selectionGrid.ClearAllToolModifierTiles();
      }

      selectionGrid.ClearAllTiles();
    }

    /// <summary>
    /// Only when CopySelectedRegion returns true does the new buffer become current and the
    /// selection tiles get cleared. On false, both currentSelectionBuffer and the selection stay
    /// unchanged.
    /// </summary>
    public void MakeCurrentSelectionBuffer()
    {
      SelectionBuffer sb = new SelectionBuffer(this);
      if (sb.CopySelectedRegion(true))
      {
        this.currentSelectionBuffer = sb;
        selectionGrid.ClearAllTiles();
      }
    }

    /// <summary>
    /// Any pending buffer is written first, so a paste never discards earlier floating content. The
    /// current buffer becomes a Clone of the argument, while the preview is drawn from the argument
    /// itself.
    /// </summary>
    public void PasteSelectionBuffer(SelectionBuffer buffer)
    {
      ApplyCurrentSelectionBuffer();
      currentSelectionBuffer = buffer.Clone();
      selectionGrid.ClearAllTiles();
      ApplySelectionBufferOnToolModifier(buffer);
    }

    /// <summary>
    /// Discards the pending content without writing it. currentSelectionBuffer must be non-null,
    /// since EraseToolModifiers reads its rect.
    /// </summary>
    public void DestroySelectionBuffer()
    {
      EraseToolModifiers(currentSelectionBuffer);
      currentSelectionBuffer = null;
    }

    /// <summary>
    /// The selection grid's tool-modifier marks are committed first, so the new SelectionBuffer
    /// sees the complete selection. Returns the count that ClearSelectedRegion reports.
    /// </summary>
    public int ClearSelectedArea()
    {
      // Apply and erase existing selection buffer
      this.selectionGrid.ApplyToolModifier();

      // Clear the selected area
      SelectionBuffer sb = new SelectionBuffer(this);
      int numClearedTiles = sb.ClearSelectedRegion();

      return numClearedTiles;
    }

    /// <summary>
    /// Maps each layer, in AllGridsWithoutSelection order, to whether it counts as active. Each
    /// grid decides this from the layer list's active-layer state and whether its position equals
    /// the list box's selected index.
    /// </summary>
    public Dictionary<object, bool> GetActiveLayerInfo()
    {
      var state = document.levelDesigner.layerListLogic.activeLayerState;
      var idx = document.levelDesigner.layerListLogic.listBoxLogic.SelectedEntryIndex;

      var layerDict = new Dictionary<object, bool>();
      int i = 0;

      foreach (var grid in AllGridsWithoutSelection)
      {
        // The comparison runs before the increment, so the first grid is compared with index 0.
        layerDict.Add(grid, grid.IsActiveLayer(state, idx == i++));
      }

      return layerDict;
    }

    /// <summary>
    /// Captures every layer into a new buffer, for use by RestoreSelectionBuffer.
    /// </summary>
    public SelectionBuffer BackupAsSelectionBuffer()
    {
      SelectionBuffer sb = new SelectionBuffer(this);
      sb.BackupAllLayers();
      return sb;
    }

    /// <summary>
    /// Captures only the selection grid; RestoreSelectionBuffer writes that selection back.
    /// </summary>
    public SelectionBuffer BackupSelectionGrid()
    {
      SelectionBuffer sb = new SelectionBuffer(this);
      sb.BackupSelectionLayerOnly();
      return sb;
    }

    /// <summary>
    /// The entries are written raw, with no mask. Null entries are passed over, because `is` is
    /// false for null. The buffer's selectionGridSelection must be non-null.
    /// </summary>
    public void RestoreSelectionBuffer(SelectionBuffer selectionBuffer)
    {
      // A full backup (BackupAllLayers) also holds every layer, written back whole; a selection
      // backup holds only the selection grid.
      var gridSelections = selectionBuffer.AllGridSelections.ToList();
      int i = 0;
      foreach (var grid in AllGridsWithoutSelection)
      {
        var gridSelection = gridSelections[i++];
        if (gridSelection is SpriteGridSelection)
        {
          (gridSelection as SpriteGridSelection).ApplyToSpriteGridRaw(grid as SpriteGrid);
        }
        else if (gridSelection is EdgeGridSelection)
        {
          (gridSelection as EdgeGridSelection).ApplyToEdgeGridRaw(grid as EdgeGridEditor);
        }
      }
      selectionBuffer.selectionGridSelection.ApplyToSpriteGridRaw(selectionGrid);
    }

    /// <summary>
    /// Runs in three passes over the slime and background grids, then fills in hider tiles. Pass
    /// one records which of IDs 33 to 36 sit directly above cells in the used area. The derived IDs
    /// are then cleared, and pass two rewrites the cell above each column's first tile with an ID
    /// from 1 to 15, filling gaps below it with 24. Pass three adds background ID 1 beside IDs 2, 7
    /// and 8.
    /// </summary>
    public void AutocompleteSlimeGrid()
    {
      // Add slime tiles from the top-most slime tile
      Dictionary<int, int> topMostCoordinatesAndTile = new Dictionary<int, int>();
      // Null means the slime grid has nothing to bound. The loops read indices 0 and 2 as the x
      // range and indices 1 and 3 as the y range.
      int[] usedBounds = slimeGrid.GetUsedBounds();
      if (usedBounds != null)
      {
        // Scanning starts one row above the bounds, because the tile examined is always the one
        // above y.
        int searchYMin = usedBounds[1] - 1;
        for (int x = usedBounds[0]; x <= usedBounds[2]; x++)
        {
          for (int y = searchYMin; y <= usedBounds[3]; y++)
          {
            int idAbove = slimeGrid.GetTile(x, y - 1);
            if (idAbove == 36 || idAbove == 35
                || idAbove == 34 || idAbove == 33)
            {
              // Cells are keyed row-major: with a width of 32, column 3 in row 5 gives 3 + 5 × 32
              // = 163.
              int key = x + (y - 1) * slimeGrid.width;
              topMostCoordinatesAndTile[key] = idAbove;
            }
          }
        }
      }


      // Remove all slime tiles (plus the topmost slime tiles)
      var slimeTilesToRemove = new HashSet<int>() { 23, 24, 36, 35, 34, 33 };
      // These calls target exactly the IDs that passes two and three write (23, 24 and 33 to 36 in
      // the slime grid, 1 in the background grid). A rerun therefore rebuilds them rather than
      // stacking on old output. Pass one must read the grid before this clearing.
      slimeGrid.ReplaceAllTilesOfType(slimeTilesToRemove);

      // Remove all background tiles
      bgGrid.ReplaceAllTilesOfType(1);

      // Generate slightly offset slime tiles
      if (usedBounds != null)
      {
        int searchYMin = usedBounds[1] - 1;
        for (int x = usedBounds[0]; x <= usedBounds[2]; x++)
        {
          // Holds the last row in this column with an ID from 1 to 15; -1 means none has been seen
          // yet.
          int lastMoldY = -1;
          for (int y = searchYMin; y <= usedBounds[3]; y++)
          {
            int tileID = slimeGrid.GetTile(x, y);

            if (tileID > 0 && tileID < 16)
            {
              if (lastMoldY == -1)
              {
                if (y > 0)
                {
                  // Defaults to 23 unless pass one recorded one of IDs 33 to 36 in that same cell.
                  // The cell is overwritten whatever it now holds.
                  int previousTile = 23;
                  int key = x + (y - 1) * slimeGrid.width;
                  // The scan finds the same entry a direct lookup of key would, with at most one
                  // match.
                  foreach (int storedKey in topMostCoordinatesAndTile.Keys)
                  {
                    if (storedKey == key)
                    {
                      previousTile = topMostCoordinatesAndTile[storedKey];
                    }
                  }
                  slimeGrid.SetTile(x, y - 1, previousTile);
                }
              }
              else
              {
                // Additional blockers will be added to bridge the gap
                int gapAmount = (y - 1) - lastMoldY;
                // For tiles in rows 4 and 8, gapAmount is 7 − 4 = 3, so rows 7, 6 and 5 are
                // checked. Tiles in adjacent rows give 0 and add nothing.
                if (gapAmount > 0)
                {
                  for (int k = 0; k < gapAmount; k++)
                  {
                    int gapY = (y - 1) - k;
                    // Filler is written only where the gap cell holds neither mold nor a blocker, so
                    // existing blockers are kept.
                    bool isFreeGapCell = !MoldTileController.IsMold(slimeGrid.GetTile(x, gapY)) && !TileGridResources.IsBlockerTile(slimeGrid.GetTile(x, gapY));
                    if (isFreeGapCell)
                    {
                      slimeGrid.SetTile(x, gapY, 24);
                    }
                  }
                }

              }

              // Only IDs 1 to 15 update this, so filler and blockers do not restart the gap count.
              lastMoldY = y;
            }
          }
        }
      }

      // Sprinkle ground tiles to any tile that touches a hole, metal, or ice
      var groundSprinkleTiles = new HashSet<int>() { 2, 8, 7 };
      // Because the written ID 1 is not in groundSprinkleTiles, cells filled here never trigger
      // their neighbours. The scan order therefore does not change the result.
      for (int j = 0; j < bgGrid.height; j++)
      {
        for (int i = 0; i < bgGrid.width; i++)
        {
          int key = i + j * bgGrid.width;
          if (bgGrid.GetTile(key) == 0 && NeighborHasBgTile(i, j, groundSprinkleTiles))
          {
            bgGrid.SetTile(key, 1);
          }
        }
      }

      // Runs last, after the slime and background passes are done.
      AutocompleteTreasureGrid();

    }

    /// <summary>
    /// For every cell holding a treasure block but no hider block, places the base hider ID. The
    /// loops use bgGrid's size for the treasure and hider grids as well, so all three must share
    /// their dimensions.
    /// </summary>
    void AutocompleteTreasureGrid()
    {
      // Add a default color for any step in section that doesn't have a hider on it.
      for (int j = 0; j < bgGrid.height; j++)
      {
        for (int i = 0; i < bgGrid.width; i++)
        {
          Game.Tiles.BgBlockType type = (Game.Tiles.BgBlockType)treasureGrid.GetTile(i, j);
          Game.Tiles.BgBlockType hider = (Game.Tiles.BgBlockType)hiderGrid.GetTile(i, j);

          bool isTreasureTile = Game.Tiles.TreasureBlock.IsTreasureBlock(type);
          bool isHider = Game.Tiles.HiderBlock.IsHiderBlock(hider);

          if (isTreasureTile && !isHider)
          {
            hiderGrid.SetTile(i, j, Game.Tiles.HiderBlock.HiderBlockIDBase);
          }
        }
      }
    }

    /// <summary>
    /// Checks only the four orthogonal neighbours, never diagonals. A cell on the grid edge tests
    /// just the neighbours that are in bounds.
    /// </summary>
    bool NeighborHasBgTile(int i, int j, HashSet<int> bgTiles)
    {
      if (i > 0 && bgTiles.Contains(bgGrid.GetTile(i - 1, j)))
      {
        return true;
      }
      if (i < bgGrid.width - 1 && bgTiles.Contains(bgGrid.GetTile(i + 1, j)))
      {
        return true;
      }
      if (j > 0 && bgTiles.Contains(bgGrid.GetTile(i, j - 1)))
      {
        return true;
      }
      if (j < bgGrid.height - 1 && bgTiles.Contains(bgGrid.GetTile(i, j + 1)))
      {
        return true;
      }

      return false;
    }



    /// <summary>
    /// Every change to the base position reapplies the half-tile shift immediately.
    /// </summary>
    public void SetBaseGridPosition(Vector3 value)
    {
      this.baseGridPosition = value;
      UpdateGridOffsets();
    }

    /// <summary>
    /// With only the X toggle on and an X amount of 1, the shift is (0.5 × tileSize, 0, 0). With
    /// only Y on and a Y amount of 2, it is (0, -tileSize, 0); Y is negative because rows grow
    /// downward.
    /// </summary>
    public void UpdateGridOffsets()
    {
      var extraLocalPos = new Vector3(0.5f * TileGridResources.tileSize * pointFiveOffsetXAmount,
                                     -0.5f * TileGridResources.tileSize * pointFiveOffsetYAmount,
                                     0);

      // A disabled axis is zeroed, so its amount has no effect.
      for (int i = 0; i < 2; i++)
      {
        if (!this.pointFiveOffset[i])
        {
          extraLocalPos[i] = 0;
        }
      }

      // Rotating the shift by the local rotation keeps it along the grid's own axes.
      this.transform.localPosition = this.baseGridPosition + this.transform.localRotation * extraLocalPos;
    }

    /// <summary>
    /// The order must match AllGrids, with "selectionGrid" last. SerializeToJSONDict picks names
    /// here by position, and DeserializeFromJSONDict looks up the same literal names.
    /// </summary>
    public static string[] layerNames = new string[] {"bgGrid",
                                                      "slimeGrid",
                                                      "modifierGrid",
                                                      "itemGrid",
                                                      "hiderGrid",
                                                      "treasureGrid",
                                                      "cageGrid",
                                                      "coverGrid",
                                                      "ftSpawnerGrid",
                                                      "obscurityGrid",
                                                      EdgeBlockLayer.EdgeBlockLayerTypeToGridName(EdgeBlockLayerType.Barrier),
                                                      EdgeBlockLayer.EdgeBlockLayerTypeToGridName(EdgeBlockLayerType.Louver),
                                                      "tutorialGrid1",
                                                      "tutorialGrid2",
                                                      "tutorialGrid3",
                                                      "tutorialGrid4",
                                                      "tutorialFocus1",
                                                      "tutorialFocus2",
                                                      "tutorialFocus3",
                                                      "tutorialFocus4",
                                                      "selectionGrid" };
  }
}
