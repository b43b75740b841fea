/*
 * Shows a titled message with a looping loading circle over a vignette. Initialize fills in the
 * texts, starts the vignette fade-in, and starts a timer that runs postTimeoutCallback after
 * Model.timeout seconds. ForceClose or TriggerFadeOut fade the vignette out and then run
 * postTransitionCallback. Update steps whichever fade is current and advances the loading circle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using App.UI;
using Util.Tweens;
using App.Purchases;
using TMPro;

namespace Game.UI
{
    public class FacebookConnectCanvasLogic : BaseDialogLogic
    {
        public class FacebookConnectModel : CanvasLogic.Model
        {
            public string message;
            public string title;
            public string OKButtonTitle;
            public float timeout;

            public UnityEngine.Events.UnityAction postTransitionCallback = null;
            public UnityEngine.Events.UnityAction postTimeoutCallback = null;
        }

        public FacebookConnectModel Model { get { return (FacebookConnectModel)model; } }

        public Button bgButton;
        public Button backButton;
        public TMP_Text titleLabel;
        public TMP_Text messageLabel;
        public TMP_Text OKButtonLabel;
        public Image loadingCircle;
        /// <summary>
        /// The current fade; a new fade replaces it, so fading out during the fade-in drops the
        /// fade-in.
        /// </summary>
        private UninterruptibleAnimation anim;

        public GameObject vignette;

        public override void Initialize()
        {
            base.Initialize();
            titleLabel.text = Model.title;
            messageLabel.text = Model.message;
            OKButtonLabel.text = Model.OKButtonTitle;
            anim = new UninterruptibleAnimation(this, AnimateFadeIn());
            // The timeout coroutine runs apart from the fades; both callbacks are optional.
            StartCoroutine(TimeoutClose());

        }

        public void TriggerFadeOut()
        {
            anim = new UninterruptibleAnimation(this, AnimateFadeOut());
        }

        IEnumerator AnimateFadeIn()
        {
            MultiTweener tween = new MultiTweener(new Tweener[]
            {
                new SequenceTweener(
                    new FloatTweener(0f, 1f, (float val) =>
                    {
                        vignette.GetComponent<Image>().SetAlpha(val);
                    }))
            });

            while (!tween.IsDone)
            {
                yield return null;
                tween.Update();
            }
        }

        IEnumerator AnimateFadeOut()
        {
            MultiTweener tween = new MultiTweener(new Tweener[]
            {
                new SequenceTweener(
                    new FloatTweener(1f, 0, (float val) =>
                    {
                        vignette.GetComponent<Image>().SetAlpha(val);
                    }))
            });

            while (!tween.IsDone)
            {
                yield return null;
                tween.Update();
            }

            // Runs only after the fade-out has finished.
            if (Model.postTransitionCallback != null)
            {
                Model.postTransitionCallback();
            }
        }

        IEnumerator TimeoutClose()
        {
            // WaitForSeconds uses scaled time, so a time scale of 0 holds the timeout back.
            yield return new WaitForSeconds(Model.timeout);
            if (Model.postTimeoutCallback != null)
            {
                Model.postTimeoutCallback();
            }
        }

        void Awake()
        {
        }

        public void ForceClose()
        {
            TriggerFadeOut();
        }

        public override void Update()
        {
            base.Update();
            // Steps the fade until it is done, then clears it so later frames skip it.
            if(anim != null)
            {
                if(!anim.Done())
                {
                    anim.Update();
                }
                else
                {
                    anim = null;
                }
            }
            // Fill rises by the frame time and wraps to 0 at 1, so the circle fills about once per
            // second.
            loadingCircle.fillAmount += Time.deltaTime;
            if(loadingCircle.fillAmount >= 1.0f)
            {
                loadingCircle.fillAmount = 0f;
            }
        }
    }
}
