/*
 * Owns one sprite quad made from selectionQuadPrefab, which marks a single tile under the cursor.
 * Initialize must run before ShowAtPosition or Hide. ShowAtPosition scales the quad to the tile
 * size, places it at the tile's local centre in the section's rotated frame, draws it just above
 * the background grid and colours it by bounds. Destroy removes the quad.
 */
using UnityEngine;
using System;

namespace LevelDesigner.Tools
{
public class TileHighlight
{
  private LevelDesignerRootLogic levelDesignerRootLogic = null;
  private LevelDesigner.Tools.Tool tool = null;

  private SpriteRenderer selectionQuad = null;
  
  public TileHighlight (LevelDesignerRootLogic levelDesignerRootLogic, LevelDesigner.Tools.Tool tool)
  {
    this.levelDesignerRootLogic = levelDesignerRootLogic;
    this.tool = tool;
  }

  public void Initialize()
  {
    // Set reference to the selectionQuadPrefab instance
    GameObject selectionQuadObj = (GameObject)UnityEngine.Object.Instantiate (levelDesignerRootLogic.selectionQuadPrefab);
    selectionQuad = selectionQuadObj.GetComponent<SpriteRenderer>();
    selectionQuad.gameObject.SetActive (false);
  }

  public void ShowAtPosition (int[] posUnderCursor, int[] posOnGrid)
  {
    // Show highlight
    Vector2 centerPosition = Game.TileGridResources.LocalPositionForTile(posUnderCursor[0], posUnderCursor[1], true);

    Document document = levelDesignerRootLogic.CurrentDocument;
    
    selectionQuad.gameObject.SetActive (true);
    
    // posUnderCursor sets the placement, while posOnGrid is used only for the bounds colour below.
    TransformUtility.SetUniformLocalScale(selectionQuad.transform, Game.TileGridResources.tileSize);
    selectionQuad.transform.rotation = document.CurrentSection.transform.rotation;
    // The local centre is rotated by the section's rotation and then offset by its position.
    selectionQuad.transform.position = document.CurrentSection.transform.position + document.CurrentSection.transform.rotation * (Vector3)centerPosition;
    
    // Sorting order
    selectionQuad.sortingOrder = document.CurrentSection.bgGrid.sortingOrder + 1;
    
    if (document.CurrentSection.bgGrid.InBounds (posOnGrid)) {
      selectionQuad.color = levelDesignerRootLogic.selectionQuadValidColor;
    } else {
      selectionQuad.color = levelDesignerRootLogic.selectionQuadInvalidColor;
    }
  }

  public void Hide() {
    selectionQuad.gameObject.SetActive (false);
  }
  
  /// <summary>
  /// Safe to call twice, but afterwards Hide and ShowAtPosition need Initialize again.
  /// </summary>
  public void Destroy() {
    if(selectionQuad != null) {
      GameObject.Destroy(selectionQuad.gameObject);
      selectionQuad = null;
    }
  }
}
}
