/*
 * Works only as a secret mission goal. Initialize takes the target from the game prefs, and each
 * clear that GoalController passes on compares it with the level stats' item activations for the
 * current move. The first clear that reaches the target marks the goal achieved and reports to the
 * match logic. The level designer field edits the same pref.
 */
using System.Collections.Generic;
using DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Goals
{
    /// <summary>
    /// Secret mission met as soon as one move activates at least the target number of items.
    /// </summary>
    public class ActivateNItemsInOneMoveGoal : Goal
    {
        public ActivateNItemsInOneMoveGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.ActivateNItemsInOneMove, goalController, levelSection)
        {
            playerFriendlyGoalName = "item";
            // Placeholder until Initialize reads the target; as a section goal it stays -1 and is
            // never checked.
            goalAmounts = new List<int> { -1 };
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                Debug.LogError("ActivateNItemsInOneMoveGoal can only be used as a secret mission goal for now.");
            }
            else
            {
                goalAmounts = new List<int> { goalController.matchLogic.gamePrefs.secretmission_activateNItemsInOneMove };
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            // The activation count is reset at the start of every move.
            if (!Achieved && !IsSectionGoal && goalController.matchLogic.levelStatsController.ItemActivationsInOneMove >= goalAmounts[0])
            {
                // Set before reporting so later clears skip the check; with a target of 3, the
                // clear that brings the move's count to 3 meets it.
                Achieved = true;
                goalController.matchLogic.OnSecretMissionClear();
            }
        }

        public static void BuildLevelDesignerGoalConfigUI(GamePrefsMenuLogic gpml, GameObject container, int col, bool sectionGoalUI)
        {
            if (container != null)
            {
                gpml.AddNumberInputField(container, "# Items in one move", "secretmission_activateNItemsInOneMove", InputField.ContentType.IntegerNumber);
            }
        }
    }
}
