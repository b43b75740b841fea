/*
 * Implements a rotating louver edge that pivots around its owner cell when neighbouring tiles are
 * cleared. OnEvaluateBlockClear picks a turn direction from the cleared tile's position, and
 * CanRotate checks the swept path against blocking blocks and stoppers, then either stores a
 * PendingRotation and registers with the louver layer or queues a blocked visual.
 * ApplyPendingRotation(wave) later cancels the move if the swept tiles are already clearing in the
 * current wave; otherwise it moves the edge in the layer and advances the rotation.
 * OnApplyBlockClear plays queued visuals one per call, and OnUpdate drives the resulting tweens,
 * lights and periodic beep.
 */
using UnityEngine;
using System.Collections.Generic;
using Util.Tweens;
using System.Linq;

namespace Game.Tiles {
  
	public class LouverBlock : EdgeBlock {
    /// <summary>
    /// Describes one accepted turn: the swept edge's start and end cells, a second mirrored segment
    /// for long louvers (-1 otherwise), the tile that triggered it and the direction.
    /// </summary>
    public class PendingRotation {
      // um, could just save everything in the lists, the compression is
      // really unnecessary
      public int fromX; 
      public int fromY; 
      public int toX;
      public int toY;
      public int longFromX;
      public int longFromY;
      public int longToX;
      public int longToY;
      
      public int matchIdxLocal;
      public bool clockwise;
    }
    /// <summary>
    /// One queued visual step. stationary plays a tremble, rotationBlocked only flashes red, and
    /// stopAtStopper makes the turn stop 10 degrees short.
    /// </summary>
    public class PendingVisualRotation {
      public LouverRotation targetRotation;
      public bool clockwise;
      public bool stationary;
      public bool rotationBlocked;
      public bool stopAtStopper;
      /// <summary>
      /// Holds the match root depth of the wave it belongs to; OnApplyBlockClear plays it only for
      /// a match of that depth.
      /// </summary>
      public int matchWaveID;
      
      public PendingVisualRotation(LouverRotation louverRot, bool clockwise, bool stationary, bool rotationBlocked, bool stopAtStopper, int matchWaveID) {
        this.targetRotation = louverRot;
        this.clockwise = clockwise;
        this.stationary = stationary;
        this.rotationBlocked = rotationBlocked;
        this.stopAtStopper = stopAtStopper;
        this.matchWaveID = matchWaveID;
      }
    }
    /// <summary>
    /// Set the first time a turn meets a stopper, recording that direction; a later turn the same
    /// way is blocked, and a turn the other way releases it.
    /// </summary>
    public class StopperLock {
      public bool locked;
      public LouverRotationDirection lockedDirection;
    }

    LouverType type;
    LouverRotation rotation;
    StopperLock stopperLock;
    PendingRotation pendingRotation;
    List<PendingVisualRotation> pendingVisualRotations;
    Tweener turnTweener;
    /// <summary>
    /// Driven from 0 to 1080 by the tremble tween and turned into a sine wobble in OnUpdate.
    /// </summary>
    float trembleAngle;
    Quaternion trembleBaseRotation;
    Tweener trembleTweener;
    Tweener greenLightTweener;
    Tweener redLightTweener;
    Tweener whiteLightTweener;
    float LouverBeepFrequency = 4.0f;
    SpriteRenderer greenLightSR;
    SpriteRenderer greenLightAddSR;
    SpriteRenderer redLightSR;
    SpriteRenderer redLightAddSR;
    SpriteRenderer whiteLightAddSR;
    ShadowProjector shadowProj;
    /// <summary>
    /// Kept so a turn tween can start the shadow from where it currently is.
    /// </summary>
    Vector3 curShadowOffset;
    Vector3 shadowBasePosition;
    Quaternion shadowBaseOrientation;

