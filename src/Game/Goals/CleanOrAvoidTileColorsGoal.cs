/*
 * Decides a colour-based secret mission when tiles are cleared, and only once the game has been
 * won. Initialize copies the colour index from the level prefs into goalAmounts[0]. OnClearTiles
 * reads the mode from the prefs on every call. Clean looks at the tiles still on the current
 * section's grid, while Avoid asks the level stats how many tiles of that colour were cleared.
 * When the test passes, Achieved is set and the match logic is told. The designer UI edits the
 * same two prefs fields that these methods read.
 */
using System.Collections.Generic;
using DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Goals
{
    /// <summary>
    /// Secret mission checked when the level is won, about one tile colour: Clean asks that no
    /// tile of that colour is left on the current grid, Avoid that no tile of it was cleared.
    /// </summary>
    public class CleanOrAvoidTileColorsGoal : Goal
    {
        /// <summary>
        /// Stored by number in the level prefs, so new modes go at the end.
        /// </summary>
        public enum GoalMode
        {
            Clean,
            Avoid
        }

        public CleanOrAvoidTileColorsGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.CleanOrAvoidSpecificTileColors, goalController, levelSection)
        {
            playerFriendlyGoalName = "tile";
            // -1 stays here until Initialize runs, and it is never replaced when the goal is a
            // section goal.
            goalAmounts = new List<int> { -1 };
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                Debug.LogError("CleanOrAvoidTileColorsGoal can only be used as a secret mission goal for now.");
            }
            else
            {
                // Here goalAmounts[0] stores a tile colour index, not a count.
                goalAmounts = new List<int> { goalController.matchLogic.gamePrefs.secretmission_cleanOrAvoidTileColorIdx };
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            // The Achieved check makes OnSecretMissionClear fire at most once.
            if (Achieved || IsSectionGoal || !goalController.matchLogic.scoreController.gameWon)
            {
                return;
            }

            int colorIdx = goalAmounts[0];
            bool isGoalAchieved = false;

            switch (goalController.matchLogic.gamePrefs.secretmission_cleanOrAvoidTileColorMode)
            {
                case GoalMode.Clean:
                    {
                        TileGrid grid = goalController.matchLogic.sectionController.currentSection.sectionTileGrid;
                        // A colour missing from the grid's tile amounts counts as cleaned; tiles
                        // in other sections are not checked.
                        isGoalAchieved = !grid.GetTileAmounts().ContainsKey(colorIdx);
                        break;
                    }
                case GoalMode.Avoid:
                    {
                        // For example, if one tile of the colour was cleared at any point in the
                        // level, the count is 1 and the goal fails.
                        isGoalAchieved = goalController.matchLogic.levelStatsController.GetTilesClearedForTileColor(colorIdx) == 0;
                        break;
                    }
            }

            // A mode value outside the two cases leaves this false, so the goal is not met.
            if (isGoalAchieved)
            {
                Achieved = true;
                goalController.matchLogic.OnSecretMissionClear();
            }
        }

        public static void BuildLevelDesignerGoalConfigUI(GamePrefsMenuLogic gpml, GameObject container, int col, bool sectionGoalUI)
        {
            if (container != null)
            {
                gpml.AddSelectorInputField(container, "Mode", "secretmission_cleanOrAvoidTileColorMode");
                gpml.AddNumberInputField(container, "Tile colour #", "secretmission_cleanOrAvoidTileColorIdx", InputField.ContentType.IntegerNumber);
            }
        }
    }
}
