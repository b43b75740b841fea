/*
 * Shows a planned train path as one dot per move while the player drags, rebuilding every dot on
 * each drag update and destroying them all on release or cleanup; the remaining hooks do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class SimplePathDotDisplayModule : PathDotDisplayModule
	{
		/// <summary>
		/// Dots spawned by the latest drag update, kept so they can be destroyed before the next
		/// rebuild.
		/// </summary>
		private List<GameObject> trainMoveSquares = new List<GameObject>();

		public SimplePathDotDisplayModule(LevelSection levelSection) : base(levelSection)
		{

		}

		public override void Cleanup()
		{
			foreach (GameObject dot in trainMoveSquares)
			{
				UnityEngine.Object.Destroy(dot);
			}
			trainMoveSquares.Clear();
		}

		public override void Refresh()
		{

		}

		public override void OnTrainTouchStart(Train train, int[] boardPosition, Vector2 dragStartPos)
		{

		}

		public override void OnPathDragUpdate(Train train, List<int[]> trainMoves, Vector2 touchPosition)
		{
			UnityEngine.Object pathDotPrefab = levelSection.sectionController.matchLogic.pathDotPrefab;
			Sprite moveSquareSprite = levelSection.sectionController.matchLogic.moveSquareSprite;
			RectTransform gridTransform = levelSection.gridTransform;

			// first delete any old Move Squares
			foreach (GameObject square in trainMoveSquares)
			{
				UnityEngine.Object.Destroy(square);
			}
			trainMoveSquares.Clear();

			// Reinitialize the train Move Squares
			if (trainMoves.Count > 1)
			{
				foreach (int[] move in trainMoves)
				{
					GameObject tempGameObj = (GameObject)UnityEngine.Object.Instantiate(pathDotPrefab);
					tempGameObj.transform.SetParent(gridTransform);
					// Each dot sits at its move's tile position under the grid and takes the
					// grid's rotation.
					tempGameObj.transform.localPosition = TileGridResources.LocalPositionForTile(move[0], move[1]);
					tempGameObj.transform.rotation = gridTransform.rotation;
					trainMoveSquares.Add(tempGameObj);
				}
				// modify the trainMoveSquares using TrainPiece data
				for (int i = trainMoveSquares.Count - 1; i >= 0; i--)
				{
					SpriteRenderer trainMoveDot = trainMoveSquares[i].GetComponent<SpriteRenderer>();
					trainMoveDot.sprite = moveSquareSprite;

					// Dots are matched to pieces from the path's end: with 5 moves and 3 pieces,
					// dots 4, 3 and 2 take pieces 0, 1 and 2, and dots 1 and 0 stay grey, as do
					// dots whose piece is not a character sprite.
					int trainPieceReversedIdx = trainMoveSquares.Count - 1 - i;
					if (trainPieceReversedIdx < train.trainPieces.Count && train.trainPieces[trainPieceReversedIdx].isCharacterSprite)
					{
						trainMoveSquares[i].GetComponent<Renderer>().material.color = TileGridResources.tileColors[train.trainPieces[trainPieceReversedIdx].tile];
					}
					else
					{
						trainMoveSquares[i].GetComponent<Renderer>().material.color = new Color(0.6f, 0.6f, 0.6f, 1f);
					}
					trainMoveDot.sortingOrder = 2;
				}
			}
		}

		public override void OnPathDragRelease(Train train, List<int[]> trainMoves, Vector2 touchPosition)
		{
			// first delete any old Move Squares
			foreach (GameObject square in trainMoveSquares)
			{
				UnityEngine.Object.Destroy(square);
			}
			trainMoveSquares.Clear();
		}

		public override void Update()
		{

		}

		public override void OnTrainMovementUpdate(Train train, List<int[]> trainMoves, int idx)
		{

		}

		public override void OnTrainMovementFinished()
		{

		}
	}
}
