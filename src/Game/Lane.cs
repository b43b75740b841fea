using System.Collections.Generic;
using UnityEngine;
using Util;
using Game;
using Game.Boosters;
using Game.Tiles;
using Util.Tweens;
using Random = UnityEngine.Random;

namespace Game
{
	/// <summary>
	/// One lane: a path of board tiles from its root, a queue train that refills from the tail and
	/// a draggable train split off below the cut-off.
	/// </summary>
	public class Lane
	{
		public class AppliedBoosterInfo
		{
			/// <summary>
			/// posInTrain is never used as the new position; CreateBoosterReapplicationMappings
			/// avoids it.
			/// </summary>
			public int posInTrain; // the position of the boosted piece in the train
			public int trainLen;   // the total length of the train when the piece was boosted
			public Booster booster;  // the booster used

			public AppliedBoosterInfo()
			{ }
		}

		public List<int[]> path = new List<int[]>();

		public int laneCutoff = 3;

		// which lane, root of lane path
		private LevelSection levelSection;
		public int x;
		public int y;

		public Train draggableTrain;
		public Train queueTrain;

		// number of trains remaining in the supplyqueue
		public int supplyLeft;

		// location of lane boundary in lane path: trains slower than this will move the entire length of train, train faster than this will only move to this boundary 
		public bool spawnCutOffSprite;
		public PooledSprite cutoffSprite;
		public bool locked = false;

		// which boosters are applied in the train (null if not used).
		public List<AppliedBoosterInfo> appliedBoosters;

		public List<AppliedBoosterInfo> boostersToReapply;
		private Dictionary<int, Booster> boosterReapplicationMap; // maps train pos to booster type
		/// <summary>
		/// Set when a Train Changer booster clears the queue, so the next refill must not repeat
		/// the previous colours.
		/// </summary>
		private bool requestedUniqueRefill = false;

		public List<int> prevTrainColors;

		public Lane(LevelSection levelSection, int x, int y, int laneCutoff, int supplyLeft)
		{
			this.levelSection = levelSection;
			this.x = x;
			this.y = y;
			this.laneCutoff = laneCutoff;
			this.supplyLeft = supplyLeft;

			GamePrefs gamePrefs = levelSection.sectionController.matchLogic.gamePrefs;

			appliedBoosters = new List<AppliedBoosterInfo>();
			boostersToReapply = new List<AppliedBoosterInfo>();
			prevTrainColors = new List<int>();

			InitializeLanePath();
			// The path has to be built first because the cut-off is clamped to its length.
			UpdateLaneCutoffPosition();
		}

		public void CleanUp()
		{
			ClearTrains();
			if (cutoffSprite != null)
			{
				levelSection.DestroyPooledSprite(cutoffSprite);
				cutoffSprite = null;
			}
		}

		public void ClearTrains()
		{
			ClearQueueTrain();
			ClearDraggableTrain();
		}

		public void ClearDraggableTrain()
		{
			if (draggableTrain != null)
			{
				draggableTrain.Clear();
				draggableTrain = null;
			}
		}

		public void ClearQueueTrain()
		{
			if (queueTrain != null)
			{
				// Super and Joker boosters are kept for reapplication only when a Train Changer
				// was used on this train.
				if (HasBoosterApplied(Booster.BoosterType.TrainChanger))
				{
					// try to preserve special trains, like jokers every other trains
					// on Train Changer boosters.
					requestedUniqueRefill = true;

					foreach(AppliedBoosterInfo abi in appliedBoosters)
					{
						if (abi.booster.Type == Booster.BoosterType.Super || abi.booster.Type == Booster.BoosterType.Joker)
						{
							boostersToReapply.Add(abi);
						}
					}
				}
				else
				{
					requestedUniqueRefill = false;
				}

				queueTrain.Clear();
				queueTrain = null;
			}

			// Applied boosters are cleared even when there is no queue train.
			appliedBoosters.Clear();
		}

		public void ClearBoosterTracking()
		{
			appliedBoosters.Clear();
			boostersToReapply.Clear();

			if (boosterReapplicationMap != null)
			{
				boosterReapplicationMap.Clear();
				boosterReapplicationMap = null;
			}
		}

		bool HasBoosterApplied(Booster.BoosterType boosterType)
		{
			foreach(AppliedBoosterInfo info in appliedBoosters)
			{
				if (info.booster.Type == boosterType)
				{
					return true;
				}
			}

			return false;
		}

		public void InitializeLanePath()
		{
			HashSet<int> addedTiles = new HashSet<int>();
			AddLanePathSquare(addedTiles, x, y);
		}

