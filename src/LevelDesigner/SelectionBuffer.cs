/*
 * Holds one snapshot per editor layer of a SectionViewLogic's grids, so a region or the whole
 * section can be copied, cut, cleared, moved and cloned as one unit. Sprite layers are stored as
 * SpriteGridSelection and the barrier and louver edge layers as EdgeGridSelection.
 * selectionGridSelection is a copy of the selection grid and also serves as the mask that decides
 * which cells get cleared. CopySelectedRegion and ClearSelectedRegion derive a rectangle from the
 * selection grid's used bounds and rebuild the mask before any clearing, because
 * ClearTilesWithSelectionMask reads only the stored mask. Fields start null and stay null until a
 * backup, copy or clone fills them, so enumerators and MoveAll must tolerate null entries.
 */
using System.Collections.Generic;

namespace LevelDesigner
{

public class SelectionBuffer
{
    /// <summary>
    /// Source of every grid read or cleared here; Clone hands this same instance to the new buffer,
    /// so both buffers work against the same section.
    /// </summary>
    public SectionViewLogic sectionViewLogic;

    /// <summary>
    /// Each snapshot field is null until BackupAllLayers, CopySelectedRegion or Clone assigns it,
    /// and Clone keeps nulls as nulls.
    /// </summary>
    public SpriteGridSelection bgGridSelection;
    public SpriteGridSelection slimeGridSelection;
    public SpriteGridSelection itemGridSelection;
    public SpriteGridSelection modifierGridSelection;
    public SpriteGridSelection hiderGridSelection;
    public SpriteGridSelection treasureGridSelection;
    public SpriteGridSelection cageGridSelection;
    public SpriteGridSelection coverGridSelection;
    public SpriteGridSelection ftSpawnerGridSelection;
    public SpriteGridSelection obscurityGridSelection;
    public SpriteGridSelection tutorial1GridSelection;
    public SpriteGridSelection tutorial2GridSelection;
    public SpriteGridSelection tutorial3GridSelection;
    public SpriteGridSelection tutorial4GridSelection;
    public SpriteGridSelection tutorial1FocusGridSelection;
    public SpriteGridSelection tutorial2FocusGridSelection;
    public SpriteGridSelection tutorial3FocusGridSelection;
    public SpriteGridSelection tutorial4FocusGridSelection;
    /// <summary>
    /// Edge layers use EdgeGridSelection, so they appear in AllGridSelections but not in
    /// AllSpriteGridSelections.
    /// </summary>
    public EdgeGridSelection barrierGridSelection;
    public EdgeGridSelection louverGridSelection;
    public SpriteGridSelection selectionGridSelection;

    public SelectionBuffer(SectionViewLogic sectionViewLogic)
    {
        this.sectionViewLogic = sectionViewLogic;
    }

    /// <summary>
    /// Yields all nineteen sprite-layer snapshots, null ones included, with modifier before item,
    /// which differs from the field order; callers must null-check each entry.
    /// </summary>
    public IEnumerable<SpriteGridSelection> AllSpriteGridSelections
    {
        get
        {
            yield return bgGridSelection;
            yield return slimeGridSelection;
            yield return modifierGridSelection;
            yield return itemGridSelection;
            yield return hiderGridSelection;
            yield return treasureGridSelection;
            yield return cageGridSelection;
            yield return coverGridSelection;
            yield return ftSpawnerGridSelection;
            yield return obscurityGridSelection;
            yield return tutorial1GridSelection;
            yield return tutorial2GridSelection;
            yield return tutorial3GridSelection;
            yield return tutorial4GridSelection;
            yield return tutorial1FocusGridSelection;
            yield return tutorial2FocusGridSelection;
            yield return tutorial3FocusGridSelection;
            yield return tutorial4FocusGridSelection;
            yield return selectionGridSelection;
        }
    }

