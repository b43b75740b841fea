/*
 * Builds the background "backer" tiles behind a level section's tile grid and merges them into one
 * mesh. Backers come from one of two sources chosen by flags: new prefab copies placed with small
 * random jitter, or backers already in the scene under walkable and unwalkable parents, switched
 * on or off by tile index. Initialize must run first, since it sets the section, the container and
 * the lists that later calls write into. AddBackerLaneTile may then add lane backers.
 * FinalizeBackerGeneration runs last: it gathers the remaining active backers and hands the list
 * to CombineBackerTiles, which builds a single merged mesh object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game
{
    public class CreateTilesByLevel : MonoBehaviour
    {
        //container for the tile bg for toggling after target
        [HideInInspector]
        public GameObject bgTileContainer;

        /// <summary>
        /// When set, each occupied tile gets a new backer copied from backerPrefabs, with a lane
        /// prefab used for lane tiles.
        /// </summary>
        public bool genBackersFromPrefabs = false;

        /// <summary>
        /// GetRandomBackerTilePrefab and GenerateRandomTiles index this with Random.Range(0, 6), so
        /// it needs at least six entries.
        /// </summary>
        public Object[] backerPrefabs;

        public Object lanePrefab;

        /// <summary>
        /// When set, backers already in the scene are turned on or off by tile index instead of
        /// being spawned.
        /// </summary>
        public bool genBackersFromSceneElements = false;

        /// <summary>
        /// Width and height of the grid of scene backers. A backer's child index is x + y *
        /// levelZoneWidth within this zone, which sits centred inside the section's background
        /// layer.
        /// </summary>
        public int levelZoneWidth;
        public int levelZoneHeight;

        public Transform walkableBackersParent;
        public Transform unwalkableBackersParent;

        public Material defaultSceneBackerMat;
        public Material laneSceneBackerMat;

        private LevelSection levelSection;
        /// <summary>
        /// Backers that CombineBackerTiles will merge into one mesh. Lane backers are kept out of
        /// it.
        /// </summary>
        private List<GameObject> backerTilesCreated;
        /// <summary>
        /// Lane backers keep their own lane material, so FinalizeBackerGeneration leaves them out
        /// of the merge.
        /// </summary>
        private List<GameObject> laneBackers;

        private GameObject combinedMeshGO;
        /// <summary>
        /// True once the merged mesh has an ancestor named "TilesRoot". That lets the next
        /// CombineBackerTiles call build a new merged object.
        /// </summary>
        private bool combinedMeshIsInTilesRoot;

        private void Awake()
        {
            // Cache if we're in the LevelDesigner scene.
            bool isLevelDesigner = false;
            // Checks every loaded scene, not only the active one, because the designer scene may
            // be loaded additively.
            for( int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; ++i )
            {
                if( UnityEngine.SceneManagement.SceneManager.GetSceneAt( i ).name == "LevelDesigner" )
                {
                    isLevelDesigner = true;
                    break;
                }
            }

            if( genBackersFromSceneElements && walkableBackersParent != null )
            {
                // Disable all backers so that old ones don't show up between levels.
                // Gets disabled after initialize, so disable here
                // but not for the LevelDesigner.
                if( !isLevelDesigner ) 
                {
                    // Hides every walkable scene backer up front, so Initialize shows only those
                    // under occupied tiles.
                    int childCount = walkableBackersParent.childCount;
                    for( int i = 0; i < childCount; ++i )
                    {
                        Transform child = walkableBackersParent.GetChild( i );
                        if( child != null )
                        {
                            child.gameObject.SetActive( false );
                        }
                    }
                }
            }
        }

        public void Initialize(LevelSection levelSection, TileGrid tg)
        {
            this.levelSection = levelSection;

            //Correctly rebuild the backer the next time we initialize deu to possibly
            //changing level zone size
            if (combinedMeshGO == null)
            {
                // With no merged mesh left, the flag is cleared, so the next CombineBackerTiles
                // builds a new one for the possibly changed zone size.
                combinedMeshIsInTilesRoot = false;
            }

            transform.position = levelSection.gridTransform.position;
            // Rotating -90° about X lays the grid's XY plane flat. AddBackerTile then uses local
            // -Z for grid rows.
            transform.localRotation = Quaternion.AngleAxis(-90f, Vector3.right);

            //empty gameObject as a 'folder' for spawned tiles
            bgTileContainer = new GameObject("BG Tile Container");
            bgTileContainer.transform.SetParent(transform, false);

            // New lists on every Initialize, so backers from an earlier level are not merged
            // again.
            backerTilesCreated = new List<GameObject>();
            laneBackers = new List<GameObject>();

            int anchorOffsetX = tg.offsetX;
            int anchorOffsetY = tg.offsetY;
            for (int j = 0; j < tg.height; ++j)
            {
                for (int i = 0; i < tg.width; ++i)
                {
                    // -1 marks an empty cell, which gets no backer.
                    int blockType = tg.GetTileAt(i, j);
                    if (blockType != -1)
                    {
                        // if it's a special block that needs a special backer, we'll instantiate it from a separate block backer layer
                        if (TileGridResources.IsSpecialBlock(blockType) && !TileGridResources.blockProperties[blockType].hasBacking)
                            continue;

                        if (genBackersFromPrefabs)
                        {
                            // Prefab backers are placed in section-wide coordinates, so the grid's
                            // offset is added here.
                            AddBackerTile(anchorOffsetX + i, anchorOffsetY + j, GetRandomBackerTilePrefab());
                        }

                        if (genBackersFromSceneElements)
                        {
                            // Passes local coordinates because ActivateBackerForTileCoord adds the
                            // section grid offset itself.
                            ActivateBackerForTileCoord(i, j, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a tile to one child of the backer parents and shows either the walkable or the
        /// unwalkable one. walkable=false with lane=true marks a lane tile.
        /// </summary>
        void ActivateBackerForTileCoord(int i, int j, bool walkable, bool lane = false)
        {
            // The half-tile offset only counts when its flag is set. Integer division halves it,
            // so an amount of 1 adds nothing and 2 adds one tile.
            int pointFiveOffsetXAmount = (levelSection.sectionData.pointFiveOffsets[0] ? (levelSection.sectionData.pointFiveOffsetXAmount) : (0));
            int pointFiveOffsetYAmount = (levelSection.sectionData.pointFiveOffsets[1] ? (levelSection.sectionData.pointFiveOffsetYAmount) : (0));
            int tileX = levelSection.sectionTileGrid.offsetX + i + pointFiveOffsetXAmount/2;
            int tileY = levelSection.sectionTileGrid.offsetY + j + pointFiveOffsetYAmount/2;

            // Lane coordinates come in already section-wide, so the grid offset is not added
            // again.
            if (lane)
            {
                tileX = i + pointFiveOffsetXAmount / 2;
                tileY = j + pointFiveOffsetYAmount / 2;
            }

            int bgZoneWidth = levelSection.backgroundLayer.width;
            int bgZoneHeight = levelSection.backgroundLayer.height;
            // Centres the backer zone in the background layer. For example, a background 20 wide
            // with levelZoneWidth 10 gives zoneOffsetX 5, and tileX 7 becomes subZoneTileX 2.
            int zoneOffsetX = ( bgZoneWidth - levelZoneWidth ) / 2;

            int zoneOffsetY = ( bgZoneHeight - levelZoneHeight ) / 2;

            int subZoneTileX = ( tileX - zoneOffsetX );

            int subZoneTileY = ( tileY - zoneOffsetY );

            // Row-major index into the backer children. With subZone (2, 2) and levelZoneWidth 10,
            // backerIdx is 2 + 2 * 10 = 22.
            int backerIdx = subZoneTileX + ( subZoneTileY * levelZoneWidth );

            Transform childTransform = null;
            Transform otherChildTransform = null;

            if( backerIdx >= 0 )
            {

                // An index past the child count gives no backer from that parent.
                if( walkableBackersParent != null && backerIdx < walkableBackersParent.childCount)
                {
                    childTransform = walkableBackersParent.GetChild( backerIdx );
                }

                if( unwalkableBackersParent != null && backerIdx < unwalkableBackersParent.childCount)
                {
                    // The unwalkable parent is switched on so its children can be active in the
                    // hierarchy.
                    unwalkableBackersParent.gameObject.SetActive( true );
                    otherChildTransform = unwalkableBackersParent.GetChild( backerIdx );
                }
            }
            if( childTransform != null )
            {
                childTransform.gameObject.SetActive( walkable );
                // Only backers that end up visible, with all their parents active, are queued for
                // merging.
                if( childTransform.gameObject.activeInHierarchy )
                {
                    backerTilesCreated.Add( childTransform.gameObject );
                }
            }
            if( otherChildTransform != null )
            {
                // Turning it off and then back on makes OnDisable and OnEnable run even if the
                // backer was already active.
                otherChildTransform.gameObject.SetActive( false );
                otherChildTransform.gameObject.SetActive( !walkable );
                // Lane backers stay out of the merge list so they can keep their own material.
                if( otherChildTransform.gameObject.activeInHierarchy && lane == false )
                {
                    backerTilesCreated.Add( otherChildTransform.gameObject );
                }
                if(lane)
                {
                    otherChildTransform.GetComponent<MeshRenderer>().material = laneSceneBackerMat;
                    laneBackers.Add( otherChildTransform.gameObject );
                }
            }
        }

        private Object GetRandomBackerTilePrefab()
        {
            // The int overload of Random.Range excludes the maximum, so this picks one of indices
            // 0 to 5.
            int tileIdx = UnityEngine.Random.Range(0, 6);
            return backerPrefabs[tileIdx];
        }

        /// <summary>
        /// tileX and tileY are section-wide coordinates, whichever generation mode is on.
        /// </summary>
        public void AddBackerLaneTile(int tileX, int tileY)
        {
            if (genBackersFromPrefabs)
            {
                AddBackerTile(tileX, tileY, lanePrefab);
            }
            if (genBackersFromSceneElements)
            {
                ActivateBackerForTileCoord(tileX, tileY, false, true);
            }
        }

        /// <summary>
        /// Places one backer copy at the centre of a grid cell, with slight random offset, scale
        /// and tilt.
        /// </summary>
        private void AddBackerTile(int tileX, int tileY, Object tilePrefab)
        {
            // Sets the backer just behind the tile plane.
            float yOffset = -0.51f;
            float randomXOffset = UnityEngine.Random.Range(-0.005f, 0.005f);
            float randomZOffset = UnityEngine.Random.Range(-0.005f, 0.005f);
            float randomScaleX = UnityEngine.Random.Range(0.01f, 0.02f);
            float randomScaleZ = UnityEngine.Random.Range(0.01f, 0.02f);
            float randomRotX = UnityEngine.Random.Range(-0.01f, 0.01f);
            float randomRotZ = UnityEngine.Random.Range(-0.01f, 0.01f);
            float randomRotY = UnityEngine.Random.Range(-0.03f, 0.0f);

            GameObject tileObject = GameObjectExtensions.AddPrefabAsChild(bgTileContainer, tilePrefab, false);
            // The +0.5 centres the backer in its cell, and rows run along negative Z. Tile (3, 2)
            // lands near (3.5, -0.51, -2.5).
            tileObject.transform.localPosition = new Vector3((float)tileX + 0.5f + randomXOffset, yOffset, -((float)tileY + 0.5f) + randomZOffset);
            tileObject.transform.localRotation = Quaternion.Euler(new Vector3(randomRotX, randomRotZ, randomRotY)) * Quaternion.AngleAxis(-90f, Vector3.up);
            // Scale is 1 plus 0.01 to 0.02 on X and Z, while Y stays at exactly 1.
            tileObject.transform.localScale = new Vector3(randomScaleX, 0.0f, randomScaleZ) + FloatUtility.ToVec3(1.0f);
            backerTilesCreated.Add(tileObject);
        }

        /// <summary>
        /// Collects one mesh per queued backer, hides the source backers and builds one merged mesh
        /// object from them.
        /// </summary>
        private void CombineBackerTiles()
        {
            bool containerIsGameobject = false;
            if ( backerTilesCreated.Count > 0 )
            {
                CombineInstance[] combineInstances = new CombineInstance[backerTilesCreated.Count];
                MeshRenderer meshRenderer = null;
                ShadowReceiver shadowReceiver = null;

                for ( int i = 0; i < backerTilesCreated.Count; i++ )
                {
                    GameObject gameObject = backerTilesCreated[ i ];
                    // A backer with more than one child is taken as a wrapper. Its first child
                    // that has a ShadowReceiver and a MeshFilter supplies the mesh, and it is
                    // placed using the wrapper's matrix.
                    if ( gameObject.transform.childCount > 1 )
                    {
                        for ( int j = 0; j < gameObject.transform.childCount; j++ )
                        {
                            Transform transform = gameObject.transform.GetChild( j );
                            shadowReceiver = transform.GetComponent<ShadowReceiver>();
                            if ( shadowReceiver != null )
                            {
                                transform.gameObject.SetActive( false );
                                MeshFilter component = transform.GetComponent<MeshFilter>();
                                meshRenderer = transform.GetComponent<MeshRenderer>();
                                if ( component != null )
                                {
                                    combineInstances[ i ].mesh = component.sharedMesh;
                                    combineInstances[ i ].transform = gameObject.transform.localToWorldMatrix;
                                    break;
                                }
                            }
                        }
                    }
                    else //not a parent object so the blank game object created to store this tile is the parent and just take its mesh and don't deactivate
                    {
                        if (!containerIsGameobject)
                            containerIsGameobject = true;
                        shadowReceiver = gameObject.GetComponent<ShadowReceiver>();
                        if ( shadowReceiver != null )
                        {
                            gameObject.gameObject.SetActive( false );
                            MeshFilter component2 = gameObject.GetComponent<MeshFilter>();
                            meshRenderer = gameObject.GetComponent<MeshRenderer>();
                            if ( component2 != null )
                            {
                                combineInstances[ i ].mesh = component2.sharedMesh;
                                combineInstances[ i ].transform = gameObject.transform.localToWorldMatrix;
                            }
                        }
                    }
                }

                // A merged object is only built when none exists or when the last one sits under
                // TilesRoot. Otherwise the existing one is kept.
                if ( combinedMeshGO == null || combinedMeshIsInTilesRoot )
                {
                    combinedMeshGO = new GameObject( "CombinedBackerTiles" );

                    // If any backer was a direct mesh, the merged object goes under the
                    // grandparent of the first backer. If not, it goes under that backer's own
                    // parent.
                    combinedMeshGO.transform.parent = containerIsGameobject ? backerTilesCreated[0].transform.parent.parent : backerTilesCreated[0].transform.parent;

                    MeshRenderer meshRenderer2 = combinedMeshGO.AddComponent<MeshRenderer>();
                    MeshFilter meshFilter = combinedMeshGO.AddComponent<MeshFilter>();
                    meshFilter.mesh = new Mesh();
                    // Both flags set means submeshes are merged into one and each instance's
                    // matrix is applied.
                    meshFilter.mesh.CombineMeshes( combineInstances, true, true );
                    // Material and shadow settings are copied from the last source backer found in
                    // the loop above.
                    meshRenderer2.material = meshRenderer.sharedMaterial;
                    ShadowReceiver shadowReceiver2 = combinedMeshGO.AddComponent<ShadowReceiver>();
                    shadowReceiver2._customMaterial = shadowReceiver._customMaterial;
                    shadowReceiver2._ignoreBatching = shadowReceiver._ignoreBatching;
                    shadowReceiver2._partOfDynamicBatch = shadowReceiver._partOfDynamicBatch;
                    shadowReceiver2._useCustomMaterial = shadowReceiver._useCustomMaterial;
                    shadowReceiver2._useInitialShadowTex = shadowReceiver._useInitialShadowTex;
                    shadowReceiver2._projectorFilterId = shadowReceiver._projectorFilterId;

                    Transform current = combinedMeshGO.transform;
                    // Walks up the ancestors to find a "TilesRoot", which sets the flag that makes
                    // the next call build a new merged object.
                    while ( current.parent != null )
                    {
                        if ( current.parent.name == "TilesRoot" )
                        {
                            combinedMeshIsInTilesRoot = true;
                            break;
                        }

                        current = current.parent;
                    }
                }
            }
        }

        /// <summary>
        /// Fills a 7×9 grid with noise and spawns a random backer prefab on each cell marked 1,
        /// under this object.
        /// </summary>
        public void GenerateRandomTiles()
        {
            // 63 = 7 columns × 9 rows, the size GenerateRandomSlime fills.
            int[] tileArray = new int[ 63 ];

            Util.NoiseMachine noiseMachine = new Util.NoiseMachine( 2, 2, -1);
            GenerateRandomSlime(tileArray, 7, 9, noiseMachine );

            // Negative spacing places columns and rows along the negative local axes.
            float gridPiecesTileWidth = -1f;
            float gridPiecesTileHeight = -1f;
            {
                // Row 8 and column 0 are always cleared by GenerateRandomSlime, so these loops
                // skip them.
                for ( int j = 0; j < 8; j++ )
                {
                    for ( int i = 1; i < 7; i++ )
                    {

                        // Row-major index with a width of 7. Cell (i = 3, j = 2) is index 17.
                        int tileArrayIndex = j * 7 + i;
                        if ( tileArray[ tileArrayIndex ] == 1)
                        {
                            int backerPrefabsIndex = UnityEngine.Random.Range( 0, 6 );
                            float randomTileOffsetX4 = UnityEngine.Random.Range( -0.005f, 0.005f );
                            float randomTileOffsetZ4 = UnityEngine.Random.Range( -0.005f, 0.005f );
                            float randomScaleX = UnityEngine.Random.Range( 0f, 0.01f );
                            float randomScaleZ = UnityEngine.Random.Range( 0f, 0.01f );
                            float randomRotX = UnityEngine.Random.Range( -0.01f, 0.01f );
                            float randomRotZ = UnityEngine.Random.Range( -0.01f, 0.01f );
                            float randomRotY = UnityEngine.Random.Range( -0.03f, 0.0f );

                            // Picks one of backerPrefabs 0 to 5 at random for each filled cell.
                            GameObject go = (GameObject)Instantiate( backerPrefabs[ backerPrefabsIndex ] );
                            go.transform.parent = gameObject.transform;
                            go.transform.localPosition = new Vector3( gridPiecesTileHeight * j + randomTileOffsetX4, 0f, gridPiecesTileWidth * i + randomTileOffsetZ4 );
                            go.transform.localRotation = Quaternion.Euler( new Vector3( randomRotX, randomRotZ, randomRotY ) );
                            go.transform.localScale = Vector3.one + new Vector3( randomScaleX, 0f, randomScaleZ );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes 1 to each cell whose noise value is below 0.65, and 0 to the rest. The first
        /// column and the last row are always set to 0.
        /// </summary>
        void GenerateRandomSlime(int[] tileArray, int tileDimensionsX, int tileDimensionsY, Util.NoiseMachine noiseMachine)
        {
            {
           
                int num65;

                for ( int j = 0; j < tileDimensionsY; j++ )
                {
                    for ( int i = 0; i < tileDimensionsX; i++ )
                    {
                   
                        float distFalloffThreshhold = 0.65f;

                        // Row-major index, so the array needs at least tileDimensionsX ×
                        // tileDimensionsY entries.
                        num65 = j * tileDimensionsX + i;
                        // The noise is sampled with the row first and the column second.
                        if ( noiseMachine.LessThanThreshold( j, i, distFalloffThreshhold ) )
                        {
                            tileArray[ num65 ] = 1;
                        }
                        else
                        {
                            tileArray[ num65 ] = 0;
                        }

                        if (i == 0 || j == (tileDimensionsY - 1) )
                        {
                            tileArray[ num65 ] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must run after Initialize and any lane additions. It queues the remaining active backers
        /// and merges them.
        /// </summary>
        public void FinalizeBackerGeneration()
        {
            // Resolve unused backers.
            if( unwalkableBackersParent != null )
            {
                for( int i = 0; i < unwalkableBackersParent.transform.childCount; ++i )
                {
                    Transform child = unwalkableBackersParent.transform.GetChild( i );
                    // Lane backers are skipped so they keep their own lane material.
                    if( child.gameObject.activeInHierarchy && !laneBackers.Contains(child.gameObject) )
                    {
                        backerTilesCreated.Add( child.gameObject );
                    }
                }
            }

            // When neither generation mode is on, the scene's active walkable backers are used as
            // they are and merged too.
            if( genBackersFromPrefabs == false && genBackersFromSceneElements == false && walkableBackersParent != null )
            {
                for( int i = 0; i < walkableBackersParent.transform.childCount; ++i )
                {
                    Transform child = walkableBackersParent.transform.GetChild( i );
                    if( child.gameObject.activeInHierarchy && !laneBackers.Contains( child.gameObject ) )
                    {
                        backerTilesCreated.Add( child.gameObject );
                    }
                }
            }

            // Combine backers
            CombineBackerTiles();
        }
    }
}
