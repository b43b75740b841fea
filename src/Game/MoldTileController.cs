/*
 * Spreads and grows mold on one level section's tile grid between turns and animates the new
 * tiles. The constructor snapshots where mold starts and subscribes to the grid's blocker-clear
 * callback, which, with OnPreTurn, keeps a per-turn "mold was cleared" flag. AttemptMoldSpawn
 * flood-fills the mold into zones, collects the free neighbouring cells each zone may spread into,
 * and then places new mold, regrows it at its starting cells, or raises a tile's level when
 * nothing can spread. AnimateMoldSpawning runs AttemptMoldSpawn and then scales the returned
 * sprites in. AllLaneStartsBlocked separately reports whether every lane start is fenced in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using Game.Tiles;
using Game.Tiles.Components;
using Game.Goals;
using Util;
using Util.Tweens;

namespace Game 
{
//For parts common to both Mold and Glass
//R: Contains game-specific logic. Necessary due to the variety of environmental interactions
    public class MoldTileController 
    {
        private LevelSection levelSection;
        /// <summary>
        /// Lane-start safe cells as pairing IDs; null until GetMoldSafeZoneTilePairingIds first
        /// runs, then reused for the controller's lifetime, so later grid edits do not change it.
        /// </summary>
        private List<int> cachedSafeZones;
        private bool sectionGridHadMoldInitially;                                //Is there mold overall after initialization
        /// <summary>
        /// Set by OnBlockerClear when any mold tile is cleared and reset by OnPreTurn;
        /// AttemptMoldSpawn skips spreading when it is set unless respawnMoldEveryTurn is on.
        /// </summary>
        private bool moldClearedLastTurn;
        /// <summary>
        /// Starting mold cells keyed by pairing ID, used as the respawn spots once every mold tile
        /// has been cleared.
        /// </summary>
        private Dictionary<int, Vector2> initialMoldPositionIDs;
        private int moldCount;
        /// <summary>
        /// Rebuilt on each AttemptMoldSpawn; keys run 0, 1, 2 ... in grid scan order with no gaps,
        /// which the per-zone loops rely on by using the loop counter as the zone ID.
        /// </summary>
        private Dictionary<int, List<int>> moldZones;                            //Clusters of mold in the grid
        /// <summary>
        /// Background block indices grouped by type, read once here; the lane-start lookups index
        /// it with LaneStartPoint, and the Dictionary indexer throws KeyNotFoundException if that
        /// key is absent.
        /// </summary>
        private Dictionary<BgBlockType, List<int>> bgBocksByType;
        public int clearTally;
        private Dictionary<int, int> pendingMoldDamages;

        /// <summary>
        /// R: Create a Mold Tile Controller
        /// K: Levelsection - the level.
        /// </summary>
        /// <param name="levelSection"></param>
        public MoldTileController(LevelSection levelSection) {
            // The section gives access to the tile grid, background layer, goals and match prefs
            // used by every other method.
            this.levelSection = levelSection;
            initialMoldPositionIDs = new Dictionary<int, Vector2>();
            moldZones = new Dictionary<int, List<int>>();
            pendingMoldDamages = new Dictionary<int, int>();

            TileGrid tg = levelSection.sectionTileGrid;
            // If the grid starts with no mold this stays false and AttemptMoldSpawn returns an
            // empty list every turn, even if mold appears later.
            sectionGridHadMoldInitially = MoldExists(levelSection.sectionTileGrid);
            moldClearedLastTurn = false;
			initialMoldPositionIDs = GetMoldPositionPairingIDs(levelSection.sectionTileGrid);
			moldCount = initialMoldPositionIDs.Count;
            // Plain assignment replaces any handler already set on the grid, so this controller
            // becomes the grid's only blocker-clear listener.
            tg.OnBlockerClearCallback = this.OnBlockerClear;

            bgBocksByType = levelSection.backgroundLayer.bgTiles.GetBlocksByType();
        }

        /// <summary>
        /// R: Are there any molds in this TileGrid?
        /// K: TileGrid tg - the level section's Tile Grid
        /// O: Are there molds?
        /// </summary>
        /// <param name="tg"></param>
        /// <returns></returns>
        public static bool MoldExists(TileGrid tg) 
        {
            // Cells are scanned in index order and the scan stops at the first mold tile; a grid
            // of width or height 0 returns false.
            int length = tg.width * tg.height;
            for (int i = 0; i < length; i++) 
            {
                int tile = tg.GetTileAtIdx(i);

                if (IsMold(tile))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// R: Get the amount of mold in this grid.
        /// K: tg - The grid to count the mold in.
        /// O: How much mold?
        /// </summary>
        /// <param name="tg"></param>
        /// <returns></returns>
        public static int GetMoldCount(TileGrid tg) 
        {
            // Unlike MoldExists this visits every cell; the result refreshes moldCount in
            // AttemptMoldSpawn.
            int count = 0;
            int length = tg.width * tg.height;
            for (int i = 0; i < length; i++) 
            {
                int tile = tg.GetTileAtIdx(i);

                if (IsMold(tile)) 
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// R: Maps each mol to a tilegrid.
        /// K: tg - the TileGrid to map for mold.
        /// O: A dict of mold ids -> vectors to the position.
        /// </summary>
        /// <param name="tg"></param>
        /// <returns></returns>
        private Dictionary<int, Vector2> GetMoldPositionPairingIDs(TileGrid tg) 
        {
            Dictionary<int, Vector2> moldPairingIDs = new Dictionary<int, Vector2>();

            int length = tg.width * tg.height;
            for (int i = 0; i < length; i++) 
            {
                int tile = tg.GetTileAtIdx(i);
                // Index i maps to column i % width and row i / width; with width 5, i = 7 gives
                // (2, 1). SpawnMoldAt uses the inverse, x + y * width.
                int x = i % tg.width;
                int y = i / tg.width;

                if(tile == (int)SpecialBlock.SpecialBlockIDs.Mold1 || tile == (int)SpecialBlock.SpecialBlockIDs.Mold2 || tile == (int)SpecialBlock.SpecialBlockIDs.Mold3) 
                {
                    // Pairing IDs are unique per cell, so Add cannot meet a duplicate key here.
                    moldPairingIDs.Add(MoldXYToPairingID(x, y), new Vector2(x, y));
                }
            }
            return moldPairingIDs;
        }

        /// <summary>
        /// R: The body of the AnimateMoldSpawning coroutine.
        /// Loads which tiles will have mold, then which ones
        /// will grow.
        /// O: The list of new mold tiles.
        /// </summary>
        /// <returns></returns> 
        public List<SpriteRenderer> AttemptMoldSpawn() 
        {
            // Entries may be null: GrowMoldHPForZone returns null, and AnimateMoldSpawning skips
            // such entries.
            List<SpriteRenderer> spriteObjs = new List<SpriteRenderer>();
            TileGrid tg = levelSection.sectionTileGrid;

            // Sections that started without mold never grow any.
            if (sectionGridHadMoldInitially == false) 
            {
                return spriteObjs;
            }
            
            MatchLogic matchLogic = levelSection.sectionController.matchLogic;

            // There are levels where objective already include clearing mold - this skip it because objective already included
            foreach(Goal goal in matchLogic.goalController.sectionGoals[levelSection])
            {
                 // Once a ClearMold goal for this section is achieved, mold stops spreading so the
                 // finished goal is not undone.
                 if (goal.goalType == GoalType.ClearMold && goal.Achieved == true)
                {
                    return spriteObjs;
                }
            }

            GamePrefs prefs = matchLogic.gamePrefs;

            // When the player cleared mold this turn, spreading is skipped unless the prefs ask
            // for it every turn.
            if (!prefs.respawnMoldEveryTurn && moldClearedLastTurn == true) 
            {
                return spriteObjs;
            }
            
            //check for blockers
            //comb possible locations vs locations containing mold
            //which location allows a single new mold tile?
            //pick one
            Dictionary<int, Vector2> possibleMoldLocations = new Dictionary<int, Vector2>();
            Dictionary<int, List<int>> possibleMoldLocationsByZones = new Dictionary<int, List<int>>();
            Dictionary<int, SpecialBlock.SpecialBlockIDs> locationToMoldType = new Dictionary<int, SpecialBlock.SpecialBlockIDs>();
            List<int> cachedMoldSafeZones = new List<int>();

            int length = tg.width * tg.height;

            // Without the pref the safe list stays empty, so GatherMoldSpreadLocations excludes
            // nothing.
            if (prefs.useMoldLaneStartSafeZones == true) 
            {
                cachedMoldSafeZones = GetMoldSafeZoneTilePairingIds();
            }

            // Shared with the recursive gather so each mold tile joins exactly one zone; Contains
            // on a List is a linear search per lookup.
            List<int> processedTiles = new List<int>();
            moldZones.Clear();
            int nextMoldZoneID = 0;

            for (int i = 0; i < length; i++) 
            {
                if (processedTiles.Contains(i)) 
                {
                    continue;
                }

                int tile = tg.GetTileAtIdx(i);
                // Each unprocessed mold tile starts a new zone; the gather pulls in every mold
                // tile linked to it, so the counter only advances once per cluster.
                if (IsMold(tile)) 
                {
                    GatherMoldSpreadLocations(i, nextMoldZoneID,  cachedMoldSafeZones, ref possibleMoldLocations, ref possibleMoldLocationsByZones, ref locationToMoldType, ref processedTiles);
                    nextMoldZoneID++;
                }
            }

            // Recounted from the grid because earlier clears in the turn may have removed mold
            // since moldCount was last set.
            moldCount = GetMoldCount(tg);

            // Respawn only when the board is fully mold-free, the section had mold at the start,
            // and the prefs allow it.
            if (possibleMoldLocations.Count == 0 
                && moldCount == 0 
                && sectionGridHadMoldInitially == true 
                && prefs.respawnMoldIfAllMoldCleared == true) 
            {
                SpecialBlock.SpecialBlockIDs[] possibleMoldIds = new SpecialBlock.SpecialBlockIDs[]{
                    SpecialBlock.SpecialBlockIDs.Mold1,
                    SpecialBlock.SpecialBlockIDs.Mold2,
                    SpecialBlock.SpecialBlockIDs.Mold3,
                };

                foreach(int key in initialMoldPositionIDs.Keys) 
                {
                    possibleMoldLocations.Add(key, initialMoldPositionIDs[key]);
                    // Range(0, 3) on ints excludes 3, so each spot gets one of the three mold IDs
                    // at random.
                    locationToMoldType.Add(key, possibleMoldIds[UnityEngine.Random.Range(0,3)]);
                }
            }

            //spawn mold
            if (possibleMoldLocations.Count > 0) 
            {
                // A respawn after all mold was cleared has no zones, so it picks a single cell.
                bool expandMoldZonesSeparately = prefs.eachMoldZoneExpandsSeparately && moldZones.Count > 0;
                // Example: three zones with the pref on give three rounds, one per zone; otherwise
                // one cell is chosen from all candidates.
                int numberOfMoldLoops = expandMoldZonesSeparately ? moldZones.Count : 1;

                for (int i = 0; i < numberOfMoldLoops; i++) 
                {
                    int randomIndex;
                    int randomLocationKeyString;

                    if (expandMoldZonesSeparately == true)
                    {
                        int zoneID = i;
                        // A zone with no free neighbour grows instead, so every zone still
                        // advances this turn.
                        if (possibleMoldLocationsByZones.ContainsKey(zoneID) == false) 
                        {
                            spriteObjs.Add(GrowMoldHPForZone(zoneID));
                            Debug.LogWarning("No spread location for mold zone: " + zoneID);
                            continue;
                        }
                        // Candidate lists per zone do not overlap, because a cell is listed only
                        // under the first zone that finds it.
                        randomIndex = UnityEngine.Random.Range(0, possibleMoldLocationsByZones[i].Count);
                        randomLocationKeyString = possibleMoldLocationsByZones[i][randomIndex];
                    }
                    else
                    {
                        randomIndex = UnityEngine.Random.Range(0, possibleMoldLocations.Count);
                        // Keys are copied to an array so a random position can be indexed; the
                        // dictionary's key order is what the index selects from.
                        randomLocationKeyString = possibleMoldLocations.Keys.ToArray()[randomIndex];
                    }
                    
                    Vector2 randomMoldLocation = possibleMoldLocations[randomLocationKeyString];
                    // New mold inherits the ID of the mold tile it spread from, or of the random
                    // respawn pick, unless the prefs force Mold1.
                    int moldValue = prefs.respawnMoldWith1HP ? (int)SpecialBlock.SpecialBlockIDs.Mold1 : (int)locationToMoldType[randomLocationKeyString];
                    int moldX = (int)randomMoldLocation.x;
                    int moldY = (int)randomMoldLocation.y;

                    spriteObjs.Add(SpawnMoldAt(moldX, moldY, moldValue));

                    if (expandMoldZonesSeparately == true)
                    {
                        // Drops the used cell from both maps so they stay in step.
                        possibleMoldLocations.Remove(randomLocationKeyString);
                        possibleMoldLocationsByZones[i].RemoveAt(randomIndex);
                    }
                }
            } 
            else 
            {
                // Nothing can spread, so each zone instead raises one of its tiles by one level.
                int zoneCount = moldZones.Count;

                for (int i = 0; i < zoneCount; i++) 
                {
                    spriteObjs.Add(GrowMoldHPForZone(i));
                }
            }

            return spriteObjs;
        }

        /// <summary>
        /// R: Places a new mold tile at the given position.
        /// </summary>
        private SpriteRenderer SpawnMoldAt(int moldX, int moldY, int moldTileID) 
        {
            TileGrid tg = levelSection.sectionTileGrid;

            // The tile ID is written before the special block and sprite so later lookups at this
            // index see mold.
            tg.SetTile(moldX, moldY, moldTileID);
            int moldTileIdx = moldX + moldY * tg.width;

            tg.SetSpecialBlock(moldTileID, moldTileIdx);
            // The sprite starts inactive and its renderer is returned for AnimateMoldSpawning to
            // scale in from zero.
            PooledSprite sprO = levelSection.SpawnPooledSprite(TileGridResources.GetSpriteForTile(moldTileID), TileGridResources.LocalPositionForTile(tg.offsetX + moldX,tg.offsetY + moldY), 10);
            sprO.gameObject.SetActive(false);
            levelSection.sectionTileGrid.SetTileSprite(moldTileIdx, sprO);
            moldCount++;

            // Lets the section's ClearMold goal react to the new mold count.
            RefreshMoldGoal(levelSection.sectionTileGrid);

            //Mold Replaces Item
            int overlayIndex = levelSection.backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Item);
            // Item overlay lookups use world indices, so the local grid index is converted through
            // the background layer first.
            OverlayTileLayer overlay = levelSection.backgroundLayer.overlays[overlayIndex];
            BgBlock blockAtTile = overlay.GetBlockAt(tg.LocalIdxToWorld(moldTileIdx, levelSection.backgroundLayer));
            if (blockAtTile != null)
            {
                if (blockAtTile.blockInfo.blockType == BgBlockType.ItemBomb ||
                    blockAtTile.blockInfo.blockType == BgBlockType.ItemHBomb ||
                    blockAtTile.blockInfo.blockType == BgBlockType.ItemVBomb)
                {
                    GamePrefs prefs = levelSection.sectionController.matchLogic.gamePrefs;
                    // In MoldDestroysItems mode a bomb item under new mold is removed; in
                    // MoldCapturesItems mode it is stored on the mold block first and then
                    // removed; in any other mode the item stays.
                    if (prefs.moldItemInteractionMode == GamePrefs.MoldItemInteractionMode.MoldDestroysItems)
                    {
                        overlay.MakeBlockEmpty(blockAtTile);
                    } else if (prefs.moldItemInteractionMode == GamePrefs.MoldItemInteractionMode.MoldCapturesItems)
                    {
                        // Relies on SetSpecialBlock above having placed a MoldBlock at this index
                        // for the mold tile ID.
                        MoldBlock b = (MoldBlock)tg.GetSpecialBlock(moldTileIdx);
                        b.CaptureItem(blockAtTile.blockInfo.blockType);
                        overlay.MakeBlockEmpty(blockAtTile);
                    }
                }
                
            }
            return sprO.spriteRendererComponent;
        }

        /// <summary>
        /// R: Refreshes the mold goals if they exist.
        /// K: tg - the current TileGrid. Not actually used.
        /// </summary>
        private void RefreshMoldGoal(TileGrid tg) 
        {
            // Only the first ClearMold goal is notified, because of the break.
            foreach (Goal goal in levelSection.SectionGoals) 
            {
                if (goal.goalType == GoalType.ClearMold) 
                {
                    // An empty ClearResult passes no cleared tiles, giving the goal a chance to
                    // update without counting a clear.
                    goal.OnClearTiles(new ClearResult());
                    break;
                }
            }
        }

        private SpriteRenderer UpdateMoldAt(int moldX, int moldY, int moldTileID) 
        {
            TileGrid tg = levelSection.sectionTileGrid;
            tg.SetTile(moldX, moldY, moldTileID, false);
            int moldTileIdx = moldX + moldY * tg.width;

            return null;
        }

        private SpriteRenderer GrowMoldHPForZone(int zoneID) {
            SpriteRenderer spriteObj = null;
            TileGrid tg = levelSection.sectionTileGrid;

            // Every zone holds at least its seed tile, so zoneCount is at least 1 and Range(0,
            // zoneCount) is valid.
            int zoneCount = moldZones[zoneID].Count;
            int randomStart = UnityEngine.Random.Range(0, zoneCount);

            for (int i = 0; i < zoneCount; i++) 
            {
                // Starting at a random tile and wrapping visits each tile once; with 4 tiles and
                // start 2 the order is 2, 3, 0, 1.
                int zoneIndex = randomStart + i;
                if (zoneIndex >= zoneCount) 
                {
                    zoneIndex -= zoneCount;
                }

                int tileIdx = moldZones[zoneID][zoneIndex];
                int tile = tg.GetTileAtIdx(tileIdx);

                // Tiles already at Mold3 or above are skipped; if all are, nothing grows and null
                // is returned.
                if (tile >= (int)SpecialBlock.SpecialBlockIDs.Mold3) 
                {
                    continue;
                }
                
                int moldX = (int)tg.GetTileLevelCoordForIdx(tileIdx).x;
                int moldY = (int)tg.GetTileLevelCoordForIdx(tileIdx).y;
                // Growth moves the tile ID up by one, so a Mold1 tile gets the ID after Mold1.
                int moldTileID = tile + 1;

                spriteObj = UpdateMoldAt(moldX, moldY, moldTileID);

                // The block's durability is raised to match the higher level; only the first
                // growable tile found is changed, thanks to the break below.
                SpecialBlock specialBlock = tg.GetSpecialBlock(moldX + moldY * tg.width);

                if (specialBlock != null) 
                {
                    DurabilityComponent mDurabilityComponent = (DurabilityComponent) specialBlock.GetBlockComponent(BlockComponentType.Durability);
                    mDurabilityComponent.Increase();
                }

                break;
            }

            return spriteObj;
        }

        /// <summary>
        /// Collects the mold zone that contains the given tile and the cells it may spread to.
        /// </summary>
        private void GatherMoldSpreadLocations( 
            int tileIdx,  
            int moldZoneID, 
            List<int> prohibitedMoldLocations, 
            ref Dictionary<int, Vector2> possibleMoldLocations, 
            ref Dictionary<int, List<int>> possibleMoldLocationsByZones, 
            ref Dictionary<int, SpecialBlock.SpecialBlockIDs> locationToMoldType,
            ref List<int> processedTiles) 
        {
            TileGrid tg = levelSection.sectionTileGrid;
            int tile = tg.GetTileAtIdx(tileIdx);
            // Stops recursion at non-mold cells and at tiles already assigned to a zone.
            if (!IsMold(tile) || 
                processedTiles.Contains(tileIdx)) 
            {
                return;
            }

            if (!moldZones.ContainsKey(moldZoneID)) 
            {
                moldZones.Add(moldZoneID, new List<int>());
            }
            moldZones[moldZoneID].Add(tileIdx);
            
            // Marked before visiting neighbours, so two adjacent mold tiles cannot recurse into
            // each other forever.
            processedTiles.Add(tileIdx);

            GamePrefs prefs = levelSection.sectionController.matchLogic.gamePrefs;
            int x = tileIdx % tg.width;
            int y = tileIdx / tg.width;
            // The four edge neighbours in order left, up, down, right; diagonals are never
            // considered.
            int[] newX = new int[] { x - 1, x, x, x + 1 };
            int[] newY = new int[] { y, y - 1, y + 1, y };

            for (int i = 0; i < newX.Length; i++) 
            {
                int moldX = newX[i];
				int moldY = newY[i];

                // Cells outside the grid are skipped; this also keeps coordinates non-negative for
                // the pairing ID.
                if (moldX < 0
                    || moldX >= tg.width
                    || moldY < 0
                    || moldY >= tg.height) 
                {
                   continue;
                }
                
				int moldPairingID = MoldXYToPairingID(moldX, moldY);
                // Lane-start safe cells never receive new mold while the pref is on.
                if (prohibitedMoldLocations.Contains(moldPairingID)
					&& prefs.useMoldLaneStartSafeZones == true) 
                {
                    continue;
                }
                
                int moldTile = tg.GetTileAt(moldX, moldY);
                int idx = moldX + moldY * tg.width;

                //Check a variety of conditions to see if this cell can have mold
                bool suitableTile = moldTile >= -1 && moldTile < 16;
                // A neighbour qualifies only if every flag below stays true: a suitable tile ID,
                // not caged, no Cover, no bomb item when item interaction is Off, no flow blocker
                // between the two cells, and no blocking or lane background.
                bool notFlammable = true;
                bool venomless = true;
                bool notFlowBlocked = true;
                bool isMold = IsMold(moldTile);

                // A caged cell cannot take mold.
                if (CageBlock.IsCageTile(moldY * tg.width + moldX, tg))
                    notFlammable = false;

                //Is there a Cover?
                int coverIndex = levelSection.backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Cover);
                OverlayTileLayer coverOverlay = levelSection.backgroundLayer.overlays[coverIndex];
                // Overlay layers are looked up by type, and their blocks by world index.
                BgBlock blockAtPos = coverOverlay.GetBlockAt(tg.LocalIdxToWorld(idx, levelSection.backgroundLayer));
                if (blockAtPos != null) 
                {
                    if (blockAtPos.blockInfo.blockType == Tiles.BgBlockType.Cover) 
                    {
                        notFlammable = false;
                    }
                }

                //Is There an Item?
                int itemIndex = levelSection.backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Item);
                OverlayTileLayer itemOverlay = levelSection.backgroundLayer.overlays[itemIndex];
                BgBlock blockAtPos2 = itemOverlay.GetBlockAt(tg.LocalIdxToWorld(idx, levelSection.backgroundLayer));
                if (blockAtPos2 != null) 
                {
                    if (blockAtPos2.blockInfo.blockType == Tiles.BgBlockType.ItemBomb
                        || blockAtPos2.blockInfo.blockType == Tiles.BgBlockType.ItemHBomb
                        || blockAtPos2.blockInfo.blockType == Tiles.BgBlockType.ItemVBomb) 
                    {
                        // Bombs only block spreading when mold has no item interaction; otherwise
                        // SpawnMoldAt destroys or captures them.
                        if (prefs.moldItemInteractionMode == GamePrefs.MoldItemInteractionMode.Off) 
                        {
                            notFlammable = false;
                        }
                    }
                }

                //Flow Blockers
                notFlowBlocked =  !levelSection.backgroundLayer.BlocksPath(x + tg.offsetX, y + tg.offsetY, moldX + tg.offsetX, moldY + tg.offsetY, false, true) &&
                                  !levelSection.backgroundLayer.BlocksPath(x + tg.offsetX, y + tg.offsetY, moldX + tg.offsetX, moldY + tg.offsetY, true, true);

                //Wall Blockers - Walls cause blockages but not diagonally
                BgBlockType tileBackground = levelSection.backgroundLayer.bgTiles.GetBlockAt(moldX + tg.offsetX, moldY + tg.offsetY).blockInfo.blockType;
                // These background types stop mold from spreading onto the cell.
                if (tileBackground == Tiles.BgBlockType.EmptyBlockingSquare ||
                             tileBackground == Tiles.BgBlockType.LanePath ||
                             tileBackground == Tiles.BgBlockType.LaneStartPoint) 
                {
                    venomless = false;
                }

                //Did all our checks pass?
                if (suitableTile && notFlammable && notFlowBlocked && venomless) 
                {
                    // A cell reachable from several mold tiles is recorded only once, under the
                    // first zone and source tile that reach it.
                    if (possibleMoldLocations.ContainsKey(moldPairingID) == false) 
                    {
                        possibleMoldLocations.Add(moldPairingID, new Vector2(moldX, moldY));

                        if (possibleMoldLocationsByZones.ContainsKey(moldZoneID) == false) 
                        {
                            possibleMoldLocationsByZones.Add(moldZoneID, new List<int>());
                        }

                        possibleMoldLocationsByZones[moldZoneID].Add(moldPairingID);
                        // Records the source mold tile's ID so the new mold copies its level.
                        locationToMoldType.Add(moldPairingID, (SpecialBlock.SpecialBlockIDs)tile);
                    }
                } 
                else if (isMold) 
                {
                    // A mold neighbour that did not qualify as a spread target joins the same
                    // zone, which flood-fills the whole cluster.
                    GatherMoldSpreadLocations(idx, moldZoneID, prohibitedMoldLocations, ref possibleMoldLocations, ref possibleMoldLocationsByZones, ref locationToMoldType, ref processedTiles);
                }
            }
        }

        /// <summary>
        /// Compiles the pairing ids of the cells around each lane start.
        ///   The mold won't spread there. The result is cached.
        /// </summary>
        /// <returns></returns>
        private List<int> GetMoldSafeZoneTilePairingIds() 
        {
            TileGrid tg = levelSection.sectionTileGrid;
            // Returns the first result on later calls; lane starts are read once, so the list
            // never changes afterwards.
            if (cachedSafeZones != null) 
            {
                return cachedSafeZones;
            }

            List<int> moldSafeZones = new List<int>();

            List<int> laneStarts = this.bgBocksByType[BgBlockType.LaneStartPoint];
            foreach (int laneStartBlockIdx in laneStarts) 
            {
                var laneStartBlockInfo = levelSection.backgroundLayer.bgTiles.GetBlockAt(laneStartBlockIdx);

                // Lane-start positions are in background coordinates; subtracting the grid offset
                // gives grid cells.
                int x = laneStartBlockInfo.x - tg.offsetX;
                int y = laneStartBlockInfo.y - tg.offsetY;

                int[] newX = new int[] { x - 1, x, x, x + 1 };
                int[] newY = new int[] { y, y - 1, y + 1, y };

                int emptyTileX = 0;
                int emptyTileY = 0;

                // Looks for the first in-grid neighbour whose tile is not -1 and is below 16,
                // checking left, up, down, right; if none matches, the last in-grid one checked is
                // kept, or (0, 0) when all four fall outside the grid.
                for (int i = 0; i < newX.Length; i++) 
                {
                    emptyTileX = newX[i];
                    emptyTileY = newY[i];

                    if (emptyTileX < 0 
                        || emptyTileX >= tg.width 
                        || emptyTileY < 0 
                        || emptyTileY >= tg.height) 
                    {
                        continue;
                    }

                    int tile = tg.GetTileAt(emptyTileX, emptyTileY);
                    if (tile != -1 
                        && tile < 16) 
                    {
                        break;
                    }
                }

                // empty tile is to the right of the lane start
                List<Vector2> safeZoneOffsets = new List<Vector2> {
                    new Vector2(0, 0),
                    new Vector2(0, -1),
                    new Vector2(1, -1),
                    new Vector2(1, 0),
                    new Vector2(0, 1),
                    new Vector2(1, 1),
                };

                // The offsets pick a block of cells around the found cell. Example: lane start (3,
                // 0) with its left neighbour (2, 0) found uses this set, giving (2, 0), (1, -1),
                // (2, -1), (1, 0), (1, 1), (2, 1), and the two with y = -1 are dropped by the
                // bounds check below.
                if (x - emptyTileX > 0) // empty tile is to the left of the lane start
                {
                    safeZoneOffsets = new List<Vector2> {
                    new Vector2(0, 0),
                    new Vector2(-1, -1),
                    new Vector2(0, -1),
                    new Vector2(-1, 0),
                    new Vector2(-1, 1),
                    new Vector2(0, 1),
                    };
                }
                else if (y - emptyTileY < 0) // empty tile has a higher y than the lane start
                {
                    safeZoneOffsets = new List<Vector2> {
                        new Vector2(0, 0),
                        new Vector2(-1, 0),
                        new Vector2(1, 0),
                        new Vector2(-1, 1),
                        new Vector2(0, 1),
                        new Vector2(1, 1),
                    };
                }
                else if (y - emptyTileY > 0) // empty tile has a lower y than the lane start
                {
                    safeZoneOffsets = new List<Vector2> {
                        new Vector2(0, 0),
                        new Vector2(-1, 0),
                        new Vector2(1, 0),
                        new Vector2(-1, -1),
                        new Vector2(0, -1),
                        new Vector2(1, -1),
                    };
                }

                foreach (Vector2 vector in safeZoneOffsets) 
                {
                    // Offsets are added to the found cell, not to the lane start itself.
                    int safeZoneX = emptyTileX + (int)vector.x;
                    int safeZoneY = emptyTileY + (int)vector.y;

                    if (safeZoneX < 0 
                        || safeZoneX >= tg.width
                        || safeZoneY < 0
                        || safeZoneY >= tg.height) 
                    {
                       continue;
                    }

                    // Overlapping zones of two lane starts can add the same ID twice; lookups only
                    // use Contains, so this is harmless.
                    int moldPairingID = MoldXYToPairingID(safeZoneX, safeZoneY);
                    moldSafeZones.Add(moldPairingID);
                }
            }

            cachedSafeZones = moldSafeZones;
            return moldSafeZones;
        }

        public void RegisterMoldClear(bool moldCleared) 
        {
            TileGrid tg = levelSection.sectionTileGrid;
            // Keeps the flag AttemptMoldSpawn reads; OnPreTurn resets it.
            moldClearedLastTurn = moldCleared;
        }

		public void OnBlockerClear(int i, int j, SpecialBlock.SpecialBlockIDs blockID) {
			TileGrid tg = levelSection.sectionTileGrid;
			// Only mold blocks set the flag; clearing other blockers leaves it as it is.
			if (blockID == SpecialBlock.SpecialBlockIDs.Mold1 ||
				blockID == SpecialBlock.SpecialBlockIDs.Mold2 ||
				blockID == SpecialBlock.SpecialBlockIDs.Mold3)
			{
				RegisterMoldClear(true);
			}
		}
        
        public void OnPreTurn()
        {
            // Must run before the turn's clears so the flag reflects only the current turn.
            moldClearedLastTurn = false;
        }
        
        public IEnumerator AnimateMoldSpawning(SlimeBehavior slimeBehaviour) 
        {
            List<SpriteRenderer> spawnedMoldSprites = new List<SpriteRenderer>();
            TileGrid tg = levelSection.sectionTileGrid;
            // All grid changes happen here, before the first yield; the rest of the coroutine is
            // only animation.
            List<SpriteRenderer> spriteObjs = AttemptMoldSpawn();

            if (spriteObjs != null) 
            {
                spawnedMoldSprites.AddRange(spriteObjs);
            }

            List<Tweener> spawnTweenList = new List<Tweener>();
            foreach (SpriteRenderer spriteRendererComponent in spawnedMoldSprites) 
            {
                if (spriteRendererComponent == null) 
                {
                    continue;
                }

                // Starting from zero scale, each sprite grows to 1 over 0.15 seconds with an
                // OUT_BACK ease.
                spriteRendererComponent.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
                UniformLocalScaleTweener t = new UniformLocalScaleTweener(spriteRendererComponent.transform, 1.0f);
                t = new UniformLocalScaleTweener(spriteRendererComponent.transform, 1.0f);
                t.SetDuration(0.15f);
                t.SetEasingCurve(Tweener.EasingCurve.OUT_BACK);
                spawnTweenList.Add(t);
            }

            if (spawnTweenList.Count > 0) 
            {
                MultiTweener spawnTweener = new MultiTweener(spawnTweenList);

                // The tweener is updated after each yield, so the first update comes one frame
                // after it is made.
                while(spawnTweener.IsDone == false) 
                {
                    yield return null;
                    spawnTweener.Update();
                }

                if (spawnedMoldSprites.Count > 0) 
                {
                    // Slime meshes are refreshed once, after all spawn tweens finish.
                    slimeBehaviour.UpdateAllSlimeMeshes();
                }


                //Pause afterwards so player has time to see mold grow, then do next stuff
                Tweener waitTweener  = new WaitTweener(0.3f);
                // If nothing was spawned the coroutine ends at once, with no tween and no pause.
                while(waitTweener.IsDone == false) 
                {
                    yield return null;
                    waitTweener.Update();
                }

            }
            yield break;
        }

        /// <summary>
        /// Also intuitive: For this case, "lane starts" are special cells which occur at the top
        ///   of a pipeline feeding cells into the slime board.
        ///
        /// Under some conditions (e.g. slime gold mode?), if we end up in a position where
        ///   no tile can flow, it will always result in a guaruateed loss. This is undesirable
        ///   because it feels like the game is unfair.
        ///
        /// As a result, we check for this case and respawn the mold if it is guranteeed to
        ///   cause it happen.
        ///
        /// </summary>
        public bool AllLaneStartsBlocked() 
        {
            TileGrid tg = levelSection.sectionTileGrid;
     
            // With no lane starts the loop is skipped and the method returns true.
            List<int> laneStarts = 
                this.bgBocksByType[BgBlockType.LaneStartPoint];

            foreach (int laneStartBlockIdx in laneStarts) 
            {
                var laneStartBlockInfo = levelSection.backgroundLayer.bgTiles.GetBlockAt(laneStartBlockIdx);

                int x = laneStartBlockInfo.x - tg.offsetX;
                int y = laneStartBlockInfo.y - tg.offsetY;

                int[] newX = new int[] { x - 1, x, x, x + 1 };
                int[] newY = new int[] { y, y - 1, y + 1, y };

                int emptyTileX = 0;
                int emptyTileY = 0;

                // Each lane start's four edge neighbours are checked in order left, up, down,
                // right, skipping those outside the grid.
                for (int i = 0; i < newX.Length; i++) 
                {
                    emptyTileX = newX[i];
                    emptyTileY = newY[i];

                    if (emptyTileX < 0 
                        || emptyTileX >= tg.width 
                        || emptyTileY < 0 
                        || emptyTileY >= tg.height) 
                    {
                        continue;
                    }

                    int tile = tg.GetTileAt(emptyTileX, emptyTileY);
                    bool isBarnacle = tile >= 25 && tile <= 29;
                    bool isMold = tile >= (int)SpecialBlock.SpecialBlockIDs.Mold1 && tile <= (int)SpecialBlock.SpecialBlockIDs.Mold3;

                    // held generator can cause the game to auto fail if interacted with
                    // so in practice it is also invalid tile to flow into, just like slider
                    bool isHeldGenerator = tile == 37;
                    bool isNotFlowable = tile == -1 || tile == 24 || tile == 23;

                    // A neighbour holding mold or one of the listed tile IDs cannot take flow, so
                    // the next one is checked.
                    if (isBarnacle ||
                        isMold ||
                        isNotFlowable ||
                        isHeldGenerator) 
                    {
                        continue;
                    }
                    // Any one in-grid neighbour that can take flow, at any lane start, means the
                    // lane starts are not all blocked.
                    return false;
                }
            }
            // Reached only when every in-grid neighbour of every lane start is blocked.
            return true;
        }
        
        #region Tile Utility Methods

        private int MoldXYToPairingID(int x, int y) 
        {
            // Cantor pairing gives each non-negative (x, y) its own ID; for (2, 1), side = 3 and
            // the ID is 3 * 4 / 2 + 1 = 7.
            int side = x + y;
            return side * (side + 1) / 2 + y;
        }

        public static bool IsMold(int tileID) 
        {
            // Treats every ID from Mold1 to Mold3 inclusive as mold.
            return tileID >= (int)SpecialBlock.SpecialBlockIDs.Mold1 &&
                   tileID <= (int)SpecialBlock.SpecialBlockIDs.Mold3;
        }

        private void DebugPrintMoldZones() 
        {
            // Lists each zone's key and tile indices on one line for the Unity console.
            string output = string.Empty;

            foreach (int key in moldZones.Keys) 
            {
                output += " Mold Zone #" +  key + " ";
                foreach (int val in moldZones[key]) 
                {
                    output += val + " ";
                }
            }

            UnityEngine.Debug.Log(output);
        }

        #endregion
    }
}
