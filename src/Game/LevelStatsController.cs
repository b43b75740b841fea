/*
 * Accumulates per-match statistics that goal checks read back: full train matches and the current
 * streak, modifier, cleaner and booster uses, moves used, tiles cleared in total and per colour,
 * and play time. Several event handlers also call goalController.OnClearTiles for the current
 * section's clearResults with a numeric argument, so recording a stat and triggering a goal
 * evaluation happen in one call. OnMoveUsed keeps a sliding window of the colours of recently
 * moved trains, which GetTrainColorsUsedInPreviousMoves reads back as a distinct list. Update
 * forwards move progress to the MusicController each frame.
 */
using Game.Boosters;
using Game.Goals;
using Game.Tiles;
using System.Collections.Generic;
using UnityEngine;
using Game.Tutorial;

namespace Game
{
    public class LevelStatsController : MatchLogicComponent
    {
        private int itemSpawnCounter;

        private int tilesCleared = 0;
        private Dictionary<int, int> tileClearsPerColor;
        /// <summary>
        /// Colour lists of the most recent moves, oldest first; OnMoveUsed caps its length at the
        /// base move count.
        /// </summary>
        private Queue<List<int>> prevTrainPiecesUsed;

        private int movesUsed = 0;

        private int fullTrainMatches;
        /// <summary>
        /// Consecutive full matches; any non-full match resets it to 0.
        /// </summary>
        private int fullTrainMatchesInRow;
        /// <summary>
        /// Incremented once per activation. Nothing in this class resets it, so it keeps counting
        /// until the public setter is used.
        /// </summary>
        private int itemActivationsInOneMove;
        private Dictionary<BgBlockType, int> cleanerUses;
        private Dictionary<BgBlockType, int> modifierUses;
        private Dictionary<Booster.BoosterType, int> boosterUses;

        /// <summary>
        /// Advanced only through UpdateTimePlaying; Update does not touch it.
        /// </summary>
        private float timePlaying = 0.0f;

        private GoalController goalController;
        private SectionController sectionController;

        public LevelStatsController(MatchLogic matchLogic) : base(matchLogic)
        {
            tileClearsPerColor = new Dictionary<int, int>();

            prevTrainPiecesUsed = new Queue<List<int>>();
            fullTrainMatches = 0;
            fullTrainMatchesInRow = 0;

            itemActivationsInOneMove = 0;
            cleanerUses = new Dictionary<BgBlockType, int>();
            modifierUses = new Dictionary<BgBlockType, int>();

            boosterUses = new Dictionary<Booster.BoosterType, int>();

            timePlaying = 0.0f;

            // Both references are cached here, so matchLogic must already hold goalController and
            // sectionController when this constructor runs.
            goalController = matchLogic.goalController;
            sectionController = matchLogic.sectionController;
        }

        public override void Update()
        {
            // Skipped when no MusicController exists.
            if (MusicController.Get() != null)
            {
                MusicController.Get().SetProgess(goalController.matchLogic.trainMovesLeft, goalController.matchLogic.gamePrefs.maxMovesTotal);
            }
        }

        public override void Cleanup()
        {
        }

        public int FullTrainMatches
        {
            get { return fullTrainMatches; }
        }

        public int FullTrainMatchesInRow
        {
            get { return fullTrainMatchesInRow; }
        }

        /// <summary>
        /// A full match increments both counters and triggers two goal evaluations; any other match
        /// resets only the streak.
        /// </summary>
        public void OnTrainMatch(bool fullTrainMatch)
        {
            if (fullTrainMatch)
            {
                fullTrainMatches++;
                fullTrainMatchesInRow++;

                goalController.OnClearTiles(sectionController.currentSection,
                    sectionController.currentSection.clearResults, 8);
                goalController.OnClearTiles(sectionController.currentSection,
                    sectionController.currentSection.clearResults, 9);
            }
            else
            {
                fullTrainMatchesInRow = 0;
            }
        }

        /// <summary>
        /// Returns 0 for types never used, without adding an entry; the cleaner and booster getters
        /// behave the same way.
        /// </summary>
        public int GetModifierUses(BgBlockType modifierType)
        {
            if (modifierUses.ContainsKey(modifierType))
            {
                return modifierUses[modifierType];
            }

            return 0;
        }