		/// <summary>
		/// Follows the lane depth-first, taking the first unvisited LanePath neighbour and stopping
		/// at a dead end, so a branching path only keeps one branch.
		/// </summary>
		private void AddLanePathSquare(HashSet<int> addedTiles, int x, int y, int nidx = 0)
		{
			path.Add(new int[] { x, y });
			addedTiles.Add(levelSection.GetTileIndex(x, y));

			// try neighbors in CW order - the rarer path to follow
			for (int i = 0; i < 4; i++)
			{
				// Search starts at the direction just moved in, so a straight line is preferred
				// before turning clockwise.
				int idx = (nidx + i) % 4;

				int xx = x + TileGridResources.clockwiseNeighbors[idx][0];
				int yy = y + TileGridResources.clockwiseNeighbors[idx][1];

				BgBlock laneBlock = levelSection.GetBgBlockAt(xx, yy);
				if (laneBlock != null && laneBlock.blockInfo.blockType == BgBlockType.LanePath)
				{
					int laneIdx = levelSection.GetTileIndex(xx, yy);
					if (!addedTiles.Contains(laneIdx))
					{
						AddLanePathSquare(addedTiles, xx, yy, idx);
						return;
					}
				}
			}
		}

		public void UpdateLaneCutoffPosition()
		{
			Sprite cutoffSpriteData = levelSection.sectionController.matchLogic.laneCutoffSprite;

			// A cut-off past the end of the path is clamped to the path length; a cut-off of 0 or
			// less leaves the sprite untouched.
			if (laneCutoff > path.Count)
			{
				laneCutoff = path.Count;
			}

			if (laneCutoff > 0 && laneCutoff <= path.Count)
			{
				int[] cc = path[laneCutoff - 1];
				int[] nextcc = null;

				if (laneCutoff < path.Count)
				{
					nextcc = path[laneCutoff];
				}
				else if (laneCutoff == path.Count && path.Count > 1)
				{
					// reached end, get the direction of the intersection from the previous neighbors
					int[] pcc = path[laneCutoff - 2];
					int[] dir = new int[] { cc[0] - pcc[0], cc[1] - pcc[1] };

					// use the current neighbor like
					nextcc = new int[] { cc[0] + dir[0], cc[1] + dir[1] };
				}

				if (nextcc != null)
				{
					if (spawnCutOffSprite)
					{
						if (cutoffSprite == null)
						{
							cutoffSprite = levelSection.SpawnPooledSprite(cutoffSpriteData, new Vector3());
						}

						// this sprite is a child of the blockEffectLayer
						Vector3 pos = levelSection.WorldPositionForTile(cc[0], cc[1]);
						Vector3 nextPos = levelSection.WorldPositionForTile(nextcc[0], nextcc[1]);
						
						// The sprite sits halfway between the cut-off tile and the tile after it,
						// marking the boundary between them.
						cutoffSprite.gameObject.transform.position = Vector3.Lerp(pos, nextPos, 0.5f);
						// Equal x means the two tiles are stacked vertically, so the boundary
						// between them is turned 90 degrees.
						if (cc[0] == nextcc[0])
						{
							// vertical line
							cutoffSprite.gameObject.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
						}
						else
						{
							// horizontal line
							cutoffSprite.gameObject.transform.localRotation = Quaternion.identity;
						}
					}
				}
				else
				{
					// no line, cut off is full lane
					if (cutoffSprite != null)
					{
						levelSection.DestroyPooledSprite(cutoffSprite);
						cutoffSprite = null;
					}
				}
			}
		}

		public void SetCutoff(int cutoff)
		{
			// clamp it between 1 and the path length,
			laneCutoff = Mathf.Clamp(cutoff, 1, path.Count);
			UpdateLaneCutoffPosition();

			// check if current train is over the lane cut off, cut off
			// portions that don't need to be there, add back to queued train
			if (draggableTrain != null && draggableTrain.trainPieces.Count != laneCutoff)
			{
				queueTrain.AbsorbTrainPieces(draggableTrain);
				draggableTrain.Clear();
				draggableTrain = null;
			}
		}

		public IEnumerable<Train> GetTrains()
		{
			if (queueTrain != null)
			{
				yield return queueTrain;
			}
			if (draggableTrain != null)
			{
				yield return draggableTrain;
			}
		}

		public void ApplyBooster(Train train, TrainPiece trainPiece, Booster booster)
		{
			// store position of the piece so that it can be reapplied later if necessary.
			int posInTrain = 0;
			int trainLen = 0;

			if (train != null && trainPiece != null)
			{
				posInTrain = train.GetTrainPiecePosInTrain(trainPiece);
				trainLen = train.trainPieces.Count;
			}

			AppliedBoosterInfo info = new AppliedBoosterInfo();
			info.posInTrain = posInTrain;
			info.trainLen = trainLen;
			info.booster = booster;

			appliedBoosters.Add(info);
		}

