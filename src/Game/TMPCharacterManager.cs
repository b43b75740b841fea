/*
 * Places a pool of preview characters along a dragged train path, one per train piece the path
 * covers. OnPathDragUpdate runs as the path changes: it grows or shrinks the active set, lets the
 * head follow the pointer, and slides each follower between tiles based on the head's offset.
 * OnTrainMoveStart snaps the characters to tile centres from the last stored path, and
 * OnTrainMovementUpdate records reached tiles and plays Match once enough are reached. Characters
 * stay in activeOutlines until their OnFinished callback removes them.
 */
using UnityEngine;
using System.Collections.Generic;
using App;

namespace Game {
    public class TMPCharacterManager {

        private LevelSection levelSection;

        /// <summary>
        /// Pool size: the constructor creates exactly this many characters and
        /// ActivateCharacterOutline can't hand out more, so at most five characters preview a path
        /// however long the train is.
        /// </summary>
        private int maxInstances = 5;

        // handle the TrainMatchPreview chracters here

        private List<TMPCharacter> outlineInstances;
        /// <summary>
        /// Characters in use, in path order: index 0 is the head on the last move, index i sits on
        /// the move i steps behind it. Characters told to hide remain here until
        /// OnCharacterFinished removes them.
        /// </summary>
        private List<TMPCharacter> activeOutlines;

        /// <summary>
        /// Linear tile indices reached during the current move that count toward a match; a set, so
        /// a tile reached twice counts once.
        /// </summary>
        private HashSet<int> matchedIndices;

        private Quaternion baseRotation;
        private Vector3 headFollowerBaseOffset;

        /// <summary>
        /// Follower offset from its own tile centre, last computed in
        /// GetTargetPosForTrainHeadFollowerV2 and reused there for the path tip offset.
        /// </summary>
        private Vector3 lastFollowerTargetTileOffset;

        /// <summary>
        /// Offset of the path tip from the last tile's centre, read through
        /// GetOffsetForLinePathTip; set while dragging and eased back to zero during movement.
        /// </summary>
        private Vector3 offsetForLinePathTip;

        /// <summary>
        /// Head character position in screen space, with z forced to 0.
        /// </summary>
        private Vector3 trainHeadCharacterScreenPos;

        /// <summary>
        /// Path from the most recent OnPathDragUpdate; OnTrainMoveStart reads it, so a drag update
        /// has to come first.
        /// </summary>
        private List<int[]> lastTrainMoves;

        private bool trainMovementInProgress;

        /// <summary>
        /// Builds the whole pool up front: every instance starts inactive, reports back through
        /// OnCharacterFinished, and takes its up axis from the negated grid forward and its right
        /// axis from the grid up.
        /// </summary>
        public TMPCharacterManager( LevelSection levelSection )
        {
            this.levelSection = levelSection;
            outlineInstances = new List<TMPCharacter>();
            activeOutlines = new List<TMPCharacter>();
            matchedIndices = new HashSet<int>();

            var matchLogic = levelSection.sectionController.matchLogic;

            for ( int i = 0; i < maxInstances; i++ )
            {
                GameObject newOutLineInstance = GameObject.Instantiate( matchLogic.trainMatchPreviewCharacter );
                newOutLineInstance.SetActive( false );
                TMPCharacter tmpCharacterScript = newOutLineInstance.GetComponent<TMPCharacter>();
                tmpCharacterScript.OnFinished = OnCharacterFinished;

                tmpCharacterScript.baseUp = -levelSection.gridTransform.forward;
                tmpCharacterScript.baseRight = levelSection.gridTransform.up;

                outlineInstances.Add( tmpCharacterScript );
            }
        }

        /// <summary>
        /// Deactivates every pooled character right away and empties activeOutlines.
        /// </summary>
        public void Reset() 
        {
            DeactivateAllCharacterOutlines();
        }

