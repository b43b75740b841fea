/*
 * Secret-mission goal on the number of full train matches made in the level, read from the level
 * stats controller and compared with a target loaded from GamePrefs. Equal and LessOrEqual are
 * only judged once the game is won, while MoreOrEqual is judged on every clear and can complete
 * mid-level. A section goal only logs an error in Initialize.
 */
using System.Collections.Generic;
using DevMenu;
using Game.Tiles;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Goals
{
    public class MakeNFullTrainMatchesGoal : Goal
    {

        public MakeNFullTrainMatchesGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.NFullTrainMatches, goalController, levelSection)
        {
            playerFriendlyGoalName = "full train matches";
            // -1 stays until Initialize loads the target.
            goalAmounts = new List<int> { -1 };
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                Debug.LogError("GetFixedNumberOfFullTrainMatchesGoal can only be used as a secret mission goal for now.");
            }
            else
            {
                GamePrefs gp = goalController.matchLogic.gamePrefs;
                goalAmounts = new List<int> { gp.secretmission_NFullTrainMatches };
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            if (!Achieved)
            {
                GamePrefs gp = goalController.matchLogic.gamePrefs;

                bool isGoalAchieved = false;

                // Example: MoreOrEqual with a target of 3 succeeds on the first clear after the
                // third full train match, whether or not the game is won. Equal with a target of 3
                // needs exactly 3 at a clear after the win.
                switch (gp.secretmission_NFullTrainMatchesConditional)
                {
                    case GamePrefs.ValueCompareMode.Equal:
                        {
                            // Before the win, these two modes leave isGoalAchieved false, so a low
                            // count early in the level cannot pass.
                            if (goalController.matchLogic.scoreController.gameWon)
                            {
                                isGoalAchieved = goalController.matchLogic.levelStatsController.FullTrainMatches == goalAmounts[0]; 
                            }
                            break;
                        }
                    case GamePrefs.ValueCompareMode.LessOrEqual:
                        {
                            if (goalController.matchLogic.scoreController.gameWon)
                            {
                                isGoalAchieved = goalController.matchLogic.levelStatsController.FullTrainMatches <= goalAmounts[0];
                            }
                            break;
                        }
                    case GamePrefs.ValueCompareMode.MoreOrEqual:
                        {
                            isGoalAchieved = goalController.matchLogic.levelStatsController.FullTrainMatches >= goalAmounts[0];
                            break;
                        }
                }

                if (isGoalAchieved)
                {
                    // Once Achieved is true, the outer check skips all later clears, so the result
                    // stands even if the count changes.
                    Achieved = true;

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

            // The remaining total is the configured target, since goalAmounts is never counted
            // down here.
            return "You" + (remaining < 10 ? " only" : string.Empty) + " have " + remaining + " " + playerFriendlyGoalName + (remaining == 1 ? string.Empty : "s") + " left to clear" + (goalController.matchLogic.sectionController.HasSingleSection ? "." : " in this section.");
        }

        public static void BuildLevelDesignerGoalConfigUI(GamePrefsMenuLogic gpml, GameObject container, int col, bool sectionGoalUI)
        {
            if (container != null)
            {
                // Only built inside a container: the compare mode selector and the integer target.
                gpml.AddSelectorInputField(container, "Condition ", "secretmission_NFullTrainMatchesConditional");
                gpml.AddNumberInputField(container, "# Full train matches", "secretmission_NFullTrainMatches", InputField.ContentType.IntegerNumber);
            }
        }

    }
}