		public void Update()
		{
			if (queueTrain != null)
			{
				queueTrain.Update();
			}
			if (draggableTrain != null)
			{
				draggableTrain.Update();
			}
		}

		// snakes the queue train from the tail of thet lane to fill up the train.
		public System.Collections.IEnumerator AnimateTrainLaneRewind()
		{
			Lane lane = this;

			// spawn queue train using the refill
			if (lane.queueTrain == null)
			{
				// A new queue train starts at the tail, the last tile of the path.
				int[] tailPos = lane.path[lane.path.Count - 1];
				lane.queueTrain = new Train(levelSection, tailPos[0], tailPos[1]);
			}

			Train train = lane.queueTrain;

			// get the lane index to the front of the train
			int idxInLane = lane.path.Count - 1;
			if (train.trainPieces.Count > 0)
			{
				TrainPiece frontTrainPiece = train.trainPieces[0];
				for (int i = 0; i < lane.path.Count; i++)
				{
					if (frontTrainPiece.x == lane.path[i][0] && frontTrainPiece.y == lane.path[i][1])
					{
						idxInLane = i;
						break;
					}
				}
			}
			else
			{
				// With an empty train the whole path is refilled; otherwise only the tiles in
				// front of the current front piece.
				idxInLane = lane.path.Count;
			}

			int newPieceCount = idxInLane;

			// notify the train a refill, generate the set of pieces to dispense from the lane
			train.OnTrainRefillBegin(levelSection.sectionTileGrid, newPieceCount, CanRepeatTrainComposition(), prevTrainColors);

			// generate colors for slugs in advance, clear the slug queue for this lane.
			CharacterLogic.ClearCounter();

			// animate the new train starting at the tail of the lane.
			for (int i = newPieceCount - 1; i >= 0; i--)
			{
				int[] move = lane.path[i];
				TrainPiece trainPiece = SpawnPieceInLane(lane);

				// Piece i = newPieceCount - 1 is position 0, so positions count from the first
				// piece spawned.
				int posInTrain = newPieceCount - i - 1;
				lane.CheckForBoosterReapplication(trainPiece, posInTrain, newPieceCount);

				// same animation used for normal drag train move
				List<Tweener> animList = levelSection.AnimateSingleTrainMove(train, move, i == 0, 0.1f, true);

				Tweener t = new MultiTweener(animList);
				while (!t.IsDone)
				{
					yield return null;
					t.Update();
				}
			}
			
			App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Minion_Spawn");

			// Reapplication data only applies to this one refill, so it is cleared once all pieces
			// are placed.
			lane.ClearBoosterTracking();

			// Save the colors of this new set of minions.
			SaveTrainColorComposition(train);

			// split off the train below the cut-off line into the draggable train
			if (train.trainPieces.Count > 0 && lane.draggableTrain == null)
			{
				// The front laneCutoff - 1 split index makes the draggable train as long as the
				// cut-off.
				train.SplitOffFront(lane.laneCutoff - 1, out lane.draggableTrain);
			}

			// train supply may need to be updated depending on the game rules.
			levelSection.sectionController.matchLogic.UpdateLaneSupply();
			// The lane is unlocked only after refill and split are done, so it cannot be dragged
			// while animating.
			lane.locked = false;

			train.OnTrainRefillEnd();
		}

		// otherwise, generate the tile for a single train piece to put at the beginning of the lane train.
		private TrainPiece SpawnPieceInLane(Lane lane)
		{
			Train train = lane.queueTrain;
			TrainPiece pendingTrainPiece = null;

			int[] firstPos = lane.path[lane.path.Count - 1];
			int cursorX = firstPos[0];
			int cursorY = firstPos[1];

			// spawn the pieces on the next piece to be filled
			pendingTrainPiece = SpawnTrainPiece(cursorX, cursorY, train.GenerateTrainTileAtPosition(cursorX, cursorY));
			pendingTrainPiece.ethereal = true; // we want them to move into position, so tell the engine that this should be rendered moving

			train.AddTrainPiece(pendingTrainPiece);

			return pendingTrainPiece;
		}

		bool CanRepeatTrainComposition()
		{
			GamePrefs gamePrefs = levelSection.sectionController.matchLogic.gamePrefs;

			// With one colour, every refill must repeat the same composition anyway.
			if (gamePrefs.numColors <= 1)
			{
				return true;
			}

			if (requestedUniqueRefill)
			{
				return false;
			}

			return true;
		}

		void SaveTrainColorComposition(Train train)
		{
			prevTrainColors.Clear();
			foreach (TrainPiece piece in train.trainPieces)
			{
				prevTrainColors.Add(piece.tile);
			}
		}

