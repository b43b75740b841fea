/*
 * Keeps the train lanes of one level section and the one train the player has taken out of a lane.
 * GenerateTrains builds a lane at each lane start block. After that, Update runs once per frame:
 * it starts a respawn routine when none is running, no lane is locked and some lane lacks a
 * draggable train. It steps that routine by hand instead of as a Unity coroutine, then updates
 * every lane. ActivateCurrentLaneTrain moves the dragged lane's train into activeTrain, and
 * ResetLanes tears the lanes down.
 */
using UnityEngine;
using Game;
using System.Collections.Generic;
using Game.Tiles;

namespace Game
{

  public class LaneController
  {
    /// <summary>
    /// Respawn routine that Update steps; null means none is running, and setting it to null drops
    /// a routine without finishing it.
    /// </summary>
    private System.Collections.IEnumerator laneAnimation = null;
    /// <summary>
    /// Train taken out of a lane by ActivateCurrentLaneTrain; while it is set, RespawnUsedLanes
    /// rewinds no lane.
    /// </summary>
    private Train activeTrain = null;
    private LevelSection levelSection;
    /// <summary>
    /// Start indicator effects spawned by GenerateTrains; CleanUp hides them but keeps them in the
    /// list, and ResetLanes leaves them alone.
    /// </summary>
    private List<GameObject> laneStartFX;

    // don't touch this, treat as read only.
    public List<Lane> trainLanes = new List<Lane>();

    /// <summary>
    /// The section gives access to the touch controller, the match logic prefs and the background
    /// layer width that the other methods use.
    /// </summary>
    public LaneController(LevelSection levelSection)
    {
      this.levelSection = levelSection;
      this.laneStartFX = new List<GameObject>();
    }

    public Train ActiveTrain { get { return this.activeTrain; } }
    public List<Lane> TrainLanes { get { return this.trainLanes; } }

    /// <summary>
    /// Lets each lane clean up before the list is emptied, so the next GenerateTrains starts with
    /// no lanes.
    /// </summary>
    public void ResetLanes()
    {
      this.ResetActiveTrain();
      this.laneAnimation = null;  // Cancel all lane animations.

      foreach (Lane trainLane in this.trainLanes)
      {
        trainLane.CleanUp();
      }
      this.trainLanes.Clear();
    }

    /// <summary>
    /// Calls Clear on the active train before forgetting it; does nothing when no train is active.
    /// </summary>
    public void ResetActiveTrain()
    {
      if (this.activeTrain != null)
      {
        this.activeTrain.Clear();
        this.activeTrain = null;
      }
    }

    public void CleanUp()
    {
      for (int i = 0; i < this.laneStartFX.Count; i++)
      {
        this.laneStartFX[i].SetActive(false);
      }
    }

    /// <summary>
    /// Returns false when no train is active, and true when every piece is cleared, so an active
    /// train with no pieces counts as fully matched.
    /// </summary>
    public bool ActiveTrainFullyMatched()
    {
      if(this.activeTrain == null)
      {
        return false;
      }
      foreach (var trainPiece in this.activeTrain.trainPieces)
      {
        if (!trainPiece.cleared)
        {
          return false;
        }
      }
      return true;
    }

    public void Update()
    {
      // respawn lanes if some lane has no train and no lane is locked
      if (this.laneAnimation == null && !this.HaveLockedLanes() && this.HaveRespawnableLanes())
      {
        // The returned iterator does no work until MoveNext is called, so its first step runs just
        // below in this same call.
        laneAnimation = this.RespawnUsedLanes();
      }
      if (this.laneAnimation != null)
      {
        // Coroutine still running
        if (!laneAnimation.MoveNext())
        {
          // The coroutine finished.
          this.laneAnimation = null;
        }
      }

      // Lanes update after the respawn step, so they see any locks and rewinds that step set this
      // frame.
      foreach (Lane trainLane in this.trainLanes)
      {
        trainLane.Update();
      }
    }

    /// <summary>
    /// When no train is active, this locks every lane that has no draggable train and starts its
    /// rewind. It then advances all rewinds together and yields once per pass, until a pass in
    /// which no MoveNext returns true. Update checks HaveLockedLanes, so while these locks stay set
    /// it starts no second respawn.
    /// </summary>
    private System.Collections.IEnumerator RespawnUsedLanes()
    {
      List<System.Collections.IEnumerator> laneAnims = new List<System.Collections.IEnumerator>();

      foreach (Lane trainLane in this.trainLanes)
      {
        if (trainLane.draggableTrain == null && this.activeTrain == null)
        {
          trainLane.locked = true;
          laneAnims.Add(trainLane.AnimateTrainLaneRewind());
        }
      }

      // With no lane to rewind, the routine ends on its first MoveNext and Update clears
      // laneAnimation at once.
      if (laneAnims.Count > 0)
      {
        bool finished = true;
        do
        {
          finished = true;
          // Every animation is stepped in each pass, so the loop ends only on a pass where all of
          // them return false together.
          for (int i = 0; i < laneAnims.Count; i++)
          {
            if (laneAnims[i].MoveNext())
            {
              // the current animation not finished, don't mark everything as finished.
              finished = false;
            }
          }
          if (!finished)
          {
            yield return null;
          }
        } while (!finished);
      }
    }

