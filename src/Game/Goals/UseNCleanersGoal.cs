/*
 * Secret-mission goal on how many cleaners were used in the level, counting either all kinds
 * together or one bomb kind. The count is compared with a target from GamePrefs under a
 * designer-chosen mode. Equal and LessOrEqual are only judged once the game is won, while
 * MoreOrEqual can complete mid-level on any clear. A section goal only logs an error in
 * Initialize.
 */
using System.Collections.Generic;
using DevMenu;
using Game.Tiles;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Goals
{
    public class UseNCleanersGoal : Goal
    {
        /// <summary>
        /// All must stay first, because every other value maps to a block type by its position
        /// minus one.
        /// </summary>
        public enum SupportedCleanerTypes
        {
            All,
            Bomb,
            HBomb,
            VBomb,
        }

        public UseNCleanersGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.UseNCleaners, goalController, levelSection)
        {
            goalAmounts = new List<int> { -1 };
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                Debug.LogError("UseNCleanersGoal can only be used as a secret mission goal for now.");
            }
            else
            {
                GamePrefs gp = goalController.matchLogic.gamePrefs;
                goalAmounts = new List<int> { gp.secretmission_NCleanerUses };
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            if (!Achieved)
            {
                GamePrefs gp = goalController.matchLogic.gamePrefs;

                bool isGoalAchieved = false;
                SupportedCleanerTypes cleanerType = gp.secretmission_NCleanerUsesCleanerType;
                int cleanerUses = 0;
                
                if (cleanerType == SupportedCleanerTypes.All)
                {
                    cleanerUses = goalController.matchLogic.levelStatsController.GetTotalCleanerUses();
                }
                else
                {
                    List<BgBlockType> supportedCleaners = new List<BgBlockType>();
                    supportedCleaners.Add(BgBlockType.ItemBomb);
                    supportedCleaners.Add(BgBlockType.ItemHBomb);
                    supportedCleaners.Add(BgBlockType.ItemVBomb);
                    // Bomb (1) maps to index 0, ItemBomb; HBomb (2) to ItemHBomb; and VBomb (3) to
                    // ItemVBomb. The list order must therefore follow the enum order.
                    cleanerUses = goalController.matchLogic.levelStatsController.GetCleanerUses(supportedCleaners[(int)cleanerType - 1]);
                }

                // Example: HBomb with MoreOrEqual and a target of 5 succeeds on the first clear
                // after the fifth HBomb use. With Equal and a target of 5, it needs exactly five
                // uses at a clear after the win.
                switch (gp.secretmission_NCleanerUsesConditional)
                {
                    case GamePrefs.ValueCompareMode.Equal:
                        {

                            if (goalController.matchLogic.scoreController.gameWon)
                            {
                                isGoalAchieved = cleanerUses == goalAmounts[0];
                            }
                            break;
                        }
                    case GamePrefs.ValueCompareMode.LessOrEqual:
                        {
                            if (goalController.matchLogic.scoreController.gameWon)
                            {
                                isGoalAchieved = cleanerUses <= goalAmounts[0];
                            }
                            break;
                        }
                    case GamePrefs.ValueCompareMode.MoreOrEqual:
                        {
                            isGoalAchieved = cleanerUses >= goalAmounts[0];
                            break;
                        }
                }

                if (isGoalAchieved)
                {
                    // Once Achieved is set, the outer check skips later clears, so the result
                    // stands.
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
            // Always returns an empty string, rather than the null the other goals return once
            // done.
            return string.Empty;
        }

        public static void BuildLevelDesignerGoalConfigUI(GamePrefsMenuLogic gpml, GameObject container, int col, bool sectionGoalUI)
        {
            if (container != null)
            {
                // Only built inside a container: cleaner type and compare mode selectors, then the
                // integer target.
                gpml.AddSelectorInputField(container, "Cleaner type", "secretmission_NCleanerUsesCleanerType");
                gpml.AddSelectorInputField(container, "Condition ", "secretmission_NCleanerUsesConditional");
                gpml.AddNumberInputField(container, "# of Cleaners to use", "secretmission_NCleanerUses", InputField.ContentType.IntegerNumber);
            }
        }

    }
}
