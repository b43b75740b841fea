/*
 * Secret-mission goal met when the level is won with a configured number of moves left, compared
 * as equal to, at most or at least the target. Initialize loads the target from GamePrefs, and a
 * section goal only logs an error. The check waits for the win, then reads trainMovesLeft from the
 * match logic.
 */
using System.Collections.Generic;
using DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Goals
{
    public class CompleteLvlWithNMovesLeftGoal : Goal
    {
        public CompleteLvlWithNMovesLeftGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.CompleteLevelWithMovesLeft, goalController, levelSection)
        {
            playerFriendlyGoalName = "moves left";
            // -1 stays until Initialize supplies the real target.
            goalAmounts = new List<int> { -1 };
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                Debug.LogError("CompleteLvlWithNMovesLeftGoal can only be used as a secret mission goal for now.");
            }
            else
            {
                GamePrefs gp = goalController.matchLogic.gamePrefs;
                goalAmounts = new List<int> { gp.secretmission_completeLvlWithNMovesLeft };
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            if (!Achieved && goalController.matchLogic.scoreController.gameWon)
            {
                GamePrefs gp = goalController.matchLogic.gamePrefs;
                // Moves left are read at the moment of the check, on each clear processed after
                // the win until the goal is met.
                int trainMoves = goalController.matchLogic.trainMovesLeft;

                bool isGoalAchieved = false;

                // Example: LessOrEqual with a target of 0 passes only when no moves remain;
                // MoreOrEqual with a target of 5 passes with 5 or more moves left.
                switch (gp.secretmission_completeLvlWithNMovesConditional)
                {
                    case GamePrefs.ValueCompareMode.Equal:
                        {
                            isGoalAchieved = trainMoves == goalAmounts[0];
                            break;
                        }
                    case GamePrefs.ValueCompareMode.LessOrEqual:
                        {
                            isGoalAchieved = trainMoves <= goalAmounts[0];
                            break;
                        }
                    case GamePrefs.ValueCompareMode.MoreOrEqual:
                        {
                            isGoalAchieved = trainMoves >= goalAmounts[0];
                            break;
                        }
                }

                if (isGoalAchieved)
                {
                    Achieved = true;

                    // Only a secret mission (no section) tells the match it was cleared.
                    if (levelSection == null)
                    {
                        goalController.matchLogic.OnSecretMissionClear();
                    }
                }
            }
        }
        
        public override string GetFriendlyStatusString()
        {
            // For this goal, the total is the configured target itself, since goalAmounts is never
            // counted down.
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
                // Only built inside a container: a selector for the compare mode and an integer
                // field for the target.
                gpml.AddSelectorInputField(container, "Condition ", "secretmission_completeLvlWithNMovesConditional");
                gpml.AddNumberInputField(container, "Amount of moves left", "secretmission_completeLvlWithNMovesLeft", InputField.ContentType.IntegerNumber);
            }
        }

    }
}