        /// <summary>
        /// Called on each path change. Stores the path, matches the active character count to it,
        /// then gives each character a target, taking moves from the end of the path backwards.
        /// Only the first min(needed, active) characters are positioned, so characters hiding at
        /// the tail of activeOutlines are left where they are.
        /// </summary>
        public void OnPathDragUpdate( PathDotDisplayModule pathline, Train train, List< int[] > trainMoves )
        {
            lastTrainMoves = trainMoves;
            int trainMovesLength = trainMoves.Count;
            int trainLength = ( train != null ) ? train.trainPieces.Count : 0;

            // how many train outline chars need to be shown?
            int outlinesNeeded = (trainMovesLength > 1) ? Mathf.Clamp(trainMovesLength - 1, 0, trainLength) : 0;
            // With 4 moves and a 3-piece train outlinesNeeded is 3, with 2 moves it is 1, and a
            // single move or a null train gives 0.
            RefreshOutlineStates( outlinesNeeded );

            trainMovementInProgress = false;

            if (trainMoves.Count >= 2)
            {
                // Activation can fall short of outlinesNeeded once the pool runs out, so the loop
                // is bounded by whichever count is smaller.
                int outlineCount = (outlinesNeeded < activeOutlines.Count) ? outlinesNeeded : activeOutlines.Count;
                var trainHeadPos = Vector3.zero;
                for (int i = 0; i < outlineCount; i++)
                {
                    var tileGrid = levelSection.sectionTileGrid;
                    // Character i uses the move i steps back from the end; since outlinesNeeded is
                    // at most Count - 1, every index stays in range and each follower always has a
                    // move before it.
                    var movedToPosition = trainMoves[ ( trainMoves.Count - 1 ) - i];
                    var targetCenterPos = levelSection.WorldPositionForTile( movedToPosition[ 0 ], movedToPosition[ 1 ] );
                    var targetPos = targetCenterPos;

                    bool rewinding;
                    var trainHeadDragMagnitude = GetDragDeltaMagnitude(trainMoves, out rewinding);

                    // train head
                    if ( i == 0 )
                    {
                        // If the pointer's tile is anywhere on the path, the head sits exactly
                        // under the pointer.
                        var worldPos = levelSection.GetWorldPositionOnGrid(Input.mousePosition );
                        var tilePos = levelSection.GetTilePositionAtScreenPos(Input.mousePosition);

                        var tileOccupied = false;
                        for ( var x = 0; x < trainMoves.Count; x++ )
                        {
                            var move = trainMoves[x];
                            if (tilePos[0] == move[0] && tilePos[1] == move[1])
                            {
                                tileOccupied = true;
                                break;
                            }
                        }

                        if ( tileOccupied )
                        {
                            targetPos = levelSection.GetWorldPositionOnGrid(Input.mousePosition);
                        }
                        else
                        {
                            // Otherwise the head leans from the last tile's centre toward the
                            // pointer: the distance is clamped to one tile, turned into a 0 to 1
                            // fraction and scaled by 3 world units. A pointer half a tile away
                            // moves the head 1.5 units; a pointer two tiles away still moves it
                            // only 3.
                            var deltaFromCenter = levelSection.GetWorldPositionOnGrid(Input.mousePosition) - targetCenterPos;
                            var clampedMagnitude = Mathf.Clamp(deltaFromCenter.magnitude, 0, TileGridResources.tileSize);
                            deltaFromCenter = deltaFromCenter.normalized * ( clampedMagnitude / TileGridResources.tileSize );
                            targetPos = targetPos + (deltaFromCenter * 3.0f);
                        }

                        // Followers read trainHeadPos; the head is i == 0, so it is always set
                        // before any follower uses it.
                        trainHeadPos = targetPos;

                        trainHeadCharacterScreenPos = Camera.main.WorldToScreenPoint(trainHeadPos);
                        trainHeadCharacterScreenPos.z = 0.0f;

                        var lastTile = trainMoves[trainMoves.Count - 1];
                        // Measured before ApplyGridOffsets, so the tip offset is relative to the
                        // plain tile centre.
                        offsetForLinePathTip = targetPos - levelSection.WorldPositionForTile( lastTile[0], lastTile[1] );


                        activeOutlines[i].Blink(true);
                    }
                    // followers
                    else 
                    {
                        activeOutlines[i].Blink(false);
                        // Followers slide between their own tile and a neighbour, depending on how
                        // far and in which direction the head has left its tile.
                        targetPos = GetTargetPosForTrainHeadFollowerV2(i, trainMoves, trainHeadPos);

                    }

                    // offset outline to scaled grid pos
                    targetPos = ApplyGridOffsets(targetPos);
                    activeOutlines[i].SetTargetPosition(targetPos);
                }
            }
        }

