/*
 * Secret-mission goal met as soon as the level stats report a streak of full train matches at
 * least as long as the target from GamePrefs. There is no win requirement and no compare mode. A
 * section goal only logs an error in Initialize.
 */
using System.Collections.Generic;
using DevMenu;
using Game.Tiles;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Goals
{
    public class MakeNFullTrainMatchesInRowGoal : Goal
    {
        public MakeNFullTrainMatchesInRowGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.NFullTrainMatchesInRow, goalController, levelSection)
        {
            playerFriendlyGoalName = "full train matches in row";
            goalAmounts = new List<int> { -1 };
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                Debug.LogError("MakeNFullTrainMatchesInRowGoal can only be used as a secret mission goal for now.");
            }
            else
            {
                GamePrefs gp = goalController.matchLogic.gamePrefs;
                goalAmounts = new List<int> { gp.secretmission_NFullTrainMatchesInRow };
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            if (!Achieved)
            {
                GamePrefs gp = goalController.matchLogic.gamePrefs;
                // Example: with a target of 4, the clear that makes a streak of 4 completes the
                // goal. Breaking the streak afterwards does not undo it, because later calls are
                // skipped once Achieved is set.
                bool isGoalAchieved = goalController.matchLogic.levelStatsController.FullTrainMatchesInRow >= goalAmounts[0];

                if (isGoalAchieved)
                {
                    Achieved = true;

                    // A null section marks a secret mission, which notifies the match.
                    if (levelSection == null)
                    {
                        goalController.matchLogic.OnSecretMissionClear();
                    }
                }

            }
        }

        public override string GetFriendlyStatusString()
        {
            int remaining = GetTotalAmountOfGoalRemaining();

            if (remaining == 0)
            {
                return null;
            }

            return "You" + (remaining < 10 ? " only" : string.Empty) + " have " + remaining + " " + playerFriendlyGoalName + (remaining == 1 ? string.Empty : "s") + " left to clear" + (goalController.matchLogic.sectionController.HasSingleSection ? "." : " in this section.");
        }

        public static void BuildLevelDesignerGoalConfigUI(GamePrefsMenuLogic gpml, GameObject container, int col, bool sectionGoalUI)
        {
            if (container != null)
            {
                // Only built inside a container, as a single integer field.
                gpml.AddNumberInputField(container, "# Full train matches in row", "secretmission_NFullTrainMatchesInRow", InputField.ContentType.IntegerNumber);
            }
        }

    }
}