    float timeUntilNextBeep;
    /// <summary>
    /// Only creates the visual queue; type, rotation, stopper lock and the per-frame update hook
    /// are set up by the other constructor.
    /// </summary>
    public LouverBlock(TileGrid tg) : base(tg) {
      pendingVisualRotations = new List<PendingVisualRotation>();
    }
    public LouverBlock(TileGrid tg, LouverType louverType, LouverRotation louverRotation, int ownerBlockIdx=-1) : base(tg) {
      type = louverType;
      rotation = louverRotation;
      this.ownerBlockIdx = ownerBlockIdx;
  
      pendingVisualRotations = new List<PendingVisualRotation>();
      stopperLock = new StopperLock();
      // OnUpdate runs every level-section update to drive tweens and the beep timer.
      tileGrid.levelSection.OnUpdate += OnUpdate;

      timeUntilNextBeep = LouverBeepFrequency;
    }

    /// <summary>
    /// Every louver gets a shadow, but stoppers have no light sprites, so the light renderers are
    /// looked up only for the other types.
    /// </summary>
    protected override void OnEdgeBlockObjectSet() {
      if (edgeBlockObject == null) {
        return;
      }
      SpawnShadowProjector();

      if (LouverType == LouverType.Stopper) {
        return;
      }

      GameObject greenLight = TransformUtility.FindChildRecursive (edgeBlockObject.transform, "LouverGlowGreen").gameObject;
      greenLightSR = greenLight.GetComponent<SpriteRenderer>();
      greenLight = TransformUtility.FindChildRecursive (edgeBlockObject.transform, "LouverGlowGreenAdd").gameObject;
      greenLightAddSR = greenLight.GetComponent<SpriteRenderer>();

      GameObject redLight = TransformUtility.FindChildRecursive (edgeBlockObject.transform, "LouverGlowRed").gameObject;
      redLightSR = redLight.GetComponent<SpriteRenderer>();
      redLight = TransformUtility.FindChildRecursive (edgeBlockObject.transform, "LouverGlowRedAdd").gameObject;
      redLightAddSR = redLight.GetComponent<SpriteRenderer>();

      GameObject whiteLight = TransformUtility.FindChildRecursive (edgeBlockObject.transform, "LouverGlowWhite").gameObject;
      whiteLightAddSR = whiteLight.GetComponent<SpriteRenderer>();

    }

    /// <summary>
    /// Runs once per louver; the projector is parented to the edge object and starts at the offset
    /// for the current rotation.
    /// </summary>
    private void SpawnShadowProjector() {
      if (shadowProj == null) {
        FX.GameEntityShadowType shadowType = FX.GameEntityShadowType.LouverShort;
        if (type == LouverType.Long) {
          shadowType = FX.GameEntityShadowType.LouverLong;
        } else if (type == LouverType.Stopper) {
          shadowType = FX.GameEntityShadowType.LouverStopper;
        }


        GameObject shadowProjObj = FX.GameEntityShadowManager.SpawnBaseProjector(shadowType, edgeBlockObject.transform);
        shadowProj = shadowProjObj.GetComponent<ShadowProjector>();

        shadowProj.GlobalProjectionDir = -tileGrid.levelSection.gridTransform.forward;

        shadowProj.ShadowSize = 9.8f;

        // The base position is captured before any offset so later offsets never accumulate.
        shadowBasePosition = shadowProj.transform.position;
        shadowBaseOrientation = shadowProj.transform.rotation;
        UpdateShadowOffset(GetShadowOffsetForRotation(rotation));

        Rect shadowUV = FX.GameEntityShadowManager.GetUVRectForShadowType(shadowType, 0);
        shadowProj.UVRect = shadowUV;
      }
    }

    void UpdateShadowOffset(Vector3 newOffset) {
      curShadowOffset = newOffset;
      shadowProj.transform.position = shadowBasePosition + curShadowOffset; 
    }

    /// <summary>
    /// Offsets run along the axes of the edge object's parent; short and long louvers share the
    /// four per-rotation offsets, stoppers always use the At12 one.
    /// </summary>
    Vector3 GetShadowOffsetForRotation(LouverRotation louverRotation) {
      Vector3 newOffset = Vector3.zero;

      if (type == LouverType.Short || type == LouverType.Long) {
        if (louverRotation == LouverRotation.At12) {
          newOffset = -shadowProj.transform.parent.parent.right*0.35f - shadowProj.transform.parent.parent.up*0.3f;
        } else if (louverRotation == LouverRotation.At3) {
          newOffset = -shadowProj.transform.parent.parent.right*0.15f - shadowProj.transform.parent.parent.up*0.5f;
        } else if (louverRotation == LouverRotation.At6) {
          newOffset = -shadowProj.transform.parent.parent.right*0.3f - shadowProj.transform.parent.parent.up*0.6f;
        } else {
          newOffset = -shadowProj.transform.parent.parent.right*0.55f - shadowProj.transform.parent.parent.up*0.6f;
        }
      } else if (type == LouverType.Stopper) {

        newOffset = -shadowProj.transform.parent.parent.right*0.35f - shadowProj.transform.parent.parent.up*0.3f;
      }

      return newOffset;
    }

