/*
 * Judged only once the score controller reports the game won: a clear passed on after that
 * compares the tiles cleared in the level with the target times the moves used. Meeting it marks
 * the goal achieved and reports to the match logic; GoalController.OnLevelWon then turns that into
 * the key through UpdateSecretMissionState.
 */
using System.Collections.Generic;
using DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Goals
{
    /// <summary>
    /// Secret mission checked when the level is won: the tiles cleared divided by the moves used
    /// must reach the target. Example: 60 tiles in 12 moves is 5 per move.
    /// </summary>
    public class CleanNTilesPerMoveOnAverageGoal : Goal
    {
        public CleanNTilesPerMoveOnAverageGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.CleanNTilesOnAveragePerMove, goalController, levelSection)
        {
            playerFriendlyGoalName = "tiles per move";
            // Placeholder until Initialize reads the target from the game prefs.
            goalAmounts = new List<int> { -1 };
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                Debug.LogError("CleanNTilesPerMoveOnAverageGoal can only be used as a secret mission goal for now.");
            }
            else
            {
                goalAmounts = new List<int> { goalController.matchLogic.gamePrefs.secretmission_cleanAverageNTilesPerMove };
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            if (Achieved || IsSectionGoal || !goalController.matchLogic.scoreController.gameWon)
            {
                // Before the win, clears do nothing, so the average covers the whole finished
                // level.
                return;
            }

            LevelStatsController stats = goalController.matchLogic.levelStatsController;
            // Multiplying avoids integer division: a target of 5 over 12 moves needs 60 tiles, and
            // 59 fails. Zero moves would make the product 0, so at least one move is required.
            if (stats.MovesUsed > 0 && stats.TilesCleared >= goalAmounts[0] * stats.MovesUsed)
            {
                Achieved = true;
                goalController.matchLogic.OnSecretMissionClear();
            }
        }

        public static void BuildLevelDesignerGoalConfigUI(GamePrefsMenuLogic gpml, GameObject container, int col, bool sectionGoalUI)
        {
            if (container != null)
            {
                gpml.AddNumberInputField(container, "Average # tiles per move", "secretmission_cleanAverageNTilesPerMove", InputField.ContentType.IntegerNumber);
            }
        }
    }
}
