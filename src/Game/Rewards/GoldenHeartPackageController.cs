/*
 * Animates a heart icon filling by one step. Progress is the stored number of steps filled divided
 * by the configured step total, and a mask's Y scale tweens from base times (1 − current) to base
 * times (1 − next). OnEnable rebuilds the fill sequence on every enable, and Update ticks both
 * tweeners by hand. When the fill reaches full, the finish callback plays fireworks and a sound,
 * fades in the fill sprite and bounces the object's scale.
 */
using UnityEngine;
using Util.Tweens;

namespace Game.Rewards
{
	public class GoldenHeartPackageController : MonoBehaviour
	{
		public Transform maskerTransform;
		public ParticleSystem fireworksFX;
		public SpriteRenderer goldenHeartFill;
		
		private float maskerBaseScale;
		private float initialMaskerScale;
		private float targetScale;

		private float currentFillProgress;
		private float nextFillProgress;

		private Tweener fillTweener;
		private Tweener burstTweener;

		private Vector3 initialScale;

		/// <summary>
		/// Captures the scales once, before any tween changes them, so every enable starts from the
		/// authored mask and object sizes.
		/// </summary>
		private void Awake()
		{
			initialScale = transform.localScale;
			maskerBaseScale = maskerTransform.localScale.y;
		} 
		
		private void OnEnable()
		{
			int goldenHeartStepsFilled = App.StaticGameData.baseGamePrefs.goldenHeartFillSteps;
			int totalGoldenHeartStepsFilled = App.StaticGameData.CurrentProgressData.GoldenHeartStepsFilled;
			
			// For example, 5 steps with 2 filled give current 0.4 and next 0.6, so a mask base of
			// 1 shrinks from 0.6 to 0.4. Mathf.Min caps next at 1, so 5 of 5 stays full.
			currentFillProgress = (float)totalGoldenHeartStepsFilled/(float)goldenHeartStepsFilled;
			nextFillProgress = Mathf.Min(1.0f, (float)(totalGoldenHeartStepsFilled + 1f)/(float)goldenHeartStepsFilled);
			
			initialMaskerScale = maskerBaseScale*(1 - currentFillProgress);
			targetScale = maskerBaseScale*(1 - nextFillProgress);
			
			fillTweener = new SequenceTweener(new Tweener[]
			                                  {
				new WaitTweener(0.35f).SetOnFinish( () => { App.StaticGameData.FMODManager.TriggerEvent("event:/UI/Heart_Fills", false); } ),
				new FloatTweener(initialMaskerScale, targetScale, (s) => { maskerTransform.localScale = new Vector3(maskerBaseScale, s, maskerBaseScale); }, false),
			});
			
			fillTweener.SetOnFinish(OnFillFinished);

			maskerTransform.localScale = new Vector3(maskerBaseScale, initialMaskerScale, maskerBaseScale);
			goldenHeartFill.gameObject.SetActive(false);
		}

		private void Update()
		{
			// Both tweeners advance only through these calls; the burst tweener stays null until a
			// full fill finishes.
			if(fillTweener != null && !fillTweener.IsDone)
			{
				fillTweener.Update();
			}
			
			if(burstTweener != null && !burstTweener.IsDone)
			{
				burstTweener.Update();
			}
		}

		/// <summary>
		/// Acts only when the fill reaches 1. The burst waits 0.1 s and then fades the sprite in
		/// over 0.1 s, while in parallel the scale goes to 0.6, then 1.2, then back to 1 times the
		/// original x over 0.4 s, applied uniformly to all axes.
		/// </summary>
		private void OnFillFinished()
		{
			if(nextFillProgress >= 1.0f)
			{
				fireworksFX.gameObject.SetActive(true);
				fireworksFX.Play();

				App.StaticGameData.FMODManager.TriggerEvent("event:/Street_Level/Heart_Of_Gold", false);

				goldenHeartFill.gameObject.SetActive(true);
				goldenHeartFill.SetAlpha(0.0f);
				
				burstTweener = new MultiTweener(new Tweener[]
				                                {
					new SequenceTweener(new Tweener[]
					                    {
						new WaitTweener(0.1f),
						new FloatTweener(0.0f, 1.0f, (a) => { goldenHeartFill.SetAlpha(a); }).SetDuration(0.1f),
					}),
					new SequenceTweener(new Tweener[]
					                    {
						new FloatTweener(initialScale.x, initialScale.x*0.6f, (s) => { transform.localScale = new Vector3(s, s, s); }).SetDuration(0.1f),
						new FloatTweener(initialScale.x*0.6f, initialScale.x*1.2f, (s) => { transform.localScale = new Vector3(s, s, s); }).SetDuration(0.1f),
						new FloatTweener(initialScale.x*1.2f, initialScale.x, (s) => { transform.localScale = new Vector3(s, s, s); }).SetDuration(0.2f),
					}),
				});
			}
		}
	}
}