    public LouverType LouverType {
      get { return type; }
      set { type = value; }
    }

    public LouverRotation Rotation {
      get { return rotation; }
      set { rotation = value; }
    }

    /// <summary>
    /// The louver type is the stored block ID, so SetId and Id round-trip the type.
    /// </summary>
    public override int Id() {
      return (int) type;
    }

    public override void SetId(int id) {
      LouverType = (LouverType) id;
    }

    public PendingRotation PendingLouverRotation {
      get { return pendingRotation; }
    }

    /// <summary>
    /// Cancels the turn if a tile the swept edge leaves from is already being cleared in the
    /// current wave, whether by a match, a clear effect or a background-block clear; the rotation
    /// stays unchanged and a stationary tremble is queued instead.
    /// </summary>
    public void ApplyPendingRotation(MatchWave wave) {
      if (pendingRotation != null) {
        int w = tileGrid.levelSection.backgroundLayer.width;

        bool alreadyClearing = false;
        MatchWave currentWave = tileGrid.levelSection.matchWaveController.GetCurrentMatchWave();

        if (currentWave != null) {
          var tilesThatMustNotBeClearing = new HashSet<int>();
          // Pending coordinates are world XY; they are rebuilt as x + y * width and converted to
          // local indices to match the wave's match data.
          tilesThatMustNotBeClearing.Add(tileGrid.WorldIdxToLocal(pendingRotation.fromX + pendingRotation.fromY*w, tileGrid.levelSection.backgroundLayer));
          if (type == LouverType.Long) {
            tilesThatMustNotBeClearing.Add(tileGrid.WorldIdxToLocal(pendingRotation.longFromX + pendingRotation.longFromY * w, tileGrid.levelSection.backgroundLayer));
          }
          int ownerBlockIdxLocal = tileGrid.WorldIdxToLocal(ownerBlockIdx, tileGrid.levelSection.backgroundLayer);

          foreach (MatchInfo mi in currentWave.matchInfos) {
            foreach (var depTile in tilesThatMustNotBeClearing) {
              if (mi.matchIndices.Contains(depTile)) {
                alreadyClearing = true;
                break;
              }
              if (mi.clearEffectIndices.tileIndices.Contains(depTile)) {
                alreadyClearing = true;
                break;
              }
              if (mi.clearEffectIndices.bgBlockIndices != null) {
                var alreadyClearingBgBlocks = new HashSet<int>();
                foreach (var blockSet in mi.clearEffectIndices.bgBlockIndices.Values) {
                  alreadyClearingBgBlocks.UnionWith(blockSet);
                }
                if (alreadyClearingBgBlocks.Contains(depTile)) {
                  alreadyClearing = true;
                  break;
                }
              }
              
            }
          }
        }

        if (!alreadyClearing) {
          ApplyPendingRotation();
        } else {
          pendingVisualRotations.Add(new PendingVisualRotation(rotation, pendingRotation.clockwise, true, true, false, currentWave.matchInfos[0].matchRoot.depth));
        }
      }
    }

