/*
 * Shows a credits pop-up whose content scrolls upward without end and fades in and out around the
 * dialog's appear and close. Initialize makes the titles and content transparent, OnPostAppear
 * builds a staggered fade-in tween, and the exit triggers build a staggered fade-out that closes
 * the dialog when it finishes. Update advances whichever tween exists and moves the content each
 * frame; the close happens only through the finished fade-out.
 */
using App;
using App.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Util.Tweens;

namespace Game.UI
{
    public class CreditsCanvasLogic : PopUpDialogLogic
    {
		//UI
		public Button bgButton;
		public Button exitButton;

        public RectTransform scrollPanelRect;
        public RectTransform contentRect;

        public TMP_Text titleTop;
        public TMP_Text titleLower;

        public UnityEngine.UI.Image cmfLogo;

        CanvasGroup scrollRectCanvasGroup;
        
        //Activity vars
        public float fakeProgress; //Holds current y pixels of scroll text
        /// <summary>
        /// Replaced on the first Update by minus the scroll panel height, so the text starts one
        /// panel height below the view.
        /// </summary>
        public float initialOffset; //Offset of start of scrolling
        private float initialOffsetAdjust; //Adjustment factor for starting offset
        private bool firstUpdate = true;

        private Tweener showUpTween;  
        private Tweener hideTween;  

        public class CreditsModel: App.UI.CanvasLogic.Model {
			public float scrollProgress;
		}

        public CreditsModel Model {
            get {
                return (CreditsModel) model;
            }
        }

        

        /// <summary>
        /// All three elements start invisible, so the fade-in tween starts from nothing.
        /// contentRect must carry a CanvasGroup.
        /// </summary>
        public override void Initialize () {
            base.Initialize ();

            titleTop.alpha = 0;
            titleLower.alpha = 0;

            scrollRectCanvasGroup = contentRect.GetComponent<CanvasGroup>();
            scrollRectCanvasGroup.alpha = 0;
        }

        void Awake () {
			// Awake positions the text using initialOffset's serialized value, before Update
			// recomputes it.
			RegisterOnQuitTriggers(OnClickExit, exitButton, bgButton);
            UpdateTextPosition();
        }

        /// <summary>
        /// The logo's visibility follows StaticGameData.displayCMFLogo each time the dialog is
        /// enabled. Nothing happens when no logo is assigned.
        /// </summary>
        void OnEnable () {
            if (cmfLogo != null)
            {
                if (StaticGameData.displayCMFLogo)
                {
                    cmfLogo.gameObject.SetActive(true);
                }
                else
                {
                    cmfLogo.gameObject.SetActive(false);
                }
            }
        }

		protected override void OnPostAppear () {
            base.OnPostAppear();
            ShowUp();
		}

        /// <summary>
        /// Three fades run in parallel: the top title fades at once over 0.3 s, the lower title
        /// after 0.1 s, and the scroll content after 0.15 s. The null check stops a second call
        /// from replacing a running tween.
        /// </summary>
        void ShowUp () {
            if (showUpTween == null) {
                var multiTweenerShowUp = new FloatTweener(0.0f, 1.0f,
                    delegate (float a) {
                        titleTop.alpha = a;
                    }).SetDuration(0.3f);

                var multiTweenerLabelUp = new SequenceTweener(
                    new WaitTweener(0.1f),
                                               new FloatTweener(0.0f, 1.0f,
                                               delegate (float a) {
                        titleLower.alpha = a;
                                               }).SetDuration(0.3f));

                var multiTweenerScrollRect = new SequenceTweener(new WaitTweener(0.15f),
                                                                              new FloatTweener(0.0f, 1.0f,
                                                                              delegate (float a) {
                        scrollRectCanvasGroup.alpha = a;
                                                                              })).SetDuration(0.35f);

                showUpTween = new MultiTweener(multiTweenerShowUp, multiTweenerLabelUp, multiTweenerScrollRect);
            }
        }

        /// <summary>
        /// Runs the reverse order: content fades first, the lower title after 0.1 s, and the top
        /// title after 0.2 s. The dialog closes only when all three finish. Repeated exit clicks
        /// during the fade do nothing.
        /// </summary>
        void Hide () {
            if (hideTween == null) {
                var multiTweenerShowUp = new SequenceTweener(new WaitTweener(0.2f),
                    new FloatTweener(1.0f, 0.0f,
                        delegate (float a) {
                            titleTop.alpha = a;
                        }).SetDuration(0.3f));


                var multiTweenerLabelUp = new SequenceTweener(
                    new WaitTweener(0.1f),
                    new FloatTweener(1.0f, 0.0f,
                        delegate (float a) {
                            titleLower.alpha = a;
                        }).SetDuration(0.3f));

                var multiTweenerScrollRect = new FloatTweener(1.0f, 0.0f,
                                                                                delegate (float a) {
                        scrollRectCanvasGroup.alpha = a;
                                                                                }).SetDuration(0.35f);

                hideTween = new MultiTweener(multiTweenerShowUp, multiTweenerLabelUp, multiTweenerScrollRect);
                hideTween.SetOnFinish(delegate () {
                    CloseDialog(RetractBehaviour.All);
                });
            }
		}

        public override void Update () {
            base.Update();
            //Updates the text position
            if (showUpTween != null) {
                showUpTween.Update();
                if (showUpTween.IsDone) {
                    showUpTween = null;
                }
            }


            if (hideTween != null) {
                hideTween.Update();
                if (hideTween.IsDone) {
                    hideTween = null;
                }
            }

            // The panel height is read here rather than in Initialize, so the offset uses the rect
            // size as of the first frame.
            if (firstUpdate)
            {
                initialOffset = -scrollPanelRect.rect.height;
                firstUpdate = false;
            }

            fakeProgress += Time.deltaTime;
            UpdateTextPosition();
        }

        /// <summary>
        /// Sets y to initialOffset + fakeProgress and wraps when progress reaches the content's min
        /// height plus the panel height. For example, height 400 and min height 1200 move y from
        /// -400 to 1200. The wrap takes effect on the next call because y is computed first.
        /// </summary>
        void UpdateTextPosition() {
            Vector2 textPosition = contentRect.anchoredPosition;

            textPosition.y = initialOffset + fakeProgress;

            float endingOffset = contentRect.GetComponent<VerticalLayoutGroup>().minHeight + (scrollPanelRect.rect.height) - initialOffsetAdjust;
            if (fakeProgress >= endingOffset) {
                fakeProgress = 0;
            }

            contentRect.anchoredPosition = textPosition;
        }

        /// <summary>
        /// Exit only starts the fade-out, and the close follows from the fade-out's finish
        /// callback.
        /// </summary>
        private void OnClickExit () {
            Hide();
        }

        #region Activities
        protected override void OnPreAppear ()
        {
            StaticGameData.FMODManager.TriggerEvent ("event:/UI/Credits_Appear", false);
        }
        protected override void OnPostDissapear ()
        {
        }
        #endregion
    }
}