    /// <summary>
    /// Same sequence as AllSpriteGridSelections with the barrier and louver snapshots inserted
    /// after obscurity, 21 entries in all; MoveAll relies on it to shift every layer, mask
    /// included, by the same amount.
    /// </summary>
    public IEnumerable<GridSelection> AllGridSelections
    {
        get
        {
            yield return bgGridSelection;
            yield return slimeGridSelection;
            yield return modifierGridSelection;
            yield return itemGridSelection;
            yield return hiderGridSelection;
            yield return treasureGridSelection;
            yield return cageGridSelection;
            yield return coverGridSelection;
            yield return ftSpawnerGridSelection;
            yield return obscurityGridSelection;
            yield return barrierGridSelection;
            yield return louverGridSelection;
            yield return tutorial1GridSelection;
            yield return tutorial2GridSelection;
            yield return tutorial3GridSelection;
            yield return tutorial4GridSelection;
            yield return tutorial1FocusGridSelection;
            yield return tutorial2FocusGridSelection;
            yield return tutorial3FocusGridSelection;
            yield return tutorial4FocusGridSelection;
            yield return selectionGridSelection;
        }
    }

    /// <summary>
    /// Replaces every snapshot with a copy of its entire grid from origin (0,0), discarding any
    /// earlier copied region; edge layers are looked up in edgeGrids by layer type.
    /// </summary>
    public void BackupAllLayers()
    {
        bgGridSelection = new SpriteGridSelection(sectionViewLogic.bgGrid);
        slimeGridSelection = new SpriteGridSelection(sectionViewLogic.slimeGrid);
        itemGridSelection = new SpriteGridSelection(sectionViewLogic.itemGrid);
        modifierGridSelection = new SpriteGridSelection(sectionViewLogic.modifierGrid);
        hiderGridSelection = new SpriteGridSelection(sectionViewLogic.hiderGrid);
        treasureGridSelection = new SpriteGridSelection(sectionViewLogic.treasureGrid);
        cageGridSelection = new SpriteGridSelection(sectionViewLogic.cageGrid);
        coverGridSelection = new SpriteGridSelection(sectionViewLogic.coverGrid);
        ftSpawnerGridSelection = new SpriteGridSelection(sectionViewLogic.ftSpawnerGrid);
        obscurityGridSelection = new SpriteGridSelection(sectionViewLogic.obscurityGrid);
        tutorial1GridSelection = new SpriteGridSelection(sectionViewLogic.tutorialGrid1);
        tutorial2GridSelection = new SpriteGridSelection(sectionViewLogic.tutorialGrid2);
        tutorial3GridSelection = new SpriteGridSelection(sectionViewLogic.tutorialGrid3);
        tutorial4GridSelection = new SpriteGridSelection(sectionViewLogic.tutorialGrid4);
        tutorial1FocusGridSelection = new SpriteGridSelection(sectionViewLogic.tutorialFocusGrid1);
        tutorial2FocusGridSelection = new SpriteGridSelection(sectionViewLogic.tutorialFocusGrid2);
        tutorial3FocusGridSelection = new SpriteGridSelection(sectionViewLogic.tutorialFocusGrid3);
        tutorial4FocusGridSelection = new SpriteGridSelection(sectionViewLogic.tutorialFocusGrid4);
        barrierGridSelection = new EdgeGridSelection(sectionViewLogic.edgeGrids[Game.EdgeBlockLayerType.Barrier]);
        louverGridSelection = new EdgeGridSelection(sectionViewLogic.edgeGrids[Game.EdgeBlockLayerType.Louver]);
        selectionGridSelection = new SpriteGridSelection(sectionViewLogic.selectionGrid);
    }

    /// <summary>
    /// Refreshes only the mask snapshot from the whole selection grid and leaves all content layers
    /// as they were.
    /// </summary>
    public void BackupSelectionLayerOnly()
    {
        selectionGridSelection = new SpriteGridSelection(sectionViewLogic.selectionGrid);
    }