    /// <summary>
    /// Moves the edge in the louver layer, then steps the rotation. Example with width 8, owner 20
    /// and rotation At12: the top edge of cell 20 is cleared, the owner becomes 28, its left edge
    /// is set, and a clockwise turn gives At3.
    /// </summary>
    void ApplyPendingRotation() {
      bool turnsAroundLeftFirst = LouverLayer.LouverRotationToTop(rotation);
      int w = tileGrid.levelSection.backgroundLayer.width;

      // Indexed by rotation, so At12 and At6 move the owner one row forward and At3 and At9 one
      // row back.
      int[] deltas = new int[] { w, -w, w, -w};
      int delta = deltas[(int)rotation];

      int backupIdx = ownerBlockIdx + delta;
      EdgeData ed = tileGrid.levelSection.backgroundLayer.edgeBlockLayers[EdgeBlockLayerType.Louver].GetEdgeDataAtIdx(ownerBlockIdx);
      // The louver alternates between a cell's top edge and its left edge, so it leaves one slot
      // and takes the other in the new owner cell.
      if (turnsAroundLeftFirst) { //0 or 3
        ed.top = null;
      } else {
        ed.left = null;
      }

      ownerBlockIdx = ownerBlockIdx + delta; 

      ed = tileGrid.levelSection.backgroundLayer.edgeBlockLayers[EdgeBlockLayerType.Louver].GetEdgeDataAtIdx(ownerBlockIdx);
      if (turnsAroundLeftFirst) { //0 or 3
        ed.left = this;
      } else {
        ed.top = this;
      }

      if (pendingRotation.clockwise) {
        rotation = (LouverRotation)((int)rotation + 1);
      } else {
        rotation = (LouverRotation)((int)rotation - 1);
      }

      // Wraps the four values 0..3 in both directions.
      if ((int) rotation < 0) {
        rotation = LouverRotation.At9;
      }
      if ((int) rotation > 3) {
        rotation = LouverRotation.At12;
      }

      // Long louvers keep only At12 and At3, since a half turn leaves them on the same line.
      if (type == LouverType.Long) {
        if (rotation == LouverRotation.At6) {
          rotation = LouverRotation.At12;
        }
        if (rotation == LouverRotation.At9) {
          rotation = LouverRotation.At3;
        }
      }

      MatchWave currentWave = tileGrid.levelSection.matchWaveController.GetCurrentMatchWave();

      // The visual turn stops short when the stopper lock is set, and is tied to the current
      // wave's first match depth.
      pendingVisualRotations.Add(new PendingVisualRotation(rotation, pendingRotation.clockwise, false, false, stopperLock.locked, currentWave.matchInfos[0].matchRoot.depth));

      pendingRotation = null;
    }

    /// <summary>
    /// Example with origin (3,4): clearing (3,4) or a diagonal such as (2,3) turns
    /// counter-clockwise, clearing (3,3) or (2,4) turns clockwise. Each call replaces
    /// pendingRotation, so the last evaluated tile decides.
    /// </summary>
    public override bool OnEvaluateBlockClear(int tileIdx, MatchInfo matchInfo) {
      //now figure out if it can rotate. Once it can't, stop trying.

      //is tileIdx min x/y/max x/y?
      int xTileLocal, yTileLocal;
      tileGrid.LocalIdxToWorldXY(tileIdx, tileGrid.levelSection.backgroundLayer, out xTileLocal, out yTileLocal);

      int louverOriginX, louverOriginY;
      tileGrid.WorldIdxToXY(ownerBlockIdx, tileGrid.levelSection.backgroundLayer, out louverOriginX, out louverOriginY);

      if ((xTileLocal == louverOriginX && yTileLocal == louverOriginY) ||
          (xTileLocal != louverOriginX && yTileLocal != louverOriginY)) {
        CanRotate(false, tileIdx, matchInfo, true);
      } else {
        CanRotate(true, tileIdx, matchInfo, true);
      }

      // Returns false, so matches never clear the louver itself.
      return false;
    }