		public TrainPiece SpawnTrainPiece(int i, int j, int tileColor)
		{
			// verify constraints
			GamePrefs gamePrefs = levelSection.sectionController.matchLogic.gamePrefs;

			TrainPiece pendingTrainPiece = new TrainPiece();
			pendingTrainPiece.tile = tileColor;
			pendingTrainPiece.x = i;
			pendingTrainPiece.y = j;

			// Tile 18 is not drawn as a character sprite.
			if (tileColor == 18)
			{
				pendingTrainPiece.isCharacterSprite = false;
			}

			// determine here what tile is under train piece
			TileGrid gp = levelSection.GetTileGridAt(i, j);
			if (gp != null)
			{
				int gridPosTileType = gp.GetTileAtLevelCoord(i, j);
				pendingTrainPiece.coveredTile = gridPosTileType;
			}

			CreateTrainModel(pendingTrainPiece);

			pendingTrainPiece.spriteObj.transform.SetParent(levelSection.gridTransform);
			pendingTrainPiece.spriteObj.transform.position = levelSection.WorldPositionForTrainPiece(pendingTrainPiece);

			// notify bg blocks to respond to receive train individually.
			List<BgBlock> overBlocks = new List<BgBlock>(levelSection.backgroundLayer.GetInteractiveBlocksAt(pendingTrainPiece.x, pendingTrainPiece.y));
			foreach (BgBlock block in overBlocks)
			{
				block.OnTrainTouch(pendingTrainPiece);
			}

			return pendingTrainPiece;
		}

		//  CreateTrainModel
		//
		//  Used for creating/instanitating the model and setting up all child properties (visual effect and materials).
		//  It is also responsible for turning off all unused materials so that they are disabled and cannot be seen
		//    in game.
		private void CreateTrainModel(TrainPiece trainPiece)
		{
			// Special blocks get no character model.
			if (TileGridResources.IsSpecialBlock(trainPiece.tile))
			{
				return;
			}
			MatchLogic matchLogic = levelSection.sectionController.matchLogic;
			PooledObject po = matchLogic.GetCharacter(trainPiece.tile);
			CharacterLogic cl = po.gameObject.GetComponent<CharacterLogic>();

			CharacterLogic.AssignIndex(cl);

			trainPiece.UpdateTrainModel(po);

			po.transform.rotation = levelSection.gridTransform.rotation * cl.GetRotationOffset();

			cl.Init(matchLogic);
			cl.CurrentAction = CharacterLogic.ActionType.Idle;
			cl.SetShadowCastDirection(-levelSection.gridTransform.forward);
		}

		public static void ConfigureTrainCharacter(CharacterLogic charLogic, int tileIndex)
		{
			foreach (SkinnedMeshRenderer skinnedRenderer in charLogic.characterModel.GetComponentsInChildren<SkinnedMeshRenderer>())
			{
				skinnedRenderer.sortingOrder = 1;
			}
			charLogic.SetTile(tileIndex);
			charLogic.CurrentAction = CharacterLogic.ActionType.Idle;
		}
	
		#region BoosterReapplication

		private void CreateBoosterReapplicationMappings(int newTrainPieceCount)
		{
			if (boosterReapplicationMap != null)
			{
				return;
			}

			boosterReapplicationMap = new Dictionary<int, Booster>();

			int numBoosters = boostersToReapply.Count;

			List<int> alreadyUsedIndices = new List<int>();
			for (int i = 0; i < numBoosters; i++)
			{
				int idx;
				// The draw repeats until it finds an unused index that is not the booster's old
				// position; if there are more boosters than free positions, this never ends.
				do
				{
					idx = Random.Range(0, newTrainPieceCount);
				}
				while (alreadyUsedIndices.Contains(idx) || boostersToReapply[i].posInTrain == idx);

				alreadyUsedIndices.Add(idx);
				boosterReapplicationMap.Add(idx, boostersToReapply[i].booster);
			}
		}

		public void CheckForBoosterReapplication(TrainPiece trainPiece, int piecePosInTrain, int respawningTrainLength)
		{
			// The map is built once per refill from the first piece's call, and is kept until
			// ClearBoosterTracking.
			CreateBoosterReapplicationMappings(respawningTrainLength);

			if (boosterReapplicationMap.ContainsKey(piecePosInTrain))
			{
				Booster b = boosterReapplicationMap[piecePosInTrain];

				if (b.Type == Booster.BoosterType.Joker)
				{
					trainPiece.MakeSpecialCharacter(TrainPiece.SpecialCharacterType.Joker);
				}
				if (b.Type == Booster.BoosterType.Super)
				{
					trainPiece.MakeSpecialCharacter(TrainPiece.SpecialCharacterType.SuperMinion);
				}
			}
		}

		#endregion
	}  // End of Lane class.
}
