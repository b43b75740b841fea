/*
 * Flattens a train's current tiles and its planned moves into one tile path that all characters
 * walk by step index. It moves pieces along the path, converts steps to world positions, and
 * drives a footstep sound parameter from the leading piece. It also creates the per-character
 * animation tweeners that call back into it.
 */
using System.Collections.Generic;
using System.Linq;
using App;
using static App.FMODManager;
using Util.Tweens;

namespace Game
{
	public class CharacterAnimationController
	{
		private Train train;

		private List<int[]> trainMoves;

		private List<int[]> fullPath;

		public bool releaseRest;

		private LevelSection levelSection;

		private int footstepProgressionDirection = 1;

		private CharacterLogic.WalkDirection prevDirection;

		private int footstepProgessionLevel;

		private ParamEventInstance eventInstance;

		public CharacterAnimationController(Train train, List<int[]> trainMoves, LevelSection levelSection)
		{
			this.train = train;
			this.trainMoves = trainMoves;
			this.levelSection = levelSection;
			fullPath = new List<int[]>(trainMoves.Count - 1 + train.trainPieces.Count);
			// Pieces are added last to first, so piece 0's tile lands at index Count-1. Moves
			// start at index 1. Example: 3 pieces and 4 moves give a 6-step path, with piece 0
			// starting at index 2.
			for (int pieceIndex = train.trainPieces.Count - 1; pieceIndex >= 0; pieceIndex--)
			{
				TrainPiece trainPiece = train.trainPieces[pieceIndex];
				fullPath.Add(new int[2] { trainPiece.x, trainPiece.y });
			}
			for (int i = 1; i < trainMoves.Count; i++)
			{
				fullPath.Add(new int[2]
				{
					trainMoves[i][0],
					trainMoves[i][1]
				});
			}
			eventInstance = StaticGameData.FMODManager.GetEvent("event:/In_Game_FX/Minion_Footsteps");
		}

		/// <summary>
		/// Fails when target+offset runs past the last index, or when any earlier piece (index
		/// below offset) whose animation origin is at or before target is not moving.
		/// </summary>
		public bool IsTargetAvailable(int target, int offset)
		{
			if (target + offset > fullPath.Count() - 1)
			{
				return false;
			}
			for (int i = 0; i < offset; i++)
			{
				CharacterLogic characterLogic = train.trainPieces[i].characterLogic;
				if (target >= characterLogic.anim.origin && characterLogic.anim.state != CharacterLogic.CharacterState.Moving)
				{
					return false;
				}
			}
			return true;
		}

		public UnityEngine.Vector3 UpdatePosition(int characterIndex, int stepIndex)
		{
			train.trainPieces[characterIndex].x = fullPath[stepIndex][0];
			train.trainPieces[characterIndex].y = fullPath[stepIndex][1];
			// Only the leading piece drives the footstep sound; reading stepIndex-1 means this
			// branch needs stepIndex of at least 1.
			if (characterIndex == 0)
			{
				CharacterLogic.WalkDirection walkDirectionFromPath = GetWalkDirectionFromPath(stepIndex - 1);
				if (prevDirection != walkDirectionFromPath)
				{
					// Each change of walking direction reverses the ramp, and hitting 0 or 10
					// bounces it, so the level ping-pongs within 0..10.
					footstepProgressionDirection = -footstepProgressionDirection;
					prevDirection = walkDirectionFromPath;
				}
				if (footstepProgessionLevel + footstepProgressionDirection > 10 || footstepProgessionLevel + footstepProgressionDirection < 0)
				{
					footstepProgressionDirection = -footstepProgressionDirection;
				}
				footstepProgessionLevel += footstepProgressionDirection;
				// Maps level 0..10 to 0.05..1.05; level 3 gives 0.35.
				eventInstance.SetParameter("Score", (float)footstepProgessionLevel / 10f + 0.05f);
				if (!eventInstance.IsPlaying())
				{
					eventInstance.Start();
				}
			}
			// Reaching the last path index, by any piece, fires the event's cue.
			if (fullPath.Count - 1 == stepIndex)
			{
				eventInstance.TriggerCue();
			}
			return levelSection.WorldPositionForTrainPiece(train.trainPieces[characterIndex]);
		}

		public UnityEngine.Vector3 GetPosition(int characterIndex, int stepIndex)
		{
			return levelSection.WorldPositionForTileCenter(fullPath[stepIndex][0], fullPath[stepIndex][1]);
		}

		public void SetPosition(int characterIndex, UnityEngine.Vector3 position)
		{
			train.trainPieces[characterIndex].spriteObj.transform.position = position;
		}

		public int GetCharacterAmount()
		{
			return train.trainPieces.Count();
		}

		public int GetPathLength()
		{
			return fullPath.Count;
		}

		public CharacterLogic.WalkDirection GetWalkDirectionFromPath(int target)
		{
			int fromX = fullPath[target][0];
			int fromY = fullPath[target][1];
			int toX = fullPath[target + 1][0];
			int toY = fullPath[target + 1][1];
			return CharacterLogic.GetWalkDirection(fromX, fromY, toX, toY);
		}

		/// <summary>
		/// The head's animation origin minus (pieces - 1), floored at 0. Example: 3 pieces with
		/// origin 5 gives 2.
		/// </summary>
		public int GetProgress()
		{
			CharacterLogic characterLogic = train.trainPieces[0].characterLogic;
			return UnityEngine.Mathf.Max(0, characterLogic.anim.origin - GetCharacterAmount() + 1);
		}

		public List<Tweener> GetAnimationTweeners()
		{
			List<Tweener> list = new List<Tweener>();
			for (int i = 0; i < GetCharacterAmount(); i++)
			{
				list.Add(new CharacterComplexAnimationTweener(this, train.trainPieces[i].characterLogic, i));
			}
			return list;
		}

		public void TriggerSpinAnimations()
		{
			for (int i = 0; i < GetCharacterAmount(); i++)
			{
				train.trainPieces[i].characterLogic.GetAnimator().SetTrigger("spin");
				StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Minion_Spin", false);
			}
		}
	}
}
