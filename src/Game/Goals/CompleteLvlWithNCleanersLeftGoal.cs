/*
 * Secret-mission goal met when the level is won with a configured number of cleaners left,
 * compared by a designer-chosen mode. Initialize loads the target from GamePrefs, while a section
 * goal only logs an error. After the win, OnClearTiles asks the level stats controller how many
 * cleaners of the chosen type remain and compares that count with the target.
 */
using System.Collections.Generic;
using DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Goals
{
    public class CompleteLvlWithNCleanersLeftGoal : Goal
    {
        /// <summary>
        /// Cleaner kinds the goal can count; All asks for every kind together. The value is passed
        /// straight to GetCleanerAmountLeft.
        /// </summary>
        public enum SupportedCleanerTypes
        {
            All,
            Bomb,
            HBomb,
            VBomb
        }

        public CompleteLvlWithNCleanersLeftGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.CompleteLevelWithNCleanersLeft, goalController, levelSection)
        {
            goalAmounts = new List<int> { -1 };
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                Debug.LogError("CompleteLvlWithNCleanersLeftGoal can only be used as a secret mission goal for now.");
            }
            else
            {
                GamePrefs gp = goalController.matchLogic.gamePrefs;
                goalAmounts = new List<int> { gp.secretmission_completeLvlWithNCleanersLeft };
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            if (!Achieved && goalController.matchLogic.scoreController.gameWon)
            {
                GamePrefs gp = goalController.matchLogic.gamePrefs;

                bool isGoalAchieved = false;
                SupportedCleanerTypes cleanerType = gp.secretmission_completeLvlWithNCleanersLeftType;

                // Example: with MoreOrEqual and a target of 2, finishing with 3 cleaners left
                // passes and finishing with 1 does not. A mode without a case here leaves
                // isGoalAchieved false.
                switch (gp.secretmission_completeLvlWithNCleanersLeftConditional)
                {
                    case GamePrefs.ValueCompareMode.Equal:
                        {
                            isGoalAchieved = goalController.matchLogic.levelStatsController.GetCleanerAmountLeft(cleanerType) == goalAmounts[0];
                            break;
                        }
                    case GamePrefs.ValueCompareMode.LessOrEqual:
                        {
                            isGoalAchieved = goalController.matchLogic.levelStatsController.GetCleanerAmountLeft(cleanerType) <= goalAmounts[0];
                            break;
                        }
                    case GamePrefs.ValueCompareMode.MoreOrEqual:
                        {
                            isGoalAchieved = goalController.matchLogic.levelStatsController.GetCleanerAmountLeft(cleanerType) >= goalAmounts[0];
                            break;
                        }
                }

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
            // Always returns an empty string, rather than the null the other goals return once
            // done.
            return string.Empty;
        }

        public static void BuildLevelDesignerGoalConfigUI(GamePrefsMenuLogic gpml, GameObject container, int col, bool sectionGoalUI)
        {
            if (container != null)
            {
                // Only built inside a container. The two selectors bind the compare mode and
                // cleaner type prefs, and the number field binds the target.
                gpml.AddSelectorInputField(container, "Condition ", "secretmission_completeLvlWithNCleanersLeftConditional");
                gpml.AddNumberInputField(container, "# of cleaners remaining", "secretmission_completeLvlWithNCleanersLeft", InputField.ContentType.IntegerNumber);
                gpml.AddSelectorInputField(container, "Cleaner type", "secretmission_completeLvlWithNCleanersLeftType");
            }
        }

    }
}
