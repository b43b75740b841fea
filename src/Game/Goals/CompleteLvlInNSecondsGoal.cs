/*
 * Secret-mission goal met when the level is won within a configured number of seconds. The target
 * starts at -1, and Initialize loads it from GamePrefs; used as a section goal, it only logs an
 * error and keeps -1. The check runs in OnClearTiles once the score controller reports the game
 * won.
 */
using System.Collections.Generic;
using DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Goals
{
    public class CompleteLvlInNSecondsGoal : Goal
    {
        public CompleteLvlInNSecondsGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.CompleteLevelWithMovesLeft, goalController, levelSection)
        {
            playerFriendlyGoalName = "seconds";
            goalAmounts = new List<int> { -1 };
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                Debug.LogError("CompleteLvlInNSecondsGoal can only be used as a secret mission goal for now.");
            }
            else
            {
                GamePrefs gp = goalController.matchLogic.gamePrefs;
                goalAmounts = new List<int> { gp.secretmission_completeLvlInNSeconds };
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            // Nothing is checked before the win, so this goal can only be met on a clear processed
            // after gameWon is set.
            if (!Achieved && goalController.matchLogic.scoreController.gameWon)
            {
                float timePlaying = goalController.matchLogic.levelStatsController.GetTimePlaying();
                // Float play time is compared against an integer target: with a target of 90, 87.5
                // seconds passes and 90.2 does not.
                bool isGoalAchieved = timePlaying <= goalAmounts[0];

                if (isGoalAchieved)
                {
                    Achieved = true;

                    // Only a secret mission (no section) reports itself to the match.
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
            // With no container, nothing is built. The field accepts integers only.
            if (container != null)
            {
                gpml.AddNumberInputField(container, "Amount of seconds", "secretmission_completeLvlInNSeconds", InputField.ContentType.IntegerNumber);
            }
        }

    }
}
