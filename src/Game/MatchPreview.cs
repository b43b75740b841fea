/*
 * Previews what would happen if the train moved along a list of moves. It builds a throwaway train
 * at the moved positions, runs the section's match check on it, and spawns pooled highlight
 * sprites over the tiles the check reports. Tiles covered by the train are tinted green when every
 * piece sits on a distinct matched tile, and yellow otherwise. UpdatePreviewOverlay rebuilds only
 * when the head coordinates change, and HidePreviewOverlay clears the cache so the next call
 * rebuilds. OnUpdate must be called every frame to run the pop-in scale tween. The preview owns
 * its sprites until ClearSprites returns them to the section's pool.
 */
using System.Collections.Generic;
using Util;
using Util.Tweens;
using UnityEngine;

namespace Game
{
    public class MatchPreview
    {
        private LevelSection levelSection;
        /// <summary>
        /// Pre-sized for 128 sprites; entries stay here until ClearSprites hands them back to the
        /// section.
        /// </summary>
        private List<PooledSprite> previewSprites = new List<PooledSprite>(128);
        /// <summary>
        /// Head position of the last rebuild; null means the next update always rebuilds.
        /// </summary>
        private int[] lastHeadCoords = null;
        private Tweener animTween;

        public MatchPreview(LevelSection levelSection)
        {
            this.levelSection = levelSection;
        }