    /// <summary>
    /// Finds the cells bounding the edge swept by a quarter turn, tests them for blocking blocks
    /// and stoppers, and when registerRotation is set records either a pending turn or a blocked
    /// visual.
    /// </summary>
    bool CanRotate(bool clockwise, int matchIdx, MatchInfo matchInfo, bool registerRotation=true) {
      int w = tileGrid.levelSection.backgroundLayer.width;
      // Offsets from the owner index to the swept edge's bounds, indexed by rotation, for each
      // direction.
      int[] tileOffsetMinArr = new int[] { 0, 0, w - 1, -w - 1 };
      int[] tileOffsetMaxArr = new int[] { w, -1, -1, -w};

      int[] tileCounterOffsetMinArr = new int[] { -1, -w, w, -1 };
      int[] tileCounterOffsetMaxArr = new int[] { w - 1, -w - 1, 0, 0};

      //now can we rotate?
      int newMinX, newMinY;
      int newMaxX, newMaxY;
      if (clockwise) {
        tileGrid.WorldIdxToXY(ownerBlockIdx + tileOffsetMinArr[(int)rotation], tileGrid.levelSection.backgroundLayer, out newMinX, out newMinY);
        tileGrid.WorldIdxToXY(ownerBlockIdx + tileOffsetMaxArr[(int)rotation], tileGrid.levelSection.backgroundLayer, out newMaxX, out newMaxY);
      } else {
        tileGrid.WorldIdxToXY(ownerBlockIdx + tileCounterOffsetMinArr[(int)rotation], tileGrid.levelSection.backgroundLayer, out newMinX, out newMinY);
        tileGrid.WorldIdxToXY(ownerBlockIdx + tileCounterOffsetMaxArr[(int)rotation], tileGrid.levelSection.backgroundLayer, out newMaxX, out newMaxY);
      }
      // A long louver's second half sweeps the mirrored segment, so its bounds start as the
      // swapped min and max.
      int newLongMinX = newMaxX;
      int newLongMinY = newMaxY;
      int newLongMaxX = newMinX;
      int newLongMaxY = newMinY;

      if (type == LouverType.Long) {
        int longLouverRot = (int) rotation;
        // Example with width 8 and owner 20: a match at 21 gives distance 1 (near half), at 28
        // gives 8 (far half). The far half uses the offsets two rotations ahead, which stays in
        // range because long rotation is only 0 or 1.
        int dist = Mathf.Abs(tileGrid.LocalIdxToWorld(matchIdx, tileGrid.levelSection.backgroundLayer) - ownerBlockIdx);
        bool moveMax = (dist > 1);
        if (moveMax) {
          longLouverRot = longLouverRot + 2;
          if (clockwise) {
            tileGrid.WorldIdxToXY(ownerBlockIdx + tileOffsetMinArr[longLouverRot], tileGrid.levelSection.backgroundLayer, out newMinX, out newMinY);
            tileGrid.WorldIdxToXY(ownerBlockIdx + tileOffsetMaxArr[longLouverRot], tileGrid.levelSection.backgroundLayer, out newMaxX, out newMaxY);
          } else {
            tileGrid.WorldIdxToXY(ownerBlockIdx + tileCounterOffsetMinArr[longLouverRot], tileGrid.levelSection.backgroundLayer, out newMinX, out newMinY);
            tileGrid.WorldIdxToXY(ownerBlockIdx + tileCounterOffsetMaxArr[longLouverRot], tileGrid.levelSection.backgroundLayer, out newMaxX, out newMaxY);
          }

          newLongMinX = newMaxX;
          newLongMinY = newMaxY;
          newLongMaxX = newMinX;
          newLongMaxY = newMinY;
        }

        // Shifts the mirrored segment one cell along x for At12 or y otherwise, with the sign set
        // by direction and by which half was hit.
        int flipVal = moveMax ? -1 : 1;
        if (clockwise) {
          if (rotation == LouverRotation.At12) {
            newLongMinX -= flipVal;
            newLongMaxX -= flipVal;
          } else {
            newLongMinY -= flipVal;
            newLongMaxY -= flipVal;
          }
        } else {
          if (rotation == LouverRotation.At12) {
            newLongMinX += flipVal;
            newLongMaxX += flipVal;
          } else {
            newLongMinY += flipVal;
            newLongMaxY += flipVal;
          }
        }
      }

      bool pathIsBlocked = tileGrid.levelSection.backgroundLayer.BlocksPath(newMinX, newMinY, newMaxX, newMaxY, false, true);

      // don't need this really since there can only be one louver stopper per edge
      bool tileIsBlocking = tileGrid.levelSection.backgroundLayer.AnyBlockingBlockAtIdx(newMinX + newMinY * w);
      LouverLayer louverLayer = (LouverLayer) tileGrid.levelSection.backgroundLayer.edgeBlockLayers[EdgeBlockLayerType.Louver];
      bool louverStopper = louverLayer.LouverStopperAtPath(newMinX, newMinY, newMaxX, newMaxY);
      bool louverStopperLock = louverLayer.LouverStopperLockAtPath(matchIdx, newMinX, newMinY, newMaxX, newMaxY);

      if (type == LouverType.Long) {
        pathIsBlocked = pathIsBlocked || tileGrid.levelSection.backgroundLayer.BlocksPath(newLongMinX, newLongMinY, newLongMaxX, newLongMaxY, false, true);
        tileIsBlocking = tileIsBlocking || tileGrid.levelSection.backgroundLayer.AnyBlockingBlockAtIdx(newLongMinX + newLongMinY * w);
        louverStopper = louverStopper || louverLayer.LouverStopperAtPath(newLongMinX, newLongMinY, newLongMaxX, newLongMaxY);
        louverStopperLock = louverStopperLock || louverLayer.LouverStopperLockAtPath(matchIdx, newLongMinX, newLongMinY, newLongMaxX, newLongMaxY);
      }

      // Meeting a stopper with no lock lets this turn through and records its direction.
      if (louverStopper && !stopperLock.locked) {
        stopperLock.locked = true;
        stopperLock.lockedDirection = clockwise ? LouverRotationDirection.Clockwise : LouverRotationDirection.CounterClockwise;

        louverStopper = false;
      }

      // With a lock, another turn the same way is blocked at the stopper; a turn the other way is
      // allowed and releases the lock.
      if (louverStopperLock && stopperLock.locked) {
        if (clockwise && stopperLock.lockedDirection == LouverRotationDirection.Clockwise) {
          louverStopper = true;
        } else if (!clockwise && stopperLock.lockedDirection == LouverRotationDirection.CounterClockwise) {
          louverStopper = true;
        } else {
          louverStopper = false;

          stopperLock.locked = false;
        }
      }

      bool isBlocked = pathIsBlocked || tileIsBlocking || louverStopper;


      if (registerRotation) {
        // save the information and start doing visual rotations
        if (!isBlocked) {
          pendingRotation = new PendingRotation();
          pendingRotation.fromX = newMinX;
          pendingRotation.fromY = newMinY;
          pendingRotation.toX = newMaxX;
          pendingRotation.toY = newMaxY;
          pendingRotation.longFromX = -1;
          pendingRotation.longFromY = -1;
          pendingRotation.longToX = -1;
          pendingRotation.longToY = -1;
          if (type == LouverType.Long) {
            pendingRotation.longFromX = newLongMinX;
            pendingRotation.longFromY = newLongMinY;
            pendingRotation.longToX = newLongMaxX;
            pendingRotation.longToY = newLongMaxY;
          }
          pendingRotation.matchIdxLocal = matchIdx;
          pendingRotation.clockwise = clockwise;

          louverLayer.RegisterPendingLouverRotation(this);

        } else {
          pendingRotation = null;
          // A blocked turn keeps the current rotation and only flashes red.
          pendingVisualRotations.Add(new PendingVisualRotation(rotation, false, false, true, false, matchInfo.matchRoot.depth));
			
        }
      }
      // Registration happens here; the return value tells callers whether the turn is free.
      return !isBlocked;
    }