        /// <summary>
        /// Shifts a target 0.4 tiles down along the grid's up axis and 0.1 tiles back along its
        /// forward axis; used both while dragging and at move start, so characters keep the same
        /// spot relative to their tiles.
        /// </summary>
        Vector3 ApplyGridOffsets(Vector3 outlineTargetPos)
        {
            outlineTargetPos -= levelSection.gridTransform.up * TileGridResources.tileSize * 0.4f;
            outlineTargetPos -= levelSection.gridTransform.forward * TileGridResources.tileSize * 0.1f;
            return outlineTargetPos;
        }

        // handle soft offsets here. we must find the tile offset of the follower
        // in relation to the tile space. 
        // where the line is in between two tiles, we mount to one of them based on 
        // overflow distance.
        Vector3 GetTargetPosForTrainHeadFollowerV2(int idInTrain, List< int[] > trainMoves, Vector3 trainHeadPos)
        {
            // The head's offset is split against the vector from the head tile's centre to its
            // boundary with the previous move (half the centre-to-centre distance). percOfTileX is
            // how far along that vector the head has moved, percOfTileY how far sideways. With
            // tiles 2 units apart the boundary is 1 away: a head 0.5 toward the previous tile
            // gives X 0.5 at 0 degrees and counts as rewinding; 0.5 sideways gives X 0 and Y 0.5.
            // Needs at least two moves.
            Vector3 tgtPos = Vector3.zero;

            var trainHeadTileInfo = trainMoves[trainMoves.Count - 1];
            var trainHeadPrevTileInfo = trainMoves[trainMoves.Count - 2];

            // where is the train head in world space?
            Vector3 trainHeadPositionOnTile = levelSection.WorldPositionForTile(trainHeadTileInfo[0], trainHeadTileInfo[1]);
            var trainHeadPrevPositionOnTile = levelSection.WorldPositionForTile(trainHeadPrevTileInfo[0], trainHeadPrevTileInfo[1]);

            // where's the boundary between tiles?
            Vector3 trainHeadTileTraversalVector = (trainHeadPrevPositionOnTile - trainHeadPositionOnTile) * 0.5f;

            // where's the train head relative to its center + our direction of 'forward'?
            Vector3 trainHeadLocation = trainHeadPos - trainHeadPositionOnTile;

            // relation of direction of traversal to its position on tile, representing how far along the boundary the train head has dragged
            float travVecMag = trainHeadTileTraversalVector.magnitude;
            float trainHeadLocationMag = trainHeadLocation.magnitude;

            float dot = Vector3.Dot( trainHeadTileTraversalVector, trainHeadLocation );
            float dotn = Vector3.Dot(trainHeadTileTraversalVector.normalized, trainHeadLocation.normalized);

            // Angle between the head's offset and the direction back to the previous tile; under
            // 45 degrees the head counts as pulling back. A head exactly on its centre normalises
            // to zero, which gives 90 degrees and zero fractions, so followers stay on their tile
            // centres.
            float deg = Mathf.Rad2Deg * Mathf.Acos(dotn);

            Vector3 projParallel = dot / Mathf.Pow( trainHeadTileTraversalVector.magnitude, 2.0f ) * trainHeadTileTraversalVector;
            float projParallelMag = projParallel.magnitude;

            // Taken from a magnitude, so X is never negative: moving away from the previous tile
            // reads the same as moving toward it.
            float percOfTileX = projParallelMag / travVecMag;

            bool rewinding = false;
            if ( deg < 45.0f )
            {
                rewinding = true;
            }

            // Pythagoras: the part of the head's offset perpendicular to the traversal vector.
            float sqrtTerm = Mathf.Sqrt(Mathf.Pow(trainHeadLocationMag, 2.0f) - Mathf.Pow(projParallelMag, 2.0f));
            float percOfTileY = sqrtTerm / travVecMag;


            // what is this follower's tile position?
            // how many tiles between the last tile and us?
            int[] followerTileInfo = null;
            int[] trainHeadFollowerTrailTile = null;

            // pastX is the move one step earlier on the path than this follower's, futureX one
            // step later, toward the head; a missing one falls back to the follower's own centre.
            int pastX = (trainMoves.Count - 1) - idInTrain - 1;
            if ( pastX >= 0 )
            {
                followerTileInfo = trainMoves[ pastX ];
            }

            int futureX = (trainMoves.Count - 1) - idInTrain + 1;
            // train's behind you? the follower must become dumb
            if ( futureX < trainMoves.Count )
            {
                trainHeadFollowerTrailTile = trainMoves[ futureX ];
            }

            int[] myTileInfo = trainMoves[ (trainMoves.Count - 1) - idInTrain ];
            var myCharPos = levelSection.WorldPositionForTile( myTileInfo[ 0 ], myTileInfo[ 1 ] );

            var followerTileCenter = (followerTileInfo == null) ? myCharPos : levelSection.WorldPositionForTile( followerTileInfo[ 0 ], followerTileInfo[ 1 ] );
            var followerTileCenterDIRECTIONAL = (trainHeadFollowerTrailTile == null) ? myCharPos : levelSection.WorldPositionForTile( trainHeadFollowerTrailTile[ 0 ], trainHeadFollowerTrailTile[ 1 ] );

            float totalTileDist = (myCharPos - followerTileCenterDIRECTIONAL).magnitude;
            // Both neighbours are replaced by the midpoint toward them, the shared tile boundary,
            // so the offsets below stay within half a tile.
            followerTileCenter = myCharPos + (( followerTileCenter - myCharPos ) * 0.5f );
            followerTileCenterDIRECTIONAL = myCharPos + ( ( followerTileCenterDIRECTIONAL - myCharPos ) * 0.5f);

            // Rewinding pulls the follower toward its rear boundary by X; otherwise it moves
            // toward its front boundary by the larger of X and Y, so X 0.2 and Y 0.6 take it 60%
            // of the way.
            if ( rewinding )
            {
                var followerTileVector = (followerTileCenter - myCharPos);
                lastFollowerTargetTileOffset = followerTileVector * percOfTileX;
                tgtPos = myCharPos + lastFollowerTargetTileOffset;
            }
            // rewinding a lil bit? depends on the angle
            else 
            {
                var followerTileVector = (followerTileCenterDIRECTIONAL - myCharPos);
                lastFollowerTargetTileOffset = followerTileVector * Mathf.Max(percOfTileY, percOfTileX);
                tgtPos = myCharPos + lastFollowerTargetTileOffset;
            }

            int[] followerCarefulTileInfo = null;
            // With at least two moves behind this follower, the tip offset is rewritten: the
            // follower's offset length, pointing from its rear neighbour's centre toward the rear
            // boundary, flipped when rewinding. Followers run after the head in OnPathDragUpdate,
            // so the last follower that reaches this block replaces the head's value.
            int followerCarefulTileX = (trainMoves.Count - 1) - idInTrain - 2;
            if ( followerCarefulTileX >= 0 )
            {
                followerCarefulTileInfo = trainMoves[ pastX ];
                var followerCarefulCenter = levelSection.WorldPositionForTile( followerCarefulTileInfo[ 0 ], followerCarefulTileInfo[ 1 ] );
                offsetForLinePathTip = (followerTileCenter - followerCarefulCenter).normalized * lastFollowerTargetTileOffset.magnitude * (rewinding ? -1 : 1);
            }

            return tgtPos;
        }

