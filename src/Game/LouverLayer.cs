/*
 * Stores louvers and stoppers on the edges of a section's tile grid and answers whether a step
 * between neighbouring tiles is blocked. Each cell holds a top louver, a left louver, a top
 * stopper and a left stopper. These are loaded from four blocks of flat data, and each block gets
 * a pooled sprite, used for placement, plus an instantiated prefab. A louver blocks an edge from
 * its own cell when it lies along that edge, or from the neighbouring cell when its rotation
 * swings it across. Rotations requested during a match wave are collected and applied together
 * when the wave ends.
 */
using System.Collections.Generic;

using UnityEngine;

using Game.Tiles;

namespace Game
{
	/// <summary>
	/// The data list is filled only with this type, so the casts to LouverEdgeData throughout the
	/// layer succeed.
	/// </summary>
	public class LouverEdgeData : EdgeData
	{
		public EdgeBlock stopperTop;
		public EdgeBlock stopperLeft;
	}

	/// <summary>
	/// Cells are stored row by row from the top-left as x + y * width, so a larger y is the row
	/// below. Only top and left edges are stored per cell, so a tile's bottom or right edge is the
	/// top or left edge of its neighbour.
	/// </summary>
	public class LouverLayer : EdgeBlockLayer
	{
		//Registry for louver blocks that match waves 
		//has triggered their pending rotations.
		//We collect them in a list and rotate them all at once.
		HashSet<LouverBlock> pendingRotations;
		/// <summary>
		/// Makes sure only one end-of-wave callback is added per wave; OnMatchWaveComplete clears
		/// it again.
		/// </summary>
		bool registeredForMatchWaveEnd;

		public LouverLayer( LevelSection levelSection, int width, int height )
		{
			this.levelSection = levelSection;
			this.width = width;
			this.height = height;
			this.data = new List<EdgeData>( width * height );
			// Every cell gets an empty LouverEdgeData up front, so later lookups can cast and read
			// fields without first creating entries.
			for ( int i = 0; i < width * height; i++ )
			{
				data.Add( new LouverEdgeData() );
			}
			this.pendingRotations = new HashSet<LouverBlock>();


		}

		override public EdgeBlockLayerType GetEdgeBlockLayerType()
		{
			return EdgeBlockLayerType.Louver;
		}

		override public void SetFromFlatData( List<int> flatData )
		{
			// flatData holds four blocks of width*height values in the order top louver, left
			// louver, top stopper, left stopper. Cell i reads index i + dataCount*k. Example: a
			// 3x2 grid has dataCount 6, so cell 4's left stopper is flatData[4 + 18] =
			// flatData[22]. A value of zero leaves that slot empty.
			int dataCount = width * height;
			for ( int i = 0; i < dataCount; ++i )
			{
				//top louver
				int edgeBlock = flatData[ i + dataCount * 0 ];
				if ( edgeBlock != 0 )
				{
					// One placeable ID encodes both type and rotation, which the editor helpers
					// split; the cell index i is stored in the block.
					int louverType = LevelDesigner.LouverGridEditor.LouverPlaceableIdToLouverType(edgeBlock);
					int louverRotation = LevelDesigner.LouverGridEditor.LouverPlaceableIdToRotationID(edgeBlock);

                    data[ i ].top = new LouverBlock( levelSection.sectionTileGrid, (LouverType)louverType, (LouverRotation)louverRotation , i );
				}

				//left louver
				edgeBlock = flatData[ i + dataCount * 1 ];
				if ( edgeBlock != 0 )
				{
					int louverType = LevelDesigner.LouverGridEditor.LouverPlaceableIdToLouverType(edgeBlock);
					int louverRotation = LevelDesigner.LouverGridEditor.LouverPlaceableIdToRotationID(edgeBlock);

					data[i].left = new LouverBlock( levelSection.sectionTileGrid, (LouverType)louverType, (LouverRotation)louverRotation , i );
				}

				//top stopper
				edgeBlock = flatData[i + dataCount * 2];
				if (edgeBlock != 0)
				{
					int louverType = LevelDesigner.LouverGridEditor.LouverPlaceableIdToLouverType(edgeBlock);
					int louverRotation = LevelDesigner.LouverGridEditor.LouverPlaceableIdToRotationID(edgeBlock);

					((LouverEdgeData)data[i]).stopperTop = new LouverBlock(levelSection.sectionTileGrid, (LouverType)louverType, (LouverRotation)louverRotation , i );
				}

				//left stopper
				edgeBlock = flatData[i + dataCount * 3];
				if (edgeBlock != 0)
				{
					int louverType = LevelDesigner.LouverGridEditor.LouverPlaceableIdToLouverType(edgeBlock);
					int louverRotation = LevelDesigner.LouverGridEditor.LouverPlaceableIdToRotationID(edgeBlock);

					((LouverEdgeData)data[i]).stopperLeft = new LouverBlock(levelSection.sectionTileGrid, (LouverType)louverType, (LouverRotation)louverRotation , i );
				}
			}

            // Sprites are spawned only after all four blocks are read, since SpawnSprites walks
            // the whole grid.
            SpawnSprites();
		}

