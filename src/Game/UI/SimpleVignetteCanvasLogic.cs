/*
 * Fades a vignette image's alpha from 0 to 1 when the dialog is initialized and back to 0 when
 * TriggerFadeOut is called, then invokes the model's onFinish. Each fade is an iterator wrapped in
 * an UninterruptibleAnimation, which Update steps once per frame until it reports Done and then
 * drops.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using App.UI;
using Util.Tweens;
using UnityEngine.Events;
using TMPro;


namespace Game.UI {

    public class SimpleVignetteCanvasLogic : BaseDialogLogic
    {
        public class SimpleVignetteModel : CanvasLogic.Model
        {
            public UnityAction onFinish;
        }

        public SimpleVignetteModel Model
        {
            get { return (SimpleVignetteModel)model; }
        }

        public GameObject vignette;
        public RectTransform container;
        /// <summary>
        /// Null when no fade is pending; Update steps it each frame and clears it once Done returns
        /// true.
        /// </summary>
        UninterruptibleAnimation anim = null;

        float timeout = 15f;

        void Start()
        {
            
        }

        public override void Initialize()
        {
            anim = new UninterruptibleAnimation(this, AnimateFadeIn());
        }

        void Update()
        {
            if (anim != null)
            {
                if (!anim.Done())
                {
                    anim.Update();
                }
                else
                {
                    anim = null;
                }
            }
        }

        public void TriggerFadeOut()
        {
            // Replaces whatever animation is held, so a fade-in still in progress is no longer
            // stepped and the fade-out starts from alpha 1.
            anim = new UninterruptibleAnimation(this, AnimateFadeOut());
        }

        IEnumerator AnimateFadeIn()
        {
            MultiTweener tween = new MultiTweener(
                new SequenceTweener(                  
                    new FloatTweener(0f, 1f, delegate (float val) {
                        vignette.GetComponent<Image>().SetAlpha(val);
                    },false)
                )
            );

            while (tween.IsDone == false)
            {
                // Yields before each tween step, so the tween advances once per resumption and
                // IsDone is rechecked after every advance.
                yield return null;
                tween.Update();
            }
        }

        IEnumerator AnimateFadeOut()
        {
            MultiTweener tween = new MultiTweener(
                new SequenceTweener(
                    new FloatTweener(1f, 0f, delegate (float val) {
                        vignette.GetComponent<Image>().SetAlpha(val);
                    }, false)
                )
            );

            while (tween.IsDone == false)
            {
                yield return null;
                tween.Update();
            }

            // Runs only after the fade-out tween is done; the model must supply onFinish because
            // it is invoked without a null check.
            Model.onFinish();
        }
    }

}