        /// <summary>
        /// Places a follower from the head's distances to three points: the rear boundary, its own
        /// centre and the front boundary. totalTileDist is the full centre-to-centre distance to
        /// the front tile, taken before the halving.
        /// </summary>
        Vector3 GetTargetPosForTrainHeadFollowerV1(int idInTrain, List< int[] > trainMoves, Vector3 trainHeadPos)
        {
            int[] myTileInfo = trainMoves[ (trainMoves.Count - 1) - idInTrain ];

            int[] trailTileInfo = null;
            int[] headFollowerTrailTile = null;

            int pastX = (trainMoves.Count - 1) - idInTrain - 1;
            if ( pastX >= 0 )
            {
                trailTileInfo = trainMoves[ pastX ];
            }

            int futureX = (trainMoves.Count - 1) - idInTrain + 1;
            // train's behind you? the follower must become dumb
            if ( futureX < trainMoves.Count )
            {
                headFollowerTrailTile = trainMoves[ futureX ];
            }

            var followerCharPos = levelSection.WorldPositionForTile( myTileInfo[ 0 ], myTileInfo[ 1 ] );
            var followerTrailTileCenter = (trailTileInfo == null) ? followerCharPos : levelSection.WorldPositionForTile( trailTileInfo[ 0 ], trailTileInfo[ 1 ] );
            var followerTrailTileCenterDIRECTIONAL = (headFollowerTrailTile == null) ? followerCharPos : levelSection.WorldPositionForTile( headFollowerTrailTile[ 0 ], headFollowerTrailTile[ 1 ] );

            float totalTileDist = (followerCharPos - followerTrailTileCenterDIRECTIONAL).magnitude;
            followerTrailTileCenter = followerCharPos + ( ( followerTrailTileCenter - followerCharPos ) * 0.5f );
            followerTrailTileCenterDIRECTIONAL = followerCharPos + ((followerTrailTileCenterDIRECTIONAL - followerCharPos) * 0.5f);

            Vector3[] tilePositionArr = new Vector3[] {
                followerTrailTileCenter,
                followerCharPos,
                followerTrailTileCenterDIRECTIONAL
            };

            var distanceToArr = new float[ 3 ];
            bool handleRight = true;

            // handleRight stays true only when the head is closer than one full tile spacing to
            // all three points.
            for ( int i = 0; i < tilePositionArr.Length; i++ )
            {
                var pos = tilePositionArr[ i ];
                distanceToArr[ i ] = (trainHeadPos - pos).magnitude;
                if ( distanceToArr[ i ] >= totalTileDist )
                {
                    handleRight = false;
                }
            }

            var softTargetOffset = Vector3.zero;

            float totalOne = distanceToArr[ 0 ] + distanceToArr[ 1 ];
            float totalTwo = distanceToArr[ 1 ] + distanceToArr[ 2 ];

            // Projects the head onto the line through the centre and the boundary on the side
            // picked by the distance sums. Vector2.Dot converts its arguments to Vector2, so only
            // x and y enter the projection.
            if ( handleRight )
            {
                if ( totalOne > totalTwo )
                {
                    var toEdgeCenter = followerCharPos - followerTrailTileCenter;
                    var toTrainHead = trainHeadPos - followerTrailTileCenter;
                    var overlap = followerTrailTileCenter + (Vector2.Dot(toTrainHead, toEdgeCenter) / (float)Mathf.Pow(toEdgeCenter.magnitude, 2.0f)) * toEdgeCenter;
                    softTargetOffset = overlap;
                }
                else 
                {
                    var toEdgeCenter = followerCharPos - followerTrailTileCenterDIRECTIONAL;
                    var toTrainHead = trainHeadPos - followerTrailTileCenterDIRECTIONAL;
                    var overlap = followerTrailTileCenterDIRECTIONAL + (Vector2.Dot(toTrainHead, toEdgeCenter) / (float)Mathf.Pow(toEdgeCenter.magnitude, 2.0f)) * toEdgeCenter;
                    softTargetOffset = overlap;
                }
            }
            else 
            {
                // Otherwise interpolates from the nearer point of a pair toward the farther one by
                // where totalTileDist falls between their distances: distances 1.5 and 2.5 with
                // spacing 2 give 0.5. Vector3.Lerp clamps the factor to 0..1.
                if ( distanceToArr[ 1 ] >= totalTileDist || distanceToArr[ 2 ] >= totalTileDist )
                {
                    float lower = Mathf.Min(distanceToArr[ 1 ], distanceToArr[ 2 ]);
                    float upper = Mathf.Max(distanceToArr[ 1 ], distanceToArr[ 2 ]);

                    var interp = (totalTileDist - lower) / (upper - lower);
                    softTargetOffset = distanceToArr[ 1 ] < distanceToArr[ 2 ] ? Vector3.Lerp(tilePositionArr[ 1 ], tilePositionArr[ 2 ], interp) : Vector3.Lerp(tilePositionArr[ 2 ], tilePositionArr[ 1 ], interp);
                }
                else 
                {
                    float lower = Mathf.Min(distanceToArr[ 0 ], distanceToArr[ 1 ]);
                    float upper = Mathf.Max(distanceToArr[ 0 ], distanceToArr[ 1 ]);
                    var interp = (totalTileDist - lower) / (upper - lower);
                    softTargetOffset = distanceToArr[ 0 ] < distanceToArr[ 1 ] ? Vector3.Lerp(tilePositionArr[ 0 ], tilePositionArr[ 1 ], interp) : Vector3.Lerp(tilePositionArr[ 1 ], tilePositionArr[ 0 ], interp);
                }

            }

            return softTargetOffset;
        }

