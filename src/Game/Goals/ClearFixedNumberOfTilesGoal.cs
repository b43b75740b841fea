/*
 * Counts down a per-colour tile target with seven slots, one per tile colour index, and wins when
 * every slot reaches zero. The constructor fills placeholder zeros and copies the grid's tile
 * colours for the HUD. Initialize then loads the real targets: from SectionPrefs for a section
 * goal, or from the secretmission_ fields of GamePrefs for a secret mission. Only the section case
 * registers the targets with the HUD. Each clear is handed to the shared HandleClearGoal countdown
 * in Goal, and the static builder adds level-designer fields whose keys match those prefs fields
 * by name.
 */
using System.Collections.Generic;
using DevMenu;
using Game.UI;
using UnityEngine;

namespace Game.Goals
{
    public class ClearFixedNumberOfTilesGoal : Goal
    {

        public ClearFixedNumberOfTilesGoal(GoalController goalController, LevelSection levelSection) : base(GoalType.ClearTiles, goalController, levelSection)
        {
            playerFriendlyGoalName = "tile";
            GoalMaxTargetsCount = 7;
            // Placeholder zeros keep the list at seven entries until Initialize replaces it, and
            // HandleClearGoal iterates over this count.
            goalAmounts = new List<int> { 0, 0, 0, 0, 0, 0, 0 };
            GoalColors = new List<Color>();
            // The colours are copied into a new list, so the goal holds its own list.
            // GetColorForGoalTarget looks up a target's colour here by index.
            foreach(Color col in TileGridResources.tileColors)
            {
                GoalColors.Add(col);
            }
        }

        public override void Initialize()
        {
            if (IsSectionGoal)
            {
                SectionPrefs sp = levelSection.sectionPrefs;

                HudLogic hudLogic = goalController.matchLogic.HudCanvasLogic;

                // Index i of this list is the target for tile colour i, so the field order 0 to 6
                // must stay aligned with GoalColors and with the per-index deltas that
                // HandleClearGoal subtracts.
                goalAmounts = new List<int> { sp.clearFixedNumber0, sp.clearFixedNumber1, sp.clearFixedNumber2, sp.clearFixedNumber3, sp.clearFixedNumber4, sp.clearFixedNumber5, sp.clearFixedNumber6 };
                hudLogic.InitGoalAmounts(goalType, goalAmounts);
            }
            else
            {
                // Secret-mission targets are not sent to the HUD, and HandleClearGoal also skips
                // HUD updates when there is no section.
                GamePrefs gp = goalController.matchLogic.gamePrefs;
                goalAmounts = new List<int> { gp.secretmission_clearFixedNumber0, gp.secretmission_clearFixedNumber1, gp.secretmission_clearFixedNumber2, gp.secretmission_clearFixedNumber3, gp.secretmission_clearFixedNumber4, gp.secretmission_clearFixedNumber5, gp.secretmission_clearFixedNumber6 };
            }
        }

        public override void OnClearTiles(ClearResult clearedTally)
        {
            HandleClearGoal(GoalType.ClearTiles, clearedTally);
        }

        public override string GetFriendlyStatusString()
        {
            int remaining = GetTotalAmountOfGoalRemaining();

            if (remaining == 0)
            {
                return null;
            }

            // Example: 3 remaining in a single-section level gives "You only have 3 tiles left to
            // clear.", while 12 remaining with several sections gives "You have 12 tiles left to
            // clear in this section." A null return means nothing is left.
            return "You" + (remaining < 10 ? " only" : string.Empty) + " have " + remaining + " " + playerFriendlyGoalName + (remaining == 1 ? string.Empty : "s") + " left to clear" + (goalController.matchLogic.sectionController.HasSingleSection ? "." : " in this section.");
        }

        public static void BuildLevelDesignerGoalConfigUI(GamePrefsMenuLogic gpml, GameObject container, int col, bool sectionGoalUI)
        {
            // A null container places the fields in column col of the menu; otherwise they go
            // inside the given container. Both branches add the same fields.
            if (container == null)
            {
                // Section goals get a title, an on/off checkbox and the unprefixed per-colour
                // amounts. Secret missions get only the amounts, under the secretmission_ keys.
                if (sectionGoalUI)
                {
                    gpml.AddSectionTitle(col, "Clear fixed # of tiles");
                    gpml.AddCheckboxInputField(col, "Clear fixed # of tiles to win", "clearFixedNumberOfTiles");
                    gpml.AddNumberInputField(col, "Amount for tile #0", "clearFixedNumber0");
                    gpml.AddNumberInputField(col, "Amount for tile #1", "clearFixedNumber1");
                    gpml.AddNumberInputField(col, "Amount for tile #2", "clearFixedNumber2");
                    gpml.AddNumberInputField(col, "Amount for tile #3", "clearFixedNumber3");
                    gpml.AddNumberInputField(col, "Amount for tile #4", "clearFixedNumber4");
                    gpml.AddNumberInputField(col, "Amount for tile #5", "clearFixedNumber5");
                    gpml.AddNumberInputField(col, "Amount for tile #6", "clearFixedNumber6");
                }
                else
                {
                    gpml.AddNumberInputField(col, "Amount for tile #0", "secretmission_clearFixedNumber0");
                    gpml.AddNumberInputField(col, "Amount for tile #1", "secretmission_clearFixedNumber1");
                    gpml.AddNumberInputField(col, "Amount for tile #2", "secretmission_clearFixedNumber2");
                    gpml.AddNumberInputField(col, "Amount for tile #3", "secretmission_clearFixedNumber3");
                    gpml.AddNumberInputField(col, "Amount for tile #4", "secretmission_clearFixedNumber4");
                    gpml.AddNumberInputField(col, "Amount for tile #5", "secretmission_clearFixedNumber5");
                    gpml.AddNumberInputField(col, "Amount for tile #6", "secretmission_clearFixedNumber6");
                }
            }
            else
            {
                if (sectionGoalUI)
                {
                    gpml.AddSectionTitle(container, "Clear fixed # of tiles");
                    gpml.AddCheckboxInputField(container, "Clear fixed # of tiles to win", "clearFixedNumberOfTiles");
                    gpml.AddNumberInputField(container, "Amount for tile #0", "clearFixedNumber0");
                    gpml.AddNumberInputField(container, "Amount for tile #1", "clearFixedNumber1");
                    gpml.AddNumberInputField(container, "Amount for tile #2", "clearFixedNumber2");
                    gpml.AddNumberInputField(container, "Amount for tile #3", "clearFixedNumber3");
                    gpml.AddNumberInputField(container, "Amount for tile #4", "clearFixedNumber4");
                    gpml.AddNumberInputField(container, "Amount for tile #5", "clearFixedNumber5");
                    gpml.AddNumberInputField(container, "Amount for tile #6", "clearFixedNumber6");
                }
                else
                {
                    gpml.AddNumberInputField(container, "Amount for tile #0", "secretmission_clearFixedNumber0");
                    gpml.AddNumberInputField(container, "Amount for tile #1", "secretmission_clearFixedNumber1");
                    gpml.AddNumberInputField(container, "Amount for tile #2", "secretmission_clearFixedNumber2");
                    gpml.AddNumberInputField(container, "Amount for tile #3", "secretmission_clearFixedNumber3");
                    gpml.AddNumberInputField(container, "Amount for tile #4", "secretmission_clearFixedNumber4");
                    gpml.AddNumberInputField(container, "Amount for tile #5", "secretmission_clearFixedNumber5");
                    gpml.AddNumberInputField(container, "Amount for tile #6", "secretmission_clearFixedNumber6");
                }
            }
        }
    }
}
