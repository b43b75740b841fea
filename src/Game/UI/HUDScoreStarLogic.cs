/*
 * Drives one HUD score star: a short scale pulse with a glow that fades in and out over the partly
 * filled star, and an explosion in which shake, scale and full-glow tweens run together. The
 * explosion swaps the partial fill image for the full one when the glow peaks. Particle bursts are
 * restarted from the start each time they fire. Update moves every animation forward by hand with
 * the frame delta, and the P and E keys also start a pulse and an explosion.
 */
using UnityEngine;

using App;
using Util.Tweens;

namespace Game.UI
{
    public class HUDScoreStarLogic : MonoBehaviour
    {
        public ParticleSystem sharpBurst;
        public ParticleSystem smallBurst;
        public ParticleSystem rareBurst;
        public UnityEngine.UI.Image starFillImage;
        public UnityEngine.UI.Image starFillImageFull;
        public UnityEngine.UI.Image starFullGlow;
        public UnityEngine.UI.Image starPartialGlow;

        bool pulsating;
        bool exploding;
        float pulseTime;
        /// <summary>
        /// Built by Explode and advanced in Update until done.
        /// </summary>
        Tweener explosionTween;

        public bool reactToOrientationChange;

        /// <summary>
        /// The scale at the peak of a pulse, as a multiple of initialScale.
        /// </summary>
        float pulseScaleMultiplier = 1.2f;
        float pulseDuration = 0.15f;
        float initialScale = 1.0f;

        /// <summary>
        /// Runs from 0 to 1 over one glow cycle. While below 1, Update keeps advancing it.
        /// </summary>
        float partialGlowProgress = 1.0f;

        public void Awake()
        {
            Reset();
        }

        public void Start()
        {
            // Read in Start, after the layout has set the star's scale. Only the x value is used,
            // as the scale is kept uniform.
            initialScale = transform.localScale.x;
            SetFullGlowAlpha(0.0f);
        }

        public void Reset()
        {
            starFillImage.gameObject.SetActive(true);
            starFillImageFull.gameObject.SetActive(false);
            if (sharpBurst != null)
                sharpBurst.gameObject.SetActive(false);
            if (smallBurst != null)
                smallBurst.gameObject.SetActive(false);
            if (rareBurst != null)
                rareBurst.gameObject.SetActive(false);
            starPartialGlow.gameObject.SetActive(false);

            pulsating = false;
            exploding = false;
            
        }

        public void Pulsate()
        {
            if (!pulsating)
            {
                starPartialGlow.gameObject.SetActive(true);
                pulsating = true;
                // Starts a new glow cycle only if the last one has finished, so a pulse during a
                // glow does not restart it.
                if (partialGlowProgress >= 1.0f)
                    partialGlowProgress = 0.0f;

                SpawnRareBurst();
            }
        }

        public void Update()
        {
            if (Input.GetKeyUp(KeyCode.P))
                pulsating = true;

            if (Input.GetKeyUp(KeyCode.E))
                Explode();

            if (pulsating)
                HandlePulsation();

            if (partialGlowProgress < 1.0f)
                HandlePartialGlow();

            if (exploding)
                HandleExplosion();

            if (explosionTween != null && !explosionTween.IsDone)
                explosionTween.Update();
        }