		/// <summary>
		/// Handles only steps to an orthogonal neighbour; diagonal, same-tile or longer steps
		/// return false. The edge tested belongs to the tile with the larger coordinate, so
		/// stepping from (2,3) to (2,4) and from (2,4) to (2,3) both test the top edge of (2,4).
		/// heavyBlocker and pillarsBlock are not read here.
		/// </summary>
		public override bool BlocksPath( int x0, int y0, int x1, int y1 , bool heavyBlocker = false, bool pillarsBlock = true)
		{
			if ( x0 == x1 )
			{
				if ( y0 + 1 == y1 ) 
				{
					return HasTopLouverAt( x0, y1 );
				}
				if ( y0 - 1 == y1 )
				{
					return HasTopLouverAt( x0, y0 );
				}
			}
			else if ( y0 == y1 )
			{
				if ( x0 + 1 == x1 )
				{
					return HasLeftLouverAt( x1, y0 );
				}
				if ( x0 - 1 == x1 )
				{
					return HasLeftLouverAt( x0, y0 );
				}
			}

			return false;
		}

		// Like BlocksPath, but only tests for stoppers along the path.
		public bool LouverStopperAtPath(int x0, int y0, int x1, int y1)
		{
			if (x0 == x1)
			{
				if (y0 + 1 == y1)
				{
					return HasTopLouverAt(x0, y1, true);
				}
				if (y0 - 1 == y1)
				{
					return HasTopLouverAt(x0, y0, true);
				}
			}
			else if (y0 == y1)
			{
				if (x0 + 1 == x1)
				{
					return HasLeftLouverAt(x1, y0, true);
				}
				if (x0 - 1 == x1)
				{
					return HasLeftLouverAt(x0, y0, true);
				}
			}
			return false;
		}

        /// <summary>
        /// Picks the stopper edge by the side the matched tile lies on, with matchIdx converted to
        /// world x,y through the background layer. For a step with equal x, it tests the left
        /// stopper of column x0+1 when the match is to the right, and of x0 otherwise. For a step
        /// with equal y, it tests the top stopper of row y0 when the match is above, and of y0+1
        /// otherwise.
        /// </summary>
        public bool LouverStopperLockAtPath(int matchIdx, int x0, int y0, int x1, int y1)
        {
            int matchX = 0;
            int matchY = 0;
            levelSection.sectionTileGrid.LocalIdxToWorldXY(matchIdx, levelSection.backgroundLayer, out matchX, out matchY);

            if (x0 == x1)
            {
               if (matchX > x0)
               {
                    return HasLeftLouverAt(x0 + 1, y0, true);
               }
               else
               {
                    return HasLeftLouverAt(x0, y0, true);
               }
            }
            else if (y0 == y1)
            {
               if (matchY < y0)
               {
                    return HasTopLouverAt(x0, y0, true);
               }
               else
               {
                    return HasTopLouverAt(x0, y0 + 1, true);
               }
            }

            return false;
        }

