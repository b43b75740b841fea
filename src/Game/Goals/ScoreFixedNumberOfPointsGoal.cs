/*
 * Section goal met when the match score reaches a fixed amount from SectionPrefs. Initialize loads
 * the amount, and each clear recomputes the points still needed rather than subtracting deltas. On
 * reaching the amount, it marks the goal achieved and plays the cleared sound itself. As a secret
 * mission, it keeps its placeholder and never checks.
 */
using System.Collections.Generic;
using DevMenu;
using Game.UI;
using UnityEngine;

namespace Game.Goals
{
    public class ScoreFixedNumberOfPointsGoal : Goal
    {
        public ScoreFixedNumberOfPointsGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.ScorePoints, goalController, levelSection)
        {
            playerFriendlyGoalName = "points";
            goalAmounts = new List<int> { 0 };
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                SectionPrefs sp = levelSection.sectionPrefs;
                int fixedScore = sp.scoreFixedNumberOfPointsAmount;
                goalAmounts = new List<int> { fixedScore };
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            if (!Achieved && IsSectionGoal)
            {
                SectionPrefs sp = levelSection.sectionPrefs;
                ScoreController sc = levelSection.sectionController.matchLogic.scoreController;

                int fixedScore = sp.scoreFixedNumberOfPointsAmount;
                int currentScore = sc.score;

                // Example: a target of 1000 with a score of 750 leaves 250; a score of 1200 leaves
                // 0 and achieves the goal.
                goalAmounts[0] = Mathf.Max(0, fixedScore - currentScore);

                // The raw score and target are compared, not the clamped amount, so a score equal
                // to the target counts as reached.
                if (currentScore >= fixedScore)
                {
                    Achieved = true;
                    App.StaticGameData.FMODManager.TriggerEvent("event:/HUD/Goal_Cleared", true);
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

            return "You" + (remaining < 10 ? " only" : string.Empty) + " have " + remaining + " " + playerFriendlyGoalName + (remaining == 1 ? string.Empty : "s") + " left to score" + (goalController.matchLogic.sectionController.HasSingleSection ? "." : " in this section.");
        }

        public static void BuildLevelDesignerGoalConfigUI(GamePrefsMenuLogic gpml, GameObject container, int col, bool sectionGoalUI)
        {
            // The fields always go in column 0 of the menu, and only when no container is given.
            if (container == null)
            {
                gpml.AddSectionTitle(0, "Score points");
                gpml.AddCheckboxInputField(0, "Score fixed # of points to win", "scoreFixedNumberOfPoints");
                gpml.AddNumberInputField(0, "Amount of points to score", "scoreFixedNumberOfPointsAmount");
            }
        }
    }
}