        private void SpawnRareBurst()
        {
            if (rareBurst != null)
            {
                rareBurst.gameObject.SetActive(true);
                rareBurst.Stop();
                rareBurst.Play();

                short smallBurstParticles = 1;
                short sharpBurstParticles = 2;

                var percentIncomplete = Mathf.Lerp(starFillImage.fillAmount, 0.0f, 3);
                for (int i = 0; i < percentIncomplete; ++i)
                {
                    smallBurstParticles += 1;
                    sharpBurstParticles += 1;
                }

                // One burst at time zero, emitting a count between smallBurstParticles and
                // sharpBurstParticles.
                rareBurst.emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0.0f, smallBurstParticles, sharpBurstParticles) });

            }
        }

        private void HandlePulsation()
        {
            pulseTime += Time.deltaTime;
            // Clamped so the last frame lands exactly on pulseDuration, giving pulseProg exactly 1
            // and ending the pulse.
            pulseTime = Mathf.Min(pulseTime, pulseDuration);
            float pulseProg = pulseTime / pulseDuration;
            // The 0.2 power makes the curve rise fast early. For example, pulseProg 1/32 gives
            // 0.5, which maps to 1.0, the peak of 1.2 times the scale.
            float pulseTransform = Mathf.Lerp(0.0f, 2.0f, Mathf.Pow(pulseProg, 0.2f));
            // Folds the 0 to 2 range into a rise to 1 and a fall back to 0. For example, pulseProg
            // 0.5 gives about 1.74, which folds to 0.26, for a scale near 1.05.
            pulseTransform = pulseTransform > 1.0f ? 2.0f - pulseTransform : pulseTransform;
            float pulseScale = Mathf.Lerp(1.0f, pulseScaleMultiplier, pulseTransform);

            float scaleVal = initialScale*pulseScale;
            transform.localScale = new Vector3(scaleVal, scaleVal, scaleVal);

            if (pulseProg == 1.0f)
            {
                pulseTime = 0.0f;
                pulsating = false;
            }
        }

        private void HandlePartialGlow()
        {
            partialGlowProgress += Time.deltaTime*0.2f;
            // Raising a value in (0,1) to the 0.8 power makes it larger, so the glow speeds up as
            // it goes. The result is clamped at 1, where the cycle stops.
            partialGlowProgress = Mathf.Min(1.0f, Mathf.Pow(partialGlowProgress, 0.8f));

            // A half sine wave that goes 0, then 1 at progress 0.5, then 0 again. Alpha is scaled
            // by 0.6, so the peak alpha is 0.6.
            float glowVal = Mathf.Sin(Mathf.Deg2Rad * (partialGlowProgress*180.0f));
            // Matches the glow's fill to the star's current fill, so only the filled part glows.
            starPartialGlow.fillAmount = starFillImage.fillAmount;
            UnityEngine.UI.ImageUtility.SetAlpha(starPartialGlow, glowVal*0.6f);
        }

        public void Explode()
        {
            float startScale = transform.localScale.x;
            Tweener shakeTween = new ShakeTweener(transform, 0.15f, true, true).SetDuration(0.4f);

            // Waits 0.2 s, shrinks to 0.8 times in 0.1 s, then grows to 1.3 times in 0.05 s. At
            // 0.35 s it fires the bursts, holds for 0.25 s, then settles back to initialScale over
            // 0.5 s.
            SequenceTweener scaleTween = new SequenceTweener(
                new WaitTweener(0.2f),
                new FloatTweener(startScale, initialScale * 0.8f, s => SetScale(s)).SetDuration(0.1f),
                new FloatTweener(initialScale * 0.8f, initialScale * 1.3f, s => SetScale(s)).SetDuration(0.05f).SetOnFinish(ActivateBurst),
                new WaitTweener(0.25f),
                new FloatTweener(initialScale * 1.3f, initialScale, s => SetScale(s)).SetDuration(0.5f)
            );

            // The glow rises slowly to 0.2, then jumps to full by 0.39 s, just after the bursts,
            // and swaps to the full star image at that point. It then holds and fades to 0.1
            // rather than to zero.
            SequenceTweener fullStarGlowTween = new SequenceTweener(
                new FloatTweener(0.0f, 0.2f, a => SetFullGlowAlpha(a)).SetDuration(0.31f),
                new FloatTweener(0.2f, 1.0f, a => SetFullGlowAlpha(a)).SetDuration(0.08f).SetOnFinish(OnStarFullyLit),
                new WaitTweener(0.25f),
                new FloatTweener(1.0f, 0.1f, a => SetFullGlowAlpha(a)).SetDuration(0.6f)
            );

            // The shake, scale and glow tweens all run at the same time.
            explosionTween = new MultiTweener(shakeTween, scaleTween, fullStarGlowTween);

            // The two paths play the same star sound. The second one also sets its ScreenPosition
            // parameter to 1.
            if (reactToOrientationChange)
            {
                StaticGameData.FMODManager.TriggerEvent("event:/UI/Stars", true);
            }
            else
            {
                StaticGameData.FMODManager.GetEvent("event:/UI/Stars").SetParameter("ScreenPosition", 1f).Start();
            }
        }

        void ActivateBurst()
        {
            if(sharpBurst != null)
            {
                sharpBurst.gameObject.SetActive(true);
                // Stopping before Play restarts the particle system from the beginning, even if it
                // is still playing.
                sharpBurst.Stop();
                sharpBurst.Play();
            }

            if(smallBurst != null)
            {
                smallBurst.gameObject.SetActive(true);
                smallBurst.Stop();
                smallBurst.Play();
            }
        }

        void SetScale(float scale)
        {
            transform.localScale = new Vector3(scale, scale, scale);
        }

        void SetFullGlowAlpha(float alpha)
        {
            UnityEngine.UI.ImageUtility.SetAlpha(starFullGlow, alpha);
        }

        public void HandleExplosion()
        {

        }

        public void OnStarFullyLit()
        {
            starFillImage.gameObject.SetActive(false);
            starFillImageFull.gameObject.SetActive(true);
        }
    }
}