    /// <summary>
    /// Looks up the drag target's lane and clears its booster tracking, even when the lane has no
    /// train. The lane's draggable train becomes the active train and leaves the lane. Lane supply
    /// is updated and the drag target reset whether or not a lane was found.
    /// </summary>
    public void ActivateCurrentLaneTrain()
    {
      Lane lane = this.levelSection.sectionTouchController.CurrentDragTarget as Lane;

      if (lane != null)
      {
        lane.ClearBoosterTracking();
      }

      if (lane != null && lane.draggableTrain != null)
      {
        this.activeTrain = lane.draggableTrain;
        lane.draggableTrain = null;
      }
      this.levelSection.sectionController.matchLogic.UpdateLaneSupply();
      this.levelSection.sectionTouchController.CurrentDragTarget = null;
    }

    public bool HaveLockedLanes()
    {
      foreach (Lane lane in this.trainLanes)
      {
        if (lane.locked)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// A lane whose train was just taken by ActivateCurrentLaneTrain also counts, since its
    /// draggable train is now null.
    /// </summary>
    public bool HaveRespawnableLanes()
    {
      foreach (Lane lane in this.trainLanes)
      {
        if (lane.draggableTrain == null)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Checks lanes in list order, the draggable train before the queue train, and stops at the
    /// first hit at the grid cell. When nothing is found it returns null and trainLane stays null.
    /// </summary>
    public Train FindTrainAt(int x, int y, out Lane trainLane)
    {
      trainLane = null;

      foreach (Lane lane in this.trainLanes)
      {
        if (lane.draggableTrain != null)
        {
          if (lane.draggableTrain.GetTrainPieceAt(x, y) != null)
          {
            trainLane = lane;
            return lane.draggableTrain;
          }
        }
        if (lane.queueTrain != null)
        {
          if (lane.queueTrain.GetTrainPieceAt(x, y) != null)
          {
            trainLane = lane;
            return lane.draggableTrain;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Builds lanes only for the lane game type and does nothing for other types. The indexer
    /// lookup below needs blocksByType to hold a LaneStartPoint entry.
    /// </summary>
    public void GenerateTrains(Dictionary<BgBlockType, List<int>> blocksByType)
    {
      GamePrefs prefs = this.levelSection.sectionController.matchLogic.gamePrefs;
      GameObject startManualPrefab = FXManager.Get().resources.fxObjectsSkins[FXObjectKey.StartIndicator];

      switch (prefs.gameType)
      {
        case GamePrefs.GameType.LaneGame:

          // grab all start indicator locations.
          var lanes = blocksByType[BgBlockType.LaneStartPoint];

          int firstTrain = 0;
          int firstSupplyBoost = 0;
          foreach (int block in lanes)
          {
            // Blocks are row-major indices into the background layer: with width 8, block 19 gives
            // x = 3 and y = 2.
            int x = block % levelSection.backgroundLayer.width;
            int y = block / levelSection.backgroundLayer.width;

            // Spawn fx at train start positions
            GameObject instance = (GameObject)FXManager.Get().SpawnStaticFXAt(startManualPrefab, x, y);
            instance.gameObject.transform.position -= this.levelSection.gridTransform.forward * 0.1f; // avoid gameboard overlap
            this.laneStartFX.Add(instance);

            // add a temporary lane
            trainLanes.Add(new Lane(levelSection, x, y, prefs.laneCutoff, firstTrain));
          }

          if (firstSupplyBoost > 0)
          {
            trainLanes[0].supplyLeft += firstSupplyBoost;
          }

          break;
      }

    }

    /// <summary>
    /// Sends the pause flag to the character of every piece in the active train and in every train
    /// that each lane returns from GetTrains.
    /// </summary>
    public void NotifyPauseState(bool value)
    {
      if (this.activeTrain != null)
      {
        foreach (var trainPiece in this.activeTrain.trainPieces)
        {
          trainPiece.characterLogic.SetPauseState(value);
        }
      }
      foreach (Lane trainLane in this.trainLanes)
      {
        foreach (Train train in trainLane.GetTrains())
        {
          foreach (TrainPiece trainPiece in train.trainPieces)
          {
            trainPiece.characterLogic.SetPauseState(value);
          }
        }
      }
    }

    /// <summary>
    /// With clearInTheEnd, each lane's trains are cleared right after that lane gets its booster,
    /// before the next lane is processed.
    /// </summary>
    public void ApplyBoosterToAllLanes(Train train, TrainPiece trainPiece, Game.Boosters.Booster booster, bool clearInTheEnd = false)
    {
      foreach (Lane lane in trainLanes)
      {
        lane.ApplyBooster(train, trainPiece, booster);
        if (clearInTheEnd)
        {
          lane.ClearTrains();
        }
      }
    }

    /// <summary>
    /// Does nothing unless the prefs allow cutoff changes. When the whole train matched, every lane
    /// widens by one, for example 3 to 4. Otherwise each lane either drops to 1 or narrows by one,
    /// for example 3 to 2, depending on laneCutoffShrinksToOne. No bound is applied here.
    /// </summary>
    public void UpdateLaneCutoffSize(bool wholeTrainMatched)
    {
      GamePrefs prefs = this.levelSection.sectionController.matchLogic.gamePrefs;
      if (prefs.laneCutoffSizeChange)
      {
        if (wholeTrainMatched)
        {
          foreach (Lane lane in trainLanes)
          {
            lane.SetCutoff(lane.laneCutoff + 1);
          }
        }
        else if (prefs.laneCutoffShrinksToOne)
        {
          foreach (Lane lane in trainLanes)
          {
            lane.SetCutoff(1);
          }
        }
        else
        {
          foreach (Lane lane in trainLanes)
          {
            lane.SetCutoff(lane.laneCutoff - 1);
          }
        }
      }
    }

  }
}