        /// <summary>
        /// Returns a nudge of the given magnitude along a grid axis toward a neighbouring move: the
        /// earlier move when rewinding, the later one otherwise, or zero when that neighbour
        /// doesn't exist.
        /// </summary>
        Vector3 GetSoftOffsetForTrainHeadFollower(int idInTrain, List< int[] > trainMoves, float trainHeadDragMagnitude, bool rewinding)
        {
            int[] myTileInfo = trainMoves[ (trainMoves.Count - 1) - idInTrain ];
            int[] followerTileInfo = null;

            if ( rewinding )
            {
                int pastX = (trainMoves.Count - 1) - idInTrain - 1;
                if ( pastX < 0 )
                {
                    return Vector3.zero;    
                }
                followerTileInfo = trainMoves[ pastX ];
            }
            else 
            {
                int futureX = (trainMoves.Count - 1) - idInTrain + 1;
                if ( futureX >= trainMoves.Count )
                {
                    return Vector3.zero;    
                }
                followerTileInfo = trainMoves[ futureX ];
            }

            // Same column: a neighbour with smaller y gives +grid up, anything else -grid up,
            // including a neighbour on the same tile. Different column: smaller x gives -right,
            // larger +right, and y is ignored.
            var softOffset = Vector3.zero;

            // T, B
            if ( followerTileInfo[ 0 ] == myTileInfo[ 0 ] )
            {
                bool above = followerTileInfo[ 1 ] < myTileInfo[ 1 ];
                softOffset = above ? levelSection.gridTransform.up * trainHeadDragMagnitude : -levelSection.gridTransform.up * trainHeadDragMagnitude;
            }
            else if ( followerTileInfo[ 0 ] < myTileInfo[ 0 ] )
            {
                softOffset = -levelSection.gridTransform.right * trainHeadDragMagnitude;
            }
            else 
            {
                softOffset = levelSection.gridTransform.right * trainHeadDragMagnitude;
            }

            return softOffset;
        }

