/*
 * Base class for goals. A goal belongs to a level section, or to the match as a secret mission
 * when levelSection is null. Subclasses fill goalAmounts, react to OnClearTiles or Update and set
 * Achieved, whose setter raises OnGoalAchieved. HandleClearGoal is the shared countdown for
 * per-target clear goals: it takes deltas from the ClearResult, clamps each amount at zero and
 * mirrors section progress to the HUD.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Game.UI;

namespace Game.Goals
{
    public class Goal
    {
        public GoalController goalController;
        public LevelSection levelSection;

        public UnityAction OnGoalAchieved;

        private bool achieved;

        public GoalType goalType;
        /// <summary>
        /// Holds one entry per target. Clear goals count these entries down to zero, while
        /// compare-style goals keep their configured target here.
        /// </summary>
        public List<int> goalAmounts;
        protected string playerFriendlyGoalName;

        public List<Color> GoalColors;
        public int GoalMaxTargetsCount = 1;

        public Goal(GoalType goalType, GoalController goalController, LevelSection levelSection)
        {
            this.goalType = goalType;
            this.goalController = goalController;
            this.levelSection = levelSection;
        }

        public bool Achieved
        {
            get
            {
                return achieved;
            }
            set
            {
                // The callback fires only on a change from false to true. Setting true twice
                // invokes it once; setting false and then true again invokes it again.
                bool doCall = !achieved;
                achieved = value;

                if (doCall && achieved && OnGoalAchieved != null)
                {
                    OnGoalAchieved.Invoke();
                }
            }
        }

        public bool IsSectionGoal
        {
            get { return levelSection != null; }
        }

        public virtual void Initialize()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void OnClearTiles(ClearResult clearTally)
        {
        }

        protected void HandleClearGoal(GoalType goalType, ClearResult clearedTally)
        {
            if (!Achieved)
            {
                for (int i = 0; i < goalAmounts.Count; i++)
                {
                    // Only the indices covered by the delta list for this goal type are updated;
                    // the others keep their amount.
                    if (clearedTally.goalAmountDeltas[goalType].Count > i)
                    {
                        // Example: amounts {5, 3} with deltas {2, 4} become {3, 0}. Index 1 is
                        // clamped from -1 to 0 and plays the cleared sound once, and the goal is
                        // not yet achieved because 3 remains.
                        bool wasGreaterThanZero = goalAmounts[i] != 0;
                        goalAmounts[i] -= clearedTally.goalAmountDeltas[goalType][i];

                        if (goalAmounts[i] <= 0)
                        {
                            goalAmounts[i] = 0;
                            if (wasGreaterThanZero)
                            {
                                App.StaticGameData.FMODManager.TriggerEvent("event:/HUD/Goal_Cleared", true);
                            }
                        }

                        if (IsSectionGoal)
                        {
                            HudLogic hudLogic = goalController.matchLogic.HudCanvasLogic;
                            hudLogic.SetGoalAmount(goalType, i, goalAmounts[i]);
                        }
                    }
                }

                // An empty goalAmounts list counts as achieved here.
                bool achieved = true;
                foreach (int amount in goalAmounts)
                {
                    if (amount != 0)
                    {
                        achieved = false;
                        break;
                    }
                }

                if (achieved)
                {
                    Achieved = true;

                    if (!IsSectionGoal)
                    {
                        goalController.matchLogic.OnSecretMissionClear();
                    }
                }
            }
        }

        public virtual List<int> GetCurrentClearProgress()
        {
            // Returns the live list, not a copy, so changes made by the caller affect the goal.
            return goalAmounts;
        }

        public virtual int GetTotalAmountOfGoalRemaining()
        {
            int count = 0;
            foreach(int num in goalAmounts)
            {
                count += num;
            }

            return count;
        }

        public virtual string GetFriendlyStatusString()
        {
            // Override this to make your own!
            return null;
        }

        public static Color GetColorForGoalTarget(GoalType goalType, int goalTargetNo, LevelSection levelSection)
        {
            foreach(Goal goal in levelSection.SectionGoals)
            {
                // The colour count is checked before the type, so a goal of the right type with
                // too few colours is skipped and the search goes on. With no match, the result is
                // white.
                if (goal.GoalColors != null && goal.GoalColors.Count > goalTargetNo)
                {
                    if (goal.goalType == goalType)
                    {
                        return goal.GoalColors[goalTargetNo];
                    } 
                }
            }
            return Color.white;
        }

    }
}