    // Returns true if it actually copied something (selection was non-empty)
    public bool CopySelectedRegion(bool cut)
    {
        // A null bounds result means the selection grid has nothing in use; the method then
        // changes no field and returns false, so the previous buffer contents survive.
        int[] bounds = sectionViewLogic.selectionGrid.GetUsedBounds(null);
        if (bounds != null)
        {
            // rect is laid out as {x, y, width, height}, the order SpriteGridSelection(grid, rect)
            // reads it in, so every layer is cut to the same rectangle as the mask.
            int[] rect = Util.GridUtility.BoundsToRect(bounds);

            // Active states are keyed by the grid objects themselves; indexing a grid missing from
            // this dictionary throws KeyNotFoundException, so every grid copied below must be
            // present in GetActiveLayerInfo's result.
            Dictionary<object, bool> activeLayerStates = sectionViewLogic.GetActiveLayerInfo();
			this.bgGridSelection = sectionViewLogic.bgGrid.MakeSelection(rect, activeLayerStates[sectionViewLogic.bgGrid]);
			this.slimeGridSelection = sectionViewLogic.slimeGrid.MakeSelection(rect, activeLayerStates[sectionViewLogic.slimeGrid]);
			this.itemGridSelection = sectionViewLogic.itemGrid.MakeSelection(rect, activeLayerStates[sectionViewLogic.itemGrid]);
			this.modifierGridSelection = sectionViewLogic.modifierGrid.MakeSelection(rect, activeLayerStates[sectionViewLogic.modifierGrid]);
			this.hiderGridSelection = sectionViewLogic.hiderGrid.MakeSelection(rect, activeLayerStates[sectionViewLogic.hiderGrid]);
			this.treasureGridSelection = sectionViewLogic.treasureGrid.MakeSelection(rect, activeLayerStates[sectionViewLogic.treasureGrid]);
			this.cageGridSelection = sectionViewLogic.cageGrid.MakeSelection(rect, activeLayerStates[sectionViewLogic.cageGrid]);
			this.coverGridSelection = sectionViewLogic.coverGrid.MakeSelection(rect, activeLayerStates[sectionViewLogic.coverGrid]);
			this.ftSpawnerGridSelection = sectionViewLogic.ftSpawnerGrid.MakeSelection(rect, activeLayerStates[sectionViewLogic.ftSpawnerGrid]);
			this.obscurityGridSelection = sectionViewLogic.obscurityGrid.MakeSelection(rect, activeLayerStates[sectionViewLogic.obscurityGrid]);
			this.tutorial1GridSelection = sectionViewLogic.tutorialGrid1.MakeSelection(rect, activeLayerStates[sectionViewLogic.tutorialGrid1]);
			this.tutorial2GridSelection = sectionViewLogic.tutorialGrid2.MakeSelection(rect, activeLayerStates[sectionViewLogic.tutorialGrid2]);
			this.tutorial3GridSelection = sectionViewLogic.tutorialGrid3.MakeSelection(rect, activeLayerStates[sectionViewLogic.tutorialGrid3]);
			this.tutorial4GridSelection = sectionViewLogic.tutorialGrid4.MakeSelection(rect, activeLayerStates[sectionViewLogic.tutorialGrid4]);
			this.tutorial1FocusGridSelection = sectionViewLogic.tutorialFocusGrid1.MakeSelection(rect, activeLayerStates[sectionViewLogic.tutorialFocusGrid1]);
			this.tutorial2FocusGridSelection = sectionViewLogic.tutorialFocusGrid2.MakeSelection(rect, activeLayerStates[sectionViewLogic.tutorialFocusGrid2]);
			this.tutorial3FocusGridSelection = sectionViewLogic.tutorialFocusGrid3.MakeSelection(rect, activeLayerStates[sectionViewLogic.tutorialFocusGrid3]);
			this.tutorial4FocusGridSelection = sectionViewLogic.tutorialFocusGrid4.MakeSelection(rect, activeLayerStates[sectionViewLogic.tutorialFocusGrid4]);

			// Edge grids are fetched by layer type, and that same object is the key into
			// activeLayerStates.
			this.barrierGridSelection = sectionViewLogic.edgeGrids[Game.EdgeBlockLayerType.Barrier].MakeSelection(rect, activeLayerStates[sectionViewLogic.edgeGrids[Game.EdgeBlockLayerType.Barrier]]);
			this.louverGridSelection = sectionViewLogic.edgeGrids[Game.EdgeBlockLayerType.Louver].MakeSelection(rect, activeLayerStates[sectionViewLogic.edgeGrids[Game.EdgeBlockLayerType.Louver]]);

            // The mask is copied from the selection grid directly, independent of any layer's
            // active state; it must be assigned before the cut below, because the clear reads this
            // field as its mask.
            this.selectionGridSelection = new SpriteGridSelection(sectionViewLogic.selectionGrid, rect);
            // Cutting clears only after all layers were copied, so the buffer keeps the content as
            // it was before removal.
            if (cut)
            {
                ClearTilesWithSelectionMask();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds only the mask from the current selection and clears under it, leaving the other
    /// stored layer snapshots untouched; returns the number of sprite tiles cleared, or 0 when the
    /// selection is empty.
    /// </summary>
    public int ClearSelectedRegion()
    {
        int[] bounds = sectionViewLogic.selectionGrid.GetUsedBounds(null);
        int result = 0;
        if (bounds != null)
        {
            int[] rect = Util.GridUtility.BoundsToRect(bounds);

            this.selectionGridSelection = new SpriteGridSelection(sectionViewLogic.selectionGrid, rect);
            result = ClearTilesWithSelectionMask();
        }
        return result;
    }

    /// <summary>
    /// Clears every active layer other than the selection grid wherever the stored mask marks a
    /// cell; returns 0 without touching anything when no mask is stored.
    /// </summary>
    public int ClearTilesWithSelectionMask()
    {
        int numCleared = 0;
        if (selectionGridSelection != null)
        {
            Dictionary<object, bool> activeLayerStates = sectionViewLogic.GetActiveLayerInfo();
            // The selection grid itself is not in this sequence, so the mask grid is never cleared
            // by this loop.
            foreach (Grid grid in sectionViewLogic.AllGridsWithoutSelection)
            {
                // Inactive layers keep their content.
                if (activeLayerStates[grid])
                {
                    // Only sprite grids add to the returned count, so edge-block clears are not
                    // counted; a grid that is not a SpriteGrid is cast to EdgeGridEditor through
                    // object, which throws InvalidCastException if it is neither type.
                    SpriteGrid spriteGrid = grid as SpriteGrid;
                    if (spriteGrid != null)
                    {
                        numCleared += spriteGrid.ClearTilesWithMask(selectionGridSelection);
                    }
                    else
                    {
                        ((EdgeGridEditor)(object)grid).ClearEdgeBlocksWithMask(selectionGridSelection);
                    }
                }
            }
        }
        return numCleared;
    }

    /// <summary>
    /// Shifts every stored snapshot, mask included, by the same delta so content and mask stay
    /// aligned; null layers are skipped, and the delta layout is whatever GridSelection.Move
    /// expects.
    /// </summary>
    public void MoveAll(int[] delta)
    {
        foreach (var gridSelection in this.AllGridSelections)
        {
            if (gridSelection != null)
            {
                gridSelection.Move(delta);
            }
        }
    }

    /// <summary>
    /// Returns {x, y, width, height} of the mask snapshot, the same layout as the rect built in
    /// CopySelectedRegion, or null when no mask is stored.
    /// </summary>
    public int[] GetRect()
    {
        if (this.selectionGridSelection != null)
        {
            return new int[] {this.selectionGridSelection.x, this.selectionGridSelection.y, this.selectionGridSelection.width, this.selectionGridSelection.height};
        }
        return null;
    }

    /// <summary>
    /// Copies each non-null snapshot through its copy constructor, so the clone holds its own
    /// snapshot objects and sprite layers get their own tile lists; null fields stay null and the
    /// SectionViewLogic reference is shared.
    /// </summary>
    public SelectionBuffer Clone()
    {
        SelectionBuffer newClone = new SelectionBuffer(this.sectionViewLogic);
        if (this.bgGridSelection != null)
        {
            newClone.bgGridSelection = new SpriteGridSelection(this.bgGridSelection);
        }
        if (this.slimeGridSelection != null)
        {
            newClone.slimeGridSelection = new SpriteGridSelection(this.slimeGridSelection);
        }
        if (this.itemGridSelection != null)
        {
            newClone.itemGridSelection = new SpriteGridSelection(this.itemGridSelection);
        }
        if (this.modifierGridSelection != null)
        {
            newClone.modifierGridSelection = new SpriteGridSelection(this.modifierGridSelection);
        }
        if (this.hiderGridSelection != null)
        {
            newClone.hiderGridSelection = new SpriteGridSelection(this.hiderGridSelection);
        }
        if (this.treasureGridSelection != null)
        {
            newClone.treasureGridSelection = new SpriteGridSelection(this.treasureGridSelection);
        }
        if (this.cageGridSelection != null)
        {
            newClone.cageGridSelection = new SpriteGridSelection(this.cageGridSelection);
        }
        if (this.coverGridSelection != null)
        {
            newClone.coverGridSelection = new SpriteGridSelection(this.coverGridSelection);
        }
        if (this.ftSpawnerGridSelection != null)
        {
            newClone.ftSpawnerGridSelection = new SpriteGridSelection(this.ftSpawnerGridSelection);
        }
        if (this.obscurityGridSelection != null)
        {
            newClone.obscurityGridSelection = new SpriteGridSelection(this.obscurityGridSelection);
        }
        if (this.tutorial1GridSelection != null)
        {
            newClone.tutorial1GridSelection = new SpriteGridSelection(this.tutorial1GridSelection);
        }
        if (this.tutorial2GridSelection != null)
        {
            newClone.tutorial2GridSelection = new SpriteGridSelection(this.tutorial2GridSelection);
        }
        if (this.tutorial3GridSelection != null)
        {
            newClone.tutorial3GridSelection = new SpriteGridSelection(this.tutorial3GridSelection);
        }
        if (this.tutorial4GridSelection != null)
        {
            newClone.tutorial4GridSelection = new SpriteGridSelection(this.tutorial4GridSelection);
        }
        if (this.tutorial1FocusGridSelection != null)
        {
            newClone.tutorial1FocusGridSelection = new SpriteGridSelection(this.tutorial1FocusGridSelection);
        }
        if (this.tutorial2FocusGridSelection != null)
        {
            newClone.tutorial2FocusGridSelection = new SpriteGridSelection(this.tutorial2FocusGridSelection);
        }
        if (this.tutorial3FocusGridSelection != null)
        {
            newClone.tutorial3FocusGridSelection = new SpriteGridSelection(this.tutorial3FocusGridSelection);
        }
        if (this.tutorial4FocusGridSelection != null)
        {
            newClone.tutorial4FocusGridSelection = new SpriteGridSelection(this.tutorial4FocusGridSelection);
        }
        if (this.barrierGridSelection != null)
        {
            newClone.barrierGridSelection = new EdgeGridSelection(this.barrierGridSelection);
        }
        if (this.louverGridSelection != null)
        {
            newClone.louverGridSelection = new EdgeGridSelection(this.louverGridSelection);
        }
        if (this.selectionGridSelection != null)
        {
            newClone.selectionGridSelection = new SpriteGridSelection(this.selectionGridSelection);
        }
        return newClone;
    }

    /// <summary>
    /// Unlike GetRect there is no null check: selectionGridSelection must be set, or this throws
    /// NullReferenceException.
    /// </summary>
    public int[] GetTopLeft()
    {
        return new int[] { selectionGridSelection.x, selectionGridSelection.y };
    }
}

}