        public void OnUseModifier(BgBlockType modifierType)
        {
            if (modifierUses.ContainsKey(modifierType))
            {
                modifierUses[modifierType]++;
            }
            else
            {
                modifierUses.Add(modifierType, 1);
            }

            goalController.OnClearTiles(sectionController.currentSection,
                    sectionController.currentSection.clearResults, 10);
        }

        public int ItemActivationsInOneMove
        {
            get { return itemActivationsInOneMove; }
            set { itemActivationsInOneMove = value; }
        }

        /// <summary>
        /// Each activation counts toward the per-move total and the per-type cleaner tally, with
        /// one goal evaluation before the tally update and one after it.
        /// </summary>
        public void OnActivateItem(BgBlockType itemType)
        {
            itemActivationsInOneMove++;

            goalController.OnClearTiles(sectionController.currentSection,
                sectionController.currentSection.clearResults, 13);

            if (!cleanerUses.ContainsKey(itemType))
            {
                cleanerUses.Add(itemType, 0);
            }

            cleanerUses[itemType]++;

            goalController.OnClearTiles(sectionController.currentSection,
                sectionController.currentSection.clearResults, 16);
        }

        public int GetCleanerUses(BgBlockType cleanerType)
        {
            if (cleanerUses.ContainsKey(cleanerType))
            {
                return cleanerUses[cleanerType];
            }

            return 0;
        }

        public int GetTotalCleanerUses()
        {
            int sum = 0;
            foreach (KeyValuePair<BgBlockType, int> kvp in cleanerUses)
            {
                sum += kvp.Value;
            }
            return sum;
        }

        /// <summary>
        /// Counts the move and records the colours of the train currently being dragged, as
        /// resolved by the section's touch controller, into the sliding window. For example, with a
        /// base move count of 3 and three lists queued, the oldest is dropped and the new one
        /// added. If the window is already longer than the count, as after the override lowers it,
        /// one entry is dropped per move and nothing is added until the window shrinks below the
        /// count. A count of 0 stores nothing.
        /// </summary>
        public void OnMoveUsed()
        {
            movesUsed++;

            Train lastTrain = sectionController.currentSection.sectionTouchController.GetCurrentDraggedTrain();
            // Duplicate colours are kept here; GetTrainColorsUsedInPreviousMoves removes them.
            List<int> colorsUsed = new List<int>();
            foreach (TrainPiece piece in lastTrain.trainPieces)
            {
                colorsUsed.Add(piece.tile);
            }
            GamePrefs prefs = matchLogic.gamePrefs;
            int baseMoveCount = prefs.laneSpawnRandomBaseMoveCount;
            if (prefs.laneSpawnRandomBaseMoveCountOverriden)
            {
                baseMoveCount = prefs.laneSpawnRandomBaseMoveCountOverride;
            }
            if (prevTrainPiecesUsed.Count < baseMoveCount)
            {
                prevTrainPiecesUsed.Enqueue(colorsUsed);
            }
            else
            {
                if (prevTrainPiecesUsed.Count > 0)
                {
                    prevTrainPiecesUsed.Dequeue();
                }
                if (prevTrainPiecesUsed.Count < baseMoveCount)
                {
                    prevTrainPiecesUsed.Enqueue(colorsUsed);
                }
            }
        }

        public void OnBoosterUsed(Booster.BoosterType boosterType)
        {
            if (!boosterUses.ContainsKey(boosterType))
            {
                boosterUses.Add(boosterType, 0);
            }

            boosterUses[boosterType]++;
        }

        public int GetUsesOfBoosterType(Booster.BoosterType boosterType)
        {
            if (boosterUses.ContainsKey(boosterType))
            {
                return boosterUses[boosterType];
            }

            return 0;
        }

        /// <summary>
        /// Distinct colours across the window in first-seen order, starting with the oldest move.
        /// </summary>
        public List<int> GetTrainColorsUsedInPreviousMoves()
        {
            List<int> result = new List<int>();

            foreach (List<int> colorsUsed in prevTrainPiecesUsed)
            {
                foreach (int color in colorsUsed)
                {
                    if (!result.Contains(color))
                    {
                        result.Add(color);
                    }
                }
            }

            return result;
        }

        public int MovesUsed
        {
            get { return movesUsed; }
        }