        /// <summary>
        /// For each non-empty slot, the pooled sprite is placed first and the new prefab instance
        /// copies its position and the block's rotation; then the sprite is hidden. Stopper sprites
        /// keep their default rotation, but their prefab instances are still rotated.
        /// </summary>
        protected override void SpawnSprites()
        {
            MatchLogic matchLogic = levelSection.sectionController.matchLogic;
            GameObject shortLouverObjectPrefab = matchLogic.louverPrefabs[LouverType.Short];
            GameObject longLouverObjectPrefab = matchLogic.louverPrefabs[LouverType.Long];

            for ( int j = 0; j < height; j++ )
            {
                for ( int i = 0; i < width; i++ )
                {
                    // Walks rows in order, reading cell (i, j) at index i + j * width.
                    LouverEdgeData louverData = (LouverEdgeData)data[i + j * width];
                    if ( louverData.top != null && louverData.top.Id() != 0 )
                    {
                        LouverBlock topLouverBlock = (LouverBlock)louverData.top;

                        topLouverBlock.sprite = levelSection.SpawnPooledSprite( GetEdgeBlockSprite((int)topLouverBlock.LouverType), GetLouverSpriteSpawnPos(i, j, topLouverBlock, true), 20, null, null );
                        topLouverBlock.sprite.transform.localRotation = LouverRotationToQuaternion( topLouverBlock.Rotation );

                        //Create long or short louver game object and parent to edge block.
                        GameObject louverObject = SpawnLouverObject( (int)topLouverBlock.LouverType );
                        louverObject.transform.position = topLouverBlock.sprite.transform.position;
                        louverObject.transform.localRotation = LouverRotationToQuaternion( topLouverBlock.Rotation );
                        topLouverBlock.EdgeBlockObject = louverObject;

                        //disable sprite - keeping only the game object.
                        topLouverBlock.sprite.gameObject.SetActive(false);
                    }

                    if ( louverData.left != null && louverData.left.Id() != 0 )
                    {
                        LouverBlock leftLouverBlock = (LouverBlock)louverData.left;
                        leftLouverBlock.sprite = levelSection.SpawnPooledSprite( GetEdgeBlockSprite((int)leftLouverBlock.LouverType), GetLouverSpriteSpawnPos(i, j, leftLouverBlock, false), 20, null,null );
                        leftLouverBlock.sprite.transform.localRotation = LouverRotationToQuaternion( leftLouverBlock.Rotation );

                        //Create long or short louver game object and parent to edge block.
                        GameObject louverObject =  SpawnLouverObject( (int)leftLouverBlock.LouverType );
                        louverObject.transform.position = leftLouverBlock.sprite.transform.position; 
                        louverObject.transform.localRotation = LouverRotationToQuaternion( leftLouverBlock.Rotation );
                        leftLouverBlock.EdgeBlockObject = louverObject;

                        //disable sprite - keeping only the game object.
                        leftLouverBlock.sprite.gameObject.SetActive(false);
                    }

                    if ( louverData.stopperTop != null && louverData.stopperTop.Id() != 0 )
                    {
                        LouverBlock topStopperBlock = (LouverBlock)louverData.stopperTop;
                        topStopperBlock.sprite = levelSection.SpawnPooledSprite( GetEdgeBlockSprite((int)topStopperBlock.LouverType), GetLouverSpriteSpawnPos(i, j, topStopperBlock, true), 20, null,null );

                        GameObject stopperObject =  SpawnLouverObject( (int)topStopperBlock.LouverType );
                        stopperObject.transform.position = topStopperBlock.sprite.transform.position; 
                        stopperObject.transform.localRotation = LouverRotationToQuaternion( topStopperBlock.Rotation );
                        topStopperBlock.EdgeBlockObject = stopperObject;

                        //disable sprite - keeping only the game object.
                        topStopperBlock.sprite.gameObject.SetActive(false);
                    }

                    if ( louverData.stopperLeft != null && louverData.stopperLeft.Id() != 0 )
                    {
                        LouverBlock leftStopperBlock = (LouverBlock)louverData.stopperLeft;
                        leftStopperBlock.sprite = levelSection.SpawnPooledSprite( GetEdgeBlockSprite((int)leftStopperBlock.LouverType), GetLouverSpriteSpawnPos(i, j, leftStopperBlock, false), 20, null,null );

                        GameObject stopperObject = SpawnLouverObject( (int)leftStopperBlock.LouverType );
                        stopperObject.transform.position = leftStopperBlock.sprite.transform.position; 
                        stopperObject.transform.localRotation = LouverRotationToQuaternion( leftStopperBlock.Rotation );
                        leftStopperBlock.EdgeBlockObject = stopperObject;

                        //disable sprite - keeping only the game object.
                        leftStopperBlock.sprite.gameObject.SetActive(false);
                    }
                }
            }
        }
        //Louver rotations are always multiples of 90, each enum step rotates by -90 degrees.
        public static Quaternion LouverRotationToQuaternion( LouverRotation louverRotation )
        {
            // Example: an enum value of 2 gives 2 * -90 = -180 degrees about the Z axis.
            return Quaternion.AngleAxis((int)louverRotation * -90, Vector3.forward);
        }

