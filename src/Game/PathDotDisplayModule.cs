/*
 * Defines what a path-dot display must handle: it holds the level section and receives hooks for
 * touch start, drag update and release, per-frame update, refresh, cleanup, and each train
 * movement step and its finish.
 */
using System.Collections.Generic;
using Game.Tiles;
using UnityEngine;

namespace Game
{
	public abstract class PathDotDisplayModule
	{
		//-----------------------------------------------------
		//-------------------VARIABLES-------------------------
		//-----------------------------------------------------

		protected LevelSection levelSection;

		/// <summary>
		/// Starts true; IsDone exposes it read-only, so only subclasses can change it.
		/// </summary>
		protected bool done = true;
		public bool IsDone
		{
			get
			{
				return done;
			}
		}

		//-----------------------------------------------------
		//--------------------FUNCTIONS------------------------
		//-----------------------------------------------------
		public PathDotDisplayModule(LevelSection levelSection)
		{
			this.levelSection = levelSection;
		}

		public abstract void Cleanup();

		public abstract void Refresh();
		public abstract void OnTrainTouchStart(Train train, int[] boardPosition, Vector2 dragStartPos);
		public abstract void OnPathDragUpdate(Train train, List<int[]> trainMoves, Vector2 touchPosition);
		public abstract void OnPathDragRelease(Train train, List<int[]> trainMoves, Vector2 touchPosition);
		public abstract void Update();

		public abstract void OnTrainMovementUpdate(Train train, List<int[]> trainMoves, int idx);
		public abstract void OnTrainMovementFinished();
	}
}