        /// <summary>
        /// The ClearTiles list is indexed by colour, with entry 0 included. For example, [0, 3, 2]
        /// adds 5 to tilesCleared, 3 to colour 1 and 2 to colour 2, and creates a zero entry for
        /// colour 0.
        /// </summary>
        public void OnTilesCleared(ClearResult clearResults)
        {
            if (clearResults.goalAmountDeltas.ContainsKey(GoalType.ClearTiles))
            {
                List<int> clearTileColors = clearResults.goalAmountDeltas[GoalType.ClearTiles];

                int colorIndex = 0; // Don't like this but need to include empty tiles
                foreach (int count in clearTileColors)
                {
                    tilesCleared += count;

                    if (!tileClearsPerColor.ContainsKey(colorIndex))
                    {
                        tileClearsPerColor.Add(colorIndex, 0);
                    }

                    tileClearsPerColor[colorIndex] += count;

                    colorIndex++;
                }
            }
        }

        /// <summary>
        /// Two goal evaluations run on every game end, and three more run only on a win.
        /// </summary>
        public void OnGameEnd(bool won)
        {
            LevelSection section = matchLogic.sectionController.currentSection;
            goalController.OnClearTiles(sectionController.currentSection,
                section.clearResults, 11);
            goalController.OnClearTiles(sectionController.currentSection,
                section.clearResults, 15);

            if (won)
            {
                goalController.OnClearTiles(sectionController.currentSection,
                    section.clearResults, 17);
                goalController.OnClearTiles(sectionController.currentSection,
                    section.clearResults, 7);
                goalController.OnClearTiles(sectionController.currentSection,
                    section.clearResults, 14);
            }
        }

        public int TilesCleared
        {
            get { return tilesCleared; }
        }

        public int GetTilesClearedForTileColor(int tileColor)
        {
            int result = 0;

            // TryGetValue leaves result at 0 for colours never cleared.
            tileClearsPerColor.TryGetValue(tileColor, out result);

            return result;
        }

        public float GetTimePlaying()
        {
            return timePlaying;
        }

        public void UpdateTimePlaying(float dt)
        {
            timePlaying += dt;
        }

        void OnTrainPieceSpawned(TrainPiece trainPiece)
        {
        }

        /// <summary>
        /// Counts bombs still on the item overlay layer. All counts ItemBomb, ItemHBomb and
        /// ItemVBomb together, while each other option counts one kind; tiles of any other block
        /// type are skipped.
        /// </summary>
        public int GetCleanerAmountLeft(CompleteLvlWithNCleanersLeftGoal.SupportedCleanerTypes cleanerType)
        {
            LevelSection section     = matchLogic.sectionController.currentSection;
            int itemOverlayLayerIndex = section.backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Item);
            OverlayTileLayer itemLayer = section.backgroundLayer.overlays[itemOverlayLayerIndex];
            int total     = 0;

            for (int tileIndex = 0; tileIndex < itemLayer.tiles.Count; tileIndex++)
            { 
                BgBlockType tileType = itemLayer.tiles[tileIndex].blockInfo.blockType;

                bool test = (tileType == BgBlockType.ItemBomb   ||
                             tileType == BgBlockType.ItemHBomb  ||
                             tileType == BgBlockType.ItemVBomb);
                if (!test)
                {
                    // Skip non-cleaners
                    continue;
                }

                switch (cleanerType)
                {
                    case CompleteLvlWithNCleanersLeftGoal.SupportedCleanerTypes.All:
                        if (test)
                        {
                            total++;
                        }
                        break;
                    case CompleteLvlWithNCleanersLeftGoal.SupportedCleanerTypes.HBomb:
                        if (tileType == BgBlockType.ItemHBomb)
                        {
                            total++;
                        }
                        break;
                    case CompleteLvlWithNCleanersLeftGoal.SupportedCleanerTypes.VBomb:
                        if (tileType == BgBlockType.ItemVBomb)
                        {
                            total++;
                        }
                        break;
                    case CompleteLvlWithNCleanersLeftGoal.SupportedCleanerTypes.Bomb:
                        if (tileType == BgBlockType.ItemBomb)
                        {
                            total++;
                        }
                        break;
                }
            }

            return total;
        }

        public int ItemSpawnCounter
        {
            set { itemSpawnCounter = value; }
            get { return itemSpawnCounter; }
        }
    }
}
