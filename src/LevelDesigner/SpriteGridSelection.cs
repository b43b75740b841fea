/*
 * Stores a rectangular block of tile values taken from a SpriteGrid, row by row, and writes it
 * back either flat or clipped to the target grid and filtered by a mask selection, where only
 * cells whose mask tile is non-zero are written.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelDesigner
{

public class SpriteGridSelection : GridSelection
{
    public List<int> tileData;

    public SpriteGridSelection(SpriteGrid spriteGrid, int x, int y, int width, int height) :
        base(x, y, width, height)
    {
        // Rows are outer and columns inner, so tileData holds width*height values in row order
        // starting at (x, y).
        tileData = new List<int>(width * height);
        for (int j = 0; j < height; j++)
        {
            for (int i = 0; i < width; i++)
            {
                tileData.Add(spriteGrid.GetTile(x + i, y + j));
            }
        }
    }

    public SpriteGridSelection(SpriteGrid spriteGrid) :
        this(spriteGrid, 0, 0, spriteGrid.width, spriteGrid.height)
    {
    }

    public SpriteGridSelection(SpriteGrid spriteGrid, int[] rect) :
        this(spriteGrid, rect[0],
                        rect[1],
                        rect[2],
                        rect[3])
    {

    }

    // Copy constructor
    public SpriteGridSelection(SpriteGridSelection otherSpriteGrid) :
        base(otherSpriteGrid.x, otherSpriteGrid.y, otherSpriteGrid.width, otherSpriteGrid.height)
    {
        // Builds a new list element by element, so the copy shares no tile storage with the
        // source.
        tileData = new List<int>(width * height);
        for (int i = 0; i < otherSpriteGrid.tileData.Count; i++)
        {
            tileData.Add(otherSpriteGrid.tileData[i]);
        }
    }

    /// <summary>
    /// Passes each list position straight to the single-index SetTile, ignoring x and y, so
    /// placement depends only on position in tileData.
    /// </summary>
    public void ApplyToSpriteGridRaw(SpriteGrid spriteGrid)
    {
        for (int i = 0; i < tileData.Count; i++)
        {
            spriteGrid.SetTile(i, tileData[i]);
        }
    }

    public void ApplyToSpriteGridWithMask(SpriteGrid spriteGrid, SpriteGridSelection selectionMask)
    {
        int offsetX = x - selectionMask.x;
        int offsetY = y - selectionMask.y;

        // startI and startJ count the columns and rows lying before grid origin; e.g. x = -2,
        // width 5 on a 10-wide grid gives startI 2, startX 0 and countX = 5 - 2 = 3, so selection
        // columns 2 to 4 land on grid columns 0 to 2, while x = 8 gives countX = 10 - 8 = 2.
        int startI = -Mathf.Min(x, 0);
        int startJ = -Mathf.Min(y, 0);

        int startX = Mathf.Max(x, 0);
        int startY = Mathf.Max(y, 0);
        int countX = Mathf.Clamp(startX + width, 0, spriteGrid.width) - (startX + startI);
        int countY = Mathf.Clamp(startY + height, 0, spriteGrid.height) - (startY + startJ);

        if (countX > 0 && countY > 0)
        {
            for (int j = 0; j < countY; j++)
            {
                int row = Idx(startI, startJ + j);
                for (int i = 0; i < countX; i++)
                {
                    int tile = tileData[row + i];
                    // The mask is read in its own coordinates, offset by the difference between
                    // the two origins, and a zero mask tile leaves the grid cell unchanged.
                    int maskedTile = selectionMask.GetTile(offsetX + startI + i, offsetY + startJ + j);
                    if (maskedTile != 0)
                    {
                        spriteGrid.SetTile(startX + i, startY + j, tile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same clipping and masking as ApplyToSpriteGridWithMask, but writes through
    /// SetToolModifierTile.
    /// </summary>
    public void ApplyToSpriteGridToolModifierWithMask(SpriteGrid spriteGrid, SpriteGridSelection selectionMask)
    {
        int offsetX = x - selectionMask.x;
        int offsetY = y - selectionMask.y;

        int startI = -Mathf.Min(x, 0);
        int startJ = -Mathf.Min(y, 0);

        int startX = Mathf.Max(x, 0);
        int startY = Mathf.Max(y, 0);
        int countX = Mathf.Clamp(startX + width, 0, spriteGrid.width) - (startX + startI);
        int countY = Mathf.Clamp(startY + height, 0, spriteGrid.height) - (startY + startJ);

        if (countX > 0 && countY > 0)
        {
            for (int j = 0; j < countY; j++)
            {
                int row = Idx(startI, startJ + j);
                for (int i = 0; i < countX; i++)
                {
                    int tile = tileData[row + i];
                    int maskedTile = selectionMask.GetTile(offsetX + startI + i, offsetY + startJ + j);
                    if (maskedTile != 0)
                    {
                        spriteGrid.SetToolModifierTile(startX + i, startY + j, tile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// i and j are relative to the selection's own origin, not grid coordinates.
    /// </summary>
    public int GetTile(int i, int j)
    {
        return tileData[Idx(i, j)];
    }
}

}
