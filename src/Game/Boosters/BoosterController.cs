/*
 * Runs the booster lifecycle during a match and hosts static helpers for inventory, unlock
 * thresholds and item mapping. SetCurrentBooster builds a booster and hooks its events. When that
 * booster reports an activation touch, the controller checks the train and the lock, consumes one
 * from inventory (skipped in a tutorial), executes it, and locks further boosters until its
 * completion event. ExecuteCurrentBooster must be called each frame to drive the booster and drop
 * it once IsDone. AddBooster fills the HUD slots in call order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using Game.Boosters;
using App;
using Game.Rewards;
using Game.Tutorial;

namespace Game.Boosters {
	public class BoosterController : MatchLogicComponent {
        /// <summary>
        /// This is the fixed number of HUD slots, and also the length that
        /// CheckBoosterLimitInconsistencies forces limit lists to.
        /// </summary>
        public readonly static int BoosterSlotCount = 3;

        public bool isBusy = false;

        /// <summary>
        /// Maps a slot index to a booster type, where None marks a free slot. typeToSlot is the
        /// reverse map and is filled only by AddBooster.
        /// </summary>
        public Booster.BoosterType[] slotTypes = new Booster.BoosterType[BoosterSlotCount];
        Dictionary<Booster.BoosterType, int> typeToSlot = new Dictionary<Booster.BoosterType, int>( BoosterSlotCount );

        Booster currentBooster = null;
        public Booster CurrentBooster {
            get { return currentBooster; }
        }

        public UnityAction OnBoosterActivated;
        public UnityAction<int> OnBoosterApplied;       // Invoked right after the activation
        public UnityAction<Booster> OnBoosterCompleted; // Invoked after all of the booster's internal systems are done (eg. FX, board, minions...)
        public UnityAction<int> OnBoosterBlocked;

        /// <summary>
        /// Set when a booster starts executing and cleared in OnBoosterFinished. While it is set,
        /// TryUseCurrentBooster refuses any new booster.
        /// </summary>
        bool lockAllBoosters = false;

        public BoosterController (MatchLogic matchLogic) : base( matchLogic ) {
            for (int i = 0; i < BoosterSlotCount; i++) {
                slotTypes[i] = Booster.BoosterType.None;
            }
        }

        /// <summary>
        /// Succeeds when the player holds at least one of this type or a tutorial is running.
        /// Outside a tutorial it records the use, removes one from inventory and refreshes the HUD
        /// slot with the new count. The type must already have a slot from AddBooster, because the
        /// typeToSlot indexer throws KeyNotFoundException otherwise. On failure the current booster
        /// is cleared.
        /// </summary>
        public bool TryUseBooster( Booster.BoosterType type ) {
            PlayerProgressData progData = StaticGameData.CurrentProgressData;
            Dictionary<Booster.BoosterType, int> boosters = progData.boosterInventory;
            bool tutorialBoost = false;
            if (matchLogic.tutorialController != null) {
                tutorialBoost = matchLogic.tutorialController.TutorialInProgress();
            }
            if ((boosters.ContainsKey( type ) && boosters[type] > 0) || tutorialBoost) {
                if (!tutorialBoost) {
                    matchLogic.levelStatsController.OnBoosterUsed( type );
                    progData.RemoveBooster( type );
                    int boosterSlot = typeToSlot[type];
                    matchLogic.HudCanvasLogic.UpdateBoosterSlotAmount( boosterSlot, boosters[type] );
                }

                matchLogic.boosterController.isBusy = true;
                if (OnBoosterApplied != null) {
                    OnBoosterApplied( (int)type );
                }
                return true;
            } else {
                SetCurrentBooster( Booster.BoosterType.None );
                return false;
            }
        }

        /// <summary>
        /// Assigns the type to the lowest-index free slot and records that slot for lookup; if
        /// every slot is taken, nothing changes. Adding the same type twice uses two slots, and
        /// typeToSlot keeps the later one.
        /// </summary>
        public void AddBooster( Booster.BoosterType type, int amount ) {
            // Put in the next free slot
            for (int i = 0; i < slotTypes.Length; i++) {
                if (slotTypes[i] == Booster.BoosterType.None) {
                    slotTypes[i] = type;
                    typeToSlot[type] = i;
                    break;
                }
            }
        }

		/// <summary>
		/// Replaces the current booster with a new instance for the type, built on the current
		/// section, or clears it for None and unknown types. The subscriptions below route the
		/// activation touch to OnBoosterActivationRequest and completion to OnBoosterFinished.
		/// </summary>
		public void SetCurrentBooster(Booster.BoosterType boosterType){
            LevelSection levelSection = matchLogic.sectionController.currentSection;

            switch (boosterType) {
                case Booster.BoosterType.None:
				currentBooster = null;
				break;
            case Booster.BoosterType.Bomb:
                currentBooster = new BoosterBomb( levelSection );
                break;
            case Booster.BoosterType.Slide:
                currentBooster = new BoosterSlide( levelSection );
                break;
            case Booster.BoosterType.Cross:
                currentBooster = new BoosterCross( levelSection );
                break;
            case Booster.BoosterType.FloodFill:
                currentBooster = new BoosterFloodFill( levelSection );
                break;
            case Booster.BoosterType.TrainChanger:
                currentBooster = new BoosterTrainChange( levelSection );
                break;
            case Booster.BoosterType.ColorClear:
			    currentBooster = new BoosterColorClear( levelSection );
				break;
			case Booster.BoosterType.Super:
				currentBooster = new BoosterSuper(levelSection);
				break;
			case Booster.BoosterType.Joker:
				currentBooster = new BoosterJoker(levelSection);
				break;
			default:
                currentBooster = null;
                Debug.LogError( "Unknown booster type" );
                break;
            }

			if (currentBooster != null) {
                currentBooster.OnBoosterActivationTouch += OnBoosterActivationRequest;
                currentBooster.OnBoosterCompleted += OnBoosterFinished;
            }
		}

        /// <summary>
        /// Per-frame tick that advances the current booster through its Update and releases the
        /// reference as soon as it reports IsDone.
        /// </summary>
        public void ExecuteCurrentBooster() {
			if(currentBooster != null){
                currentBooster.Update();
                if (currentBooster.IsDone) {
                    currentBooster = null;
                }
            }
        }

        /// <summary>
        /// The drop is checked only against the first train lane's draggable train. Inventory is
        /// consumed through TryUseBooster only when there is a booster, its type is not None, it
        /// accepts that train and no other booster is running. Otherwise OnBoosterBlocked is raised
        /// with the booster's slot index.
        /// </summary>
        public bool TryUseCurrentBooster() {
            Lane trainLane = matchLogic.sectionController.currentSection.laneController.TrainLanes[0];
            if (currentBooster != null && currentBooster.Type != Booster.BoosterType.None
                && currentBooster.CanDropOnTrain( trainLane.draggableTrain ) && !lockAllBoosters) {                
                return TryUseBooster( currentBooster.Type );
            } else {
                OnBoosterBlocked( typeToSlot[currentBooster.Type] );
            }
            return false;
        }

        /// <summary>
        /// This is an inventory-only check: unlike TryUseBooster, it ignores tutorials and consumes
        /// nothing.
        /// </summary>
        public bool CanActivate( Booster.BoosterType type ) {
            PlayerProgressData progData = StaticGameData.CurrentProgressData;
            Dictionary<Booster.BoosterType, int> boosters = progData.boosterInventory;
            return (boosters.ContainsKey( type ) && boosters[type] > 0);
        }

        /// <summary>
        /// The booster executes only after TryUseCurrentBooster succeeds. lockAllBoosters is then
        /// set so that no other booster can start until the completion event arrives.
        /// </summary>
        private void OnBoosterActivationRequest( Booster booster ) {
            if (TryUseCurrentBooster()) {
                booster.ExecuteBooster();
                lockAllBoosters = true;
                if (OnBoosterActivated != null) {
                    OnBoosterActivated();
                }
            }
        }

        /// <summary>
        /// Forwards to OnBoosterCompleted listeners first, then clears the lock that
        /// OnBoosterActivationRequest set.
        /// </summary>
        private void OnBoosterFinished( Booster booster ) {
            if (OnBoosterCompleted != null) {
                OnBoosterCompleted( booster );
            }
            lockAllBoosters = false;
        }

        /// <summary>
        /// Returns a fixed range starting at 7: during a tutorial end equals start, otherwise end
        /// is start + 1.
        /// </summary>
        public void GetValidBoosterTargetRange( out int start, out int end ) {
            if (matchLogic.tutorialController != null && matchLogic.tutorialController.TutorialInProgress()) {
                start = 7;
                end = start;
            } else {
                start = 7;
                end = start + 1;
            }
        }

        /// <summary>
        /// Collects the map index under each piece of every lane's draggable train as y *
        /// backgroundLayer.width + x. For example, width 9 and a piece at (2, 3) give 3 * 9 + 2 =
        /// 29. The train boosters' CheckIfTouchedTileOfTargetType overrides compute touched indices
        /// with the same formula.
        /// </summary>
        public List<int> FindValidBoosterDropTiles( LevelSection levelSection ) {
            List<int> validTiles = new List<int>();

            foreach (var lane in levelSection.laneController.TrainLanes) {
                for (int i = 0; i < lane.draggableTrain.trainPieces.Count; ++i) {
                    // At a BoosterHandActivation tutorial node, only the piece whose position in
                    // the train equals the node's boosterTargetMinnionID is offered.
                    if (matchLogic.tutorialController != null && matchLogic.tutorialController.TutorialInProgress()) {
                        Game.Tutorial.TutorialNode node = matchLogic.tutorialController.GetActiveSequence().GetActiveNode();
                        if (node.tutorialNodeType == TutorialNodeType.BoosterHandActivation && i != node.boosterTargetMinnionID) {
                            continue;
                        }
                    }

                    TrainPiece trainPiece = lane.draggableTrain.trainPieces[i];
                    int validTileIndex = trainPiece.y * levelSection.backgroundLayer.width + trainPiece.x;
                    validTiles.Add( validTileIndex );
                }
            }
            return validTiles;
        }

        /// <summary>
        /// Replaces both dictionaries so that each configured slot type starts with a count of 0
        /// and locked. Dictionary.Add throws ArgumentException if the config lists a type twice.
        /// </summary>
        public static void ResetBoosterInventory( PlayerProgressData progressData ) {
            BoosterConfig boosterConfig = StaticGameData.BoosterCfg;
            progressData.boosterInventory = new Dictionary<Booster.BoosterType, int>();
            progressData.unlockedBoosters = new Dictionary<Booster.BoosterType, bool>();
            for (int i = 0; i < boosterConfig.slots.Count; ++i) {
                progressData.boosterInventory.Add( boosterConfig.slots[i], 0 );
                progressData.unlockedBoosters.Add( boosterConfig.slots[i], false );
            }
        }

        public static Booster.BoosterType GetBoosterTypeForSlot( int slot ) {
            BoosterConfig boosterConfig = StaticGameData.BoosterCfg;
            // Out-of-range slots are clamped: with 3 configured slots, 5 maps to slot 2 and -1
            // maps to slot 0.
            slot = Mathf.Clamp( slot, 0, boosterConfig.slots.Count - 1 );
            return boosterConfig.slots[slot];
        }

        /// <summary>
        /// The lookup table is rebuilt on every call. An unknown ID sets found to false and still
        /// returns TrainChanger, so callers must check found.
        /// </summary>
        public static Booster.BoosterType CleanerItemIDToBoosterType( string cleanerItemID, out bool found ) {
            Dictionary<string, Booster.BoosterType> cleanerIDToBooster = new Dictionary<string, Booster.BoosterType>();
            cleanerIDToBooster.Add( "JokerCleaner", Booster.BoosterType.Joker );
            cleanerIDToBooster.Add( "SuperCleaner", Booster.BoosterType.Super );
            cleanerIDToBooster.Add( "SwapperCleaner", Booster.BoosterType.TrainChanger );

            if (cleanerIDToBooster.ContainsKey( cleanerItemID )) {
                found = true;
                return cleanerIDToBooster[cleanerItemID];
            }
            found = false;
            return Booster.BoosterType.TrainChanger;
        }

        /// <summary>
        /// Returns the levelProgressLock of the first progressLocks entry for the type, or 0 when
        /// the type has no entry.
        /// </summary>
        public static int GetBoosterProgressLock( Booster.BoosterType boosterType ) {
            int boosterLvlLockThreshold = 0;
            BoosterConfig boosterConfig = StaticGameData.BoosterCfg;
            for (int i = 0; i < boosterConfig.progressLocks.Count; ++i) {
                BoosterConfig.BoosterLvlLockPair boosterLvlLockPair = boosterConfig.progressLocks[i];
                if (boosterLvlLockPair.boosterType == boosterType) {
                    boosterLvlLockThreshold = boosterLvlLockPair.levelProgressLock;
                    break;
                }
            }
            return boosterLvlLockThreshold;
        }

        /// <summary>
        /// The booster is locked while the highest global level progress index plus one is below
        /// the threshold. For example, index 4 gives 5, so a threshold of 6 is locked and a
        /// threshold of 5 is not. progressLockIdx always receives the threshold.
        /// </summary>
        public static bool IsBoosterLevelProgressLocked( Booster.BoosterType boosterType, out int progressLockIdx ) {
            int highestIdx = StaticGameData.GetHighestGlobalLevelProgressIdx() + 1;
            int boosterLvlLockThreshold = GetBoosterProgressLock( boosterType );
            progressLockIdx = boosterLvlLockThreshold;
            if (highestIdx < boosterLvlLockThreshold) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Forces the list to exactly BoosterSlotCount entries by padding with 1 or cutting from
        /// the end. For example, [2] becomes [2, 1, 1], and [1, 2, 3, 4, 5] loses its last two
        /// entries.
        /// </summary>
        public static void CheckBoosterLimitInconsistencies( ref List<int> boosterLimits ) {
            while (boosterLimits.Count < BoosterSlotCount) {
                boosterLimits.Add( 1 );
            }

            if (boosterLimits.Count > BoosterSlotCount) {
                int surplus = boosterLimits.Count - BoosterSlotCount;
                boosterLimits.RemoveRange( boosterLimits.Count - surplus, surplus );
            }
        }

        /// <summary>
        /// Returns the minimum over all progressLocks entries; an empty list returns int.MaxValue.
        /// </summary>
        public static int GetLowestBoosterProgressLock() {
            BoosterConfig boosterConfig = StaticGameData.BoosterCfg;
            int lowestVal = int.MaxValue;
            for (int i = 0; i < boosterConfig.progressLocks.Count; ++i) {
                int progLock = boosterConfig.progressLocks[i].levelProgressLock;
                if (progLock < lowestVal) {
                    lowestVal = progLock;
                }
            }
            return lowestVal;
        }

        /// <summary>
        /// Matches the item type by position in parallel arrays and returns the singular or plural
        /// title at that position. Item types not in the table return string.Empty.
        /// </summary>
        public static string GetBoosterTitleForBoosterItem( ADItemCatalog.ADItemType itemType, bool plural ) {
            Debug.Log( "GetBoosterTitleForBoosterItem()" );
            string title = string.Empty;

            ADItemCatalog.ADItemType[] boosterItemCatalog = { ADItemCatalog.ADItemType.BoosterSwapper, ADItemCatalog.ADItemType.BoosterJoker, ADItemCatalog.ADItemType.BoosterSuper };
            string[] boosterTitleCatalog =       { "CleanerSwapper",       "CleanerJoker",       "CleanerSuper" };
            string[] boosterPluralTitleCatalog = { "CleanerSwapperPlural", "CleanerJokerPlural", "CleanerSuperPlural" };

            for (int i = 0; i < boosterItemCatalog.Length; ++i) {
                if (itemType == boosterItemCatalog[i]) {
                    title = plural ? boosterPluralTitleCatalog[i] : boosterTitleCatalog[i];
                    break;
                }
            }

            return title;
        }

        /// <summary>
        /// Maps by position in parallel arrays; any item type not listed falls back to the first
        /// entry, TrainChanger.
        /// </summary>
        public static Booster.BoosterType ADItemTypeToBoosterType( ADItemCatalog.ADItemType itemType ) {
            ADItemCatalog.ADItemType[] itemCatalog = { ADItemCatalog.ADItemType.BoosterSwapper, ADItemCatalog.ADItemType.BoosterJoker, ADItemCatalog.ADItemType.BoosterSuper };
            Booster.BoosterType[] typeCatalog = { Booster.BoosterType.TrainChanger, Booster.BoosterType.Joker, Booster.BoosterType.Super };
            for (int i = 0; i < itemCatalog.Length; ++i) {
                if (itemType == itemCatalog[i]) {
                    return typeCatalog[i];
                }
            }
            return typeCatalog[0];
        }
    }
}
