/*
 * Turns the pieces of every lane's draggable train into jokers instead of clearing tiles.
 * Activation is accepted only on a tile under a train piece. Completion is driven by piece
 * transformation callbacks rather than by Update, which does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using Game.Boosters;
using Game.Tiles;

namespace Game.Boosters
{
public class BoosterJoker : Booster
{

	public BoosterJoker(LevelSection levelSection) 
		: base(levelSection)
	{
	}

	public override BoosterType Type
	{
		get { return BoosterType.Joker; }
	}

    int[] clickedPos;
    int pendingLanes;

    public override void Update()
    {
    }

    public override bool TrySingleTouch( Vector3 mousePosition ) {
        clickedPos = levelSection.GetTilePositionAtScreenPos( mousePosition );
        TileGrid tg;
        int tile = -1;
        return CheckForTileTouch(clickedPos, levelSection, out tg, out tile);
    }

    /// <summary>
    /// Refuses a train if any piece already has MatchAnyColor; a null train or a null piece list is
    /// also refused.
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
    /// Turns every non-null piece of every lane's train into a joker; completion is signalled
    /// once the first piece of every lane's train has transformed.
    /// </summary>
    public override void ExecuteBooster()
    {
        ///Play Fmod Event
        App.FMODManager.ParamEventInstance fmodEvent = (App.StaticGameData.FMODManager.GetEvent("event:/HUD/Booster_Joker"));
        // The sound plays only when the manager returns an event for this path.
        if(fmodEvent != null){
            fmodEvent.Start();
        }

		Lane lane;
        LaneController laneController = levelSection.laneController;
        // Reset here so the count reflects only this execution.
        pendingLanes = 0;
        for (int i = 0; i < laneController.TrainLanes.Count; ++i) {
            lane = laneController.trainLanes[i];
            Train train = lane.draggableTrain;
            if (train != null) {
                for (int j = 0; j < train.trainPieces.Count; ++j) {
                    TrainPiece trainPiece = train.trainPieces[j];
                    if (trainPiece == null)
                        continue;

                    // Every non-null piece is transformed and passed to the lane, but only index 0
                    // registers the callback, so pendingLanes counts lanes, not pieces. A lane
                    // whose first piece is null adds nothing to the count.
                    trainPiece.MakeSpecialCharacter( TrainPiece.SpecialCharacterType.Joker );
                    lane.ApplyBooster( train, trainPiece, this );
                    if (j == 0) {
                        ++pendingLanes;
                        trainPiece.OnPieceTransformationComplete = OnTrainTransformationDone;
                    }
                }
            }
        }
    }

    /// <summary>
    /// With two counted lanes, the second callback brings the count to 0 and raises
    /// OnBoosterCompleted.
    /// </summary>
    private void OnTrainTransformationDone() {
        if (--pendingLanes == 0 && OnBoosterCompleted != null) {
            OnBoosterCompleted( this );
        }
    }

    /// <summary>
    /// Accepts a touch only on a map cell that has a background block and whose row-major index (y
    /// * width + x) is in validTiles. With testOnly set it only reports the result; otherwise it
    /// also raises OnBoosterActivationTouch.
    /// </summary>
    protected override bool CheckIfTouchedTileOfTargetType( int[] clickedPos, List<int> validTiles, out TileGrid tg, out int tile, bool testOnly = false ) {
        tg = null;
        tile = -1;

        BgBlock bgBlock = levelSection.backgroundLayer.bgTiles.GetBlockAt( clickedPos[0], clickedPos[1] );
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
