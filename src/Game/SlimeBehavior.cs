/*
 * Draws slime as one generated mesh per slime ID over a grid copy that adds hidden empty rows
 * above the playable tiles, and animates slime falling into cleared spaces. Callers mark moving
 * cells through AddDropHeight and SetRefillTile, which add 100 times the fall distance to a cell's
 * ID and queue a mesh for that new ID. DoAnimateFallingSlime then builds the meshes and starts a
 * tween sequence that Update advances each frame. When the fall ends, ApplySlimeFall moves the
 * cell data down; when the settle ends, CleanSlimeData strips the fall offsets and removes the
 * extra meshes.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

namespace Game
{
  public class SlimeBehavior : MonoBehaviour
  {
    /// <summary>
    /// Negative values mark cells with no slime; they never match a slime ID, because in C# -1 %
    /// 100 stays -1.
    /// </summary>
    public enum TileType
    {
      FALLTHROUGH = -2,
      EMPTY = -1,
    };

    #region Tweaks
    [Header("Tweaks")]
    public AnimationCurve jiggleAnimCurve;
    public AnimationCurve morphInCurve;
    public AnimationCurve morphOutCurve;
    public AnimationCurve wobbleCurve;
    public float slimeDropDuration = 0.5f;
    public float slimeDropVariance = 0.05f;
    public float slimeMorphInDuration = 0.075f;
    public float slimeMorphOutDuration = 0.425f;
    public float slimeJiggleDuration = 0.5f;
    public float slimeWobbleDuration = 0.2f;
    /// <summary>
    /// Tenfold form of the corner encroach distance. Update divides it by 10 into encroachOffset
    /// and rebuilds all meshes whenever it changes, which is how the wobble tween takes effect.
    /// </summary>
    public float encroachOffsetTen = 2.1f;
    private Util.Tweens.Tweener wobbleTween = null;
    /// <summary>
    /// Starts at -1 so the first Update sees a change and builds every mesh.
    /// </summary>
    private float previousEncroachOffsetAmountTen = -1f;
    #endregion

    #region Private Fields
    private Util.Tweens.Tweener slimeTween = null;
    private Vector3 slimeGeometryOffset;
    private int gridWidth = 9;
    private int gridHeight = 7;
    /// <summary>
    /// Rows of empty space between the hidden refill rows and the playable rows. With the defaults,
    /// the hidden area is 7 + 3 = 10 rows above 7 playable rows.
    /// </summary>
    private int bufferHeight = 3;
    private float encroachOffset = 0;
    private float morphBlend = 0;
    private float jiggleAmount = 0;
    /// <summary>
    /// Row-major cells, gridWidth per row, with rows counted downward; the first gridHeight +
    /// bufferHeight rows lie above the playable grid. Each value is a slime ID, or an ID plus 100
    /// times the number of rows it is about to fall.
    /// </summary>
    private int[] allTilesArray = null;
    /// <summary>
    /// Columns with slime in motion during the current animation. They raise the blue vertex
    /// channel written by AddSingleQuad and are cleared by CleanSlimeData.
    /// </summary>
    private bool[] activeColumns = null;
    private int gridHeightMin;
    private int totalGridHeight;
    private List<Material> slimeColorMaterials = new List<Material>();
    private List<Color> slimeColors = new List<Color>();
    /// <summary>
    /// Meshes keyed by slime ID, including fall variants such as 203 for ID 3 falling two rows; a
    /// variant uses its base ID's material.
    /// </summary>
    private Dictionary<int, GameObject> slimeMeshes = new Dictionary<int, GameObject>();
    /// <summary>
    /// IDs queued by AddDropHeight and SetRefillTile, turned into meshes by the next
    /// UpdateAllSlimeMeshes.
    /// </summary>
    private HashSet<int> slimeMeshesToBuild = new HashSet<int>();
    /// <summary>
    /// Absolute indices into allTilesArray, already shifted past the hidden rows by
    /// SetGreyscaleZones.
    /// </summary>
    private HashSet<int> greyscaleZones = new HashSet<int>();
    #endregion

    #region Prefabs
    public UnityEngine.Object slimeMeshPrefab = null;
    #endregion

    #region Events
    public UnityAction OnUpdateAllSlimeMeshesFinished = null;
    public UnityAction OnSlimeAnimationUpdate = null;
    #endregion

    #region Public Methods
    /// <summary>
    /// Must run before any other member, since it allocates the tile and column arrays. Example
    /// with a 9 by 7 grid: gridHeightMin is -10, totalGridHeight is 17, the array holds 153 cells,
    /// and playable cell 0 lands at index 90. Tile values of 16 or more are stored as EMPTY. One
    /// mesh is created per color preset, keyed by its position in the preset list.
    /// </summary>
    public void Initialize(TileGrid tileGrid) {
      this.gridWidth = tileGrid.width;
      this.gridHeight = tileGrid.height;
      this.encroachOffset = encroachOffsetTen / 10f;

      gridHeightMin = -gridHeight - bufferHeight;
      totalGridHeight = gridHeight * 2 + bufferHeight;

      allTilesArray = new int[gridWidth * totalGridHeight];
      activeColumns = new bool[gridWidth];
      for (int i = 0; i < gridWidth; i++) {
        activeColumns[i] = false;
      }

      // Raises the mesh by the hidden row count, so row 10 (drawn at -10 tiles after the row flip)
      // sits at the tile grid's own offset.
      slimeGeometryOffset = new Vector3(tileGrid.offsetX, -tileGrid.offsetY - gridHeightMin, 0) * TileGridResources.tileSize;
      ClearBufferArea();

      int offsetIdx = gridWidth * (gridHeight + bufferHeight);
      for (int i = 0; i < (this.gridWidth * this.gridHeight); ++i) {
        int tile = tileGrid.GetTileAtIdx(i);
        if (tile < 16) {
          allTilesArray[offsetIdx+i] = tile;
        } else {
          allTilesArray[offsetIdx+i] = (int)TileType.EMPTY;
        }
      }

      List<CharacterColorPresetConfig.CharacterColorPresetEntry> characterColors = CharacterColorPresetConfig.GetCharacterColorPresetsForActiveLevelScene();

      foreach (var entry in characterColors) {
        slimeColorMaterials.Add(entry.slimeMaterial);
        slimeColors.Add(entry.color);
      }

      for (int i = 0; i < slimeColorMaterials.Count; i++) {
        CreateSlimeMesh(i);
        UpdateSlimeMesh(i);
      }
    }

    /// <summary>
    /// Meshes are created with new Mesh() in UpdateSlimeMesh, so each one is destroyed explicitly
    /// along with its object.
    /// </summary>
    public void OnDestroy() {
      allTilesArray = null;
      activeColumns = null;
      foreach (KeyValuePair<int, GameObject> item in slimeMeshes) {
        MeshFilter mf = item.Value.GetComponent<MeshFilter>();
        Destroy(mf.sharedMesh);
        Destroy(item.Value);
      }
      slimeMeshes.Clear();
      slimeMeshesToBuild.Clear();
    }
    #endregion

    private void CreateSlimeMesh(int k) {
      GameObject slimeMesh = null;
      slimeMesh = gameObject.AddPrefabAsChild(slimeMeshPrefab);

      // k % 100 gives a fall variant such as 203 the material of ID 3. Dictionary.Add throws on an
      // existing key, which is why UpdateAllSlimeMeshes checks ContainsKey before calling.
      slimeMesh.GetComponent<Renderer>().sharedMaterial = slimeColorMaterials[k%100];
      slimeMeshes.Add(k, slimeMesh);
    }

    /// <summary>
    /// Fills every hidden row above the playable grid with EMPTY.
    /// </summary>
    private void ClearBufferArea() {
      for (int y = 0; y < (gridHeight + bufferHeight); ++y) {
        for (int x = 0; x < gridWidth; ++x) {
          allTilesArray[x + y * gridWidth] = (int)TileType.EMPTY;
        }
      }
    }

    /// <summary>
    /// Rebuilds one ID's mesh from scratch, giving each cell that holds exactly this ID four
    /// sub-quads. Neighbors are looked up twice. The first lookup ignores fall offsets and supplies
    /// the primary offsets and UVs. The second requires the exact ID and supplies uv2 and the
    /// vertex color offsets. The mesh therefore carries both the shape joined to same-colored slime
    /// and the shape of this group alone.
    /// </summary>
    private void UpdateSlimeMesh(int slimeID) {
      MeshFilter mf = slimeMeshes[slimeID].GetComponent<MeshFilter>();

      // Frees the previous generated mesh before replacing it, so repeated rebuilds do not leave
      // meshes behind.
      if (mf.sharedMesh != null) {
        Destroy(mf.sharedMesh);
      }

      mf.mesh = new Mesh();

      int tileCount = gridWidth * totalGridHeight;
      List<UnityEngine.Vector3> vertices = new List<UnityEngine.Vector3>(tileCount * 4);
      List<UnityEngine.Vector2> uvs = new List<UnityEngine.Vector2>(tileCount * 4);
      List<UnityEngine.Vector2> secondaryUVs = new List<UnityEngine.Vector2>(tileCount * 4);
      List<int> triangles = new List<int>(tileCount * 6);
      List<UnityEngine.Color> vertexOffsetColors = new List<UnityEngine.Color>(tileCount * 4);

      bool[] tileNeighbors;
      bool[] tileNeighbors_matchExactID;

      for (int j = 0; j < totalGridHeight; j++) {
        for (int i = 0; i < gridWidth; i++) {
          if (allTilesArray[j*gridWidth + i] == slimeID) {
            tileNeighbors = GetTileNeighbors(i, j, slimeID, false);
            Vector2[] cornerOffsets = SlimeMeshUtility.GetCornerOffsets(tileNeighbors);
            Vector2[] UVs = SlimeMeshUtility.GetCornerUVs(tileNeighbors, cornerOffsets);

            tileNeighbors_matchExactID = GetTileNeighbors(i, j, slimeID, true);
            Vector2[] cornerOffsets_Exact = SlimeMeshUtility.GetCornerOffsets(tileNeighbors_matchExactID);
            Vector2[] secondaryUVs_Exact = SlimeMeshUtility.GetCornerUVs(tileNeighbors_matchExactID, cornerOffsets_Exact);

            AddSingleQuad(vertices, triangles, uvs, secondaryUVs, i, j, UVs, cornerOffsets, secondaryUVs_Exact, cornerOffsets_Exact, vertexOffsetColors, slimeID);
          }
        }
      }

      mf.sharedMesh.vertices = vertices.ToArray();
      mf.sharedMesh.colors = vertexOffsetColors.ToArray();
      mf.sharedMesh.SetTriangles(triangles.ToArray(), 0);
      mf.sharedMesh.uv = uvs.ToArray();
      mf.sharedMesh.uv2 = secondaryUVs.ToArray();

      // Resets the position, because SetupAnimation moves fall-variant meshes during the drop.
      slimeMeshes[slimeID].transform.localScale = Vector3.one;
      slimeMeshes[slimeID].transform.localPosition = slimeGeometryOffset;
    }

    /// <summary>
    /// Splits one tile into four half-tile quads: k = 0 is top-left, 1 top-right, 2 bottom-right
    /// and 3 bottom-left. For each quad it appends four vertices, four colors, both UV sets and two
    /// triangles.
    /// </summary>
    void AddSingleQuad(
      List<Vector3> vertices, 
      List<int> triangles, 
      List<Vector2> uvs,
      List<Vector2> secondaryuvs,
      float i,
      float j,
      Vector2[] UVs,
      Vector2[] primaryOffsets,
      Vector2[] secondaryUVs,
      Vector2[] secondaryOffsets,
      List<Color> vertexOffsetColors,
      int slimeID) 
    {
      float tilesize = TileGridResources.tileSize;

      float basex = i;
      float basey = j;

      Vector2[] pOffsets = new Vector2[4];
      Vector2[] sOffsets = new Vector2[4];
      Color[] vertexColors = new Color[4];

      // quickly determine if we are walking along a greyscale zone path
      int tileIdxInAllTiles = (int)j * gridWidth + (int)i;
      bool isGreyscale = greyscaleZones.Contains(tileIdxInAllTiles);

      for (int k = 0; k < 4; k++) {
        int nextVertID = vertices.Count;
        float ioffset = 0;
        float joffset = 0;
        if (k == 1) { ioffset = 0.5f; joffset = 0; }
        else if (k == 2) { ioffset = 0.5f; joffset = 0.5f; }
        else if (k == 3) { ioffset = 0; joffset = 0.5f; }

        i = basex + ioffset;
        j = basey + joffset;

        // Rows grow downward in the array but y grows upward in the mesh, so the row coordinate is
        // negated.
        j = -j;

        // Half a tile moves 0.0625 across and 0.125 down in UV space, the same size as each
        // sub-quad's UV rectangle below.
        float ioffsetuvs = UVs[k].x + ioffset * 0.125f;

        float joffsetuvs = UVs[k].y - joffset * 0.25f;

        float ioffsetsecondaryuvs = secondaryUVs[k].x + ioffset * 0.125f;
        float joffsetsecondaryuvs = secondaryUVs[k].y - joffset * 0.25f;

        int colID = (int)basex;
        float leftBlend = 0;
        float middleBlend = 0;
        float rightBlend = 0;

        // A moving column gets full weight everywhere. Otherwise an active left or right neighbor
        // adds 1 to that side and 0.35 to the middle. Edge columns can only get the full-column
        // case, since the neighbor test needs both sides in range.
        if (activeColumns[colID]) {
          leftBlend = 1f;
          middleBlend = 1f;
          rightBlend = 1f;
        }
        else {
          if (((colID + 1) < gridWidth) && ((colID - 1) >= 0)) {
            if (activeColumns[colID - 1]) {
              leftBlend += 1;
              middleBlend += 0.35f;
              rightBlend = rightBlend;
            }
            if (activeColumns[colID + 1]) {
              leftBlend = leftBlend;
              middleBlend += 0.35f;
              rightBlend += 1;
            }
          }
        }

        // Halving caps each weight at 0.5. Example: an idle column with only its left neighbor
        // moving ends with left 0.5, middle 0.175 and right 0.
        float normalizeBlendAmount = 0.5f;
        leftBlend *= normalizeBlendAmount;
        middleBlend *= normalizeBlendAmount;
        rightBlend *= normalizeBlendAmount;

        // Each sub-quad's vertex offsets are interpolated from the tile's four corner offsets, all
        // scaled by encroachOffset. The sub-quad's own tile corner takes that corner's full
        // offset, edge midpoints take the mean of two corners, and the tile center takes the mean
        // of all four. Adjacent sub-quads therefore agree where their vertices meet.
        if (k == 0) {
          pOffsets[0] = primaryOffsets[0] * encroachOffset;
          pOffsets[1] = (primaryOffsets[0] + primaryOffsets[1]) * encroachOffset / 2;
          pOffsets[2] = (primaryOffsets[0] + primaryOffsets[1] + primaryOffsets[2] + primaryOffsets[3]) * encroachOffset / 4;
          pOffsets[3] = (primaryOffsets[0] + primaryOffsets[3]) * encroachOffset / 2;

          sOffsets[0] = secondaryOffsets[0] * encroachOffset;
          sOffsets[1] = (secondaryOffsets[0] + secondaryOffsets[1]) * encroachOffset / 2;
          sOffsets[2] = (secondaryOffsets[0] + secondaryOffsets[1] + secondaryOffsets[2] + secondaryOffsets[3]) * encroachOffset / 4;
          sOffsets[3] = (secondaryOffsets[0] + secondaryOffsets[3]) * encroachOffset / 2;

          // Blue uses 0.25 of the side weight at outer edge vertices and 0.75 to 1 times the
          // middle weight toward the center.
          vertexColors[0].b = 0.25f * leftBlend;
          vertexColors[1].b = 0.75f * middleBlend;
          vertexColors[2].b = 1f * middleBlend;
          vertexColors[3].b = 0.25f * leftBlend;
        }
        else if (k == 1) {
          pOffsets[0] = (primaryOffsets[0] + primaryOffsets[1]) * encroachOffset / 2;
          pOffsets[1] = primaryOffsets[1] * encroachOffset;
          pOffsets[2] = (primaryOffsets[1] + primaryOffsets[2]) * encroachOffset / 2;
          pOffsets[3] = (primaryOffsets[0] + primaryOffsets[1] + primaryOffsets[2] + primaryOffsets[3]) * encroachOffset / 4;

          sOffsets[0] = (secondaryOffsets[0] + secondaryOffsets[1]) * encroachOffset / 2;
          sOffsets[1] = (secondaryOffsets[1]) * encroachOffset;
          sOffsets[2] = (secondaryOffsets[1] + secondaryOffsets[2]) * encroachOffset / 2;
          sOffsets[3] = (secondaryOffsets[0] + secondaryOffsets[1] + secondaryOffsets[2] + secondaryOffsets[3]) * encroachOffset / 4;

          vertexColors[0].b = 0.75f * middleBlend;
          vertexColors[1].b = 0.25f * rightBlend;
          vertexColors[2].b = 0.25f * rightBlend;
          vertexColors[3].b = 1f * middleBlend;
        }
        else if (k == 2) {
          pOffsets[0] = (primaryOffsets[0] + primaryOffsets[1] + primaryOffsets[2] + primaryOffsets[3]) * encroachOffset / 4;
          pOffsets[1] = (primaryOffsets[1] + primaryOffsets[2]) * encroachOffset / 2;
          pOffsets[2] = (primaryOffsets[2]) * encroachOffset;
          pOffsets[3] = (primaryOffsets[2] + primaryOffsets[3]) * encroachOffset / 2;

          sOffsets[0] = (secondaryOffsets[0] + secondaryOffsets[1] + secondaryOffsets[2] + secondaryOffsets[3]) * encroachOffset / 4;
          sOffsets[1] = (secondaryOffsets[1] + secondaryOffsets[2]) * encroachOffset / 2;
          sOffsets[2] = (secondaryOffsets[2]) * encroachOffset;
          sOffsets[3] = (secondaryOffsets[2] + secondaryOffsets[3]) * encroachOffset / 2;

          vertexColors[0].b = 1f * middleBlend;
          vertexColors[1].b = 0.25f * rightBlend;
          vertexColors[2].b = 0.25f * rightBlend;
          vertexColors[3].b = 0.75f * middleBlend;
        }
        else if (k == 3) {
          pOffsets[0] = (primaryOffsets[0] + primaryOffsets[3]) * encroachOffset / 2;
          pOffsets[1] = (primaryOffsets[0] + primaryOffsets[1] + primaryOffsets[2] + primaryOffsets[3]) * encroachOffset / 4;
          pOffsets[2] = (primaryOffsets[2] + primaryOffsets[3]) * encroachOffset / 2;
          pOffsets[3] = primaryOffsets[3] * encroachOffset;

          sOffsets[0] = (secondaryOffsets[0] + secondaryOffsets[3]) * encroachOffset / 2;
          sOffsets[1] = (secondaryOffsets[0] + secondaryOffsets[1] + secondaryOffsets[2] + secondaryOffsets[3]) * encroachOffset / 4;
          sOffsets[2] = (secondaryOffsets[2] + secondaryOffsets[3]) * encroachOffset / 2;
          sOffsets[3] = secondaryOffsets[3] * encroachOffset;

          vertexColors[0].b = 0.25f * leftBlend;
          vertexColors[1].b = 1f * middleBlend;
          vertexColors[2].b = 0.75f * middleBlend;
          vertexColors[3].b = 0.25f * leftBlend;
        }

        // Red and green store the secondary-minus-primary offset times 4 around 0.5; for example,
        // a difference of 0.05 stores 0.7. Alpha is 1 only for greyscale cells.
        for (int l = 0; l < 4; l++) {
          vertexColors[l].r = ((sOffsets[l].x - pOffsets[l].x) * 4) + 0.5f;
          vertexColors[l].g = ((sOffsets[l].y - pOffsets[l].y) * 4) + 0.5f;
          vertexColors[l].a = (isGreyscale) ? 1f : 0f;
        }

        // Vertex order is top-left, top-right, bottom-right, bottom-left, matching the UV order
        // and the triangles (0,1,2) and (0,2,3).
        vertices.Add(new UnityEngine.Vector3(i * tilesize, j * tilesize) + new UnityEngine.Vector3(pOffsets[0].x, pOffsets[0].y));
        vertices.Add(new UnityEngine.Vector3((i + 0.5f) * tilesize, j * tilesize) + new UnityEngine.Vector3(pOffsets[1].x, pOffsets[1].y));
        vertices.Add(new UnityEngine.Vector3((i + 0.5f) * tilesize, (j - 0.5f) * tilesize) + new UnityEngine.Vector3(pOffsets[2].x, pOffsets[2].y));
        vertices.Add(new UnityEngine.Vector3(i * tilesize, (j - 0.5f) * tilesize) + new UnityEngine.Vector3(pOffsets[3].x, pOffsets[3].y));

        vertexOffsetColors.Add(vertexColors[0]);
        vertexOffsetColors.Add(vertexColors[1]);
        vertexOffsetColors.Add(vertexColors[2]);
        vertexOffsetColors.Add(vertexColors[3]);

        uvs.Add(new UnityEngine.Vector2(ioffsetuvs, joffsetuvs));
        uvs.Add(new UnityEngine.Vector2(ioffsetuvs + 0.0625f, joffsetuvs));
        uvs.Add(new UnityEngine.Vector2(ioffsetuvs + 0.0625f, joffsetuvs - 0.125f));
        uvs.Add(new UnityEngine.Vector2(ioffsetuvs, joffsetuvs - 0.125f));

        secondaryuvs.Add(new UnityEngine.Vector2(ioffsetsecondaryuvs, joffsetsecondaryuvs));
        secondaryuvs.Add(new UnityEngine.Vector2(ioffsetsecondaryuvs + 0.0625f, joffsetsecondaryuvs));
        secondaryuvs.Add(new UnityEngine.Vector2(ioffsetsecondaryuvs + 0.0625f, joffsetsecondaryuvs - 0.125f));
        secondaryuvs.Add(new UnityEngine.Vector2(ioffsetsecondaryuvs, joffsetsecondaryuvs - 0.125f));

        triangles.Add(nextVertID);
        triangles.Add(nextVertID + 1);
        triangles.Add(nextVertID + 2);

        triangles.Add(nextVertID);
        triangles.Add(nextVertID + 2);
        triangles.Add(nextVertID + 3);
      }
    }

    /// <summary>
    /// Returns eight flags for matching neighbors. Slots 0 to 2 are the next array row (drawn
    /// below), left to right; slots 3 and 4 are left and right; slots 5 to 7 are the previous row
    /// (drawn above), left to right. Cells outside the array stay false. With matchIDExactly false,
    /// both sides are reduced modulo 100, so 203 matches a resting 3; with it true, only the
    /// identical ID matches.
    /// </summary>
    private bool[] GetTileNeighbors(int i, int j, int slimeType, bool matchIDExactly) {
      bool[] res = new bool[8];
      for (int k = 0; k < 8; k++) {
        res[k] = false;
      }

      // using slimeType as an input arg so that the color mesh
      // combination methodology can be used here.

      int index;
      int colNeighbor;
      int rowNeighbor;
      bool valueCheck;

      colNeighbor = i - 1;
      if (colNeighbor >= 0) {
        index = j * gridWidth + colNeighbor;
        int value = allTilesArray[index];
        if (!matchIDExactly) {
          slimeType = slimeType % 100;

          value = allTilesArray[index];
          value = value % 100;
        }
        valueCheck = (value == slimeType);
        if (valueCheck) {
          res[3] = true;
        }
      }
      colNeighbor = i + 1;
      if (colNeighbor < gridWidth) {
        index = j * gridWidth + colNeighbor;
        int value = allTilesArray[index];
        if (!matchIDExactly) {
          slimeType = slimeType % 100;

          value = allTilesArray[index];
          value = value % 100;
        }
        valueCheck = (value == slimeType);
        if (valueCheck) {
          res[4] = true;
        }
      }
      rowNeighbor = j - 1;
      if (rowNeighbor >= 0) {
        index = rowNeighbor * gridWidth + i;
        int value = allTilesArray[index];
        if (!matchIDExactly) {
          slimeType = slimeType % 100;

          value = allTilesArray[index];
          value = value % 100;
        }
        valueCheck = (value == slimeType);
        if (valueCheck) {
          res[6] = true;
        }

        colNeighbor = i - 1;
        if (colNeighbor >= 0) {
          index = rowNeighbor * gridWidth + colNeighbor;
          value = allTilesArray[index];
          if (!matchIDExactly) {
            slimeType = slimeType % 100;

            value = allTilesArray[index];
            value = value % 100;
          }
          valueCheck = (value == slimeType);
          if (valueCheck) {
            res[5] = true;
          }
        }

        colNeighbor = i + 1;
        if (colNeighbor < gridWidth) {
          index = rowNeighbor * gridWidth + colNeighbor;
          value = allTilesArray[index];
          if (!matchIDExactly) {
            slimeType = slimeType % 100;

            value = allTilesArray[index];
            value = value % 100;
          }
          valueCheck = (value == slimeType);
          if (valueCheck) {
            res[7] = true;
          }
        }
      }
      rowNeighbor = j + 1;
      if (rowNeighbor < totalGridHeight) {
        index = rowNeighbor * gridWidth + i;
        int value = allTilesArray[index];
        if (!matchIDExactly) {
          slimeType = slimeType % 100;

          value = allTilesArray[index];
          value = value % 100;
        }
        valueCheck = (value == slimeType);
        if (valueCheck) {
          res[1] = true;
        }

        colNeighbor = i - 1;
        if (colNeighbor >= 0) {
          index = rowNeighbor * gridWidth + colNeighbor;
          value = allTilesArray[index];
          if (!matchIDExactly) {
            slimeType = slimeType % 100;

            value = allTilesArray[index];
            value = value % 100;
          }
          valueCheck = (value == slimeType);
          if (valueCheck) {
            res[0] = true;
          }
        }

        colNeighbor = i + 1;
        if (colNeighbor < gridWidth) {
          index = rowNeighbor * gridWidth + colNeighbor;
          value = allTilesArray[index];
          if (!matchIDExactly) {
            slimeType = slimeType % 100;

            value = allTilesArray[index];
            value = value % 100;
          }
          valueCheck = (value == slimeType);
          if (valueCheck) {
            res[2] = true;
          }
        }
      }
      return res;
    }

    /// <summary>
    /// Commits the drop to the data once the fall tweens end. Each cell holding an ID plus 100
    /// times n moves n rows down, keeping its offset ID until CleanSlimeData, and leaves EMPTY
    /// behind. Walking backward moves lower cells first, so any moving cell it lands on has already
    /// been moved out. Meshes are rebuilt from the moved data and returned to the base offset,
    /// replacing the tween's displacement.
    /// </summary>
    private void ApplySlimeFall() {
      if (gridHeight > 1) {
        for (int i = allTilesArray.Length - 1; i >= 0; i--) {
          if (allTilesArray[i] >= 100) {
            allTilesArray[i + gridWidth * (allTilesArray[i] / 100)] = allTilesArray[i];
            allTilesArray[i] = (int)TileType.EMPTY;
          }
        }
      }

      UpdateAllSlimeMeshes();

      foreach (var entry in slimeMeshes) {
        slimeMeshes[entry.Key].transform.localPosition = slimeGeometryOffset;
      }
    }

    /// <summary>
    /// Drops the fall offset, for example 203 back to 3.
    /// </summary>
    private void NormalizeSlimeIDs() {
      for (int i = 0; i < allTilesArray.Length; i++) {
        if (allTilesArray[i] >= 100) {
          allTilesArray[i] = allTilesArray[i] % 100;
        }
      }
    }

    /// <summary>
    /// Final step of the sequence: restores plain IDs, destroys every fall-variant mesh, rebuilds
    /// the rest and clears the active columns.
    /// </summary>
    private void CleanSlimeData() {
      NormalizeSlimeIDs();

      List<int> removalList = new List<int>();
      foreach (var entry in slimeMeshes) {
        if (entry.Key >= 100) {
          removalList.Add(entry.Key);
        }
      }

      foreach (var entry in removalList) {
        Destroy(slimeMeshes[entry].GetComponent<MeshFilter>().sharedMesh);
        Destroy(slimeMeshes[entry]);
        slimeMeshes.Remove(entry);
      }

      UpdateAllSlimeMeshes();

      for (int i = 0; i < gridWidth; i++) {
        activeColumns[i] = false;
      }
    }

    /// <summary>
    /// Times fall-variant meshes to land together. With slimeDropDuration 0.5, the step is 0.05 s
    /// per row. If the deepest fall is 3 rows, a 1-row group waits 0.1 s and drops for 0.05 s,
    /// ending at 0.15 s like the 3-row group. A random jitter of up to slimeDropVariance shifts
    /// each drop time, and no drop is shorter than 0.05 s.
    /// </summary>
    private void SetupAnimation(Util.Tweens.Tweener fallingTileTweens) {
      float dropStep = (slimeDropDuration / 10);
      int tileDropMax = 0;
      foreach (int slimeID in slimeMeshes.Keys) {
        int tileDropHeight = slimeID / 100;
        if (tileDropMax < tileDropHeight) {
          tileDropMax = tileDropHeight;
        }
      }

      List<Util.Tweens.Tweener> slimeFallTween = new List<Util.Tweens.Tweener>(128);
      foreach (var entry in slimeMeshes) {
        if (entry.Key >= 100) {
          int tilesToFall = entry.Key / 100;
          float dropTime = dropStep * tilesToFall;

          dropTime = dropTime + UnityEngine.Random.Range(-slimeDropVariance, slimeDropVariance);
          dropTime = Mathf.Max(0.05f, dropTime);

          Util.Tweens.LocalPositionTweener tween = new Util.Tweens.LocalPositionTweener(
            entry.Value.transform, 
            entry.Value.transform.localPosition - ((float)tilesToFall * new Vector3(0, TileGridResources.tileSize, 0))
          );
          tween
            .SetEasingCurve(Util.Tweens.Tweener.EasingCurve.LINEAR)
            .SetDuration(dropTime);

          if (tilesToFall == tileDropMax) {
            slimeFallTween.Add(tween);
          }
          else {
            float waitBeforeFallTime = (tileDropMax - tilesToFall) * dropStep;

            slimeFallTween.Add(
              new Util.Tweens.SequenceTweener(
              new Util.Tweens.WaitTweener(waitBeforeFallTime),
              tween
              ));
          }
        }
      }
      
      Util.Tweens.MultiTweener allSlimeFall = new Util.Tweens.MultiTweener(slimeFallTween);

      Util.Tweens.Tweener slimeMorphIn = new Util.Tweens.FloatTweener(0.0f, 1.0f, delegate (float value) {
        morphBlend = value;
      }).SetAnimationCurve(morphInCurve).SetDuration(slimeMorphInDuration);

      Util.Tweens.Tweener slimeMorphOut = new Util.Tweens.FloatTweener(0.0f, 1.0f, delegate (float value) {
        morphBlend = value;
      }).SetAnimationCurve(morphOutCurve).SetDuration(slimeMorphOutDuration);

      // SLIME JIGGLE
      Util.Tweens.Tweener slimeJiggle = new Util.Tweens.FloatTweener(0.0f, 1.0f, delegate (float value) {
        jiggleAmount = value * TileGridResources.tileSize;
      }).SetAnimationCurve(jiggleAnimCurve).SetDuration(slimeJiggleDuration);

      var fx = new App.Audio.FMODTweener("event:/In_Game_FX/Slime_Drop");

      // ApplySlimeFall is attached to the group that includes the caller's tile tweens, so the
      // data moves only after both slime and tiles have finished falling.
      slimeTween = new Util.Tweens.SequenceTweener(
        // ENCROACH TO FILL NEW TILE HOLE
        slimeMorphIn,
        // MAIN SLIME SHIFT ONCE HOLE FILLED
        new Util.Tweens.MultiTweener(
          allSlimeFall,
          fallingTileTweens
        ).SetOnFinish(ApplySlimeFall),
        // JIGGLE RETURN TO MORPH IN VALUE
        new Util.Tweens.MultiTweener(
          fx,
          slimeMorphOut,
          slimeJiggle
        ).SetOnFinish(CleanSlimeData)
      );
    }
    #region Getters
    /// <summary>
    /// Gives a falling tile the same wait SetupAnimation gives a slime group falling the same
    /// distance, so tiles and slime land in step. It reads the deepest fall from the current mesh
    /// keys, so it reflects drops only after UpdateAllSlimeMeshes has built their meshes.
    /// </summary>
    public float GetGravityDropDelayForTile(int idx, int tilesToDrop) {
      float dropDelay = 0;
      float dropStep = (slimeDropDuration / 10);
      int totalDropHeight = 0;
      foreach (int slimeID in slimeMeshes.Keys) {
        int tileDropHeight = slimeID / 100;
        if (totalDropHeight < tileDropHeight) {
          totalDropHeight = tileDropHeight;
        }
      }

      if (tilesToDrop != totalDropHeight) {
        dropDelay = ((totalDropHeight-tilesToDrop) * dropStep);
      }

      return Mathf.Max(0, dropDelay);
    }

    public Vector3 GetSlimeGeometryOffset() {
      return this.slimeGeometryOffset;
    }

    /// <summary>
    /// Reuses an unfinished wobble, so repeated calls share one tween. A new one captures the
    /// current encroachOffsetTen and sets it to that value times wobbleCurve's output; Update
    /// rebuilds the meshes as it changes.
    /// </summary>
    public Util.Tweens.Tweener GetWobbleTween() {
      float initialSlimeOffset = encroachOffsetTen;

      if (wobbleTween == null || (wobbleTween != null && wobbleTween.IsDone)) {
        wobbleTween = new Util.Tweens.FloatTweener(0.0f, 1.0f, delegate (float value) {
          encroachOffsetTen = initialSlimeOffset * value;
        }).SetAnimationCurve(wobbleCurve).SetDuration(slimeWobbleDuration);
      }

      return wobbleTween;
    }

    public bool AnimationsInProgress {
      get {
        return !slimeTween.IsDone;
      }
    }
    #endregion

    #region Mesh Update Flow
    /// <summary>
    /// Creates meshes for queued fall IDs, rebuilds every mesh, then raises
    /// OnUpdateAllSlimeMeshesFinished.
    /// </summary>
    public void UpdateAllSlimeMeshes() {
      foreach (int slimeID in slimeMeshesToBuild) {
        if (!slimeMeshes.ContainsKey(slimeID)) {
          CreateSlimeMesh(slimeID);
        }
      }
      slimeMeshesToBuild.Clear();

      foreach (var entry in slimeMeshes) {
        UpdateSlimeMesh(entry.Key);
      }

      if (OnUpdateAllSlimeMeshesFinished != null) {
        OnUpdateAllSlimeMeshesFinished();
      }
    }

    /// <summary>
    /// Rebuilds all meshes when encroachOffsetTen has changed, then advances the slime tween,
    /// raising OnSlimeAnimationUpdate while it runs. Every frame it also pushes morphBlend and
    /// jiggleAmount to each mesh's material.
    /// </summary>
    void Update() {
      if (this.encroachOffsetTen != previousEncroachOffsetAmountTen) {
        UpdateAllSlimeMeshes();
        previousEncroachOffsetAmountTen = encroachOffsetTen;
        this.encroachOffset = encroachOffsetTen / 10f;
      }

      if (slimeTween != null) {
        if (!slimeTween.IsDone && OnSlimeAnimationUpdate != null) {
          OnSlimeAnimationUpdate();
        }
        slimeTween.Update();
      }

      foreach (var entry in slimeMeshes) {
        entry.Value.GetComponent<Renderer>().material.SetFloat("_BlendToSecondary", morphBlend);
        entry.Value.GetComponent<Renderer>().material.SetFloat("_Jiggle", jiggleAmount);
      }
    }

    public void DoAnimateFallingSlime(Util.Tweens.Tweener fallingTileTweens) {
      UpdateAllSlimeMeshes();
      SetupAnimation(fallingTileTweens);
    }

    /// <summary>
    /// Converts a playable index to an array index by adding gridWidth times the hidden row count,
    /// for example 9 * 10 = 90.
    /// </summary>
    private int getPlayableTileAtIndex(int index) {
      return allTilesArray[index - gridHeightMin * gridWidth];
    }

    private void setPlayableTileAtIndex(int index, int value) {
      allTilesArray[index - gridHeightMin * gridWidth] = value;
    }

    public void SetTile(int tileGridIdx, int c) {
      setPlayableTileAtIndex(tileGridIdx, c);
    }

    /// <summary>
    /// Marks a playable cell as falling fallHeight rows by adding 100 per row: ID 3 falling 2
    /// becomes 203, its column is flagged, and 203 is queued for a mesh. Empty cells are left
    /// untouched. Repeated calls on the same cell add their offsets together.
    /// </summary>
    public void AddDropHeight(int tileGridIdx, int column, int fallHeight) {
      int mainIndex = tileGridIdx - gridHeightMin * gridWidth;

      if ((int)allTilesArray[mainIndex] == (int)TileType.EMPTY) {
        // looks like there is nothing robust to dealing with a tile falling
        // into holes in this implementation. this patches the slime bug, 
        // (and that's all it does).
        return;
      }

      allTilesArray[mainIndex] += fallHeight * 100;
      activeColumns[column] = true;
      slimeMeshesToBuild.Add((int)allTilesArray[mainIndex]);
    }

    /// <summary>
    /// Places a new slime ID in the hidden rows, taking tileGridIdx as a raw array index, with a
    /// fall of gridHeight + bufferHeight rows. For example, ID 2 on a 7-row grid becomes 1002 and
    /// drops 10 rows into the playable area.
    /// </summary>
    public void SetRefillTile(int tileGridIdx, int column, int c) {
      int tileToSet = c + (100) * (GetSlimeFallHeightOffset());
      allTilesArray[tileGridIdx] = tileToSet;
      activeColumns[column] = true;
      slimeMeshesToBuild.Add(tileToSet);
    }

    public int GetSlimeFallHeightOffset() {
      return (gridHeight + bufferHeight);
    }

    /// <summary>
    /// Shifts each playable index past the hidden rows so AddSingleQuad can test array indices
    /// directly. The caller's list is changed in place.
    /// </summary>
    public void SetGreyscaleZones(List<int> greyscaleZones) {
      // combing greyscale zones to absolute tile grid positions...helps later
      for (int i = 0; i < greyscaleZones.Count; i++) {
        greyscaleZones[i] += gridWidth * (gridHeight + bufferHeight);
      }
      this.greyscaleZones = new HashSet<int>(greyscaleZones);
    }
    #endregion
  }
}
