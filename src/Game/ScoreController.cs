/*
 * Keeps the match score and star count and draws floating score numbers over the tile grid with
 * pooled labels. Score changes come in through PopupScoreLabel or IncreaseScore, and both push the
 * total to the HUD. Update steps every label tween through one Juggler and recomputes stars,
 * telling the goal controller when three stars are first reached. InitScoreLabels must run before
 * PopupScoreLabel, since it builds the tile-index map and, if missing, the shared label pool.
 * Preview numbers are a separate looping set cleared by HidePreviewedNumbers, and Cleanup returns
 * live popup labels to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Util;
using Util.Tweens;

namespace Game {
	

	public class ScoreController : MatchLogicComponent
	{
		public int score = 0;
		public int numStars = 0;
		public bool gameWon = false;
		public string endgameMessage;

		public UnityEngine.Events.UnityAction<bool> OnGameEnd;

		/// <summary>
		/// One driver for all label animations; tweens added here advance only when Update runs.
		/// </summary>
		Util.Juggler particleJuggler = new Util.Juggler();

		/// <summary>
		/// Live popup labels, kept so Cleanup can return them to the pool.
		/// </summary>
		HashSet<Util.PooledScoreLabel> scoreLabels = new HashSet<Util.PooledScoreLabel>();
		/// <summary>
		/// Maps a tile index to the label showing there, so repeated scores on one tile add into
		/// one label instead of stacking new ones; null until InitScoreLabels.
		/// </summary>
		Dictionary<int, Util.PooledScoreLabel> scoreIdxToLabel;

		HashSet<Util.PooledScoreLabel> previewLabels = new HashSet<Util.PooledScoreLabel>();
		/// <summary>
		/// Bumped by HidePreviewedNumbers; preview tweens capture the value at spawn and stop
		/// acting once it changes.
		/// </summary>
		int previewGeneration = 0;

		public ScoreController(MatchLogic matchLogic) : base(matchLogic)
		{
			foreach(var scoreLabel in scoreLabels)
			{
				DestroyPooledScoreLabel(scoreLabel);
			}

			scoreLabels.Clear();
		}

		public void InitScoreLabels()
		{
			if (matchLogic.scoreLabelPool == null) {
				TileGrid tileGrid = matchLogic.sectionController.currentSection.sectionTileGrid;
				int gridWidth = tileGrid.width;
				int gridHeight= tileGrid.height;
				int totalTiles = gridWidth * gridHeight;

				// The pool is sized to one label per grid tile, e.g. an 8×9 grid gives 72, and is
				// created only once and kept on matchLogic.
				matchLogic.scoreLabelPool = new ScoreLabelPool (matchLogic.scoreLabelPrefab, totalTiles, matchLogic.textOverlayCanvas.transform);
			}
			scoreIdxToLabel = new Dictionary<int, PooledScoreLabel>();
		}

		public override void Update()
		{
			particleJuggler.Update();

			// Comparing with the previous count makes OnGet3Stars fire only on the frame the count
			// changes to 3, not on every frame after.
			int prevNumStars = this.numStars;
			this.numStars = GetNumStarsForScore(score, matchLogic.gamePrefs.star1score, matchLogic.gamePrefs.star2score, matchLogic.gamePrefs.star3score);

			//if the level has been completed with 3 stars, awesome!
			if (this.numStars == 3 && prevNumStars != this.numStars) {
				matchLogic.goalController.OnGet3Stars ();
			} 
		}

		public static int GetNumStarsForScore(int currentScore, int star1score, int star2score, int star3score )
		{
			// Checked from the top threshold down, e.g. thresholds 1000/2000/3000 and score 2500
			// fail 3000, pass 2000 and return 2; below star1score gives 0.
			if(star3score <= currentScore)
				return 3;
			else if(star2score <= currentScore)
				return 2;
			else if(star1score <= currentScore)
				return 1;

			return 0;
		}

	    public override void Cleanup()
		{
			//we might be destroyed early and never get Initialized affecting pooled objects,
			//so we should release all created pooled objects here..
			foreach(var scoreLabel in scoreLabels)
			{
				DestroyPooledScoreLabel(scoreLabel);
			}

			scoreLabels.Clear();
	    }

		public void PreviewNumberOnGrid(int i, int j, int number, Color color, float delay)
		{
			var pos3d = TileGridResources.LocalPositionForTile(i, j, true);
			TileGrid tileGrid = matchLogic.sectionController.currentSection.sectionTileGrid;

			var scoreLabel = SpawnPooledScoreLabel(number.ToString(), pos3d);

			scoreLabel.transform.localScale = Vector3.one * 0.2f;
			scoreLabel.textComponent.color = color;
			previewLabels.Add(scoreLabel);

			// Local copy of the generation for the closures below to compare with the live field.
			int generation = previewGeneration;
			// Fades alpha from delay up to 1 - delay and back, e.g. delay 0.2 pulses 0.2 → 0.8 →
			// 0.2.
			var anim = new SequenceTweener(new Tweener[]{ 
					new FloatTweener(delay, 1.0f - delay, GetPreviewFadeCallback(scoreLabel, generation)),
					new FloatTweener(1.0f - delay, delay, GetPreviewFadeCallback(scoreLabel, generation))
				});

			// Restarts the sequence so it loops while still current; after HidePreviewedNumbers
			// bumps the generation it is left finished.
			anim.SetOnFinish(() => { if (generation == previewGeneration) anim.Reset(); });
			particleJuggler.AddTween(anim);
		}

		public void HidePreviewedNumbers()
		{
			foreach(var scoreLabel in previewLabels)
			{
				DestroyPooledScoreLabel(scoreLabel);
			}

			previewLabels.Clear();
			// Makes every running preview tween inert, so none of them touches a label already
			// returned to the pool.
			previewGeneration++;
		}

		FloatTweener.FloatSetterCallback GetPreviewFadeCallback(Util.PooledScoreLabel scoreLabel, int generation)
		{
			return new FloatTweener.FloatSetterCallback(
				delegate(float value)
				{
					if (generation == previewGeneration)
						scoreLabel.textComponent.alpha = value;
				}
			);
		}

		public void PopupScoreLabel(int i, int j, LevelSection.ScoreInfo scoreInfo, Color color)
		{
			var localPosition = TileGridResources.LocalPositionForTile(i, j, true);
			TileGrid tileGrid = matchLogic.sectionController.currentSection.sectionTileGrid;

			// Row-major tile index, e.g. width 8 with i = 3 and j = 2 gives 3 + 16 = 19.
			int index = i + j * tileGrid.width;
			PopupScoreLabel(index, localPosition, scoreInfo, color);
		}

		public void PopupScoreLabel(int scoreTileIdx, Vector3 localPosition, LevelSection.ScoreInfo scoreInfo, Color color)
		{
			
			// The score counts even when the number is merged into an existing label.
			score += scoreInfo.score;
			matchLogic.HudCanvasLogic.SetScore(score);


			// A new label spawns a third of a tile below the tile and rises into place over 0.5 s
			// while scaling up with a bounce, then fades out.
			var moveUpDist = new Vector3(0, TileGridResources.tileSize / 3.0f, 0);
			if(!scoreIdxToLabel.ContainsKey(scoreTileIdx))
			{
				var scoreLabel = SpawnPooledScoreLabel(scoreInfo.score.ToString(), localPosition - moveUpDist);
				scoreIdxToLabel.Add(scoreTileIdx, scoreLabel);
				scoreLabels.Add(scoreLabel);

				// Starts at zero scale; the final scale grows with scoreLevel, e.g. level 2 gives
				// 0.1 + 0.05 × 2 = 0.2.
				scoreLabel.transform.localScale = Vector3.zero;
				scoreLabel.textComponent.color = color;

				var tween = new SequenceTweener(new Tweener[]{ 
					new MultiTweener(new Tweener[]{
						new LocalPositionTweener(scoreLabel.transform, scoreLabel.transform.localPosition + moveUpDist).SetDuration(0.5f), 
						new UniformLocalScaleTweener(scoreLabel.transform, 0.1f + 0.05f * scoreInfo.scoreLevel).SetEasingCurve(Tweener.EasingCurve.OUT_BOUNCE).SetDuration(0.5f)	
					}),
					new FloatTweener(1.0f, 0.0f, GetFadeScoreLabelCallback(scoreLabel))
				})
				.SetOnFinish(GetKillScoreLabelCallback(scoreLabel));

				particleJuggler.AddTween(tween);
			}
			else
			{
				// The label's text is the running total for that tile, so it is parsed back and
				// increased, e.g. "100" plus 50 shows "150"; this relies on the text holding only
				// an integer.
				string text = scoreIdxToLabel [scoreTileIdx].textComponent.text;
				int number = int.Parse (text);
				int newNumber = number + scoreInfo.score;

				scoreIdxToLabel [scoreTileIdx].textComponent.text = newNumber.ToString();
			}
		}

		FloatTweener.FloatSetterCallback GetFadeScoreLabelCallback(Util.PooledScoreLabel scoreLabel)
		{
			return new FloatTweener.FloatSetterCallback(
				delegate(float value)
				{
					scoreLabel.textComponent.alpha = value;
				}
			);
		}

		Tweener.Callback GetKillScoreLabelCallback(Util.PooledScoreLabel scoreLabel)
		{
			return new Tweener.Callback(
				delegate()
				{
					DestroyPooledScoreLabel(scoreLabel);

					// Breaking right after Remove stops the enumeration of a Dictionary that was
					// just changed, which would otherwise throw.
					foreach (var pair in scoreIdxToLabel) {
						if (pair.Value == scoreLabel) {
							scoreIdxToLabel.Remove (pair.Key);
							break;
						}
					}

					scoreLabels.Remove(scoreLabel);
				}
			);
		}

		PooledScoreLabel SpawnPooledScoreLabel(string text, Vector3 localPosition, int sortingOrder = 0, Transform alternateParentTransform = null)
		{
			return matchLogic.scoreLabelPool.SpawnLabel(text, localPosition, sortingOrder, alternateParentTransform);
		}
		void DestroyPooledScoreLabel(PooledScoreLabel label)
		{
			matchLogic.scoreLabelPool.DestroyLabel(label);
		}

		public void SignalEndgame(bool won, string message)
		{	
			gameWon = won;
			endgameMessage = message;

			// Listeners are told first, and only a win reaches OnLevelWon.
			if (OnGameEnd != null) {
				OnGameEnd (gameWon);
			}

			if (gameWon) {
				matchLogic.goalController.OnLevelWon ();
			} 
		}
		
		public void IncreaseScore(int amount)
		{
			// Adds to the total without spawning a popup label.
			score += amount;
			matchLogic.HudCanvasLogic.SetScore(score);
		}
	}
}
