/*
 * Turns the front piece of each lane's draggable train into a super character. Activation needs a
 * touch on a tile under a train piece. Completion is reported through piece transformation
 * callbacks, while Update does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Game.Boosters;
using Game.Tiles;

namespace Game.Boosters
{
public class BoosterSuper : Booster 
{

	public BoosterSuper(LevelSection levelSection) 
		: base(levelSection)
	{
	}
		
	public override BoosterType Type {
		get { return BoosterType.Super; }
	}

	int[] clickedPos;
	int pendingLanes;

	public override void Update() {
	}

    public override bool TrySingleTouch( Vector3 mousePosition ) {
        clickedPos = levelSection.GetTilePositionAtScreenPos( mousePosition );
        TileGrid tg;
        int tile = -1;
        bool found = CheckForTileTouch( clickedPos, levelSection, out tg, out tile );

        return found;
    }

    /// <summary>
    /// A train is unusable if any piece already carries MatchAnyColor, or if the train or its piece
    /// list is missing.
    /// </summary>
    public override bool CanDropOnTrain( Train train ) {
		if(train == null || train.trainPieces == null)
			return false;
        foreach (TrainPiece p in train.trainPieces) {
            if (p.HasSpecialProperty( TrainPiece.SpecialProperties.MatchAnyColor )) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Starts the sound if the manager returns an event, then transforms each lane's first piece
    /// and hands it to the lane with this booster. pendingLanes is reset first so it counts only
    /// this execution.
    /// </summary>
    public override void ExecuteBooster() {
        ///Play Fmod Event
        App.FMODManager.ParamEventInstance fmodEvent = (App.StaticGameData.FMODManager.GetEvent("event:/HUD/Booster_Super_Cleaner"));
        if(fmodEvent != null){
            fmodEvent.Start();
        }

		Lane lane;

		LaneController laneController = levelSection.laneController;
        pendingLanes = 0;
        for (int i = 0; i < laneController.TrainLanes.Count; ++i) {
            lane = laneController.trainLanes[i];
            Train train = lane.draggableTrain;
            if (train != null) {
                // Only index 0 is changed; the rest of the train keeps its state.
                TrainPiece trainPiece = train.trainPieces[0];
                if (trainPiece != null) {
                    trainPiece.MakeSpecialCharacter( TrainPiece.SpecialCharacterType.SuperMinion );
                    lane.ApplyBooster( train, trainPiece, this );
                    // Each lane's front piece reports its transformation; completion fires once
                    // the last lane is done.
                    ++pendingLanes;
                    trainPiece.OnPieceTransformationComplete = OnTrainTransformationDone;
                }
            }
        }
    }

    /// <summary>
    /// The call that brings the count to 0 raises OnBoosterCompleted exactly once.
    /// </summary>
    private void OnTrainTransformationDone() {
        if (--pendingLanes == 0 && OnBoosterCompleted != null) {
            OnBoosterCompleted( this );
        }
    }

    /// <summary>
    /// Accepts only a background-block cell whose index clickedPos[1] * width + clickedPos[0] is in
    /// validTiles; for example, width 9 and cell (2, 3) must match entry 29. tg and tile are always
    /// returned empty.
    /// </summary>
    protected override bool CheckIfTouchedTileOfTargetType( int[] clickedPos, List<int> validTiles, out TileGrid tg, out int tile, bool testOnly = false ) {
        tg = null;
        tile = -1; 
		
        BgBlock bgBlock = levelSection.backgroundLayer.bgTiles.GetBlockAt(clickedPos[0], clickedPos[1]);

        if (bgBlock != null) {
            int tileIndex = clickedPos[1] * levelSection.backgroundLayer.width + clickedPos[0];
            if (validTiles.Contains( tileIndex )) {
                if (!testOnly && OnBoosterActivationTouch != null) {
                    OnBoosterActivationTouch( this );
                }
                return true;
            }
        }
        return false;
    }
}
}
