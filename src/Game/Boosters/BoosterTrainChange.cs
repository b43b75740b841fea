/*
 * Rerolls every piece of every lane's draggable train with a slot-machine animation. Each train
 * begins a refill and supplies a sequence with one entry per piece. Each piece spins after a
 * staggered delay and then calls back. The last piece of each train ends that train's refill, and
 * the booster finishes once every counted train has reported.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Game.Tiles;

namespace Game.Boosters
{
	public class BoosterTrainChange : Booster
	{

		public BoosterTrainChange(LevelSection levelSection) 
			: base(levelSection)
		{
		}

		public override BoosterType Type
		{
			get { return BoosterType.TrainChanger; }
		}

		int[] clickedPos;


		public override void Update()
		{
		}

        /// <summary>
        /// Refuses null trains, null piece lists, and trains where any piece already has
        /// MatchAnyColor.
        /// </summary>
        public override bool CanDropOnTrain( Train train ) {
            if (train == null || train.trainPieces == null)
                return false;
            foreach (TrainPiece p in train.trainPieces) {
                if (p.HasSpecialProperty( TrainPiece.SpecialProperties.MatchAnyColor )) {
                    return false;
                }
            }
            return true;
        }

        public override bool TrySingleTouch( Vector3 mousePosition ) {
			clickedPos = levelSection.GetTilePositionAtScreenPos(mousePosition);
            TileGrid tg;
            int tile = -1;
            bool found = CheckForTileTouch( clickedPos, levelSection, out tg, out tile );

            return found;
        }

		public override void ExecuteBooster()
		{
            ///Play Fmod Event
            App.FMODManager.ParamEventInstance fmodEvent = (App.StaticGameData.FMODManager.GetEvent("event:/HUD/Booster_Slot_Machine"));
            if (fmodEvent != null) {
                fmodEvent.Start();
            }

			Lane lane;

			LaneController laneController = levelSection.laneController;
            // This local is captured by the callbacks, so it lives on after ExecuteBooster
            // returns. It is incremented once for each train whose last piece is non-null.
            int pendingTrains = 0;
            for (int i = 0; i < laneController.TrainLanes.Count; ++i) {
                lane = laneController.trainLanes[i];
                Train train = lane.draggableTrain;
                if (train != null) {
                    train.OnTrainRefillBegin( levelSection.sectionTileGrid, train.trainPieces.Count, false, lane.prevTrainColors );
                    List<int> refillSequence = train.GetCurrentRefillSequence();
                    for (int j = 0; j < train.trainPieces.Count; ++j) {
                        TrainPiece trainPiece = train.trainPieces[j];
                        // These flags, trainPiece and train are declared inside the loop bodies,
                        // so each callback captures its own iteration's values.
                        bool lastInTrain = (j == train.trainPieces.Count - 1);
                        bool firstInTrain = (j == 0);
                        MatchLogic matchLogic = levelSection.sectionController.matchLogic;
                        if (trainPiece != null) {
                            if (lastInTrain) ++pendingTrains;
                            // Spin time is 2.0 plus a random amount between sqrt(j * 0.5) and j *
                            // 0.5, and the start delay is j * 0.1; for j = 4 that gives 3.41 to
                            // 4.0 and 0.4. refillSequence[j] gives piece j its entry.
                            trainPiece.characterLogic.InitiateSlotMachine( refillSequence[j], trainPiece,
                            () => {
                                if(firstInTrain && fmodEvent != null){
                                    fmodEvent.TriggerCue();
                                }
                                if (lastInTrain) {
                                    // Every train's refill ends when its last piece reports, but
                                    // only the report that brings the count to 0 finishes the
                                    // booster.
                                    if (--pendingTrains == 0) OnBoosterFinished();
                                    train.OnTrainRefillEnd();
                                }
                                // Runs for every piece, after the first and last piece handling.
                                levelSection.laneController.ApplyBoosterToAllLanes( train, trainPiece, this );
                            },
                                2.0f + UnityEngine.Random.Range( Mathf.Sqrt( j * 0.5f ), j * 0.5f ),
                                j * 0.1f
                            );
                        }
                    }
                }
            }            
		}


        /// <summary>
        /// Accepts only a background-block cell whose row-major index is in validTiles, and raises
        /// OnBoosterActivationTouch unless testOnly is set. tg and tile are left empty.
        /// </summary>
        protected override bool CheckIfTouchedTileOfTargetType( int[] clickedPos, List<int> validTiles, out TileGrid tg, out int tile, bool testOnly = false ) {
            tg = null;
            tile = -1;

            BgBlock bgBlock = levelSection.backgroundLayer.bgTiles.GetBlockAt( clickedPos[0], clickedPos[1] );
            if (bgBlock != null) {
                int tileIndex = clickedPos[1] * levelSection.backgroundLayer.width + clickedPos[0];
                if (validTiles.Contains( tileIndex )) {
                    if(!testOnly && OnBoosterActivationTouch != null){
                        OnBoosterActivationTouch(this);
                    }
                    return true;
                }
            }
            return false;
        }

    }
}
