/*
 * Finds groups of tiles to clear on a tile grid and records each group as a MatchInfo in
 * matchInfoList. FloodFillTileMatcher scans every cell and grows same-colour regions through a
 * recursive search that stops at path blockers. TrainOnlySingleTileMatcher examines only the cells
 * under train pieces: it runs flood fills first, then adds one single-tile match per matching
 * piece, and fires line bombs once all matches are listed. PostProcessMatches works on whatever a
 * check left in matchInfoList, merging matches that share tile indices and dropping the emptied
 * ones. The static helpers read both the grid's own match list and the active matcher's list, and
 * fill a match's clear-effect data with the background and edge blocks it reaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Game.Tiles;

namespace Game
{
    /// <summary>
    /// Base for matchers. Subclasses fill matchInfoList in PerformTrainMatchCheck, reading tiles as
    /// colour values indexed i + j * width in local grid coordinates.
    /// </summary>
    public abstract class TileMatcher
    {
        protected TileGrid tileGrid;
        /// <summary>
        /// Held by reference, so changes made to the caller's list are seen here.
        /// </summary>
        protected List<int> tiles;
        protected GamePrefs gamePrefs;
        protected LevelSection levelSection;

        public List<MatchInfo> matchInfoList;
        /// <summary>
        /// Defaults to true; TrainOnlySingleTileMatcher turns it off in its constructor.
        /// </summary>
        public bool applyTrain = true;

        /// <summary>
        /// Stores references only. levelSection is read from the grid once here rather than on each
        /// use, and the match list starts empty with room for 32 entries.
        /// </summary>
        public TileMatcher(TileGrid tileGrid, GamePrefs gamePrefs, List<int> tiles, List<bool> checkTiles)
        {
            this.tileGrid = tileGrid;
            this.tiles = tiles;
            this.gamePrefs = gamePrefs;
            this.levelSection = tileGrid.levelSection;
            matchInfoList = new List<MatchInfo>(32);
        }

        /// <summary>
        /// Performs the match check for special pieces in the Train (used after Trains that create special pieces through crossing)
        /// </summary>
        /// <returns></returns>
        public abstract bool PerformTrainMatchCheck();

        /// <summary>
        /// Bounds check in local coordinates; callers subtract the grid offset from global
        /// positions first. Example: with width 8, i must be 0 to 7.
        /// </summary>
        protected bool ValidBoardPosition(int i, int j)
        {
            return (i >= 0 && i < tileGrid.width && j >= 0 && j < tileGrid.height);
        }

        public void PostProcessMatches()
        {
            if (matchInfoList.Count > 0)
            {
                // Sorting by type decides which match survives a merge: a match absorbs every
                // earlier match it overlaps, so shared tiles end up in the one that sorts later.
                matchInfoList.Sort((MatchInfo x, MatchInfo y) => x.type.CompareTo(y.type));

                HashSet<MatchInfo> matchesToRemove = new HashSet<MatchInfo>();
                // Maps each tile index to the match that currently owns it.
                Dictionary<int, MatchInfo> matchIndexToMatchInfo = new Dictionary<int, MatchInfo>();

                // combine matches that share tiles:
                foreach (MatchInfo mi in matchInfoList)
                {
                    matchesToRemove.Clear();
                    // Unclaimed indices are claimed by this match, and indices already owned mark
                    // their owner for absorption. The merge waits until after this loop, so
                    // mi.matchIndices is not changed while it is being enumerated.
                    foreach (int idx in mi.matchIndices)
                    {
                        MatchInfo currMi;
                        if (matchIndexToMatchInfo.TryGetValue(idx, out currMi))
                        {
                            matchesToRemove.Add(currMi);
                        }
                        else
                        {
                            matchIndexToMatchInfo.Add(idx, mi);
                        }
                    }
                    if (matchesToRemove.Count > 0)
                    {
                        foreach (MatchInfo rMatchInfo in matchesToRemove)
                        {
                            // Moves every index of the absorbed match into mi and points ownership
                            // at mi, so a later overlapping match merges into mi rather than the
                            // emptied one. Example: A {1,2} then B {2,3}: B claims 3, finds 2
                            // owned by A, takes 1 and 2 and ends as {1,2,3}, while A is left
                            // empty.
                            foreach (int idx in rMatchInfo.matchIndices)
                            {
                                mi.matchIndices.Add(idx);
                                matchIndexToMatchInfo[idx] = mi;
                            }
                            rMatchInfo.matchIndices.Clear();
                        }
                    }
                }

                // Walks backwards so RemoveAt does not shift entries still to be visited; only
                // matches emptied by a merge are dropped.
                for (int i = matchInfoList.Count - 1; i >= 0; i--)
                {
                    MatchInfo mi = matchInfoList[i];
                    if (!mi.HasAnyMatches())
                    {
                        matchInfoList.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Combines the grid's matches with the active matcher's, skips those whose root lies at
        /// another depth, and reports whether any of the rest lists tileIdx among its proximity
        /// indices.
        /// </summary>
        public static bool CheckIfProximityClearIdxExistsInSameDepthMatches(TileGrid tg, int tileIdx, int depthToCheck)
        {
            bool exists = false;
            List<MatchInfo> allMatches = new List<MatchInfo>();
            allMatches.AddRange(tg.matchInfoList);
            TileMatcher activeMatcher = tg.GetActiveMatcher();
            if (activeMatcher != null)
            {
                allMatches.AddRange(activeMatcher.matchInfoList);
            }
            foreach (MatchInfo m in allMatches)
            {
                if (m.matchRoot.depth != depthToCheck) { continue; }
                List<int> proximityIndices = m.ProximityIndices;
                if (proximityIndices.Contains(tileIdx))
                {
                    exists = true;
                }
            }
            return exists;
        }

        /// <summary>
        /// Builds a new list on each call, grid matches first and then the active matcher's if
        /// there is one, so changing the result leaves both sources untouched.
        /// </summary>
        public static List<MatchInfo> GetAllCurrentMatches(TileGrid tg)
        {
            List<MatchInfo> allMatches = new List<MatchInfo>();
            allMatches.AddRange(tg.matchInfoList);
            TileMatcher activeMatcher = tg.GetActiveMatcher();
            if (activeMatcher != null)
            {
                allMatches.AddRange(activeMatcher.matchInfoList);
            }
            return allMatches;
        }

        /// <summary>
        /// True when a match at depthToCheck already holds localTileIdx under the given overlay
        /// type. It stops at the first hit and passes over matches that have no bgBlockIndices
        /// dictionary.
        /// </summary>
        public static bool CheckIfBgBlockIdxExistsInSameDepthMatches(TileGrid tg, int localTileIdx, OverlayTileLayerType overlayType, int depthToCheck)
        {
            bool exists = false;

            List<MatchInfo> allMatches = GetAllCurrentMatches(tg);

            foreach (MatchInfo m in allMatches)
            {
                if (m.matchRoot.depth != depthToCheck) { continue; }
                var bgBlockIndices = m.clearEffectIndices.bgBlockIndices;
                if (bgBlockIndices != null && bgBlockIndices.ContainsKey(overlayType) && bgBlockIndices[overlayType].Contains(localTileIdx))
                {
                    exists = true;
                    break;
                }
            }
            return exists;
        }

        /// <summary>
        /// Counts a tile as covered if a same-depth match either has edge-block entries keyed by
        /// the tile or lists the tile among its matched indices.
        /// </summary>
        public static bool CheckIfEdgeBlockIdxExistsInSameDepthMatches(TileGrid tg, int localTileIdx, int depthToCheck)
        {
			bool exists = false;
            List<MatchInfo> allMatches = GetAllCurrentMatches(tg);

            foreach (MatchInfo m in allMatches)
            {
                if (m.matchRoot.depth != depthToCheck) { continue; }
                var edgeBlockIndices = m.clearEffectIndices.edgeBlockIndices;
                if (edgeBlockIndices != null && edgeBlockIndices.ContainsKey(localTileIdx))
                {
                    exists = true;
                }
				else if (m.matchIndices.Contains(localTileIdx))
				{
					exists = true;
				}
            }
            return exists;
        }

        /// <summary>
        /// Records which background overlay blocks on tileIdx a clear reaches. A special block that
        /// blocks explosions and is not yet pending destruction shields the whole tile, so nothing
        /// is added. Otherwise, the first overlay in overlays order whose block blocks explosions
        /// and is still alive limits the clear to that layer alone. With no such block, every
        /// non-empty overlay block is added.
        /// </summary>
        public static void AddMatchedBgBlocksToClearEffectIndices(TileGrid tg, int tileIdx, int triggerDepth, MatchInfo.ClearEffectIndexData clearEffectIndexData)
        {
            bool tileIdxIsOccupiedBySpecialBlock = false;
            // check if current match occupies a tile that a SpecialBlock (i.e. rocket block). 
            {
                Game.Tiles.SpecialBlock specialBlock = tg.GetSpecialBlock(tileIdx);
                if (specialBlock != null)
                {
                    //despite the name of the variable, checks if blocksExplosions AND block can take damage i.e. atleast 1 hp left
                    bool specialBlocksExplosions = TileGridResources.blockProperties[tg.GetTileAtIdx(tileIdx)].blocksExplosions;
                    // True while the block is still damageable, and also when the block has no
                    // durability component.
                    bool notPendingDestruction = true;

                    // A block without a durability component counts as still able to take damage.
                    Tiles.Components.DurabilityComponent durabilityComponent = (Tiles.Components.DurabilityComponent)specialBlock.GetBlockComponent(Tiles.Components.BlockComponentType.Durability);
                    if (durabilityComponent != null)
                    {
                        notPendingDestruction = !durabilityComponent.IsPendingDestruction();
                    }
                    
                    tileIdxIsOccupiedBySpecialBlock = specialBlocksExplosions && notPendingDestruction;
                    //ifSpecialBlock present and it cannot get damaged then its as good as no SpecialBlock
                }
            }
            if (tileIdxIsOccupiedBySpecialBlock) { return; }

            bool aBlockExplodesHere = false;

            // if tileIdxIsOccupiedBySpecialBlock == false : this tile could still be occupied by OverlayLayer block, if yes then the edg-most layer can block explosions in this tile, below layers do not.

            OverlayTileLayerType outermostOverlayTypeWithBlockAtIdx = OverlayTileLayerType.Background;

                // The flag is overwritten for each block found, so it ends true only when the loop
                // breaks on a live blocking block.
                foreach (OverlayTileLayer overlayLayer in tg.levelSection.backgroundLayer.overlays)
                {
                    BgBlock bgBlock = overlayLayer.GetBlockAt(tg, tileIdx);
                    if (bgBlock != null)
                    {
                    bool blockExplosions = bgBlock.blockInfo.blockExplosions;
                    bool notPendingDestruction = true;


                        Tiles.Components.DurabilityComponent durabilityComponent = (Tiles.Components.DurabilityComponent)bgBlock.GetBlockComponent(Tiles.Components.BlockComponentType.Durability);
                        if (durabilityComponent != null)
                        {
                        notPendingDestruction = !durabilityComponent.IsPendingDestruction();
                        }


                    aBlockExplodesHere = blockExplosions && notPendingDestruction;

                    //this block is an exploding blocker so no further blocks will be affected 
                        if (aBlockExplodesHere) {
                        outermostOverlayTypeWithBlockAtIdx = overlayLayer.OverlayLayerType;
                            break;
                        }
                    }
                }



            foreach (OverlayTileLayer overlayLayer in tg.levelSection.backgroundLayer.overlays)
            {
                BgBlock bgBlock = overlayLayer.GetBlockAt(tg, tileIdx);
                    
                //skip this block if a ourter block is blocking explosions and that block is not of the current overlay type we are going through (since its possible theres one of this overlay type blocking the currently processed block)
                if (aBlockExplodesHere)
                {
                    // When a shielding block was found, every other layer is skipped, so only the
                    // shield itself is added.
                    if(overlayLayer.OverlayLayerType != outermostOverlayTypeWithBlockAtIdx)
                    {
                        continue;
                    }
                }

                if (bgBlock != null)
                {
                    // EmptySquare, which BgBlock also uses as its fallback info, is never added.
                    if (bgBlock.blockInfo.blockType == BgBlockType.EmptySquare) { continue; }
                    bool existsSameDepthMatch = TileMatcher.CheckIfBgBlockIdxExistsInSameDepthMatches(tg, tileIdx, overlayLayer.OverlayLayerType, triggerDepth);
                    //existence of bg block with same depth is mostly not used in match engine
                    //except for checking: clearable, sprinkler, hungry bomb targets

                    clearEffectIndexData.AddBgBlockIndex(overlayLayer.OverlayLayerType, tileIdx);
                }
            }
          
        }


        /// <summary>
        /// For each edge block layer, collects the edge blocks valid at localTileIdx and unions
        /// them into the data's set for that tile, creating the set on first use. Repeated calls
        /// for the same tile add no duplicates because the set is a HashSet.
        /// </summary>
        public static void AddMatchedEdgeBlocksToClearEffectIndices(TileGrid tg, int localTileIdx, int triggerDepth, MatchInfo.ClearEffectIndexData clearEffectIndexData)
        {
            foreach(EdgeBlockLayer edgeBlockLayer in tg.levelSection.backgroundLayer.edgeBlockLayers.Values)
            {
                List<EdgeBlock> linkedEdgeBlocksToProcess = edgeBlockLayer.GetValidEdgeBlocksAt(tg, localTileIdx);
                if (linkedEdgeBlocksToProcess != null && linkedEdgeBlocksToProcess.Count > 0)
                {
                    bool existsSameDepthMatch = TileMatcher.CheckIfEdgeBlockIdxExistsInSameDepthMatches(tg, localTileIdx, triggerDepth);

                    HashSet<EdgeBlock> alreadyClearableSameTriggerDepthEdgeBlocks = new HashSet<EdgeBlock>();
                    HashSet<EdgeBlock> edgeBlocksToClear = new HashSet<EdgeBlock>();

                    //populate: edgeBlocksToClear
                    foreach (var linkedEdgeBlock in linkedEdgeBlocksToProcess)
                    {
                        if(!alreadyClearableSameTriggerDepthEdgeBlocks.Contains(linkedEdgeBlock)){
                            edgeBlocksToClear.Add(linkedEdgeBlock);
                        }
                    }

                    if (edgeBlocksToClear.Count > 0)
                    {
                        if (!clearEffectIndexData.edgeBlockIndices.ContainsKey(localTileIdx))
                        {
                            clearEffectIndexData.edgeBlockIndices.Add(localTileIdx, new HashSet<EdgeBlock>());
                        }
                        clearEffectIndexData.edgeBlockIndices[localTileIdx].UnionWith(edgeBlocksToClear);
                    }
                }
            }
        }

    }

    public class FloodFillTileMatcher : TileMatcher
    {
        public FloodFillTileMatcher(TileGrid tileGrid, GamePrefs gamePrefs, List<int> tiles, List<bool> checkTiles) : 
            base(tileGrid, gamePrefs, tiles, checkTiles)
        {
        }

        //Only called in response to a Train Move, future versions may all be processed in the same thread, hence has no Async Counterpart.
        public override bool PerformTrainMatchCheck()
        {
            // Scans every cell row by row and keeps every start cell whose region reaches the
            // minimum size. Each cell of such a region yields its own MatchInfo with the same
            // index set, and PostProcessMatches can merge these. matchInfoList is replaced rather
            // than cleared.
            int boardTileCount = tileGrid.width * tileGrid.height;
            matchInfoList = new List<MatchInfo>(32);

            for (int j = 0; j < tileGrid.height; j++)
            {
                for (int i = 0; i < tileGrid.width; i++)
                {
                    MatchInfo newMatch = CheckMatchesAt(i, j);
                    if (newMatch != null)
                    {
                        matchInfoList.Add(newMatch);
                    }
                }
            }

            return matchInfoList.Count > 0;
        }

        /// <summary>
        /// Flood-fills from (i, j) in local coordinates. Returns a Blob match if the region size
        /// reaches gamePrefs.floodFillMinimumMatch, else null. Each filled cell holding a clearable
        /// item block gets a trigger pointing back at the origin in global coordinates.
        /// </summary>
        protected MatchInfo CheckMatchesAt(int i, int j)
        {
            var fillIndices = new HashSet<int>();
            int color = tiles[i + j * tileGrid.width];

            SearchBoard(i, j, color, fillIndices);

            int globalX = tileGrid.offsetX + i;
            int globalY = tileGrid.offsetY + j;

            if (fillIndices.Count >= gamePrefs.floodFillMinimumMatch)
            {
                foreach (int idx in fillIndices)
                {
                    // Example: width 8, idx 19 gives fillX 3 and fillY 2; the offsets then turn
                    // this into the global position the background layer expects.
                    int fillX = idx % tileGrid.width;
                    int fillY = idx / tileGrid.width;

                    Game.Tiles.BgBlock csbBlock;
                    if ((csbBlock = levelSection.backgroundLayer.GetClearableItemBlockAt(fillX + tileGrid.offsetX, fillY + tileGrid.offsetY)) != null)
                    {
                        csbBlock.trigger = new ParentTrigger(globalX, globalY, 1);
                    }
                }

                return new MatchInfo(MatchInfo.MatchType.Blob, new ParentTrigger(i, j), fillIndices, levelSection.sectionTileGrid);
            }

            return null;
        }

        /// <summary>
        /// Recursive depth-first search over the four neighbours. A cell of another colour ends the
        /// branch, and HashSet.Add returning false for a visited cell stops revisits, so each cell
        /// is expanded at most once; the recursion can go as deep as the region is large.
        /// </summary>
        void SearchBoard(int i, int j, int color, HashSet<int> fillIndices)
        {
            int idx = i + j * tileGrid.width;
            if (tiles[idx] != color) { return; }
            if (fillIndices.Add(idx))
            {
                int globalI = tileGrid.offsetX + i;
                int globalJ = tileGrid.offsetY + j;
                // The background layer's BlocksPath takes the two global positions, while
                // CageBlock.BlocksPath takes the neighbour's local position plus the grid.
                if (i > 0 && !levelSection.backgroundLayer.BlocksPath(globalI, globalJ, globalI - 1, globalJ) && !Tiles.CageBlock.BlocksPath(i - 1, j, tileGrid))
                {
                    SearchBoard(i - 1, j, color, fillIndices);
                }
                if (i < tileGrid.width - 1 && !levelSection.backgroundLayer.BlocksPath(globalI, globalJ, globalI + 1, globalJ) && !Tiles.CageBlock.BlocksPath(i + 1, j, tileGrid))
                {
                    SearchBoard(i + 1, j, color, fillIndices);
                }
                if (j > 0 && !levelSection.backgroundLayer.BlocksPath(globalI, globalJ, globalI, globalJ - 1) && !Tiles.CageBlock.BlocksPath(i, j - 1, tileGrid))
                {
                    SearchBoard(i, j - 1, color, fillIndices);
                }
                if (j < tileGrid.height - 1 && !levelSection.backgroundLayer.BlocksPath(globalI, globalJ, globalI, globalJ + 1) && !Tiles.CageBlock.BlocksPath(i, j + 1, tileGrid))
                {
                    SearchBoard(i, j + 1, color, fillIndices);
                }
            }
        }
    }

    public class TrainOnlySingleTileMatcher : FloodFillTileMatcher
    {
        /// <summary>
        /// Pieces whose cells are checked; the list is held by reference.
        /// </summary>
        List<TrainPiece> trainPieces;
        public TrainOnlySingleTileMatcher(TileGrid tileGrid, GamePrefs gamePrefs, List<int> tiles, List<bool> checkTiles, List<TrainPiece> trainPieces): base(tileGrid, gamePrefs, tiles, checkTiles)
        {
            this.trainPieces = trainPieces;

            applyTrain = false;
        }

        /// <summary>
        /// Checks only the cells under non-ethereal train pieces that lie on this grid, in two
        /// passes over the same ordered list.
        /// </summary>
        public override bool PerformTrainMatchCheck()
        {
            int boardTileCount = tileGrid.width * tileGrid.height;
            matchInfoList = new List<MatchInfo>(32);

            List<TrainPiece> orderedTrainPieces = new List<TrainPiece>();
            for (int i = 0; i < trainPieces.Count; i++)
            {
                TrainPiece tp = trainPieces[i];
                // Flood-fill pieces go to the front so their regions exist before the single-tile
                // pass; Insert(0) reverses their relative order. Example: A (fill), B, C (fill)
                // become C, A, B.
                if (tp.floodfill || tp.specialProperties == TrainPiece.SpecialProperties.Floodfill)
                {
                    orderedTrainPieces.Insert(0, tp);
                }
                else
                {
                    orderedTrainPieces.Add(tp);
                }
            }

            List<MatchInfo> floodFillTriggerPieces = new List<MatchInfo>();

            foreach (TrainPiece trainPiece in orderedTrainPieces.Where(c => !c.ethereal))
            {
                // Train positions are global; subtracting the grid offset gives the local cell.
                int i = trainPiece.x - tileGrid.offsetX;
                int j = trainPiece.y - tileGrid.offsetY;

                if (ValidBoardPosition(i, j))
                {
                    int idx = i + j * tileGrid.width;
                    // A MatchAnyColor piece matches any tile value from 0 to 15; any other piece
                    // needs the exact tile value.
                    bool tileIsValid = tiles[idx] >= 0 && tiles[idx] < 16;
                    if (tiles[idx] == trainPiece.tile || (trainPiece.HasSpecialProperty(TrainPiece.SpecialProperties.MatchAnyColor) && tileIsValid))
                    {
                        if (trainPiece.floodfill || trainPiece.specialProperties == TrainPiece.SpecialProperties.Floodfill)
                        {
                            // Only flood-fill pieces produce a Blob match here, and each one is
                            // also kept so the second pass can flag tiles inside it.
                            MatchInfo newMatch = CheckMatchesAt(i, j);
                            if (newMatch != null)
                            {
                                matchInfoList.Add(newMatch);
                                floodFillTriggerPieces.Add(newMatch);
                            }
                        }
                    }
                }
            }

            // Line bomb explosions are queued here and run only after the loop, so ExplodeLine
            // sees matchInfoList with every piece's match already in it.
            UnityAction action = () => { };

            foreach (TrainPiece trainPiece in orderedTrainPieces.Where(c => !c.ethereal))
            {
                int i = trainPiece.x - tileGrid.offsetX;
                int j = trainPiece.y - tileGrid.offsetY;

                if (ValidBoardPosition(i, j))
                {
                    int idx = i + j * tileGrid.width;
                    bool tileIsValid = tiles[idx] >= 0 && tiles[idx] < 16;
                    if (tiles[idx] == trainPiece.tile || (trainPiece.HasSpecialProperty(TrainPiece.SpecialProperties.MatchAnyColor) && tileIsValid))
                    {
                        // A tile already inside a flood-fill region still gets its own single-tile
                        // match, flagged through the last MatchInfo argument.
                        bool alreadyProcessed = false;
                        foreach (MatchInfo floodFillMatch in floodFillTriggerPieces)
                        {
                            if (floodFillMatch != null && floodFillMatch.matchIndices.Contains(idx))
                            {
                                alreadyProcessed = true;
                                break;
                            }
                        }

                        // Pieces with either line bomb property produce a SuperCleaner match; all
                        // others produce Straight.
                        MatchInfo.MatchType matchType = MatchInfo.MatchType.Straight;

                        if (trainPiece.HasSpecialProperty(TrainPiece.SpecialProperties.HorizontalLineBomb) ||
                            trainPiece.HasSpecialProperty(TrainPiece.SpecialProperties.VerticalLineBomb))
                        {
                            matchType = MatchInfo.MatchType.SuperCleaner; 
                        }

                        MatchInfo mi = new MatchInfo(matchType, new ParentTrigger(i, j), new HashSet<int> { idx }, levelSection.sectionTileGrid, true, alreadyProcessed);
                            
                        // Background blocks for this single tile are gathered at depth 0.
                        TileMatcher.AddMatchedBgBlocksToClearEffectIndices(tileGrid, idx, 0, mi.clearEffectIndices);

                        //super cleaners now take care of the BgBlocks, but still need to clear tiles manually
                        matchInfoList.Add(mi);

                        if (trainPiece.HasSpecialProperty(TrainPiece.SpecialProperties.VerticalLineBomb))
                        {
                            // The position is copied now, so the queued call uses where the piece
                            // stands at this point. A piece with both bomb properties queues two
                            // lines.
                            int tx = trainPiece.x;
                            int ty = trainPiece.y;
                            action += () => { tileGrid.levelSection.ExplodeLine(tx, ty, false, matchInfoList, true); };
                        }
                        if (trainPiece.HasSpecialProperty(TrainPiece.SpecialProperties.HorizontalLineBomb))
                        {
                            int tx = trainPiece.x;
                            int ty = trainPiece.y;
                            action += () => { tileGrid.levelSection.ExplodeLine(tx, ty, true, matchInfoList, true); };
                        }
                    }
                }
            }
            // Runs the queued explosions in the order they were added; with none queued, the empty
            // starting action does nothing.
            action();

            return matchInfoList.Count > 0;
        }
    }
}