        public void UpdatePreviewOverlay(int[] headCoords, Train train, List<int[]> moves)
        {
            Sprite spriteToUse = levelSection.sectionController.matchLogic.squareCursorSprite;
            bool headCoordsHaveChanged = true;

            if (lastHeadCoords == null)
            {
                // Copies the values instead of keeping the caller's array, so later changes to
                // that array cannot affect the comparison.
                lastHeadCoords = new int[] {headCoords[0], headCoords[1]};
            }
            else
            {
                if (lastHeadCoords[0] == headCoords[0] && lastHeadCoords[1] == headCoords[1])
                {
                    headCoordsHaveChanged = false;
                }
                else
                {
                    lastHeadCoords[0] = headCoords[0];
                    lastHeadCoords[1] = headCoords[1];
                }
            }

            if (headCoordsHaveChanged)
            {
                ClearSprites();
                // The last entry of moves becomes the preview head, so moves must not be empty.
                int[] headPosition = moves[moves.Count - 1];
                Train previewTrain = new Train(levelSection, headPosition[0], headPosition[1]);
                
                // attempt to create a new train positioned at the new head position
                int i = 0;

                foreach (TrainPiece tp in train.trainPieces)
                {
                    if (tp.ethereal == false)
                    {
                        TrainPiece newTrainPiece = new TrainPiece();
                        
                        // i counts every piece, ethereal ones included, so piece i takes the move
                        // i steps back from the end; with 3 moves, pieces 0, 1 and 2 get moves[2],
                        // moves[1] and moves[0], and pieces from index 3 on keep their current
                        // position.
                        if (i < moves.Count)
                        {
                            newTrainPiece.x = moves[moves.Count - i - 1][0];
                            newTrainPiece.y = moves[moves.Count - i - 1][1];
                        }
                        else
                        {
                            newTrainPiece.x = tp.x;
                            newTrainPiece.y = tp.y;
                        }

                        newTrainPiece.tile = tp.tile;

                        // look for a highlighted tile with the train piece's new position
                        TileGrid sectionTileGrid = levelSection.GetTileGridAt(newTrainPiece.x, newTrainPiece.y);

                        if (sectionTileGrid != null)
                        {
                            newTrainPiece.coveredTile = sectionTileGrid.GetTileAtLevelCoord(newTrainPiece.x, newTrainPiece.y);
                        }
                        else
                        {
                            // -1 marks a position with no tile grid under it.
                            newTrainPiece.coveredTile = -1;
                        }

                        previewTrain.AddTrainPiece(newTrainPiece, false);
                    }

                    i++;
                }

                // Highlights are drawn only when the check on the preview train succeeds;
                // otherwise the overlay stays empty after the clear above.
                if (levelSection.PerformTrainMatchCheck(previewTrain, true))
                {
                    Dictionary<TrainPiece, MatchInfo> matchInfoList = levelSection.GetClearedTrainMatchInfo(previewTrain);

                    // determine number of unique tiles covered
                    HashSet<int> tilesCoveredSet = new HashSet<int>();

                    foreach (KeyValuePair<TrainPiece, MatchInfo> p in matchInfoList)
                    {
                        // Collects level tile indices in a set, so two pieces on the same tile
                        // count once.
                        tilesCoveredSet.Add(levelSection.GetTileIndex(p.Key.x, p.Key.y));
                    }

                    // Example: 4 preview pieces on 4 distinct matched tiles gives a full clear; if
                    // two of them share a tile, the set holds 3 and it is not.
                    bool isAFullClear = tilesCoveredSet.Count == previewTrain.trainPieces.Count;
                    TileGrid sectionTileGrid = levelSection.sectionTileGrid;

                    // Reads the match results left on the section tile grid; they are cleared
                    // after drawing.
                    foreach (MatchInfo matchInfo in sectionTileGrid.matchInfoList)
                    {
                        foreach (int tileIndex in matchInfo.matchIndices)
                        {
                            // Turns a grid-local index into level coordinates; with width 8 and
                            // index 19 that is x 3, y 2, then the grid offsets are added.
                            int tileIndexX = tileIndex % sectionTileGrid.width;
                            int tileIndexY = tileIndex / sectionTileGrid.width;
                            int levelCoordX = tileIndexX + sectionTileGrid.offsetX;
                            int levelCoordY = tileIndexY + sectionTileGrid.offsetY;
                            int levelTileIndex = levelSection.GetTileIndex(levelCoordX, levelCoordY);
                            Vector3 localPos = TileGridResources.LocalPositionForTile(levelCoordX, levelCoordY, true);

                            PooledSprite sprite = levelSection.SpawnPooledSprite(spriteToUse, localPos, 50, null, null);
                            sprite.spriteRendererComponent.sortingLayerID = TileGridResources.sortingLayerIndices[2];

                            // color highlighted tiles
                            if (tilesCoveredSet.Contains(levelTileIndex))
                            {
                                if (isAFullClear)
                                {
                                    sprite.spriteRendererComponent.color = Color.green;
                                }
                                else
                                {
                                    sprite.spriteRendererComponent.color = Color.yellow;
                                }
                            }

                            previewSprites.Add(sprite);
                        }
                    }

                    // Clears the match list and the checked-tile state so this preview check
                    // leaves no results behind for later checks on the grid.
                    sectionTileGrid.matchInfoList.Clear();
                    sectionTileGrid.ResetCheckedTiles(false);

                    // Starts a fresh 0-to-1 tween over 0.333 seconds, replacing any earlier one;
                    // OnUpdate advances it.
                    animTween = new FloatTweener(0f, 1f, SetSpritesOpacity, false).Prime().SetDuration(0.333f);
                }
            }
        }

        public void HidePreviewOverlay()
        {
            // Dropping the cached head forces a full rebuild on the next update.
            lastHeadCoords = null;
            ClearSprites();
        }

        public void ClearSprites()
        {
            foreach (PooledSprite sprite in previewSprites)
            {
                levelSection.DestroyPooledSprite(sprite);
            }

            previewSprites.Clear();
        }

        /// <summary>
        /// Call once per frame; the tween reference is released once it reports done.
        /// </summary>
        public void OnUpdate()
        {
            if (animTween != null)
            {
                animTween.Update();

                if (animTween.IsDone)
                {
                    animTween = null;
                }
            }
        }

        private void SetSpritesOpacity(float value)
        {
            // Scale runs from 1.5 at value 0 down to 1 at value 1, so at 0.5 the sprites are 1.25;
            // only scale changes, not opacity.
            Vector3 scale = FloatUtility.ToVec3(1f + (1f - value) * 0.5f);
            
            foreach (PooledSprite sprite in previewSprites)
            {
                sprite.spriteRendererComponent.transform.localScale = scale;
            }
        }
    }
}
