/*
 * Builds the row of goal icons for a level, and keeps a lookup so that later progress updates
 * reach the right icon. The icons come either from live section goals during play or from section
 * prefs alone. Initialize picks the prefs source, then InitGoalIcons walks the configured prefab
 * list by goal type. Colour-specific tile clear goals get one icon per colour preset, and other
 * goals get one icon per positive amount. With a SectionController present, icons show what is
 * left rather than the starting amount, and each spawned TileObjectiveLogic is stored in
 * tileObjectives for UpdateTileObjective to find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Goals;
using UnityEngine;

namespace Game.UI {
   
   public class ObjectivesListLogic : MonoBehaviour {
      
      // Public variables.
      [Serializable]
      public class GoalTypeTileObjectivePrefabPair
      {
         public GoalType goalType;
         public UnityEngine.Object tileObjectivePrefab;
         public bool canBeHighlighted;
      }

      /// <summary>
      /// Walked in order by InitGoalIcons; each entry ties a goal type to the prefab spawned for
      /// it.
      /// </summary>
      public List<GoalTypeTileObjectivePrefabPair> objectivePrefabs;
      public bool initialized = false;
      
      // Private variables.
      private string levelScene;
      /// <summary>
      /// When true, icons for live goals are drawn even after their remaining count reaches zero.
      /// </summary>
      private bool alwaysDraw;
      private float iconsScale = 1f;
      /// <summary>
      /// Maps goal type, then colour index (0 for goals without a colour), to the spawned icon. It
      /// is rebuilt on every Initialize.
      /// </summary>
      public Dictionary<GoalType, Dictionary<int, TileObjectiveLogic>> tileObjectives;
      
      /// <summary>
      /// A SectionController takes priority over the prefs list. With neither, an error is logged
      /// and initialized stays false. tileObjectives is reset before that check, so earlier entries
      /// are dropped even when initialisation fails.
      /// </summary>
      public void Initialize(SectionController sectionController, List<SectionPrefs> sectionPrefs, string levelScene = null, bool highlightObjectives = false, float iconsScale = 1, bool alwaysDraw = false)
      {
         tileObjectives = new Dictionary<GoalType, Dictionary<int, TileObjectiveLogic>>();
         this.levelScene = levelScene;

         IEnumerable<SectionPrefs> allSectionPrefs = null;

         if (sectionController != null)
         {
            allSectionPrefs = GetSectionPrefsList(sectionController);
         }
         else if (sectionPrefs != null)
         {
            allSectionPrefs = sectionPrefs;
         }
         else
         {
            UnityEngine.Debug.LogError("Could not find section prefs to initialize Objectives List");
            return;
         }

         this.iconsScale = iconsScale;
         this.alwaysDraw = alwaysDraw;
         
         InitGoalIcons(sectionController, allSectionPrefs, highlightObjectives);
         initialized = true;
      }

		private void InitGoalIcons(SectionController sectionController, IEnumerable<SectionPrefs> sectionPrefsList, bool highlightObjectives)
		{
			foreach (var pair in objectivePrefabs)
			{
				var goalType = pair.goalType;
				var objectivePrefab = pair.tileObjectivePrefab;
				
				if (goalType == GoalType.ClearTiles)
				{
					InitTileClearGoals(sectionController, sectionPrefsList, objectivePrefab, highlightObjectives);
					continue;
				}

				// Live remaining counts are only available when a SectionController is given.
				bool showingActualNumberLeft = sectionController != null;
				List<int> goalAmounts = SectionPrefContainer.GetGoalAmounts(goalType, sectionPrefsList);

				if (goalAmounts == null || goalAmounts.Count <= 0) continue;

				// goals other than TapTiles and ClearTiles have one goal for each type
				for (int i = 0; i < goalAmounts.Count; i++)
				{
					if (goalAmounts[i] <= 0) continue;

					// if this ObjectiveList is in level and not in EOL, we instisit on showing actuall number left to compleate the goal, not the initial number
					if (showingActualNumberLeft)
					{
						// The same total for the goal type is computed for each positive amount
						// entry.
						int numberLeft = GetActualGoalLeft(goalType, sectionController.levelSections);

						// nonpositive flags for special cases
						// draw the initial number for goals that are missing from the goal list
						// and skip drawing the objective for the score goal
						if (goalType == GoalType.ScorePoints)
							continue;

						// -1 means there are no live sections, so the configured amount is shown.
						// A count of zero left is hidden unless alwaysDraw is set.
						if (numberLeft == -1)
						{
							AddObjectiveIcon(objectivePrefab, goalAmounts[i], -1, goalType, false, highlightObjectives);
						}
						else if (numberLeft > 0 || alwaysDraw)
						{
							AddObjectiveIcon(objectivePrefab, numberLeft, -1, goalType, false, highlightObjectives);
						}
					}
					else
					{
						// Outside play, score goals show their number and other goals show only
						// the icon.
						bool showOnlyIcon = goalType != GoalType.ScorePoints;
						AddObjectiveIcon(objectivePrefab, goalAmounts[i], -1, goalType, showOnlyIcon, highlightObjectives);
					}
				}
			}
		}

      /// <summary>
      /// Adds one icon per colour preset index with a positive target, passing the index as the
      /// icon colour. The target list must hold at least globalPerLevelColorPresetCount entries.
      /// With live sections, the count left for that colour is shown, and zero is hidden unless
      /// alwaysDraw is set.
      /// </summary>
      private void InitTileClearGoals(SectionController sectionController,  IEnumerable<SectionPrefs> sectionPrefsList, UnityEngine.Object iconPrefab, bool highlightObjectives)
      {
         // special case with tile color specific
         List<int> tileClearGoalAmounts = SectionPrefContainer.GetGoalAmounts(GoalType.ClearTiles, sectionPrefsList);
         List<int> tileClearLeft = null;

         if (sectionController != null)
         {
            tileClearLeft = GetActualTileClearsLeft(sectionController.levelSections);
         }

         // goals of this type are character color specific
         for (int i = 0, size = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount; i < size; i++)
         {
            if (tileClearGoalAmounts[i] > 0)
            {
               if (tileClearLeft == null)
               {
                  AddObjectiveIcon(iconPrefab, tileClearGoalAmounts[i], i, GoalType.ClearTiles, false, highlightObjectives);
               }
               else if (tileClearLeft[i] > 0 || alwaysDraw)
               {
                  AddObjectiveIcon(iconPrefab, tileClearLeft[i], i, GoalType.ClearTiles, false, highlightObjectives);
               }

            }
         }
      }
      
      /// <summary>
      /// An iterator, so the section list is read when the result is enumerated, not when this is
      /// called.
      /// </summary>
      public IEnumerable<SectionPrefs> GetSectionPrefsList(SectionController sectionController)
      {
         foreach (var section in sectionController.levelSections)
         {
            yield return section.sectionPrefs;
         }
      }

      public IEnumerable<SectionPrefs> GetSectionPrefsList(List<LevelLoaderLogic.Section> sections)
      {
         foreach (var section in sections)
         {
            yield return section.sectionPrefs;
         }
      }

      /// <summary>
      /// Builds a zero-filled list with one slot per colour preset, then adds each fixed tile clear
      /// goal's current progress into it by colour; other goal kinds add nothing. For example,
      /// progress [2,0] and [1,3] from two sections gives [3,3]. Progress lists must not be longer
      /// than the preset count.
      /// </summary>
      private List<int> GetActualTileClearsLeft(List<LevelSection> levelSections)
      {
         if (levelSections == null)
            return null;

         // goals of this type are character color specific
         int size = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount;
         List<int> clearsLeft = new List<int>(size);
         for (int i = 0; i < size; i++)
         {
            clearsLeft.Add(0);
         }

         foreach (var section in levelSections)
         {
            foreach (var goal in section.SectionGoals)
            {
               var tileClearFixedGoal = goal as ClearFixedNumberOfTilesGoal;
               if (tileClearFixedGoal != null)
               {
                  // in this special case, clears left does not need to be calculated
						// as the number of clears left for fixed tile clear goals is simply how far along we have gotten
                  List<int> clearLeft = tileClearFixedGoal.GetCurrentClearProgress();
                  for (int i = 0; i < clearLeft.Count; i++)
                  {
                     clearsLeft[i] += clearLeft[i];
                  }
               }
            }
         }

         return clearsLeft;

      }

      /// <summary>
      /// Sums the remaining amount of every goal of this type across all sections. It returns -1
      /// only for a null list, so a type with no goals gives 0.
      /// </summary>
      private int GetActualGoalLeft(GoalType goalType, List<LevelSection> levelSections)
      {
         if (levelSections == null)
            return -1;

         int goalLeftTotal = 0;

         foreach (var section in levelSections)
         {
            foreach (var goal in section.SectionGoals)
            {
               if (goal.goalType == goalType)
               {
                  goalLeftTotal += goal.GetTotalAmountOfGoalRemaining();
               }
            }
         }
         return goalLeftTotal;
      }
      
      /// <summary>
      /// goalTargetNo is the colour index for tile clear goals and 0 for other goals, matching the
      /// keys written by AddObjectiveIcon. With animate set, the change from oldNumber is played;
      /// otherwise only the text is replaced.
      /// </summary>
      public bool UpdateTileObjective(GoalType goalType, int goalTargetNo, int oldNumber, int numLeft, bool animate = true)
      {
         if (tileObjectives.ContainsKey(goalType))
         {
            TileObjectiveLogic currentObjective = null;
            tileObjectives[goalType].TryGetValue(goalTargetNo, out currentObjective);

            if (currentObjective != null)
            {
               if (animate)
               {
                  currentObjective.UpdateNumberAndAnimate(oldNumber, numLeft);
               }
               else
               {
                  currentObjective.numberText.text = numLeft.ToString();
               }

               return true;
            }
         }

         return true;
      }

      public void SetHideFactor(float factor)
      {
         // Uniform scale: 0 collapses the list and 1 shows it at full size.
         transform.localScale = new Vector3(factor, factor, factor);
      }
      
      
      /// <summary>
      /// Spawns the icon as a child of this object, initialises it with the stored icon scale and
      /// level scene, and records it in tileObjectives.
      /// </summary>
      private void AddObjectiveIcon(UnityEngine.Object iconPrefab, int amount, int iconColor, GoalType goalType, bool showOnlyIcon, bool enableHightlight)
      {
			GameObject objectiveItem = gameObject.SpawnUIElementAsChild(iconPrefab);
			TileObjectiveLogic tileObjective = objectiveItem.GetComponent<TileObjectiveLogic>();
			tileObjective.enableHighlight = enableHightlight;
			tileObjective.Initialize(goalType, amount, iconColor, showOnlyIcon, iconsScale, levelScene);
			

         if (!tileObjectives.ContainsKey(goalType))
         {
            tileObjectives.Add(goalType, new Dictionary<int, TileObjectiveLogic>());
         }

         // Requires this object to have a parent, whose layer is applied to the whole icon
         // hierarchy.
         objectiveItem.SetLayerRecursively(gameObject.transform.parent.gameObject.layer);

         // Non-colour goals pass -1 and are stored under key 0; a later icon with the same key
         // replaces the earlier entry.
         tileObjectives[goalType][Mathf.Max(0, iconColor)] = tileObjective;
      }
   }
}