        /// <summary>
        /// True for odd enum values and false for even ones, so the result alternates with each
        /// 90-degree step.
        /// </summary>
        public static bool LouverRotationToTop(LouverRotation louverRotation)
        {
            return ((int)louverRotation % 2 != 0);
        }

        /// <summary>
        /// Example: at tile (i, j), a left-edge stopper is placed half a tile lower in y than the
        /// tile's local position, while a left louver is placed a full tile lower.
        /// </summary>
        Vector3 GetLouverSpriteSpawnPos( int i, int j, LouverBlock louverBlock, bool top )
        {
            Vector3 spriteSpawnPos = TileGridResources.LocalPositionForTile( i, j, false );

            //Stopper sprite are inbetween two tile spaces, hence shift by half tile size along respective axis.
            if (louverBlock.LouverType == LouverType.Stopper)
            {
                if ( top )
                {
                    spriteSpawnPos.x += + TileGridResources.tileSize * 0.5f ;
                }
                else
                {
                    spriteSpawnPos.y -= TileGridResources.tileSize * 0.5f;
                }
            }
            else
            {
                //Only the left louver requires a shift, the top louver sprites are centered at the edge block as equidistant otherwise using a different pivot was needed.
                if ( !top )
                {
                     spriteSpawnPos.y -= TileGridResources.tileSize ;
                }
            }

            return spriteSpawnPos;
        }


        /// <summary>
        /// A left edge counts as blocked by this cell's left louver at At12, or by the left louver
        /// of the cell one row up when that louver is at At6, or is Long and at At12. With
        /// testOnlyStopper set, only the left stopper slot is checked. Example: with width 5, tile
        /// (2,3) reads index 17 and, for the louver across, index 12.
        /// </summary>
        public bool HasLeftLouverAt( int i, int j, bool testOnlyStopper = false )
        {
            LouverEdgeData edData = ((LouverEdgeData)data[i + j * width]);

            bool hasLeftLouverOrStopper = false;
            if (testOnlyStopper)
            {
                hasLeftLouverOrStopper = edData.stopperLeft != null && ((LouverBlock)edData.stopperLeft).LouverType != LouverType.None;
                return hasLeftLouverOrStopper;
            }

            hasLeftLouverOrStopper = edData.left != null && ((LouverBlock)edData.left).LouverType != LouverType.None;
            bool isLeftLouverTrue = false;
            bool isLeftLouverAcrossTrue = false;

            isLeftLouverTrue = hasLeftLouverOrStopper &&  ((LouverBlock)edData.left).Rotation == LouverRotation.At12;

            // Row 0 yields a negative index, so only the tile's own cell is checked there.
            int lastCol = i + j * width - width;
            if (lastCol >= 0) //previous row, since indexing starts from top-left
            {
                edData = ((LouverEdgeData)data[lastCol]);

                LouverBlock previousLouver = (LouverBlock)edData.left;
                hasLeftLouverOrStopper = edData.left != null && previousLouver.LouverType != LouverType.None;
                bool isLongLouverTrueAndNotRect = hasLeftLouverOrStopper && (previousLouver.Rotation == LouverRotation.At6 || ( previousLouver.LouverType == LouverType.Long && previousLouver.Rotation == LouverRotation.At12 ));
                //a long louver having this rotation would signify that its previous rotation was top and pointing towards left,
                //  and hence still points towards left after a rotation until its long and on the next column rotation becomes 6 o'clock.


                isLeftLouverAcrossTrue = hasLeftLouverOrStopper && isLongLouverTrueAndNotRect;
            }

            hasLeftLouverOrStopper = isLeftLouverTrue || isLeftLouverAcrossTrue;

            return hasLeftLouverOrStopper;
        }