    //Block Component Interface
    public override void OnApplyBlockClear(int tileIdx, LevelSection levelSection, MatchInfo matchInfo) {
      // Plays at most one queued visual per call, and only when its depth matches this match, so
      // visuals are played only in the wave they were queued for.
      if (pendingVisualRotations.Count > 0) {
		if (pendingVisualRotations[0].matchWaveID != matchInfo.matchRoot.depth) {
			return;
		}

        // snap sprite back to the base
        sprite.transform.localRotation = LouverLayer.LouverRotationToQuaternion(pendingVisualRotations[0].targetRotation);

        // i guess visual rotation is after actual rotation has been applied. there are multiple
        // calls of ApplyBlockClear() so i'm just tracking it myself.
        if (pendingVisualRotations[0].stationary) {
          // 1080 degrees over 0.4 s becomes three full sine wobbles of up to 12 degrees in
          // OnUpdate.
          trembleTweener = new Util.Tweens.FloatTweener(0, 360 * 3, (val) => {
            trembleAngle = val;
          });
          trembleTweener.Duration = 0.4f;
          trembleTweener.SetEasingCurve(Util.Tweens.Tweener.EasingCurve.LINEAR);
          trembleBaseRotation = edgeBlockObject.transform.localRotation;

          EnableLightIndicator(LouverLight.Red);

        } else if (pendingVisualRotations[0].rotationBlocked) {
          EnableLightIndicator(LouverLight.Red);
        } else {
          // Stopping at a stopper shortens the turn by 10 degrees, e.g. a clockwise turn to At3
          // ends at -90 + 10 = -80 degrees.
          float lockTurn = pendingVisualRotations[0].stopAtStopper ? 10.0f : 0.0f;
          lockTurn = pendingVisualRotations[0].clockwise ? lockTurn * 1 : lockTurn * -1;
          
          Quaternion endRotation = Quaternion.AngleAxis((int) pendingVisualRotations[0].targetRotation * -90 + (lockTurn), Vector3.forward);

          // Long louvers store only At12 or At3, so they turn 90 degrees from their current angle
          // rounded to a multiple of 90; e.g. z = 268 truncates to 180, is 88 away, and rounds up
          // to 270.
          if (type == LouverType.Long) {
            Quaternion previousRotation = edgeBlockObject.transform.localRotation;

            Vector3 startRotEulers = previousRotation.eulerAngles;
            float valFromNearest90 = ((int) startRotEulers.z / 90) * 90.0f;
            if (Mathf.Abs(valFromNearest90 - startRotEulers.z) > 45.0f) {
              valFromNearest90 += 90.0f;
            }
            startRotEulers.z = valFromNearest90;
            previousRotation.eulerAngles = startRotEulers;

            if (pendingVisualRotations[0].clockwise) {
              endRotation = Quaternion.AngleAxis(-90.0f + Mathf.Abs(lockTurn), Vector3.forward) * previousRotation;
            } else {
              endRotation = Quaternion.AngleAxis(90.0f - Mathf.Abs(lockTurn), Vector3.forward) * previousRotation;
            }
          }

          // Rotation and shadow offset are tweened together over 0.4 s so the shadow follows the
          // turn.
          turnTweener = new MultiTweener(
            new LocalRotationTweener(edgeBlockObject.transform, endRotation),
            new Vector3Tweener(curShadowOffset, GetShadowOffsetForRotation(pendingVisualRotations[0].targetRotation), 
            (offset) => { 
              UpdateShadowOffset(offset);
            })
          );
          turnTweener.Duration = 0.4f;
          turnTweener.SetEasingCurve(Util.Tweens.Tweener.EasingCurve.OUT_ELASTIC);

          EnableLightIndicator(LouverLight.Green);
        }

        // Dropping the head lets the next queued visual play on a later call.
        pendingVisualRotations.RemoveAt(0);
      }



    }

