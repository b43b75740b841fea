using System.Collections.Generic;
using Game.Goals;
using Game.UI;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Owns the goals of a match: one list of section goals per level section, built from that
    /// section's prefs, and the level's secret mission goal, built from the game prefs. Clears are
    /// passed on to the goals; the secret mission state follows the level progress and the
    /// secret goal.
    /// </summary>
    public class GoalController : MatchLogicComponent
    {
        /// <summary>
        /// Locked: the level was never won, so the mission is still hidden. Unlocked: the level was
        /// won before. The Tentative states hold only for this play: the mission is unlocked or
        /// the key obtained, but that is kept only if the level is won.
        /// </summary>
        public enum SecretMissionState
        {
            Disabled,
            Locked,
            UnlockedTentative,
            Unlocked,
            KeyObtainedTentative,
            KeyObtained
        }

        public Dictionary<LevelSection, List<Goal>> sectionGoals = new Dictionary<LevelSection, List<Goal>>();

        private Goal secretMissionGoal;
        private SecretMissionState secretMissionState;

        public GoalController(MatchLogic matchLogic) : base(matchLogic)
        {
            GamePrefs gamePrefs = matchLogic.gamePrefs;
            secretMissionState = GetInitialSecretMissionState(gamePrefs, matchLogic.globalLevelIdx);

            if (secretMissionState != SecretMissionState.Disabled)
            {
                secretMissionGoal = CreateSecretMissionGoal(gamePrefs.secretMissionGoal);
                if (secretMissionGoal != null)
                {
                    secretMissionGoal.Initialize();
                }
                else
                {
                    secretMissionState = SecretMissionState.Disabled;
                }
            }
        }

        public SecretMissionState CurrentSecretMissionState
        {
            get { return secretMissionState; }
        }

        public override void Update()
        {
            LevelSection currentSection = matchLogic.sectionController != null ? matchLogic.sectionController.currentSection : null;
            if (currentSection != null && sectionGoals.ContainsKey(currentSection))
            {
                foreach (Goal goal in sectionGoals[currentSection])
                {
                    goal.Update();
                }
            }

            if (secretMissionGoal != null)
            {
                secretMissionGoal.Update();
            }
        }

        /// <summary>
        /// Builds the goals the section prefs switch on and initializes them. Every section of the
        /// level gets a list first, so lookups of sections not yet phased in find an empty one.
        /// Returns false when the section has no goal.
        /// </summary>
        public bool SetUpSectionGoals(LevelSection levelSection)
        {
            if (matchLogic.sectionController != null && matchLogic.sectionController.levelSections != null)
            {
                foreach (LevelSection section in matchLogic.sectionController.levelSections)
                {
                    if (!sectionGoals.ContainsKey(section))
                    {
                        sectionGoals[section] = new List<Goal>();
                    }
                }
            }

            SectionPrefs prefs = levelSection.sectionPrefs;
            List<Goal> goals = new List<Goal>();

            if (prefs.clearFixedNumberOfTiles)
            {
                goals.Add(new ClearFixedNumberOfTilesGoal(this, levelSection));
            }
            if (prefs.scoreFixedNumberOfPoints)
            {
                goals.Add(new ScoreFixedNumberOfPointsGoal(this, levelSection));
            }
            if (prefs.clearFixedNumberOfHiders)
            {
                goals.Add(new SectionCountGoal(GoalType.ClearHiders, this, levelSection, prefs.clearFixedHiderAmount));
            }
            if (prefs.breakFixedNumberOfCages)
            {
                goals.Add(new SectionCountGoal(GoalType.BreakCages, this, levelSection, prefs.breakFixedCageAmount));
            }
            if (prefs.clearFixedNumberOfMold)
            {
                goals.Add(new SectionCountGoal(GoalType.ClearMold, this, levelSection, MoldTileController.GetMoldCount(levelSection.sectionTileGrid)));
            }
            if (prefs.bringDownFixedNumberOfFT)
            {
                goals.Add(new SectionCountGoal(GoalType.BringDownFallingTiles, this, levelSection, prefs.bringDownFixedFTAmount));
            }
            if (prefs.findTreasure)
            {
                goals.Add(new FindTreasureTilesGoal(this, levelSection));
            }
            if (prefs.debugPressF12ToWin)
            {
                goals.Add(new DebugF12Goal(this, levelSection));
            }

            // Stored before Initialize, because goals seed the HUD, which reads the section goals.
            sectionGoals[levelSection] = goals;
            foreach (Goal goal in goals)
            {
                goal.Initialize();
            }

            return goals.Count > 0;
        }

        /// <summary>
        /// Passes a clear to the goals of the section and to the secret mission goal. A goalType
        /// of -1 reaches every goal; any other value only the goals of that GoalType.
        /// </summary>
        public void OnClearTiles(LevelSection levelSection, ClearResult clearResult, int goalType)
        {
            List<Goal> goals;
            if (levelSection != null && sectionGoals.TryGetValue(levelSection, out goals))
            {
                foreach (Goal goal in goals.ToArray())
                {
                    if (goalType < 0 || (int)goal.goalType == goalType)
                    {
                        goal.OnClearTiles(clearResult);
                    }
                }
            }

            if (secretMissionGoal != null && (goalType < 0 || (int)secretMissionGoal.goalType == goalType))
            {
                secretMissionGoal.OnClearTiles(clearResult);
            }
        }

        /// <summary>
        /// The amounts still needed by the section's first goal of the given type, or an empty
        /// list when it has none.
        /// </summary>
        public List<int> GetGoalAmountsForGoalType(LevelSection levelSection, GoalType goalType)
        {
            List<Goal> goals;
            if (sectionGoals.TryGetValue(levelSection, out goals))
            {
                foreach (Goal goal in goals)
                {
                    if (goal.goalType == goalType)
                    {
                        return goal.goalAmounts;
                    }
                }
            }
            return new List<int>();
        }

        /// <summary>
        /// A met secret mission gives the key for this play, whether the mission was locked or
        /// unlocked; a key already obtained stays.
        /// </summary>
        public void UpdateSecretMissionState()
        {
            if (secretMissionGoal == null || !secretMissionGoal.Achieved)
            {
                return;
            }

            if (secretMissionState == SecretMissionState.Locked ||
                secretMissionState == SecretMissionState.UnlockedTentative ||
                secretMissionState == SecretMissionState.Unlocked)
            {
                secretMissionState = SecretMissionState.KeyObtainedTentative;
            }
        }

        /// <summary>
        /// Three stars reveal a locked mission for the rest of this play.
        /// </summary>
        public void OnGet3Stars()
        {
            if (secretMissionState == SecretMissionState.Locked)
            {
                secretMissionState = SecretMissionState.UnlockedTentative;

                HudLogic hudLogic = matchLogic.HudCanvasLogic;
                if (hudLogic != null)
                {
                    hudLogic.UpdateSecretMissionWidget();
                }
            }
        }

        /// <summary>
        /// Winning unlocks a locked mission, and the goals checked at the game end may have given
        /// the key (OnSecretMissionClear ignores them once the game is won).
        /// </summary>
        public void OnLevelWon()
        {
            if (secretMissionState == SecretMissionState.Locked)
            {
                secretMissionState = SecretMissionState.UnlockedTentative;
            }

            UpdateSecretMissionState();
        }

        public void DEBUGForceSecretMissionCompletion()
        {
            if (secretMissionGoal != null)
            {
                secretMissionGoal.Achieved = true;
                UpdateSecretMissionState();
            }
        }

        /// <summary>
        /// No mission, or a level before the key tutorial: Disabled. A negative level index is a
        /// test play from the level designer, where the mission is open. Otherwise the saved
        /// progress decides, as on the booster select screen.
        /// </summary>
        private static SecretMissionState GetInitialSecretMissionState(GamePrefs gamePrefs, int globalLevelIdx)
        {
            if (gamePrefs == null || gamePrefs.secretMissionGoal == GlobalPerLevelPrefs.SecretMissionGoal.Disabled)
            {
                return SecretMissionState.Disabled;
            }
            if (globalLevelIdx < 0)
            {
                return SecretMissionState.Unlocked;
            }
            if (globalLevelIdx < App.StaticGameData.levelIdxWithKeyTutorial)
            {
                return SecretMissionState.Disabled;
            }

            LevelProgressData levelProgress = App.StaticGameData.GetLevelProgressData(globalLevelIdx);
            if (levelProgress != null && levelProgress.key)
            {
                return SecretMissionState.KeyObtained;
            }
            if (levelProgress != null && levelProgress.score > 0)
            {
                return SecretMissionState.Unlocked;
            }
            return SecretMissionState.Locked;
        }

        private Goal CreateSecretMissionGoal(GlobalPerLevelPrefs.SecretMissionGoal missionGoal)
        {
            switch (missionGoal)
            {
                case GlobalPerLevelPrefs.SecretMissionGoal.DebugF12:
                    return new DebugF12Goal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.ClearFixedNumberOfTiles:
                    return new ClearFixedNumberOfTilesGoal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.CompleteLevelWithNMovesLeft:
                    return new CompleteLvlWithNMovesLeftGoal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.MakeFixedNumberOfFullTrainMatches:
                    return new MakeNFullTrainMatchesGoal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.MakeFixedNumberOfFullTrainMatchesInRow:
                    return new MakeNFullTrainMatchesInRowGoal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.UseFixedNumberOfModifiers:
                    return new UseNModifiersGoal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.CompleteLevelWithinNSeconds:
                    return new CompleteLvlInNSecondsGoal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.ClearAllTilesOfType:
                    return new ClearAllTilesOfTypeGoal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.ActivateFixedNumberOfCleanersInOneMove:
                    return new ActivateNItemsInOneMoveGoal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.CleanNTilesOnAveragePerMove:
                    return new CleanNTilesPerMoveOnAverageGoal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.CompleteLevelWithNCleanersLeft:
                    return new CompleteLvlWithNCleanersLeftGoal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.UseFixedNumberOfCleaners:
                    return new UseNCleanersGoal(this, null);
                case GlobalPerLevelPrefs.SecretMissionGoal.CleanOrAvoidSpecificColorTiles:
                    return new CleanOrAvoidTileColorsGoal(this, null);
            }
            return null;
        }

        /// <summary>
        /// Section goal with one amount counted down by the clears of its type: hiders, cages,
        /// falling tiles brought down. Mold is counted on the grid instead, since mold also grows.
        /// </summary>
        private class SectionCountGoal : Goal
        {
            private readonly int startAmount;

            public SectionCountGoal(GoalType goalType, GoalController goalController, LevelSection levelSection, int amount)
                : base(goalType, goalController, levelSection)
            {
                startAmount = amount;
                goalAmounts = new List<int> { amount };
            }

            public override void Initialize()
            {
                goalAmounts = new List<int> { startAmount };
                goalController.matchLogic.HudCanvasLogic.InitGoalAmounts(goalType, goalAmounts);
            }

            public override void OnClearTiles(ClearResult clearedTally)
            {
                if (goalType != GoalType.ClearMold)
                {
                    HandleClearGoal(goalType, clearedTally);
                    return;
                }

                if (!Achieved)
                {
                    goalAmounts[0] = MoldTileController.GetMoldCount(levelSection.sectionTileGrid);
                    goalController.matchLogic.HudCanvasLogic.SetGoalAmount(goalType, 0, goalAmounts[0]);
                    if (goalAmounts[0] == 0)
                    {
                        Achieved = true;
                        App.StaticGameData.FMODManager.TriggerEvent("event:/HUD/Goal_Cleared", true);
                    }
                }
            }
        }
    }
}