        /// <summary>
        /// Takes the first pool instance that is inactive in the hierarchy and does nothing once
        /// all are active. A character still hiding stays active, so it isn't reused until
        /// OnCharacterFinished deactivates it.
        /// </summary>
        void ActivateCharacterOutline()
        {
            for ( int i = 0; i < outlineInstances.Count; i++ )
            {
                if ( !outlineInstances[i].gameObject.activeInHierarchy )
                {
                    outlineInstances[i].gameObject.SetActive( true );
                    outlineInstances[i].ShowUp();
                    activeOutlines.Add(outlineInstances[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// Only characters active in the hierarchy are touched; each is deactivated, told to Hide
        /// and dropped from activeOutlines.
        /// </summary>
        void DeactivateAllCharacterOutlines()
        {
            for ( int i = 0; i < outlineInstances.Count; i++ )
            {
                if ( outlineInstances[i].gameObject.activeInHierarchy )
                {
                    outlineInstances[i].gameObject.SetActive( false );
                    outlineInstances[i].Hide();
                    if ( activeOutlines.Contains( outlineInstances[i] ) )
                    {
                        activeOutlines.Remove(outlineInstances[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Surplus characters at the tail of activeOutlines are only told to Hide; removal waits
        /// for OnCharacterFinished. With 4 active and 2 needed, indices 3 and 2 hide.
        /// </summary>
        void RefreshOutlineStates(int outlinesNeeded)
        {
            int curActiveInstances = activeOutlines.Count;
            // take care of those outlines, call activate/deactivate and do setTargetPos per outline
            if ( outlinesNeeded > curActiveInstances )
            {
                int difference = outlinesNeeded - curActiveInstances; // should be at least 1
                for ( int i = 0; i < difference; i++ )
                {
                    ActivateCharacterOutline();
                }
            }

            if ( outlinesNeeded < curActiveInstances )
            {
                int difference = curActiveInstances - outlinesNeeded;
                for ( int i = 0; i < difference; i++ )
                {
                    activeOutlines[ curActiveInstances - i - 1 ].Hide();
                }
            }
        }

        /// <summary>
        /// OnFinished callback of every pooled character: deactivating it makes it available to
        /// ActivateCharacterOutline again.
        /// </summary>
        void OnCharacterFinished(TMPCharacter outlineChar)
        {
            outlineChar.gameObject.SetActive( false );
            activeOutlines.Remove( outlineChar );
        }

        /// <summary>
        /// Reads lastTrainMoves, so it must follow an OnPathDragUpdate. Characters that aren't
        /// hiding get tile centres in list order; trainIter counts only those, so a hiding
        /// character doesn't use up a tile.
        /// </summary>
        public void OnTrainMoveStart()
        {
            trainMovementInProgress = true;

            // reset all active outlines to idle, set up ref positions for the move anim
            int trainIter = 0;
            for ( int i = 0; i < activeOutlines.Count; i++ )
            {
                TMPCharacter outline = activeOutlines[i];
                outline.Idle(false);
                outline.Blink(false);

                // dont mess with hidden ones
                if ( !outline.IsHiding() )
                {
                    int[] movedToPosition = lastTrainMoves[(lastTrainMoves.Count - 1) - trainIter];
                    Vector3 targetPos = levelSection.WorldPositionForTile( movedToPosition[ 0 ], movedToPosition[ 1 ] );

                    targetPos = ApplyGridOffsets(targetPos);
                    outline.SetTargetPosition( targetPos );

                    trainIter++;
                }
            }

            // Starts the reached-tile count fresh for each move.
            matchedIndices.Clear();
        }

        public void OnTrainMovementUpdate(Train train, List< int[] > trainMoves, int idx)
        {
            // Eases the tip offset toward zero each frame; at 60 frames per second about a sixth
            // of what remains goes per update.
            offsetForLinePathTip = Vector3.Lerp( offsetForLinePathTip, Vector3.zero, Time.deltaTime * 10.0f );

            TileGrid grid = levelSection.sectionTileGrid;

            // Linear tile index: x and y made grid-local by the offsets, then x + y * width. Width
            // 8, zero offsets and tile (3,2) give 19.
            int movedToTileIdx = trainMoves[idx][0] - grid.offsetX + (trainMoves[idx][1] - grid.offsetY) * grid.width;
            int curTrainIdInMoveIdx = -1;

            // Scans the path from its end for the first tile equal to move idx.
            // curTrainIdInMoveIdx starts at -1 and counts tiles passed, so a match on the last
            // move stays at -1 and isn't recorded, while one step back gives 0. Only positions
            // that have an active character are added.
            for (int i = trainMoves.Count - 1; i >= 0; i--)
            {
                int[] tilePos = trainMoves[i];
                int tileIdx = tilePos[0] - grid.offsetX + (tilePos[1] - grid.offsetY) * grid.width;
                if ( movedToTileIdx == tileIdx )
                {
                    // we have less outlines than train moves
                    if ( curTrainIdInMoveIdx > -1 && curTrainIdInMoveIdx < activeOutlines.Count )
                    {
                        matchedIndices.Add(movedToTileIdx);
                    }
                    break;
                }
                curTrainIdInMoveIdx++;
            }

            // Fires once distinct reached tiles cover every active character; each then plays
            // Match with delays 0.2, 0.3, 0.4 and so on. With no active characters the check
            // passes but nothing plays.
            if ( matchedIndices.Count >= activeOutlines.Count )
            {
                for (int i = 0; i < activeOutlines.Count; i++ )
                {
                    activeOutlines[ i ].Match( 0.2f + (float)i * 0.1f );
                }
            }

        }

        /// <summary>
        /// Finds the pointer tile's first position on the path. Only when it is there and isn't the
        /// first move does it return the larger of the pointer's offsets from the tile centre along
        /// the grid's up and right axes, and set rewinding when the pointer is closer to the
        /// previous move's centre than the tile centre is. Otherwise it returns 0 with rewinding
        /// false.
        /// </summary>
        float GetDragDeltaMagnitude( List< int[] > trainMoves, out bool rewinding )
        {
            rewinding = false;

            Vector3 worldPos = levelSection.GetWorldPositionOnGrid(Input.mousePosition);
            int[] tilePos = levelSection.GetTilePositionAtScreenPos(Input.mousePosition);
            Vector3 tileCenterPos = levelSection.WorldPositionForTile(tilePos[0], tilePos[1]);
            Vector3 tileToCurrent = worldPos -  tileCenterPos;

            int trainHeadIdx = -1;
            float distanceFromTrack = 0.0f;

            for (int i = 0; i < trainMoves.Count; i++ )
            {
                int[] move = trainMoves[i];
                if ( move[0] == tilePos[0] && move[1] == tilePos[1] )
                {
                    trainHeadIdx = i; 
                    break;
                }
            }

            if ( trainHeadIdx > 0 )
            {
                int[] prevMove = trainMoves[trainHeadIdx - 1];
                Vector3 prevTilePos = levelSection.WorldPositionForTile(prevMove[0], prevMove[1]);

                Vector3 up = levelSection.gridTransform.up;
                Vector3 right = levelSection.gridTransform.right;

                Vector3 toMouseVerticalProj = Vector3.Dot(tileToCurrent, up) / (float)Mathf.Pow(up.magnitude, 2.0f) * up;
                Vector3 toMouseHorizontalProj = Vector3.Dot(tileToCurrent, right) / (float)Mathf.Pow(right.magnitude, 2.0f) * right;

                distanceFromTrack = Mathf.Max(toMouseHorizontalProj.magnitude, toMouseVerticalProj.magnitude);

                var trainTileToMouse = prevTilePos - worldPos;
                var trainTileToHead = prevTilePos - tileCenterPos;

                if ( trainTileToMouse.magnitude < trainTileToHead.magnitude )
                {
                    rewinding = true;
                }
            }

            return distanceFromTrack;
        }

        public Vector3 GetOffsetForLinePathTip()
        {
            return offsetForLinePathTip;
        }

        /// <summary>
        /// Set only by the head step of OnPathDragUpdate.
        /// </summary>
        public Vector3 GetTrainHeadScreenPos()
        {
            return trainHeadCharacterScreenPos;
        }

    }

}
