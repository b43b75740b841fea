/*
 * Keeps a train as an ordered list of TrainPiece objects for one level section, head first, and
 * picks the color for each new piece according to the spawn mode in GamePrefs. In
 * RandomDifferentColor mode, OnTrainRefillBegin fills refillSequence, each
 * GenerateTrainTileAtPosition call takes the next entry, and OnTrainRefillEnd empties it again.
 * Trains can be split at a piece index and merged by putting one train's pieces in front of
 * another's. TrainPiece holds a piece's grid cell, color, pooled character object and
 * special-property flags. Its highlight and transformation tweens only run while Update is called
 * each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Util.Tweens;
using Util;
using System.Linq;
using Game.Tiles;
using Game.Tutorial;

namespace Game {
	public class Train {

		////////////////////////////////////
		//respawn pattern
		List<int> spawnSequence;
		////////////////////////////////////
		public LevelSection levelSection;
		/// <summary>
		/// Index 0 is the head. AddTrainPiece either appends or inserts at the front, and
		/// SplitOffFront and AbsorbTrainPieces move pieces between trains without changing their
		/// relative order.
		/// </summary>
		public List<TrainPiece> trainPieces;

		/// <summary>
		/// One color per piece to refill. It is built in OnTrainRefillBegin and read in order by
		/// GenerateTrainTileAtPosition.
		/// </summary>
		private List<int> refillSequence;
		/// <summary>
		/// Read position into refillSequence, reset to 0 at each refill start. Each
		/// GenerateTrainTileAtPosition call in RandomDifferentColor mode uses one entry, so calls
		/// between begin and end must not go past piecesToRefill.
		/// </summary>
		private int currentRefillPieceIdx;

		/// <summary>
		/// Only FixedSequence mode fills spawnSequence. The other modes leave it null and get their
		/// colors elsewhere.
		/// </summary>
		public Train (LevelSection levelSection, int x, int y) {
			GamePrefs prefs = levelSection.sectionController.matchLogic.gamePrefs;
			this.levelSection = levelSection;
			trainPieces = new List<TrainPiece>(8);
			if (prefs.trainSpawnMode == GamePrefs.TrainSpawnMode.FixedSequence) {
				// The 100 colors are reused cyclically, indexed by the current piece count modulo
				// 100.
				spawnSequence = GenerateFixedSpawnSequence(100);
			}
			else {
				spawnSequence = null;
			}

			refillSequence = new List<int>();
		}

		public TrainPiece Head {
			// The train must not be empty here, because the list indexer throws on index 0 of an
			// empty list.
			get { return trainPieces[0]; }
		}

		/// <summary>
		/// Each piece gives back its pooled sprites before the list is emptied. The fixed spawn
		/// sequence is dropped as well and is not rebuilt here.
		/// </summary>
		public void Clear () {
			foreach (var trainPiece in trainPieces) {
				trainPiece.ClearSprites();
			}
			trainPieces.Clear();
			spawnSequence = null;
		}

		public List<int> GetCurrentRefillSequence() {
			// Returns the live list, so a caller's changes affect the colors that are still to be
			// handed out.
			return this.refillSequence;
		}
		
		//This gets called at the start of train refilling to set up some helper members.
		public void OnTrainRefillBegin(TileGrid tg, int piecesToRefill, bool canRepeatTrain, List<int> prevTrain) {
			currentRefillPieceIdx = 0;
			// Returns a random color that is absent from every queued lane train and from recent
			// moves but still on the board, or -1 if there is none.
			int tileColorWithMostNeedOnBoard = GetMostNeededTileColor (tg);

			bool unableToShuffle = false;

			TutorialController tutController = levelSection.sectionController.matchLogic.tutorialController;
			bool trainColorsAreRestricted = tutController == null ? false : tutController.TrainColorsForCurrentTurnAreRestricted ();
			bool swapperColorsAreRestricted = tutController == null ? false : tutController.SwapperColorsForCurrentTrainAreRestricted ();
			// Under tutorial restrictions the forced color is dropped, so every slot takes the
			// tutorial's color for its index.
			if (trainColorsAreRestricted || swapperColorsAreRestricted) {
				tileColorWithMostNeedOnBoard = -1;
			}

			int attempts = 0;

			// When the new train may not repeat the previous one, the tutorial's swapper color
			// list is used instead of the train color list.
			bool swapperUsed = !canRepeatTrain;

			do {
				// Random.Range with integers excludes the maximum, so pieces falls in
				// 1..piecesToRefill. For example, with piecesToRefill 3 and pieces 2, slots 0 and
				// 1 get the needed color and slot 2 gets its own per-index color.
				int pieces = UnityEngine.Random.Range (0, piecesToRefill) + 1;
				refillSequence.Clear ();
				for (int i = 0; i < piecesToRefill; ++ i) {
					if (i < pieces) {
						if (tileColorWithMostNeedOnBoard != -1) {
							refillSequence.Add (tileColorWithMostNeedOnBoard);
						} else {
							refillSequence.Add (GetRefillColorForTrainPieceIdx (i, swapperUsed));
						}
					} else {
						refillSequence.Add (GetRefillColorForTrainPieceIdx (i, swapperUsed));
					}
				}

				if (!trainColorsAreRestricted && !swapperColorsAreRestricted) {
					// Shuffling spreads the needed color across the slots. It is skipped under
					// tutorial restrictions so that slot i keeps the color given for index i.
					refillSequence.Shuffle ();
				}

				// A single piece following a single-piece train is allowed to repeat. This stays
				// true for the rest of the loop.
				if (piecesToRefill == 1 && prevTrain.Count == 1) {
					canRepeatTrain = true;
				}


				// Compares the first piecesToRefill colors, so prevTrain must hold at least that
				// many. An identical roll is retried. On the 16th try attempts becomes 16, and the
				// roll is accepted even if it matches.
				if (!canRepeatTrain) {
					bool isSame = true;
					for (int i = 0; i < piecesToRefill; ++ i) {
						if (prevTrain [i] != refillSequence [i]) {
							isSame = false;
						}
					}

					unableToShuffle = isSame;
					attempts ++;
					if (attempts > 15) {
						unableToShuffle = false;
					}
				}
			} while (unableToShuffle);
		}

		private void GenerateNewFullRefillSequence () {
		}
		
		/// <summary>
		/// This gets called when a train piece is being created to refill the train. This wants the color the given piece should be.
		/// </summary>
		private int GetRefillColorForTrainPieceIdx (int trainPieceIdx, bool swapperUsed = false) {
			TutorialController tutController = levelSection.sectionController.matchLogic.tutorialController;
			bool trainColorsAreRestricted = tutController == null ? false : tutController.TrainColorsForCurrentTurnAreRestricted ();
			bool swapperColorsAreRestricted = tutController == null ? false : tutController.SwapperColorsForCurrentTrainAreRestricted ();
			
			if (!trainColorsAreRestricted && !swapperColorsAreRestricted) {
				return GetRandomColorOnBoard ();
			}

			int allowedTrainColorIdx = 0;
			
			if (swapperUsed && swapperColorsAreRestricted) {
				allowedTrainColorIdx = tutController.GetAllowedSwapperColorForIdx (trainPieceIdx);
			} else if (trainColorsAreRestricted) {
				allowedTrainColorIdx = tutController.GetAllowedTrainColorForIdx (trainPieceIdx);
			}
			
			if (allowedTrainColorIdx != -1) {
				return allowedTrainColorIdx;
			}
			
			return GetRandomColorOnBoard ();
		}

		/// <summary>
		/// This gets called to cleanup the train refilling.
		/// </summary>
		public void OnTrainRefillEnd () {
			// Leaves refillSequence empty, so the next refill starts with only what
			// OnTrainRefillBegin adds.
			refillSequence.Clear();
		}

		/// <summary>
		/// Adds the train piece to the queue.
		/// </summary>
		/// <param name="trainPiece">Train piece.</param>
		public void AddTrainPiece (TrainPiece trainPiece, bool insertInFront = false) {
			// The back-reference lets the piece reach the level section when it releases or spawns
			// sprites.
			trainPiece.train = this;
			
			if (insertInFront) {
				// Inserting at 0 makes this piece the new Head.
				trainPieces.Insert (0, trainPiece);
			} else {
				trainPieces.Add (trainPiece);	
			}
		}

		/// <summary>
		/// Generates a train tile at the given position based on the main pattern.
		/// </summary>
		/// <returns>The train tile at position.</returns>
		public int GenerateTrainTileAtPosition (int i, int j) {
			// The color depends on the spawn mode and on the train's state, not on the given grid
			// cell.
			GamePrefs pref = levelSection.sectionController.matchLogic.gamePrefs;
			switch (pref.trainSpawnMode) {
			case GamePrefs.TrainSpawnMode.RandomColor:
			default:
				return pref.GenerateRandomTile ();
			case GamePrefs.TrainSpawnMode.RandomDifferentColor:
				// Takes the entry prepared in OnTrainRefillBegin and moves the read position
				// forward.
				int returnedValue = refillSequence[currentRefillPieceIdx];
				currentRefillPieceIdx ++;
				return returnedValue;
			case GamePrefs.TrainSpawnMode.FixedSequence:
				// Uses the piece count before the new piece is added. For example, 103 pieces
				// gives index 3 of the 100-entry sequence.
				return spawnSequence [trainPieces.Count % spawnSequence.Count];
			}
		}

		/// <summary>
		/// The candidates are 0..numColors-1, reduced to the colors still on the board. At least
		/// one must stay, or indexing the empty list fails.
		/// </summary>
		private int GetRandomColorOnBoard () {
			GamePrefs pref = levelSection.sectionController.matchLogic.gamePrefs;
			List<int> availColorsOnBoard = new List<int>();
			for (int i = 0; i < pref.numColors; i++) {
				availColorsOnBoard.Add(i);
			}
			levelSection.GetTileGrid().RemoveColorsNotOnBoard(ref availColorsOnBoard);

			int colorIndex = UnityEngine.Random.Range(0, availColorsOnBoard.Count);
			return availColorsOnBoard[colorIndex];
		}

		/// <summary>
		/// The result is not weighted by how often a color appears. It is a uniform pick among the
		/// colors that trains are not using.
		/// </summary>
		private int GetMostNeededTileColor (TileGrid tg) {
			List<int> trainColors = new List<int> ();
			GamePrefs pref = levelSection.sectionController.matchLogic.gamePrefs;
			int tileColorWithMostNeedOnBoard = 0;

			// Collects each distinct color currently queued on any train lane.
			foreach (Lane lane in levelSection.laneController.TrainLanes) {
				if (lane.queueTrain != null) {
					foreach (var trainPiece in lane.queueTrain.trainPieces) {
						if (!trainColors.Contains (trainPiece.tile))
							trainColors.Add (trainPiece.tile);
					}
				}
			}
			LevelStatsController levelStatsControllerRef = levelSection.sectionController.matchLogic.levelStatsController;
			// Recent move colors may repeat colors already collected. The removal below only
			// checks membership, so duplicates do no harm.
			trainColors.AddRange (levelStatsControllerRef.GetTrainColorsUsedInPreviousMoves ());

			int numColors = pref.numColors;
			var tileList = new List<int> ();
			var tileCountList = new List<int> ();
			
			for (int i = 0; i < numColors; ++ i) {
				tileList.Add (i);
				tileCountList.Add(i);
			}

			foreach (int tile in trainColors) {
				// tileList holds each color once, so a single Remove takes that color out
				// completely.
				if (tileList.Contains (tile))
					tileList.Remove (tile);
			}
			
			// -1 tells the caller to fill every slot with per-index colors instead.
			if (tileList.Count == 0)
				return -1;
			
			levelSection.GetTileGrid ().RemoveColorsNotOnBoard(ref tileList);
			if (tileList.Count == 0) // There are no available colors on this TileGrid ()
				return -1; 

			// Example: with 5 colors, 0 and 2 in use and 4 missing from the board, the pick is
			// between 1 and 3.
			int idx = UnityEngine.Random.Range (0, tileList.Count);
			tileColorWithMostNeedOnBoard = tileList [idx];

			return tileColorWithMostNeedOnBoard;
		}

		/// <summary>
		/// Draws num independent colors from GamePrefs, so neighbouring entries may be equal.
		/// </summary>
		private List<int> GenerateFixedSpawnSequence (int num) {
			GamePrefs prefs = levelSection.sectionController.matchLogic.gamePrefs;
			List<int> l = new List<int>(num);
			for (int i = 0; i < num; ++i) {
				l.Add(prefs.GenerateRandomTile());
			}

			return l;
		}

		private bool CanInsertTrainPiece (int i, int j) {
			// A cell is usable if it is on the board and no piece of this train is on it. If the
			// tile grid there has a block with known properties, that block's passable flag
			// decides. Otherwise the background obstruction check decides.
			if (!levelSection.IsValidBoardPosition (i, j))
				return false;

			//check that the piece is not already on the train
			if (trainPieces.Where (t => t.x == i && t.y == j).FirstOrDefault () != null)
				return false;

			//now move to the position where we want to insert a train piece
			TileGrid tg = levelSection.GetTileGridAt (i, j);
			if (tg != null) {
				int tile = tg.GetTileAtLevelCoord (i, j);
				BlockInfo blockInfo;
				// A known block returns early, so IsBgObstructed is not consulted for that cell.
				if (TileGridResources.blockProperties.TryGetValue (tile, out blockInfo)) {
					return blockInfo.passable;
				}
			}
			if (levelSection.IsBgObstructed (i, j))
				return false;
			
			return true;
		}

		/// <summary>
		/// preferredCoords: first try to get this coords before the in sequence coords
		/// this is mostly used by train predictions
		/// </summary>
		private int[] GetNextTrainPieceCoords (TrainPiece lastPiece, TrainPiece parent, int[] preferredCoords = null) {
				// Neighbour offsets in index order: +x, +y, -x, -y.
				int[][] localPos = new int[4][] {
					new int[] { 1, 0 },
					new int[] { 0, 1 },
					new int[] { -1, 0 },
					new int[] { 0, -1 }
				};

			// With a parent, the preferred cell wins if it is usable. Otherwise the code finds
			// direction l from lastPiece to the parent and tries the other three in the order l+2,
			// l+3, l+1, mod 4. Example: parent at +x (l=0) gives the order -x, -y, +y. The
			// parent's cell is never returned.
			if (parent != null) {
				if (preferredCoords != null && CanInsertTrainPiece (preferredCoords [0], preferredCoords [1])) {
					return preferredCoords;
				}

				//the train piece should always be placed after the train piece that preceded it
				//in compass directions
				for (int l = 0; l < 4; ++l) {
					int[] newCoords = new int[] { lastPiece.x + localPos [l] [0], lastPiece.y + localPos [l] [1] };
					if (newCoords [0] == parent.x && newCoords [1] == parent.y) {
						//we want to prioritize counter-clockwisely checking since that's visibly where other train pieces are placed
						for (int k = 2; k < 5; ++k) {
							int index = (l + (k == 4 ? 1 : k)) % 4;
							newCoords = new int[] { lastPiece.x + localPos [index] [0], lastPiece.y + localPos [index] [1] };
							if (CanInsertTrainPiece (newCoords [0], newCoords [1]))
								return newCoords;
						}

						// Only the direction that points at the parent is examined. If the parent
						// is not an orthogonal neighbour, nothing matches and null is returned.
						break;
					}
				}
			} else {
				//use the last piece as the parent
				if (lastPiece == null) {
					// The error is only logged, and execution continues.
					Debug.LogError ("No lastPiece was supplied to GetNextTrainPieceCoords");
				}

				if (preferredCoords != null && CanInsertTrainPiece (preferredCoords [0], preferredCoords [1])) {
					return preferredCoords;
				}

				// Without a parent, the first usable neighbour in the order +x, +y, -x, -y is
				// returned.
				for (int i = 0; i < 4; ++i) {
					int[] newCoords = new int[] { lastPiece.x + localPos [i] [0], lastPiece.y + localPos [i] [1] };
					if (CanInsertTrainPiece (newCoords [0], newCoords [1]))
						return newCoords;
				}
			}

			// Null means no neighbouring cell can take a piece.
			return null;
		}

		//======================================

		/// <summary>
		/// sets the train piece's tile color and marks it as not cleared
		/// </summary>
		/// <param name="tileColor">new tile to set train piece to</param>
		[Obsolete("This is an obsolete method")]
		public void RespawnTrainPiece (TrainPiece trainPiece, int tileColor) {
			// UpdateTileColor needs characterLogic to be set, or the color update fails.
			trainPiece.UpdateTileColor (tileColor);
			trainPiece.cleared = false;
		}

		/// <summary>
		/// Splits off the front train from the rear-end train. 
		/// If index is greater than this train's number of train pieces, then the entire train is split off
		/// </summary>
		/// <param name="idx">the index of the train piece up to which (inclusive) to start the split.</param>
		/// <param name="trainFront">the train to returns</param>
		public void SplitOffFront (int idx, out Train trainFront) {
			// Example: with 5 pieces and idx 7, idx becomes 4, the whole train moves to
			// trainFront, and this train is left empty.
			if (idx > (trainPieces.Count - 1)) {
				idx = (trainPieces.Count - 1);
			}
			// A negative idx, or an empty train (where the clamp gives -1), returns a null front.
			if (idx >= 0 && idx < trainPieces.Count) {
				// The new Train runs the normal constructor, so in FixedSequence mode it gets its
				// own freshly generated sequence.
				trainFront = new Train (this.levelSection, trainPieces [0].x, trainPieces [0].y);
				for (int i = 0; i <= idx; ++i) {
					// Each moved piece's train reference is switched to trainFront.
					trainFront.AddTrainPiece (trainPieces [i], false);
				}
				// The pieces are removed from this train only after all of them have been copied.
				trainPieces.RemoveRange (0, idx + 1);
			} else {
				trainFront = null;
			}
		}

		/// <summary>
		/// a train will absorbe another train and take in all its trainPieces
		/// all trainPieces being absorbe will be added in front of existing trainPieces
		/// </summary>
		/// <param name="other">other train to be absorbe;</param>
		public void AbsorbTrainPieces (Train other) {
			// Walking backward while inserting at the front keeps the other train's order.
			// Example: other [A,B] and this [C] give [B,C], then [A,B,C].
			for (int i = other.trainPieces.Count - 1; i >= 0; --i) {
				AddTrainPiece (other.trainPieces [i], true);
			}
			// The other train keeps no pieces, and each moved piece now points to this train.
			other.trainPieces.Clear ();
		}

		public TrainPiece GetTrainPieceAt (int i, int j) {
			// Linear search that returns the first piece on the cell, or null.
			foreach (var trainPiece in trainPieces) {
				if (trainPiece.x == i && trainPiece.y == j)
					return trainPiece;
			}
			return null;
		}

		// get the position, in the train, of the train piece.
		public int GetTrainPiecePosInTrain (TrainPiece trainPiece) {
			for (int i = 0; i < this.trainPieces.Count; ++i) {
				// Matches by reference. -1 means the piece is not in this train.
				if (this.trainPieces[i] == trainPiece)
					return i;
			}

			//shouldn't happen. god forbid.
			return -1;
		}

		/// <summary>
		/// Every other piece is unhighlighted. If no piece is on the cell, the whole train ends up
		/// unhighlighted.
		/// </summary>
		public void HighlightTrainPieceAt (int i, int j) {
			TrainPiece trainPiece = GetTrainPieceAt (i, j);
			foreach (var pieces in trainPieces) {
				if (pieces != trainPiece) {
					pieces.UnHighlight ();
				}
			}

			if (trainPiece != null)
				trainPiece.Highlight ();

		}

		public void HideTrainPieceHighlights () {
			foreach (var trainPiece in trainPieces) {
				trainPiece.UnHighlight ();
			}
		}

		/// <summary>
		/// Must be called each frame, or highlight and transformation tweens stop partway.
		/// </summary>
		public void Update () {
			foreach (var trainPiece in trainPieces) {
				trainPiece.Update ();
			}
		}
	}

	/// <summary>
	/// One car of a train. Its look comes from a pooled character object, and its behaviour from
	/// combinable special-property flags.
	/// </summary>
	public class TrainPiece {

		public enum SpecialCharacterType {
			SuperMinion,
			Joker
		}

		/// <summary>
		/// The values are distinct powers of two, so several properties combine in one field.
		/// </summary>
		[Flags]
		public enum SpecialProperties {
			None = 0,
			Bomb = 1,
			HorizontalLineBomb = 2,
			VerticalLineBomb = 4,
			Floodfill = 8,
			MatchAnyColor = 16
		}
		
		public Train train;
		
		/// <summary>
		/// Uniform rest scale of about 0.833, used as initialLocalScale whenever a character is
		/// attached.
		/// </summary>
		public static float baseScale = 100f / 120f; //based off graphic design's export of 120 radius sprites
		
		public int x;
		public int y;
		/// <summary>
		/// the current tile in the train piece
		/// </summary>
		public int tile;
		/// <summary>
		/// hides the tile underneath
		/// </summary>
		public int coveredTile;
		/// <summary>
		/// Pooled character object. ClearSprites hands it back to MatchLogic and sets this to null.
		/// </summary>
		public PooledObject spriteObj;
		public CharacterLogic characterLogic;

		/// <summary>
		/// RespawnTrainPiece sets this to false.
		/// </summary>
		public bool cleared;

		public bool ethereal;
		public bool floodfill;


		private Transform characterTransform;
		
		public UnityEngine.Events.UnityAction OnPieceTransformationComplete;

		public PooledSprite glowSprite;


		/// <summary>
		/// Set when a character is attached. The first Highlight then records the rest position
		/// that UnHighlight returns to.
		/// </summary>
		private bool firstHighlight = false;
		private Tweener showHighlight;
		private Tweener hideHighlight;

		private Tweener transformationDelay;

		//////////////////////////////////////
		//special train pieces related
		public SpecialProperties specialProperties;
		////////////////////////////////////////

		/// <summary>
		/// Used when the given game object reference contains a CharacterLogic component.
		/// This grabs the character and sets the material color accordingly.
		/// </summary>
		/// <param name="characterLogic">Character reference.</param>
		public void SetCharacterForTrainPiece (CharacterLogic characterLogic) {
			this.characterLogic = characterLogic;
			
			// A null character only replaces the reference. The transform, scale and highlight
			// state are left as they were.
			if (characterLogic != null) {
				firstHighlight = true;
				characterTransform = characterLogic.gameObject.transform;
				
				initialLocalScale = new Vector3(baseScale, baseScale, baseScale);
				
				characterLogic.OnCharacterPlacedInTrain();
			}
		}

		public void UpdateTileColor (int tile) {
			// characterLogic must be set, because the color is pushed straight to its material.
			this.tile = tile;
			
			// Update the CharacterLogic's material color for this train piece
			characterLogic.SetCharacterColor(TileGridResources.tileColors[TileGridResources.GetSpriteIndexForColorNumber (tile)]);

		}

		public void UpdateTrainModel (PooledObject model) {
			this.spriteObj = model;
			// The new model must carry a CharacterLogic, since its center offset is read without a
			// null check.
			var characterLogic = spriteObj.gameObject.GetComponent<CharacterLogic> ();

			if (this.characterLogic != null) {
				// Copies the previous character's index onto the new one before it replaces the
				// old reference.
				characterLogic.index = this.characterLogic.index;
			}

			SetCharacterForTrainPiece (characterLogic);
			this.centerOffset = characterLogic.GetCenterOffset ();
		}

		public void Update () {
			// Only tweens that exist and are not done are advanced.
			if (showHighlight != null && !showHighlight.IsDone) {
				showHighlight.Update ();
			}

			if (hideHighlight != null && !hideHighlight.IsDone) {
				hideHighlight.Update ();
			}

			if (transformationDelay != null && !transformationDelay.IsDone) {
				transformationDelay.Update ();
			}
		}


		public Vector3 centerOffset = Vector3.zero;
		public bool isCharacterSprite = true;

		Vector3 initialLocalScale;
		Vector3 initialLocalPos;

		public void AddSpecialProperty (SpecialProperties specialProperty) {
			// Adds the given bits and keeps the existing ones.
			specialProperties |= specialProperty;
		}

		public bool HasSpecialProperty (SpecialProperties specialProperty) {
			// Every bit in the mask must be set. Example: a piece with Bomb only gives false for
			// Bomb|Floodfill. None always gives true.
			return (specialProperties & specialProperty) == specialProperty;
		}

		public void RemoveSpecialProperty (SpecialProperties specialProperty) {
			// Clears only the given bits.
			specialProperties &= ~specialProperty;
		}

		public void ClearSprites () {
			// The character is reset and returned to the pool before the references are cleared.
			// The glow sprite is released either way. This requires train to be set.
			if (spriteObj != null) {
				var matchLogic = train.levelSection.sectionController.matchLogic;
				
				
				CharacterLogic characterLogic = spriteObj.gameObject.GetComponent<CharacterLogic>();
				characterLogic.Reset();

				matchLogic.ReturnCharacter(this);

				spriteObj = null;
				this.characterLogic = null;
			}

			ClearGlowSprite ();
		}

		void ClearGlowSprite () {
			if (glowSprite != null) {
				train.levelSection.DestroyPooledSprite (this.glowSprite);
				glowSprite = null;
			}
		}

		public void ShowGlowSprite () {
			// Spawns at most one glow sprite, parented to spriteObj so it moves with the
			// character, at tile size and half alpha.
			if (glowSprite == null) {
				MatchLogic matchLogic = train.levelSection.sectionController.matchLogic;
				Sprite glowSprite = matchLogic.trainHighlightSprite;
				this.glowSprite = train.levelSection.SpawnPooledSprite (glowSprite, Vector3.zero, 30, this.spriteObj.transform);
				TransformUtility.SetUniformLocalScale(this.glowSprite.transform, TileGridResources.tileSize);
				this.glowSprite.spriteRendererComponent.SetAlpha(.5f);
			}
		}

		public void Highlight () {
			// Does nothing while a show tween exists. It grows the character to 1.3 times its rest
			// scale and moves it 1.2 toward -z over 0.15 seconds. Setting hideHighlight to null
			// stops a running shrink, because Update no longer advances it.
			if (showHighlight == null) {
				if (firstHighlight) {
					firstHighlight = false;
					initialLocalPos = characterTransform.localPosition;
				}
				hideHighlight = null;
				showHighlight = new MultiTweener (
					new UniformLocalScaleTweener (characterTransform, initialLocalScale.x * 1.3f),
					new LocalPositionTweener (characterTransform, characterTransform.localPosition - new Vector3 (0, 0, 1.2f))
				);

				showHighlight.SetDuration (0.15f);
				showHighlight.SetEasingCurve (Util.Tweens.Tweener.EasingCurve.SMOOTH_STEP);

				showHighlight.Start ();
			}
		}

		public void UnHighlight () {
			// A piece within 0.01 of its rest scale is treated as not highlighted, so no tween
			// starts. This needs characterTransform, which is only set once a non-null character
			// has been attached.
			if ((initialLocalScale - characterTransform.localScale).magnitude < 0.01)
				return;

			if (hideHighlight == null) {
				// Clearing showHighlight lets the next Highlight call start a new grow tween.
				showHighlight = null;
				hideHighlight = new MultiTweener (
					new UniformLocalScaleTweener (characterTransform, initialLocalScale.x),
					new LocalPositionTweener (characterTransform, initialLocalPos)
				);
				hideHighlight.SetDuration (0.1f);
				hideHighlight.Start ();
			}
		}

		public void MakeSpecialCharacter (SpecialCharacterType specialCharacterType) {
			// Joker gains MatchAnyColor. SuperMinion gains both line bombs plus MatchAnyColor. In
			// both cases a 2-second wait, advanced by Update, ends in OnTransformationFinished.
			switch (specialCharacterType) {
			case SpecialCharacterType.Joker:
				characterLogic.TriggerIdleBreaker(CharacterLogic.IdleBreaker.Joker);
				characterLogic.TransformMaterial(CharacterLogic.MaterialType.Joker);
				FXManager.Get().SpawnBigStarExplosion(characterLogic.centerJoint, 1.55f);

				AddSpecialProperty (SpecialProperties.MatchAnyColor);
				transformationDelay = new WaitTweener (2f);
				transformationDelay.SetOnFinish(OnTransformationFinished);
				break;
		
			case SpecialCharacterType.SuperMinion:
				characterLogic.TriggerIdleBreaker(CharacterLogic.IdleBreaker.CapeWeapon);
				characterLogic.TransformMaterial(CharacterLogic.MaterialType.Super);
				FXManager.Get().SpawnBigStarExplosion(characterLogic.centerJoint, 1.50f);

				AddSpecialProperty (SpecialProperties.HorizontalLineBomb);
				AddSpecialProperty (SpecialProperties.VerticalLineBomb);
				AddSpecialProperty (SpecialProperties.MatchAnyColor);
				transformationDelay = new WaitTweener (2f);
				transformationDelay.SetOnFinish(OnTransformationFinished);
				break;
			}

		}
		
		private void OnTransformationFinished() {
			// The completion callback is optional and only runs if something has subscribed to it.
			if (OnPieceTransformationComplete != null) {
				OnPieceTransformationComplete();
			}
		}
		
		public static void KillShadowForTrainPiece (TrainPiece trainPiece) {
			// Expects the shadow on the character's first child. If that child has no shadow
			// controller, nothing fades. GetChild(0) throws if the character has no children.
			var shadowController = trainPiece.characterLogic.transform.GetChild(0).GetComponent<FX.CharacterShadowController>();
			if (shadowController != null) {
				shadowController.FadeOut();
			}
		}
	}
}
