/*
 * Runs the loading screen. An intro sequence fades in the logos, splash, background, ad logo and
 * progress bar, and a hide sequence fades to black, fades the whole canvas out and then destroys
 * it. Tweeners write alpha values into the model, and UpdateAlphas copies them onto the images, so
 * the model holds the visual state even while the object is disabled. Loading code raises
 * StepsCompleted, and each frame Update turns it into a smoothed bar fill and refreshes the tip
 * and loading texts. When the intro finishes, onReady receives LoadingFinished to call later; Hide
 * must be called before the hide sequence runs.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

using UnityEngine.UI;
using App;
using Util.Tweens;
using App.UI;
using UnityEngine.Events;
using Util;

namespace Game.UI {
    public class LoadingScreenCanvasLogic : BaseDialogLogic
    {
        public class LoadingScreenModel : CanvasLogic.Model
        {
            /// <summary>
            /// Divisor in NormalizedProgress, so it must be above zero for the target to be a
            /// finite ratio.
            /// </summary>
            public int totalLoadingSteps;
            public int stepsCompleted;
            public string tipText;
            public string downloadText;
            public UnityAction OnShowUpFinish;
            public UnityAction OnLoadingStepCompleted;
            public UnityAction OnHideFinish;
            public bool noLogos;

            /// <summary>
            /// When true, Initialize starts the loading-scene sound, and LoadingFinished later
            /// triggers its cue.
            /// </summary>
            public bool loadingSound = false;

            public float canvasGroupAlpha = 1.0f;
            /// <summary>
            /// These alphas are written by the tweeners and applied by UpdateAlphas; only
            /// canvasGroupAlpha starts at 1, the rest start at 0.
            /// </summary>
            public float torvonixLogoAlpha;
            public float phLogoAlpha;
            public float loadingBarAlpha;
            public float splashBGAlpha;
            public float loadingBGAlpha;
            public float adLogoAlpha;
            public float fadeToBlackImageAlpha;

            public Tweener showUpTweener;
            public Tweener hideTweener;

            /// <summary>
            /// Both modifiers scale fade durations, so 0.5 halves them; wait durations are passed
            /// unscaled.
            /// </summary>
            public float showUpSpeedModifier = 0.5f;
            public float hideSpeedModifier = 0.5f;
            /// <summary>
            /// Set by Hide; the hide sequence does not advance until it is true.
            /// </summary>
            public bool hideInProgress;

            public FMODUnity.StudioEventEmitter logoSound;
            public FMODManager.ParamEventInstance fmodEvent;

            public UnityAction<UnityAction> onReady;

            /// <summary>
            /// Smoothed bar value that NormalizedProgress moves toward the ratio of completed
            /// steps.
            /// </summary>
            private float curNormalizedProgress = 0;
            /// <summary>
            /// Seconds left before the next fake progress nudge while real progress is stalled.
            /// </summary>
            private float noUpdateTimeOut = 0;

            public LoadingScreenTipController tipCtrl;

            public void Initialize()
            {
                if (loadingSound)
                {
                    // The value returned by Start replaces the fetched event, and LoadingFinished
                    // later cues that stored instance.
                    fmodEvent = StaticGameData.FMODManager.GetEvent("event:/UI/Loading_Scene");
                    if (fmodEvent != null)
                        fmodEvent = fmodEvent.Start();
                }

                tipCtrl = new LoadingScreenTipController();
                tipCtrl.Initialize();
            }

            //Use this property for all Loading operations
            public int StepsCompleted
            {
                get
                {
                    return stepsCompleted;
                }
                set
                {
                    // The callback fires only on a real change, so setting the same count twice
                    // reports it once.
                    if (stepsCompleted != value)
                    {
                        stepsCompleted = value;
                        if (OnLoadingStepCompleted != null)
                        {
                            OnLoadingStepCompleted();
                        }
                    }
                }
            }

            /// <summary>
            /// Reading this property changes state, so each read can move the bar; Update reads it
            /// once per frame.
            /// </summary>
            public float NormalizedProgress
            {
                get
                {
                    // Example: 3 of 10 steps gives a target of 0.3.
                    var targetPrognormalized = (float)stepsCompleted / (float)totalLoadingSteps;
                    var old = curNormalizedProgress;
                    // The bar climbs at most one unit per second toward the target: from 0.2 with
                    // a 0.016 s frame it reaches 0.216, and this step never passes the target.
                    var cur = Mathf.Min((curNormalizedProgress + Time.deltaTime), targetPrognormalized);

                    // Once the bar has caught up with the target it no longer moves this way, and
                    // the branch below may nudge it instead.
                    if (old >= cur) {
                        // No change, can introduce a pseudo-random delay to look like progress is happening
                        if (curNormalizedProgress < 0.9f) {
                            if (noUpdateTimeOut > 0) {
                                noUpdateTimeOut -= Time.deltaTime;
                            }else {
                                // Below 0.9, after each pause of 0.1 to 0.3 s, progress grows by
                                // deltaTime (capped at 0.1) times 0.1 to 0.6. With a 0.02 s frame
                                // that is 0.002 to 0.012, never past 0.9. Nudges ignore the real
                                // target, so a stalled load can creep up to 0.9, and normal growth
                                // resumes only once the target passes the shown value.
                                var noiseTimeLimit = Mathf.Min(Time.deltaTime, 0.1f);
                                var randomInc = noiseTimeLimit * UnityEngine.Random.Range(0.1f, 0.6f);
                                curNormalizedProgress = Mathf.Min(curNormalizedProgress + randomInc, 0.9f);
                                noUpdateTimeOut = UnityEngine.Random.Range(0.1f, 0.3f);
                            }
                        }
                    }else {
                        curNormalizedProgress = cur;
                    }
                    return curNormalizedProgress;
                }
            }

        }

        public LoadingScreenModel Model { get { return model as LoadingScreenModel; } }

        public CanvasGroup canvasGroup;
        public CanvasGroup loadingBarGroup;
        public Image phLogo;
        public Image torvonixLogo;
        public Image adLogo;
        public Image loadingBg;
        public Image progressBarFill;
        public Image splashImage;
        public Image fadeToBlackImage;
        public TMP_Text tipText;
        public TMP_Text loadingText;

        private UninterruptibleAnimation currentAnim = null;

        public override void Initialize()
        {
            base.Initialize();
            InitializeTweeners();
            UpdateAlphas();
        }

        /// <summary>
        /// Each frame resets the text layout, advances the tweens, then draws the bar and texts
        /// from the model.
        /// </summary>
        public override void Update()
        {
            // Reset all the loading screen text
            tipText.rectTransform.anchoredPosition = new Vector2(0, 0);
            tipText.rectTransform.sizeDelta = new Vector2(0, 0);
            tipText.margin = Vector4.zero;

            loadingText.rectTransform.anchoredPosition = new Vector2(0, 0);
            loadingText.rectTransform.sizeDelta = new Vector2(0, 0);
            loadingText.margin = Vector4.zero;

            UpdateAnimations();

            // The fill comes from NormalizedProgress, which advances on this read.
            progressBarFill.fillAmount = Model.NormalizedProgress;

            // Texts are assigned only when they differ, so the TMP text is not set again every
            // frame.
            if (tipText.text != Model.tipText)
            {
                tipText.text = Model.tipText;
            }


            //If we want to be downloading
            if (!string.IsNullOrEmpty(Model.downloadText))
            {
                // A non-empty downloadText replaces the label; once it is cleared, the label goes
                // back to "Loading".
                if (loadingText.text != Model.downloadText)
                {
                    loadingText.text = Model.downloadText;
                }
            }
            else if (loadingText.text != "Loading")//set back to default loading text if not downloading
            {
                loadingText.text = "Loading";
            }
        }

        /// <summary>
        /// Only raises the flag; the hide sequence starts advancing on the next UpdateAnimations
        /// call.
        /// </summary>
        public void Hide()
        {
            Model.hideInProgress = true;
        }

        private void InitializeTweeners()
        {
            InitializeShowUpTweener();
            InitializeHideTweener();
        }

        /// <summary>
        /// Model is null if the object is enabled before a model is set, so alphas are applied only
        /// once a model exists; on a re-enable the stored alphas are restored.
        /// </summary>
        void OnEnable()
        {
            //If currently loading, update the loading screen alphas
            if (Model != null)
            {
                UpdateAlphas();
            }
        }

        private void UpdateAlphas()
        {
            torvonixLogo.SetAlpha(Model.torvonixLogoAlpha);
            phLogo.SetAlpha(Model.phLogoAlpha);
            loadingBarGroup.alpha = Model.loadingBarAlpha;
            canvasGroup.alpha = Model.canvasGroupAlpha;
            splashImage.SetAlpha(Model.splashBGAlpha);
            adLogo.SetAlpha(Model.adLogoAlpha);
            loadingBg.SetAlpha(Model.loadingBGAlpha);
            fadeToBlackImage.SetAlpha(Model.fadeToBlackImageAlpha);
        }

        /// <summary>
        /// Built once per model: if the model already holds a tweener, a canvas initialized again
        /// with it continues that tweener instead of starting a new one.
        /// </summary>
        private void InitializeShowUpTweener()
        {
            if (Model.showUpTweener != null)
                return;

            float speedModifier = Model.showUpSpeedModifier;//can speed up or slow  down everything in this sequence
            // With the default 0.5 modifier, the shared fades take 0.4 s and the torvonix fades
            // take 0.25 s.
            float commonFadeTime = 0.8f * speedModifier;

            Tweener torvonixFadeIn = new FloatTweener(origin: 0.0f, destination: 1f, setter: value => Model.torvonixLogoAlpha = value).SetDuration(0.5f * speedModifier);
            Tweener torvonixWait = new WaitTweener(0.7f);
            Tweener torvonixFadeOut = new FloatTweener(origin: 1f, destination: 0f, setter: value => Model.torvonixLogoAlpha = value).SetDuration(0.5f * speedModifier);
            SequenceTweener torvonixSequence = new SequenceTweener(new Tweener[]
            {
                 torvonixFadeIn,
                 torvonixWait,
                 torvonixFadeOut
            });

            Tweener splashWait = new WaitTweener(0.3f);
            Tweener splashFadeIn = new FloatTweener(origin: 0.0f, destination: 1f, setter: value => Model.splashBGAlpha = value).SetDuration(commonFadeTime);
            Tweener splashWait2 = new WaitTweener(0.5f);
            Tweener splashFadeOut = new FloatTweener(origin: 1f, destination: 0f, setter: value => Model.splashBGAlpha = value).SetDuration(commonFadeTime);
            SequenceTweener splashSequence = new SequenceTweener(new Tweener[]
            {
                splashWait,
                splashFadeIn,
                splashWait2,
                splashFadeOut
            });

            // The zero-length wait only serves as a hook to play the logo sound just before the ph
            // logo fades in.
            Tweener phWait = new WaitTweener(0).SetOnFinish(() => { Model.logoSound.Play(); });
            Tweener phFadeIn = new FloatTweener(origin: 0.0f, destination: 1f, setter: value => Model.phLogoAlpha = value).SetDuration(commonFadeTime);
            Tweener phWait2 = new WaitTweener(0.7f);
            Tweener phFadeOut = new FloatTweener(origin: 1f, destination: 0f, setter: value => Model.phLogoAlpha = value).SetDuration(commonFadeTime);
            SequenceTweener phSequence = new SequenceTweener(new Tweener[]
            {
                phWait,
                phFadeIn,
                phWait2,
                phFadeOut
            });

            Tweener bgFadeIn = new FloatTweener(origin: 0.0f, destination: 1f, setter: value => Model.loadingBGAlpha = value).SetDuration(commonFadeTime);

            Tweener adWait = new WaitTweener(0.3f);
            Tweener adFadeIn = new FloatTweener(origin: 0.0f, destination: 1f, setter: value => Model.adLogoAlpha = value).SetDuration(commonFadeTime);
            SequenceTweener adSequence = new SequenceTweener(new Tweener[]
            {
                 adWait,
                 adFadeIn
            });

            Tweener barWait = new WaitTweener(0.2f);
            Tweener barFadeIn = new FloatTweener(origin: 0.0f, destination: 1f, setter: value => Model.loadingBarAlpha = value).SetDuration(commonFadeTime);
            SequenceTweener barSequence = new SequenceTweener(new Tweener[]
            {
                barWait,
                barFadeIn
            });

            // Without logos, only the background, ad logo and bar fade in. Otherwise, the splash
            // and ph logo play together first, optionally preceded by the torvonix sequence.
            if (Model.noLogos)
            {
                Model.showUpTweener = new SequenceTweener(new Tweener[]
                {
                    new MultiTweener(new Tweener[]
                    {
                        bgFadeIn,
                        adSequence
                    }),
                    barSequence
                });
            }
            else if (StaticGameData.displayTORVONIXLogo)
            {
                Model.showUpTweener = new SequenceTweener(new Tweener[]
                {
                   torvonixSequence,
                   new MultiTweener(new Tweener[]
                   {
                        splashSequence,
                        phSequence
                   }),
                   new MultiTweener(new Tweener[]
                   {
                        bgFadeIn,
                        adSequence
                   }),
                    barSequence
                });
            }
            else
            {
                Model.showUpTweener = new SequenceTweener(new Tweener[]
                {
                   new MultiTweener(new Tweener[]
                   {
                        splashSequence,
                        phSequence
                   }),
                   new MultiTweener(new Tweener[]
                   {
                        bgFadeIn,
                        adSequence
                   }),
                    barSequence
                });
            }
        }

        private void InitializeHideTweener()
        {
            if (Model.hideTweener != null)
                return;

            float speedModifier = Model.hideSpeedModifier;//can speed up or slow  down everything in this sequence
            // With the default 0.5 modifier each hide step takes 0.25 s: the black image fades in
            // first, then the canvas fades out.
            float commonFadeTime = 0.5f * speedModifier;

            Tweener blackFadeIn = new FloatTweener(origin: 0.0f, destination: 1f, setter: value => Model.fadeToBlackImageAlpha = value).SetDuration(commonFadeTime);
            // Every step of the canvas fade also zeroes the background, ad logo and bar alphas, so
            // they vanish on its first frame instead of fading.
            Tweener canvasFadeOut = new FloatTweener(origin: 1f, destination: 0f, setter: value =>
            {
                Model.loadingBGAlpha = 0;
                Model.adLogoAlpha = 0;
                Model.loadingBarAlpha = 0;
                Model.canvasGroupAlpha = value;
            }).SetDuration(commonFadeTime);

            Model.hideTweener = new SequenceTweener(new Tweener[]
            {
                new SequenceTweener(new Tweener[]
                {
                    blackFadeIn,
                    canvasFadeOut,
                })
            });
        }

        /// <summary>
        /// The intro and hide sequences advance independently, and the alphas are pushed to the
        /// images after each step so the view follows the model.
        /// </summary>
        private void UpdateAnimations()
        {
            if (Model.showUpTweener != null && Model.showUpTweener.IsDone == false)
            {
                Model.showUpTweener.Update();
                UpdateAlphas();
                // The finish callbacks fire only on the frame the intro completes, because later
                // frames skip this block once IsDone is true.
                if (Model.showUpTweener.IsDone == true)
                {
                    if (Model.OnShowUpFinish != null)
                    {
                        Model.OnShowUpFinish();
                    }

                    if (Model.onReady != null)
                        Model.onReady(LoadingFinished);
                }
            }

            if (Model.hideInProgress && Model.hideTweener != null && Model.hideTweener.IsDone == false)
            {
                Model.hideTweener.Update();
                UpdateAlphas();
                if (Model.hideTweener.IsDone == true)
                {
                    if (Model.OnHideFinish != null)
                    {
                        Model.OnHideFinish();
                        // Clearing the callback keeps it from running a second time.
                        Model.OnHideFinish = null;
                    }

                    // The CanvasLogic is taken from the parent and destroyed through UIManager, so
                    // this object is gone once the hide finishes.
                    var canvasCtrl = transform.parent.GetComponent<CanvasLogic>();
                    UIManager.Instance.DestroyCanvas(canvasCtrl);
                }
            }
        }

        /// <summary>
        /// Triggers the cue on the event started in the model's Initialize; does nothing when
        /// loadingSound was off or the event was not found.
        /// </summary>
        public void LoadingFinished()
        {
            if (Model.fmodEvent != null)
            {
                Model.fmodEvent.TriggerCue();
            }
        }
    }
}
