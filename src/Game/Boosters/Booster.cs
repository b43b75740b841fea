/*
 * Provides the shared flow for boosters: a subclass reads the touch in TrySingleTouch, starts its
 * effect in ExecuteBooster and advances it from Update. AnimateResolveBoard drains the section's
 * board-resolution animation and then calls OnBoosterFinished, which sets done, clears the booster
 * controller's busy flag and raises OnBoosterCompleted. BoosterBomb stores the touched tile,
 * explodes a bomb there and steps the resolve animation once per Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Boosters
{
	public abstract class Booster
	{
		public enum BoosterType
		{
			None,
			Bomb,
			Slide,
			Cross,
			FloodFill,
			FlyingCleaner,
			TrainChanger,
			ColorClear,
			Super,
			Joker,
		}

		public Booster(LevelSection levelSection)
		{
			this.levelSection = levelSection;
		}

		protected LevelSection levelSection;

		public abstract void ExecuteBooster();

		public bool IsDone { get { return done; } }

		protected bool done = false;

		public virtual void Update() {}

		public virtual bool TrySingleTouch(Vector3 mousePosition){
			return false;
		}
		public UnityEngine.Events.UnityAction<Booster> OnBoosterActivationTouch;
		public UnityEngine.Events.UnityAction<Booster> OnBoosterCompleted;
		public virtual bool CanDropOnTrain(Train train)
		{
			return false;
		}
		public virtual BoosterType Type
		{
			get
			{
				return BoosterType.None;
			}
		}
		protected IEnumerator AnimateResolveBoard()
		{
			{
				// Each step of the section's animation becomes one yield here, so the board
				// resolves over several frames and the booster finishes only once it is exhausted.
				IEnumerator pcAnim = levelSection.AnimateResolveBoard();
				while (pcAnim.MoveNext())
				{
					yield return null;
				}
			}
			OnBoosterFinished();
		}

		protected void OnBoosterFinished()
		{
			Debug.Log ("On booster finisheD!");
			done = true;
			levelSection.sectionController.matchLogic.boosterController.isBusy = false;
			if (OnBoosterCompleted != null)
			{
				OnBoosterCompleted(this);
			}
		}

		/// <summary>
		/// Builds the list of valid drop tiles, rejects clicks outside the background grid, and
		/// leaves tg null and tile -1 unless the delegate sets them.
		/// </summary>
		public bool CheckForTileTouch(int[] clickedPos, LevelSection levelSection, out TileGrid tg, out int tile, bool testOnly = false)
		{
			tg = null;
			tile = -1;
			BoosterController bc = levelSection.sectionController.matchLogic.boosterController;
			List<int> validTiles = bc.FindValidBoosterDropTiles (levelSection);
			if (clickedPos[0] >= 0 && clickedPos[0] < levelSection.backgroundLayer.width && clickedPos[1] >= 0 && clickedPos[1] < levelSection.backgroundLayer.height)
			{
				return CheckIfTouchedTileOfTargetType(clickedPos, validTiles, out tg, out tile, testOnly);
			}
			return false;
		}

		protected virtual bool CheckIfTouchedTileOfTargetType(int[] clickedPos, List<int> validTiles, out TileGrid tg, out int tile, bool testOnly = false)
		{
			tg = null;
			tile = -1;
			tg = this.levelSection.GetTileGridAt(clickedPos[0], clickedPos[1]);
			if (tg != null) {
				// In test mode checked tiles are not reset and no activation event fires, so the
				// call only reports whether the tile is valid.
				if (!testOnly) {
					tg.ResetCheckedTiles (true);
				}

				// Row-major index: with width 9, position (4, 2) gives 22.
				int tileIdx = clickedPos [1] * this.levelSection.backgroundLayer.width + clickedPos [0];
				if (validTiles.Contains(tileIdx)) {
					if (!testOnly && OnBoosterActivationTouch != null)
					{
						OnBoosterActivationTouch(this);
					}
					return true;
				}
			}
			return false;
		}

		public virtual void ActivateInstantly()
		{
			// Invokes the handler without a null check, so a listener must be attached.
			OnBoosterActivationTouch(this);
		}
	}

	public class BoosterBomb : Booster
	{
		public BoosterBomb(LevelSection levelSection) : base(levelSection)
		{

		}

		public override Booster.BoosterType Type
		{
			get
			{
				return Booster.BoosterType.Bomb;
			}
		}
		System.Collections.IEnumerator resolveBoardAnim;
		int[] clickedPos;

		public override void Update()
		{
			if (resolveBoardAnim != null)
			{
				// Advances the resolve animation one step per call; it stays null until
				// ExecuteBooster runs.
				resolveBoardAnim.MoveNext();
			}
		}

		public override bool TrySingleTouch(Vector3 mousePosition) {
			// ExecuteBooster reads this stored position, so a TrySingleTouch must come first.
			clickedPos = levelSection.GetTilePositionAtScreenPos(mousePosition);
			TileGrid tg;
			int tile = -1;
			return CheckForTileTouch (clickedPos, levelSection, out tg, out tile);
		}

		public override void ExecuteBooster()
		{
			levelSection.ExplodeBomb(clickedPos[0], clickedPos[1], 1, this.levelSection.sectionTileGrid.matchInfoList);
			resolveBoardAnim = this.AnimateResolveBoard();
		}
	}
}