        /// <summary>
        /// Mirrors HasLeftLouverAt along rows. A top edge counts as blocked by this cell's top
        /// louver at At3, or by the top louver of the next cell to the right when that louver is at
        /// At9, or is Long and at At3. Example: with width 5, tile (4,1) reads index 9, and since 4
        /// + 1 is not less than 5, it has no neighbour to check.
        /// </summary>
        public bool HasTopLouverAt( int i, int j, bool testOnlyStopper = false )
        {            
            LouverEdgeData edData = ((LouverEdgeData)data[i + j * width]);

            bool hasTopLouverOrStopper = false;

            if (testOnlyStopper)
            {
                hasTopLouverOrStopper = edData.stopperTop != null && ((LouverBlock)edData.stopperTop).LouverType != LouverType.None;
                return hasTopLouverOrStopper;
            }

            hasTopLouverOrStopper = edData.top != null && ((LouverBlock)edData.top).LouverType != LouverType.None;
            bool isTopLouverTrue = false;
            bool isTopLouverAcrossTrue = false;
            

            isTopLouverTrue = hasTopLouverOrStopper && ((LouverBlock)edData.top).Rotation == LouverRotation.At3;

            // Next cell in the same row; skipped at the last column, where this index would wrap
            // into the next row's first cell.
            int nextColumn = i + 1 + j * width;
            if (i + 1 < width && nextColumn < width * height) //next column, since index starts from top-left
            {
                edData = ((LouverEdgeData)data[nextColumn]);
                LouverBlock previousLouver = (LouverBlock)edData.top;
                hasTopLouverOrStopper = edData.top != null && previousLouver.LouverType != LouverType.None;
                bool isLongLouverTrueAndNotRect = hasTopLouverOrStopper && (previousLouver.Rotation == LouverRotation.At9 || ( previousLouver.LouverType == LouverType.Long && previousLouver.Rotation == LouverRotation.At3 ));

                isTopLouverAcrossTrue = hasTopLouverOrStopper && isLongLouverTrueAndNotRect;
            }


            hasTopLouverOrStopper = isTopLouverTrue || isTopLouverAcrossTrue;

            return hasTopLouverOrStopper;
        }

        /// <summary>
        /// The sheet is indexed by type value minus one; for example, type 2 uses the sheet's
        /// second sprite.
        /// </summary>
        protected override Sprite GetEdgeBlockSprite( int edgeBlockType )
        {
            return TileGridResources.louversSpritesheet[edgeBlockType-1];
        }

        /// <summary>
        /// Each call instantiates a new prefab copy rather than taking one from a pool, and parents
        /// it to the section's grid transform; callers then set its pose.
        /// </summary>
        private GameObject SpawnLouverObject( int edgeBlockType)
        {
            MatchLogic matchLogic = levelSection.sectionController.matchLogic;
            GameObject louverObject = matchLogic.louverPrefabs[(LouverType)edgeBlockType];
            GameObject louverInstance = GameObject.Instantiate(louverObject);
            louverInstance.transform.parent = levelSection.gridTransform;
            return louverInstance;
        }

