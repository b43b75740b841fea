/*
 * Recounts, after each tile clear, the blocks of the type chosen in the level prefs. It scans
 * every cell of every section grid and stores the total in goalAmounts[0]. IsOfType turns the
 * chosen type into a test on a tile ID. The goal is met as soon as the total reaches zero, and it
 * does not wait for the game to be won. Once Achieved is set, further clears return early, so the
 * stored total stops updating. BuildLevelDesignerGoalConfigUI adds the prefs selector for the
 * type.
 */
using System.Collections.Generic;
using DevMenu;
using Game.Tiles;
using UnityEngine;

namespace Game.Goals
{
    /// <summary>
    /// Secret mission met once no block of the chosen type is left on the grids of the level.
    /// goalAmounts[0] holds how many are left.
    /// </summary>
    public class ClearAllTilesOfTypeGoal : Goal
    {
        /// <summary>
        /// Stored by number in the level prefs, so new types go at the end.
        /// </summary>
        public enum SupportedTileTypes
        {
            Blocker,
            Mold,
            FallingTile
        }

        public ClearAllTilesOfTypeGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.ClearTilesOfType, goalController, levelSection)
        {
            playerFriendlyGoalName = "tile";
            // -1 shows until the first clear is counted.
            goalAmounts = new List<int> { -1 };
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                Debug.LogError("ClearAllTilesOfTypeGoal can only be used as a secret mission goal for now.");
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            // Sections are built after the goal, so the count is taken on each clear.
            if (Achieved || IsSectionGoal || goalController.matchLogic.sectionController.levelSections == null)
            {
                return;
            }

            SupportedTileTypes tileType = goalController.matchLogic.gamePrefs.secretmission_clearAllTilesOfType;
            int left = 0;
            foreach (LevelSection section in goalController.matchLogic.sectionController.levelSections)
            {
                TileGrid grid = section.sectionTileGrid;
                // Cells are visited by flat index, so a 9 by 9 grid costs 81 checks per section on
                // each clear.
                for (int idx = 0; idx < grid.width * grid.height; idx++)
                {
                    if (IsOfType(grid.GetTileAtIdx(idx), tileType))
                    {
                        left++;
                    }
                }
            }
            // The count is stored even when it is not zero, so goalAmounts[0] follows the blocks
            // still left.
            goalAmounts[0] = left;

            if (left == 0)
            {
                Achieved = true;
                goalController.matchLogic.OnSecretMissionClear();
            }
        }

        private static bool IsOfType(int tileID, SupportedTileTypes tileType)
        {
            switch (tileType)
            {
                case SupportedTileTypes.Blocker:
                    // Any ID from Blocker1 through Blocker5, both ends included, counts as a
                    // blocker.
                    return tileID >= (int)SpecialBlock.SpecialBlockIDs.Blocker1 && tileID <= (int)SpecialBlock.SpecialBlockIDs.Blocker5;
                case SupportedTileTypes.Mold:
                    return MoldTileController.IsMold(tileID);
                case SupportedTileTypes.FallingTile:
                    return tileID == (int)SpecialBlock.SpecialBlockIDs.FallingTile;
            }
            // A type value outside the cases matches no tile, so the count is 0 and the goal is
            // met on the first clear.
            return false;
        }

        public static void BuildLevelDesignerGoalConfigUI(GamePrefsMenuLogic gpml, GameObject container, int col, bool sectionGoalUI)
        {
            if (container != null)
            {
                gpml.AddSelectorInputField(container, "Tile type", "secretmission_clearAllTilesOfType");
            }
        }
    }
}
