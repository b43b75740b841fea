/*
 * Tracks a secret-mission goal that is met by how often one modifier block type gets used,
 * compared with a target count. Initialize loads the target from game prefs. OnClearTiles rechecks
 * the count after each clear and latches Achieved. The static builder edits the same pref fields
 * in the level designer.
 */
using System.Collections.Generic;
using App;
using Game;
using UnityEngine;
using DevMenu;
using Util;
using Game.Tiles;  // Needed to make code look a little nicer. Personal opinion.
using UnityEngine.UI;

namespace Game.Goals
{
	public class UseNModifiersGoal : Goal
	{
		public UseNModifiersGoal(GoalController goalController, LevelSection levelSection)
			: base(GoalType.UseNModifiers, goalController, levelSection)
		{
			playerFriendlyGoalName = "modifiers";
			goalAmounts = new List<int> { -1 };
		}

		public override void Initialize()
		{
			// Section goals keep the constructor's goalAmounts, since only the global secret
			// mission prefs hold a target.
			if (IsSectionGoal)
			{
				Debug.LogError("UseNModifiersGoal can only be used as a secret mission goal for now.");
				return;
			}
			GamePrefs gamePrefs = goalController.matchLogic.gamePrefs;
			goalAmounts = new List<int>() { gamePrefs.secretmission_NModifierUses };
		}

		public override void OnClearTiles(Game.ClearResult clearedTally)
		{
			if (!Achieved)
			{
				GamePrefs gamePrefs = goalController.matchLogic.gamePrefs;
				bool check = false;
				Game.Tiles.BgBlockType blockType = gamePrefs.secretmission_NModifierUsesModifierType;
				int usesNow = goalController.matchLogic.levelStatsController.GetModifierUses(blockType);
				// Equal and LessOrEqual pass only once the game is won, because the count can
				// still rise before then, while MoreOrEqual can pass mid-level. With a target of
				// 3, a third use meets MoreOrEqual at once but meets LessOrEqual only after the
				// win.
				switch (gamePrefs.secretmission_NModifierUsesConditional)
				{
					case GamePrefs.ValueCompareMode.Equal:
						if (goalController.matchLogic.scoreController.gameWon)
						{
							check = (usesNow == goalAmounts[0]);
						}
						break;

					case GamePrefs.ValueCompareMode.LessOrEqual:
						if (goalController.matchLogic.scoreController.gameWon)
						{
							check = (usesNow <= goalAmounts[0]);
						}
						break;

					case GamePrefs.ValueCompareMode.MoreOrEqual:
						check = (usesNow >= goalAmounts[0]);
						break;
				}

				// Achieved stays set, so later clears skip the check and the mission clear is
				// reported once.
				if (check)
				{
					Achieved = true;
					if (levelSection == null)
					{   // Globaal goal.
						goalController.matchLogic.OnSecretMissionClear();
					}
				}
			}
		}

		public override string GetFriendlyStatusString()
		{
			int total = GetTotalAmountOfGoalRemaining();

			if (total == 0)
			{
				// Don't display anything if there's zero left.
				return null;
			}

			// A total of 5 adds the word only because it is under 10, and the section suffix
			// appears only when the level has more than one section.
			return "You" +
				(total < 10 ? " only": string.Empty) +
				" have " + total + " " + playerFriendlyGoalName +
				(total == 1 ? string.Empty : "s") +
				" left to clear" +
				(goalController.matchLogic.sectionController.HasSingleSection ? "." : " in this section.");
		}

		public static void BuildLevelDesignerGoalConfigUI(
			DevMenu.GamePrefsMenuLogic gpml, 
			GameObject container, 
			int col, 
			bool sectionGoalUI)
		{
			if (container != null)
            {
				List<System.Enum> blockTypes = new List<System.Enum>() { Game.Tiles.BgBlockType.FloodfillStar };
				// These key strings must match the GamePrefs fields read in Initialize and
				// OnClearTiles.
				gpml.AddEnumListSelectorInputField(container, "Modifier type", "secretmission_NModifierUsesModifierType", blockTypes);
				gpml.AddSelectorInputField(container, "Condition ", "secretmission_NModifierUsesConditional");
				gpml.AddNumberInputField(container, "# of Modifiers to use", "secretmission_NModifierUses", InputField.ContentType.IntegerNumber);
			}
		}
	}
}