        /// <summary>
        /// Collects the louvers whose current rotation places them on an edge of the given tile,
        /// whose position is converted to world x,y through the background layer. It checks the
        /// tile's own cell and the cell to its right, then cells one background-layer width after
        /// and before, and their right-hand neighbours. The rotation tests are the same ones
        /// HasTopLouverAt and HasLeftLouverAt use.
        /// </summary>
        public override List<EdgeBlock> GetValidEdgeBlocksAt( TileGrid tileGrid, int localTileIdx )
        {
            List<EdgeBlock> validEdgeBlocks = new List<EdgeBlock>();

            int xStart = 0;
            int yStart = 0;
            tileGrid.LocalIdxToWorldXY( localTileIdx, levelSection.backgroundLayer, out xStart, out yStart );
            int backgroundLayerWidth = levelSection.backgroundLayer.width;

            int dataIdx = xStart + yStart * width;
            EdgeData edData = data[dataIdx];
            LouverBlock topBlock = (LouverBlock)edData.top;
            LouverBlock leftBlock = (LouverBlock)edData.left;

            // Own cell: its top louver lies on the tile's top edge only at At3, and its left
            // louver lies on the left edge only at At12.
            if( topBlock != null && topBlock.Rotation == LouverRotation.At3 )
            {
                validEdgeBlocks.Add(topBlock);
            }
            if ( leftBlock != null && leftBlock.Rotation == LouverRotation.At12 )
            {
                validEdgeBlocks.Add(leftBlock);
            }

            dataIdx = xStart + yStart * width + 1;  //Next idx is always x = 1 more than the tile's x , no need for modulus.
            edData = data[dataIdx];
            topBlock = (LouverBlock)edData.top;
            leftBlock = (LouverBlock)edData.left;

            // Right-hand cell: its top louver swings over this tile's top edge at At9, or when
            // Long at At3; its left louver, which is this tile's right edge, counts at At12.
            if ( topBlock != null )
            {
                if( topBlock.Rotation == LouverRotation.At9 || ( topBlock.LouverType == LouverType.Long && topBlock.Rotation == LouverRotation.At3 ) )
                {
                    validEdgeBlocks.Add(topBlock);
                }
            }
            if(  leftBlock != null && leftBlock.Rotation == LouverRotation.At12 )
            {
                validEdgeBlocks.Add(leftBlock);
            }



            // Top blocks are taken from one background-layer width after the tile's index and left
            // blocks from one width before; they use the At3 test and the At6-or-Long-At12 test.
            dataIdx = xStart + yStart * width + backgroundLayerWidth;
            edData = data[dataIdx];
            topBlock = (LouverBlock)edData.top;
            dataIdx = xStart + yStart * width - backgroundLayerWidth;
            edData = data[dataIdx];
            leftBlock = (LouverBlock)edData.left;


            if( topBlock != null && topBlock.Rotation == LouverRotation.At3 )
            {
                validEdgeBlocks.Add(topBlock);
            }
            if ( leftBlock != null )
            {
                if( leftBlock.Rotation == LouverRotation.At6 || ( leftBlock.LouverType == LouverType.Long && leftBlock.Rotation == LouverRotation.At12 ) )
                {
                    validEdgeBlocks.Add(leftBlock);
                }
            }


            // Same two lookups shifted one cell right, using the across tests for top louvers and
            // left louvers.
            dataIdx = xStart + yStart * width + backgroundLayerWidth + 1 ;
            edData = data[dataIdx];
            topBlock = (LouverBlock)edData.top;

            dataIdx = xStart + yStart * width - backgroundLayerWidth + 1 ;
            edData = data[dataIdx];
            leftBlock = (LouverBlock)edData.left;

            if( topBlock != null )
            {
                if( topBlock.Rotation == LouverRotation.At9 || ( topBlock.LouverType == LouverType.Long && topBlock.Rotation == LouverRotation.At3 ) )
                {
                    validEdgeBlocks.Add(topBlock);
                }
            }
            if ( leftBlock != null )
            {
                if( leftBlock.Rotation == LouverRotation.At6 || ( leftBlock.LouverType == LouverType.Long && leftBlock.Rotation == LouverRotation.At12 ) )
                {
                    validEdgeBlocks.Add(leftBlock);
                }
            }


            return validEdgeBlocks;
        }
       
