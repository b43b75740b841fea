/*
 * Draws one heart of three steps and animates a single step being gained or lost. Initialize sets
 * the fill at once. ChangeFill updates the step count right away but queues a tween sequence: a
 * delay that ends with a sound, an overlay flash in, then a fade out. When the flash ends, the new
 * fill and static step icon are applied. Update advances every queued tween and drops finished
 * ones.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Util.Tweens;
using App;

namespace Game.UI
{
	public class HeartWidget : MonoBehaviour
	{
		int currentStepsFilled;

		public Image fullHeart;
		public List<Image> heartSteps;
		public List<Image> heartStepsStatic;

		List<Tweener> activeAnimations;
        public const int HeartFillSteps = 3;

		private Color initialColor;

        /// <summary>
        /// Subtracted from every fill amount, so a full heart draws at 0.985 rather than 1.
        /// </summary>
        public float textureFillOffset = .015f;

		public int StepsFilled
		{
			get
			{
				return currentStepsFilled;
			}
			set
			{
				currentStepsFilled = value;
			}
		}

		void Awake()
		{
			this.fullHeart.gameObject.SetActive(true);

			for (int i = 0; i < heartSteps.Count; ++i)
			{
				// Each step image gets its own material copy, so overlay colours set here don't
				// change other hearts sharing the asset.
				heartSteps[i].material = new Material(heartSteps[i].material);
				heartSteps[i].gameObject.SetActive(false);

				if (i == 0)
				{
					// Base overlay colour taken from the first step; the flash and fade tweens are
					// built from it.
					this.initialColor = heartSteps[i].material.GetColor("_OverlayColor");
				}
			}

			this.activeAnimations = new List<Tweener>();

			// A heart counts as full until Initialize or ChangeFill says otherwise.
			this.currentStepsFilled = 3;
		}

		public void Initialize(int fillAmount)
		{
			this.currentStepsFilled = fillAmount;

			for (int i = 0; i < heartSteps.Count; ++i)
			{
				heartSteps[i].gameObject.SetActive(false);
			}

            // Two steps give 2/3 ≈ 0.667, drawn as about 0.652 after the offset.
            float percentage = ((float)this.currentStepsFilled / 3f);

            this.fullHeart.fillAmount = percentage - this.textureFillOffset;

			this.SetupStaticStepIcons(this.currentStepsFilled);
		}

		public void ResetAnimation()
		{
			// Queued tweens are dropped without finishing, so their finish callbacks, which set
			// the fill image and icons, never run.
			this.activeAnimations = new List<Tweener>();
		}

		public bool CanChangeFill(bool increase)
		{
			bool canChange = true;

			if (increase)
			{
				// Increase is allowed below 3 steps and decrease above 0.
				canChange = (this.currentStepsFilled == 0) || (this.currentStepsFilled < 3);
			}
			else
			{
				canChange = (this.currentStepsFilled == 3 || this.currentStepsFilled > 0);
			}

			return canChange;
		}

		public void ChangeFill(bool increase, float delay = 0.0f)
		{
			if (this.CanChangeFill(increase))
            {
                int prevStepsFilled = this.currentStepsFilled;
                // Steps are indexed from the top: going from 1 to 2 animates heartSteps[1], and
                // going from 1 down to 0 animates heartSteps[2].
                int heartStepIdx = 3 - prevStepsFilled;
                if (increase) heartStepIdx--;
                
                int sign = increase ? 1 : -1;
                
                Tweener waitTw = new WaitTweener(delay).SetOnFinish(delegate(){
					StaticGameData.FMODManager.TriggerEvent("event:/UI/Heart_Fills");
				});

                Tweener animInTw = new FloatTweener(0.0f, 1.0f, delegate (float t)
                {
                    this.heartSteps[heartStepIdx].material.SetColor("_OverlayColor",this.initialColor * t);

                }).SetDuration(0.2f);

                float fromAlpha = this.initialColor.a;

                Tweener fadeSpriteOutTw = new FloatTweener(fromAlpha, 0.0f, delegate (float t)
                {

                    this.heartSteps[heartStepIdx].material.SetColor("_OverlayColor",
                     new Color( this.initialColor.r , this.initialColor.g , 
                                this.initialColor.b , t ));

                }).SetDuration(0.5f);
                
                SequenceTweener seqTw = new SequenceTweener(waitTw, animInTw, fadeSpriteOutTw);
                
                heartSteps[heartStepIdx].gameObject.SetActive(true);

                this.heartSteps[heartStepIdx].material.SetColor("_OverlayColor",
                                 new Color( 0, 0 , 
                                            0,  0 ));

                // Uses 0.33 per step, so 2 steps plus one gives 0.99, with the result clamped to
                // [0, 1].
                float newFillAmount  = Mathf.Clamp(this.currentStepsFilled * 0.33f + 0.33f * sign, 0, 1.0f);

                // The visible fill changes only when the flash ends, after any delay.
                animInTw.SetOnFinish(delegate() {

                    this.SetupStaticStepIcons(prevStepsFilled + sign);

                    this.fullHeart.fillAmount = newFillAmount - this.textureFillOffset;
                });
                
                this.activeAnimations.Add(seqTw);

                // Counted now, so another call made before the animation ends works on the next
                // step.
                currentStepsFilled += sign;
            }
		}

		private void SetupStaticStepIcons(int fillIndex)
		{
			// With fewer than three static icons, the icons are left untouched.
			if (null == this.heartStepsStatic || this.heartStepsStatic.Count < 3)
			{
				return;
			}

			foreach (Image img in heartStepsStatic)
			{
				img.gameObject.SetActive(false);
			}

			if (fillIndex > 0)
			{
				// A fillIndex of 0 hides every icon; 1 to 3 shows the single matching icon.
				this.heartStepsStatic[fillIndex - 1].gameObject.SetActive(true);
			}
		}

		void Update()
		{
			this.UpdateAnimations();
		}

		private void UpdateAnimations()
		{
			if (null != this.activeAnimations &&
				this.activeAnimations.Count > 0)
			{
				// Finished tweens are collected and removed after the loop, so the list isn't
				// changed while it is being walked.
				List<Tweener> anim2remove = null;

				for (int i = 0; i < this.activeAnimations.Count; ++i)
				{
					Tweener tw = this.activeAnimations[i];

					if (null != tw)
					{
						tw.Update();

						if (tw.IsDone)
						{
							if (null == anim2remove)
							{
								anim2remove = new List<Tweener>();
							}

							anim2remove.Add(tw);
						}
					}
				}

				if (null != anim2remove)
				{
					for (int i = 0; i < anim2remove.Count; ++i)
					{
						this.activeAnimations.Remove(anim2remove[i]);
					}
				}
			}
		}
	}
}