    /// <summary>
    /// Each light fades in for 0.35 s, holds 0.8 s and fades out for 0.35 s, and the other lights
    /// are hidden; green and red also start their sound event when it is found.
    /// </summary>
    void EnableLightIndicator(LouverLight lightColor) {
      if (lightColor == LouverLight.Green) {
        greenLightSR.color = new Color(1f, 1f, 1f, 0f);
        greenLightTweener = new SequenceTweener (new Tweener[] {
          (new FloatTweener(0f, 1f, 
            (a) => { 
              greenLightSR.color = new Color (1f, 1f, 1f, a);
              greenLightAddSR.color = new Color (1f, 1f, 1f, a);
            })).SetDuration(0.35f),
          new WaitTweener(0.8f),
          (new FloatTweener(1f, 0f, 
            (a) => { 
              greenLightSR.color = new Color (1f, 1f, 1f, a);
              greenLightAddSR.color = new Color (1f, 1f, 1f, a);
            }).SetDuration(0.35f))
        });
        greenLightTweener.Start();

        var ev = App.StaticGameData.FMODManager.GetEvent("event:/In_Game_FX/Louver_Green");
        if (ev != null) {
          ev.Start();
        }

        greenLightSR.gameObject.SetActive(true);
        greenLightAddSR.gameObject.SetActive(true);
        redLightSR.gameObject.SetActive(false);
        redLightAddSR.gameObject.SetActive(false);
        whiteLightAddSR.gameObject.SetActive(false);
      } else if (lightColor == LouverLight.Red) {
        redLightSR.color = new Color(1f, 1f, 1f, 0f);
        redLightTweener = new SequenceTweener (new Tweener[] {
          (new FloatTweener(0f, 1f, 
            (a) => { 
              redLightSR.color = new Color (1f, 1f, 1f, a);
              redLightAddSR.color = new Color (1f, 1f, 1f, a);
            })).SetDuration(0.35f),
          new WaitTweener(0.8f),
          (new FloatTweener(1f, 0f, 
            (a) => { 
              redLightSR.color = new Color (1f, 1f, 1f, a);
              redLightAddSR.color = new Color (1f, 1f, 1f, a);
            }).SetDuration(0.35f))
        });
        redLightTweener.Start();

		var ev = App.StaticGameData.FMODManager.GetEvent("event:/In_Game_FX/Louver_Red");
		if (ev != null) {
			ev.Start();
		}

        redLightSR.gameObject.SetActive(true);
        redLightAddSR.gameObject.SetActive(true);
        greenLightSR.gameObject.SetActive(false);
        greenLightAddSR.gameObject.SetActive(false);
        whiteLightAddSR.gameObject.SetActive(false);
      } else if (lightColor == LouverLight.White) {
        whiteLightAddSR.color = new Color(1f, 1f, 1f, 0f);
        whiteLightTweener = new SequenceTweener (new Tweener[] {
          (new FloatTweener(0f, 1f, 
            (a) => { 
              whiteLightAddSR.color = new Color (1f, 1f, 1f, a);
            })).SetDuration(0.35f),
          new WaitTweener(0.8f),
          (new FloatTweener(1f, 0f, 
            (a) => { 
              whiteLightAddSR.color = new Color (1f, 1f, 1f, a);
            }).SetDuration(0.35f))
        });
        whiteLightTweener.Start();

        whiteLightAddSR.gameObject.SetActive(true);
        redLightSR.gameObject.SetActive(false);
        redLightAddSR.gameObject.SetActive(false);
        greenLightSR.gameObject.SetActive(false);
        greenLightAddSR.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Advances each active tween and drops it when done; finished light tweens also hide their
    /// sprites.
    /// </summary>
    void OnUpdate() {
      if (turnTweener != null) {
        turnTweener.Update();
        if (turnTweener.IsDone) {
          turnTweener = null;
        }
      }
      if (trembleTweener != null) {
        trembleTweener.Update();
        // The tremble is applied on top of the rotation captured when it started.
        edgeBlockObject.transform.localRotation = Quaternion.AngleAxis(12 * Mathf.Sin(Mathf.Deg2Rad * trembleAngle), Vector3.forward) * trembleBaseRotation;
        if (trembleTweener.IsDone) {
          trembleTweener = null;
        }
      }

      if (greenLightTweener != null) {
        greenLightTweener.Update();
        if (greenLightTweener.IsDone) {
          greenLightTweener = null;

          greenLightSR.gameObject.SetActive(false);
          greenLightAddSR.gameObject.SetActive(false);
        }
      }

      if (redLightTweener != null) {
        redLightTweener.Update();
        if (redLightTweener.IsDone) {
          redLightTweener = null;

          redLightSR.gameObject.SetActive(false);
          redLightAddSR.gameObject.SetActive(false);
        }
      }

      if (whiteLightTweener != null) {
        whiteLightTweener.Update();
        if (whiteLightTweener.IsDone) {
          whiteLightTweener = null;

          whiteLightAddSR.gameObject.SetActive(false);
        }
      }

      // Every 4 seconds non-stopper louvers flash white, unless a red or green flash is running;
      // the timer resets either way.
      timeUntilNextBeep -= Time.deltaTime;
      if (LouverType != LouverType.Stopper && timeUntilNextBeep <= 0.0f) {
        if (redLightTweener == null && greenLightTweener == null) {
          EnableLightIndicator(LouverLight.White);
        }
        timeUntilNextBeep = LouverBeepFrequency;
      }

    }
	}
}