        //Called from LouverBlock to register pending rotation on match wave complete
        public void RegisterPendingLouverRotation(LouverBlock louverBlock)
        {
            // A HashSet keeps a block that is registered twice in one wave from being rotated
            // twice.
            pendingRotations.Add(louverBlock);

            //First pending registration, listen to match wave complete once for registering a list rotation to be executed at the end of a match wave.
            if(!registeredForMatchWaveEnd)
            {
                levelSection.matchWaveController.AddCallbackForCurrentWave( OnMatchWaveComplete );
                registeredForMatchWaveEnd = true;
            }
        }
       
        //Called at end of match wave to execute louver rotation propagation.
        private void OnMatchWaveComplete(MatchWave matchWave)
        {
            HashSet<LouverBlock> skipList = new HashSet<LouverBlock>();
            foreach (LouverBlock louverBlock in pendingRotations)
            {
                if (louverBlock.PendingLouverRotation == null)
                    continue;

                foreach (LouverBlock otherBlock in pendingRotations)
                {
                    if (otherBlock.PendingLouverRotation == null)
                        continue;

                    if (otherBlock == louverBlock)
                        continue;

                    if(
                    louverBlock.PendingLouverRotation.fromX == otherBlock.PendingLouverRotation.fromX &&
                    louverBlock.PendingLouverRotation.fromY == otherBlock.PendingLouverRotation.fromY &&
                    louverBlock.PendingLouverRotation.toX == otherBlock.PendingLouverRotation.toX &&
                    louverBlock.PendingLouverRotation.toY == otherBlock.PendingLouverRotation.toY
                    )
                    {
                        skipList.Add(otherBlock);
                        skipList.Add(louverBlock);
                    }

                    // A longFromX of -1 means no long move, so this test and the two below never
                    // match a block that has none.
                    if (
                    louverBlock.PendingLouverRotation.longFromX == otherBlock.PendingLouverRotation.longFromX &&
                    louverBlock.PendingLouverRotation.longFromY == otherBlock.PendingLouverRotation.longFromY &&
                    louverBlock.PendingLouverRotation.longToX == otherBlock.PendingLouverRotation.longToX &&
                    louverBlock.PendingLouverRotation.longToY == otherBlock.PendingLouverRotation.longToY &&
                    louverBlock.PendingLouverRotation.longFromX != -1
                    )
                    {
                        skipList.Add(otherBlock);
                        skipList.Add(louverBlock);
                    }

                    if (
                    louverBlock.PendingLouverRotation.longFromX == otherBlock.PendingLouverRotation.fromX &&
                    louverBlock.PendingLouverRotation.longFromY == otherBlock.PendingLouverRotation.fromY &&
                    louverBlock.PendingLouverRotation.longToX == otherBlock.PendingLouverRotation.toX &&
                    louverBlock.PendingLouverRotation.longToY == otherBlock.PendingLouverRotation.toY &&
                    louverBlock.PendingLouverRotation.longFromX != -1
                    )
                    {
                        skipList.Add(otherBlock);
                        skipList.Add(louverBlock);
                    }

                    if (
                    louverBlock.PendingLouverRotation.longFromX == otherBlock.PendingLouverRotation.toX &&
                    louverBlock.PendingLouverRotation.longFromY == otherBlock.PendingLouverRotation.toY &&
                    louverBlock.PendingLouverRotation.longToX == otherBlock.PendingLouverRotation.longFromX &&
                    louverBlock.PendingLouverRotation.longToY == otherBlock.PendingLouverRotation.longFromY &&
                    louverBlock.PendingLouverRotation.longFromX != -1
                    )
                    {
                        skipList.Add(otherBlock);
                        skipList.Add(louverBlock);
                    }

                }
            }

            //First rotate all the pending louver rotations (this may have caused some pending chain louver rotations).
            foreach (LouverBlock louverBlock in pendingRotations)
            {
                if (skipList.Contains(louverBlock))
                    continue;

                louverBlock.ApplyPendingRotation(matchWave);
            }

            // Skipped blocks are dropped with the rest rather than retried. Resetting the flag
            // lets the next registration hook the following wave.
            pendingRotations.Clear();
            registeredForMatchWaveEnd = false;
        }
	}
}
