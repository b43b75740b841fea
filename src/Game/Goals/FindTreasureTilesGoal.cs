/*
 * Section goal that counts down the treasure shapes still to be found. The constructor takes the
 * target from the section's treasure tile controller, Initialize shows it on the HUD, and each
 * clear feeds the shared HandleClearGoal countdown. As a secret mission, it only logs an error.
 */
using System.Collections.Generic;
using Game.UI;
using UnityEngine;

namespace Game.Goals
{
    public class FindTreasureTilesGoal : Goal
    {

        public FindTreasureTilesGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.FindTreasure, goalController, levelSection)
        {
            playerFriendlyGoalName = "treasure";
            goalAmounts = new List<int> { 0 };

            if (IsSectionGoal)
            {
                // Without a treasure controller, the target stays 0, so the first HandleClearGoal
                // call finds every amount at zero and marks the goal achieved.
                if (levelSection.treasureTileController != null)
                {
                    TreasureTileController ttc = levelSection.treasureTileController;
                    goalAmounts[0] = ttc.GetTotalDefiniteTreasureShapeCount();
                }
            }
            else
            {
                Debug.LogError("FindTreasureTilesGoal can only be used as a section goal for now.");
            }
        }

        public override void Initialize()
        {
            HudLogic hudLogic = goalController.matchLogic.HudCanvasLogic;
            hudLogic.InitGoalAmounts(goalType, goalAmounts);
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            HandleClearGoal(GoalType.FindTreasure, clearedTally);
        }

        public override string GetFriendlyStatusString()
        {
            int remaining = GetTotalAmountOfGoalRemaining();

            if (remaining == 0)
            {
                return null;
            }

            // Example: 1 remaining gives "You only have 1 treasure left to find." in a
            // single-section level.
            return "You" + (remaining < 10 ? " only" : string.Empty) + " have " + remaining + " " + playerFriendlyGoalName + (remaining == 1 ? string.Empty : "s") + " left to find" + (goalController.matchLogic.sectionController.HasSingleSection ? "." : " in this section.");
        }
    }
}
