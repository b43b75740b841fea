/*
 * Drives the end-of-level results pop-up from a ResultsScreenCanvasModel. Initialize sets up
 * buttons, labels, the dim plane, the house-parts badge, the key and the secret-mission widget,
 * then passes the Animate coroutine to InitWithAnimation. Animate plays a win or lose fanfare and
 * runs staggered tweens that scale in the matching bubble, reveal stars and the heart widget, and
 * count up the score. It makes the CanvasGroup interactable only at the end. Update advances any
 * panel switch and a countdown that returns from the secret-mission panel to the menu panel.
 * Button handlers forward to the model's callbacks.
 */
#define UNITY_ASSERTIONS

using App;
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TMPro;
using App.UI;
using Backend;
using Game.Statistics;
using static App.StaticGameData;
using Util;
using Util.Tweens;
using UnityEngine.Events;
using System.Collections.Generic;
using Game.Rewards;
using System;
#pragma warning disable 649

namespace Game.UI
{
    /// <summary>
    /// Everything reads its data through Model, so the base model must be a
    /// ResultsScreenCanvasModel before Initialize runs.
    /// </summary>
    public class ResultsScreenCanvasLogic : PopUpDialogLogic
    {
        public TMP_Text scoreText;
#pragma warning restore 649

        public float bubbleXOffset;
        public float bubbleYOffset;

        public GameObject winBubble;
        public GameObject winBubbleRoot;
        public TextMeshProUGUI winStarsLabel;
        public TextMeshProUGUI winHeartsLabel;

        public GameObject loseBubble;
        public TextMeshProUGUI loseHeartsLabel;

        public GameObject heartLoseIndicator;

        public GameObject keyFailCross;

        public GameObject keyObject;
        public TextMeshProUGUI keyText;

        public Button retryButton;
        public Button nextButton;
        public Button houseButton;
        public Button doorsButton;
        public Animator streetButtonAnimator;
        public GameObject streetButtonCircle;
        public TMP_Text streetButtonNumber;

        public GameObject rankingPanelContainer;
        public UnityEngine.Object rankingListPrefab;

        public Transform[] playButtonAnimTransforms;

        public CanvasGroup secretMissionPanelCanvasGroup;
        public CanvasGroup menuPanelCanvasGroup;

        public Button secretMissionButton;
        public Button secretMissionBackButton;
        public SecretMissionWidgetLogic secretMissionWidgetLogic;

        public bool playButtonPulsationOn = true;

        public List<HUDScoreStarLogic> scoreStarObjects;
        public HeartWidget heartWidget;

        /// <summary>
        /// Captured in Initialize from the inspector-set scale, because Animate zeroes each
        /// bubble's scale and then tweens back to this value.
        /// </summary>
        private float loseBubbleTargetScale;
        private float winBubbleTargetScale;

        /// <summary>
        /// Non-null while a panel switch runs; OnClickSecretMissionButton ignores clicks until
        /// AnimateSwitchPanel clears it at its end.
        /// </summary>
        UninterruptibleAnimation switchPanelAnim;
        /// <summary>
        /// The panel currently shown, menu or secret mission; lastActivePanel holds the panel to
        /// return to when the secret-mission panel is left.
        /// </summary>
        CanvasGroup activePanel;
        CanvasGroup lastActivePanel;

        /// <summary>
        /// Seconds the secret-mission panel stays up before AutoMenuBack flips back; reset to 3
        /// each time that panel is opened.
        /// </summary>
        const float autoMenuBackTimerInit = 3f;
        float autoMenuBackTimer = autoMenuBackTimerInit;
        /// <summary>
        /// Kept in a field so the same delegate instance can be passed to StopListening, both
        /// before it is replaced and when the screen goes away.
        /// </summary>
        private UnityAction onFriendsManagerRefreshed;

        /// <summary>
        /// Rest rotation captured in Awake and restored in Initialize, so a rotation left from a
        /// previous showing is undone.
        /// </summary>
        private Quaternion houseButtonBaseRotation;

        /// <summary>
        /// Win fanfare instance, set only on a win; cued when the score count ends and again in
        /// OnDisable.
        /// </summary>
        private App.FMODManager.ParamEventInstance mainSoundEvent;

        /// <summary>
        /// Explicit cast of the base model field; it throws InvalidCastException if a different
        /// model type was assigned.
        /// </summary>
        public ResultsScreenCanvasModel Model
        {
            get { return (ResultsScreenCanvasModel)model; }
        }

        /// <summary>
        /// Listeners are added once here, because Awake runs once per instance; the doors button
        /// goes through OnQuit. The next listener is added in Initialize instead, replacing any
        /// earlier one, so re-initialization leaves a single listener.
        /// </summary>
        void Awake()
        {
            // init listeners
            retryButton.onClick.AddListener(OnClickRestartButton);
            houseButton.onClick.AddListener(OnClickHouseButton);
            secretMissionButton.onClick.AddListener(OnClickSecretMissionButton);
            secretMissionBackButton.onClick.AddListener(OnClickSecretMissionButton);

            // Common exit calls when the player wants to flee from the level: Android back button on Android as an example
            RegisterOnQuitTriggers(
                OnClickDoorsButton,
                doorsButton);

            houseButtonBaseRotation = houseButton.transform.localRotation;
        }

        /// <summary>
        /// Must run after Model is set, since every branch reads it. Animate is an iterator, so
        /// calling it only builds the enumerator; none of its body runs until the enumerator is
        /// advanced.
        /// </summary>
        public override void Initialize()
        {
            InitWithAnimation(new UninterruptibleAnimation(this, Animate()));

            // save scale of bubbles for animation
            loseBubbleTargetScale = loseBubble.transform.localScale.x;
            // Only the x axis is read; Animate later applies it as a uniform scale.
            winBubbleTargetScale = winBubble.transform.localScale.x;

            // With Next shown, the play-button animations are turned on, Doors is hidden and retry
            // stops pulsing; without Next, the reverse holds and retry pulses.
            if (Model.showNextButton)
            {
                nextButton.gameObject.SetActive(true);
                foreach (var buttonAnimTransform in playButtonAnimTransforms)
                {
                    buttonAnimTransform.gameObject.SetActive(true);
                }
                nextButton.onClick.RemoveListener(OnClickNextButton);
                nextButton.onClick.AddListener(OnClickNextButton);

                doorsButton.gameObject.SetActive(false);
                retryButton.GetComponent<Pulsation>().enabled = false;
            }
            else
            {
                nextButton.gameObject.SetActive(false);
                foreach (var buttonAnimTransform in playButtonAnimTransforms)
                {
                    buttonAnimTransform.gameObject.SetActive(false);
                }
                doorsButton.gameObject.SetActive(true);
                retryButton.GetComponent<Pulsation>().enabled = true;
            }

            // init ranking list
            GameObject newRankingListGO =
                gameObject.SpawnUIElementAsChild(rankingListPrefab, rankingPanelContainer, false);
            RankingsListLogic rankingListLogic = newRankingListGO.GetComponent<RankingsListLogic>();

            // With Facebook linked, the ranking list is filled at once; otherwise it is filled
            // when the FriendsManagerLoaded event fires.
            if (BackEndController.IsFacebookLinked)
            {
                rankingListLogic.Initialize(Model.matchLogic.sectionController, null, Model.currentLevelGlobalIdx);
            }
            else
            {
                // Removes the handler from a previous Initialize before the field is replaced;
                // otherwise the old closure, bound to an older ranking list, would stay
                // subscribed.
                SimpleEventManager.Instance.StopListening("FriendsManagerLoaded", onFriendsManagerRefreshed);

                onFriendsManagerRefreshed = () =>
                {
                    rankingListLogic.Initialize(Model.matchLogic.sectionController, null, Model.currentLevelGlobalIdx);
                };

                SimpleEventManager.Instance.StartListening("FriendsManagerLoaded", onFriendsManagerRefreshed);
            }

            winStarsLabel.text = Model.numStars.ToString();
            winHeartsLabel.text = StaticGameData.GetEnergyRewardForStarCount(Model.numStars).ToString();
            
            // On a loss, the dim plane becomes 80% opaque and the main panel is moved to the world
            // origin. On a win, it starts transparent and Animate runs UIManager's appear tweener
            // on it.
            Color color = dimPlane.GetComponent<Renderer>().material.GetColor("_Color");
            if (!Model.gameWon)
            {                
                dimPlane.GetComponent<Renderer>().material.SetColor("_Color", new Color(color.r, color.g, color.b, 0.8f));
                mainPanel.transform.position = Vector3.zero;
            }
            else
            {
                dimPlane.GetComponent<Renderer>().material.SetColor("_Color", new Color(color.r, color.g, color.b, 0.0f));
            }

            //Initialize House and check if there are new Parts
            List<int> currentPlayerHouseParts = CurrentProgressData.newHouseParts;
            houseButton.transform.localRotation = houseButtonBaseRotation;

            // Any unseen house parts shake the street button and show their count in the badge;
            // with zero, the badge is hidden, though its text is still set to 0.
            if (currentPlayerHouseParts.Count > 0)
            {
                streetButtonAnimator.Play("ShakeHouse");             
            }
            streetButtonCircle.SetActive(currentPlayerHouseParts.Count > 0);
            streetButtonNumber.text = currentPlayerHouseParts.Count.ToString();

            GoalController gc = Model.matchLogic.goalController;
            GoalController.SecretMissionState missionState = Model.matchLogic.goalController.CurrentSecretMissionState;

            keyFailCross.SetActive(false);

            // A tentatively obtained key is confirmed only by winning. On a win, the widget gets
            // KeyObtained; on a loss, the fail cross is shown. Only the local copy of the state
            // changes, not the goal controller's.
            if (missionState == GoalController.SecretMissionState.KeyObtainedTentative)
            {
                keyFailCross.SetActive(!Model.gameWon);
                if (Model.gameWon) missionState = GoalController.SecretMissionState.KeyObtained;
            }

            // Resets the panel pair to menu shown and mission hidden, since a previous showing may
            // have left the mission panel active or the menu faded and offset.
            secretMissionPanelCanvasGroup.alpha = 0;
            secretMissionPanelCanvasGroup.gameObject.SetActive(false);
            menuPanelCanvasGroup.transform.localPosition = Vector3.zero;
            menuPanelCanvasGroup.alpha = 1;
            // The key shows on levels after the key tutorial level, and on that level only when it
            // was won. Example: if levelIdxWithKeyTutorial were 5, a lost level 5 hides it, while
            // a won level 5 or any level 6 shows it.
            bool showKey =
                Model.currentLevelGlobalIdx > levelIdxWithKeyTutorial ||
                (Model.currentLevelGlobalIdx == levelIdxWithKeyTutorial && Model.gameWon);
            keyObject.SetActive(showKey);
            menuPanelCanvasGroup.gameObject.SetActive(true);

            secretMissionWidgetLogic.Initialize(Model.matchLogic.globalLevelIdx, missionState, false, Model.secretMissionText, true);
        
            // Panel switching always starts from the menu panel.
            activePanel = menuPanelCanvasGroup;

            InitScoreWidget();
        }

        /// <summary>
        /// Puts the score area in its pre-animation state: stars are reset and shown only on a win,
        /// the heart widget is empty with its parent scaled to zero and its Animator off, and the
        /// score reads 0. Animate brings each of these back.
        /// </summary>
        void InitScoreWidget()
        {
            // reset all stars
            for (int i = 0; i < scoreStarObjects.Count; i++)
            {
                scoreStarObjects[i].Reset();
                scoreStarObjects[i].gameObject.SetActive(Model.gameWon);
            }
            heartWidget.Initialize(0);
            heartWidget.transform.parent.localScale = Vector3.zero;
            scoreText.text = "0";
            heartWidget.GetComponentInParent<Animator>().enabled = false;
        }

        /// <summary>
        /// The panel-switch animation is stepped here each frame. Once the countdown drops below
        /// zero, AutoMenuBack is called every frame until the timer is reset, and it acts only
        /// while the mission panel is shown.
        /// </summary>
        void Update()
        {
            base.Update();

            if (switchPanelAnim != null)
            {
                switchPanelAnim.Update();
            }

            if (autoMenuBackTimer < 0)
            {
                AutoMenuBack();
            }
            else
            {
                autoMenuBackTimer -= Time.deltaTime;
            }
        }

        void LateUpdate()
        {

        }

        /// <summary>
        /// The four tracks (dim-plane appear, win bubble, lose bubble, score) are combined with a
        /// 0.2 s stagger. The bubble track for the outcome that did not happen is left null. The
        /// loop yields a frame before each Update, so the tween advances once per frame.
        /// </summary>
        IEnumerator Animate()
        {
            if (Model.gameWon)
            {
                mainSoundEvent = StaticGameData.FMODManager.GetEvent("event:/UI/Results_Screen_Win_Fanfare").Start();
            }
            else
            {
                StaticGameData.FMODManager.TriggerEvent("event:/UI/Results_Screen_Loose_Fanfare", false);
            }


            // Forces a layout rebuild before scales and positions are tweened, so tween targets
            // use current layout values.
            Canvas.ForceUpdateCanvases();

            Tweener winBubbleTween = null;
            if (Model.gameWon)
            {
                TransformUtility.SetUniformLocalScale(winBubble.transform, 0f);

                winBubble.SetActive(true);
                winBubbleTween = new UniformLocalScaleTweener (winBubble.transform, winBubbleTargetScale)
                    .SetEasingCurve(Tweener.EasingCurve.OUT_ELASTIC)
                    .SetDuration(0.8f);
                heartLoseIndicator.SetActive(false);
                loseBubble.SetActive(false);
            }

            Tweener loseBubbleTween = null;
            if (!Model.gameWon)
            {
                TransformUtility.SetUniformLocalScale(loseBubble.transform, 0f);
                winBubble.SetActive(false);
                
                // The lose label shows a negative third of the entry cost in lives, using integer
                // division. Example: a cost of 9 shows -3, and a cost of 2 shows 0.
                loseHeartsLabel.text = (-StaticGameData.baseGamePrefs.costInLivesToEnterLevel / 3).ToString();
                loseBubbleTween = new UniformLocalScaleTweener(loseBubble.transform, loseBubbleTargetScale)
                    .SetEasingCurve(Tweener.EasingCurve.OUT_ELASTIC)
                    .SetDuration(0.8f);
                heartLoseIndicator.SetActive(true);
                loseBubble.SetActive(true);
            }

            // The dim plane gets an appear tween only on a win; on a loss, Initialize already made
            // it opaque.
            Tweener dialogTween = Model.gameWon ? UIManager.Instance.GetAppearTweener(dimPlane) : new WaitTweener();

            //Score details
            Tweener scoreDetailTween = new WaitTweener(0f);
            // Three 0.3 s waits explode the stars one by one, each only if numStars exceeds its
            // index. Example: with numStars 2, stars 0 and 1 explode at 0.3 s and 0.6 s, and the
            // 0.9 s step does nothing. scoreStarObjects needs as many entries as earned stars, up
            // to three.
            if (Model.gameWon)
            {
                scoreDetailTween = new SequenceTweener(
                    new WaitTweener(0.3f).SetOnFinish(() =>
                    {
                        if (Model.numStars > 0)
                            scoreStarObjects[0].Explode();
                    }),
                    new WaitTweener(0.3f).SetOnFinish(() =>
                    {
                        if (Model.numStars > 1)
                            scoreStarObjects[1].Explode();
                    }),
                    new WaitTweener(0.3f).SetOnFinish(() =>
                    {
                        if (Model.numStars > 2)
                            scoreStarObjects[2].Explode();
                    }),
                    new UniformLocalScaleTweener(heartWidget.transform.parent, 1)
                        .SetEasingCurve(Tweener.EasingCurve.OUT_ELASTIC)
                        .SetOnFinish(() =>
                        {
                            // ChangeFill is called once per earned star, after the heart widget's
                            // parent has scaled from 0 to 1 and its Animator is enabled.
                            heartWidget.GetComponentInParent<Animator>().enabled = true;

                            if (Model.numStars > 0)
                                heartWidget.ChangeFill(true, 0.0f);

                            if (Model.numStars > 1)
                                heartWidget.ChangeFill(true, 0.3f);

                            if (Model.numStars > 2)
                                heartWidget.ChangeFill(true, 0.6f);
                        }));
            }

            Tweener scorePanelTween = new WaitTweener(0f);
            // The score panel, which also carries the star and heart sequence, runs only when
            // score is above zero; with score 0, the text is just set to 0.
            if (Model.score > 0)
            {

                // Counts scoreText from 0 to score over 1 s while its parent pops from 0.8 to 1
                // scale; the end of the count cues the win fanfare if one is stored.
                scorePanelTween = new MultiTweener(
                    new NumberTextMeshProTweener(scoreText, 0, Model.score, 1)
                        .SetDuration(1f)
                        .SetOnFinish(() =>
                        {
                            if(mainSoundEvent != null)
                                mainSoundEvent.TriggerCue();
                        }),
                    new FloatTweener(0.8f, 1, (float val) => { scoreText.transform.parent.localScale = new Vector3(val, val, val); })
                        .SetEasingCurve(Tweener.EasingCurve.OUT_ELASTIC)
                        .SetDuration(0.8f),
                    scoreDetailTween);
            }
            else
            {
                scoreText.text = "0";
            }

            // With a 0.2 s stagger, the fourth track starts 0.6 s in, so its 0.7 s wait delays the
            // score count to about 1.3 s.
            var tweener = new StaggeredMultiTweener(new Tweener[] {
                dialogTween,
                winBubbleTween,
                loseBubbleTween,
                new SequenceTweener(new WaitTweener(0.7f), scorePanelTween)
            })
                .SetStaggerDelay(0.2f);
            while (!tweener.IsDone)
            {
                yield return null;
                tweener.Update();
            }

            // Buttons become usable only after the combined tween reports IsDone.
            GetComponent<CanvasGroup>().interactable = true;
        }

        /// <summary>
        /// Doors and Next both invoke onClickBack; Next also flags the play session.
        /// </summary>
        void OnClickDoorsButton()
        {
            Model.onClickBack?.Invoke();
        }

        /// <summary>
        /// The playerPressedNext flag is set only when an onClickBack callback exists to run.
        /// </summary>
        void OnClickNextButton()
        {
            if (Model.onClickBack != null)
            {
                if (StaticGameData.lastPlaySession != null)
                {
                    StaticGameData.lastPlaySession.playerPressedNext = true;
                }
                Model.onClickBack.Invoke();
            }
        }

        void OnClickHouseButton()
        {
            Model.onClickExit?.Invoke();
        }

        void OnClickRestartButton()
        {
            Model.onClickRestart?.Invoke();
        }

        /// <summary>
        /// Toggles between the menu and secret-mission panels. Opening records the current panel,
        /// logs the hint stat and restarts the 3 s auto-return timer. Closing slides back to
        /// lastActivePanel. Both directions pass 1, so the incoming panel always starts on the same
        /// side.
        /// </summary>
        public void OnClickSecretMissionButton()
        {
            //anim is finished, button click allowed
            if (switchPanelAnim == null)
            {
                if (activePanel != secretMissionPanelCanvasGroup)
                {
                    lastActivePanel = activePanel;
                    switchPanelAnim = new UninterruptibleAnimation(this,
                        AnimateSwitchPanel(activePanel, secretMissionPanelCanvasGroup, 1));
                    PlayerStatsController.Get().OnSecretMissionHintButtonTriggered(Model.matchLogic, null);
      

                    autoMenuBackTimer = autoMenuBackTimerInit;
                }
                else
                {
                    switchPanelAnim = new UninterruptibleAnimation(this,
                        AnimateSwitchPanel(secretMissionPanelCanvasGroup, lastActivePanel, 1));
                }
            }
        }

        /// <summary>
        /// Routed through the click handler, so a switch already in progress blocks the automatic
        /// return as well.
        /// </summary>
        void AutoMenuBack()
        {
            if (activePanel == secretMissionPanelCanvasGroup)
            {
                OnClickSecretMissionButton();
            }
        }

        //transition between main panel and secret mission panel
        IEnumerator AnimateSwitchPanel(CanvasGroup canvasA, CanvasGroup canvasB, float direction)
        {
            // Canvas A fades from 1 to 0 while moving a third of its rect x value toward
            // -direction; canvas B starts a third of its own value toward +direction and slides to
            // zero while fading in.
            var widthA = (canvasA.transform as RectTransform).rect.x;
            var widthB = (canvasB.transform as RectTransform).rect.x;

            // The target is activated and made current before the tween runs, so AutoMenuBack and
            // the next toggle already see the new panel.
            canvasB.gameObject.SetActive(true);
            activePanel = canvasB;

            canvasA.transform.localPosition = Vector3.zero;
            canvasB.transform.localPosition = new Vector3(widthB / 3f * direction, 0, 0);

            bool isCanvasAObjective = canvasA.GetComponentInChildren<ObjectivesListLogic>() != null;
            // Each half lasts 0.15 s, and they run in sequence: A leaves completely before B
            // appears, for 0.3 s in total.
            SequenceTweener tween = new SequenceTweener(
                new MultiTweener(
                    new FloatTweener(1f, 0f, 
                        (float value) => { canvasA.alpha = value; }).SetDuration(0.15f),
                    new LocalPositionTweener(canvasA.transform, new Vector3(widthA / 3f * -(direction), 0, 0))
                        .SetDuration(0.15f)
                ),
                new MultiTweener(
                    new FloatTweener(0f, 1f, 
                        (value) => { canvasB.alpha = value; }).SetDuration(0.15f),
                    new LocalPositionTweener(canvasB.transform, Vector3.zero).SetDuration(0.15f)
                )
            );

            while (!tween.IsDone)
            {
                yield return null;
                tween.Update();
            }


            // Refresh new house part (in case the user has entered the collection menu
            List<int> currentPlayerHouseParts = CurrentProgressData.newHouseParts;
            if (currentPlayerHouseParts.Count > 0)
            {
                streetButtonAnimator.Play("ShakeHouse");
            }

            // The old panel is hidden and switchPanelAnim is cleared last, which reopens
            // OnClickSecretMissionButton to new clicks.
            canvasA.gameObject.SetActive(false);
            switchPanelAnim = null;
        }

        protected override void OnPreAppear()
        {

        }

        /// <summary>
        /// Cues the stored fanfare and unsubscribes the friends handler; OnPostDissapear
        /// unsubscribes too, so either path removes it.
        /// </summary>
        private void OnDisable()
        {
            if (mainSoundEvent != null)
            {
                mainSoundEvent.TriggerCue();
            }

            SimpleEventManager.Instance.StopListening("FriendsManagerLoaded", onFriendsManagerRefreshed);
        }

        protected override void OnPostDissapear()
        {
            SimpleEventManager.Instance.StopListening("FriendsManagerLoaded", onFriendsManagerRefreshed);
        }

        /// <summary>
        /// Screen model for the ResultsScreenCanvas
        /// </summary>
        public class ResultsScreenCanvasModel : CanvasLogic.Model
        {
            /// <summary>
            /// Must be set before Initialize, which reads its goal controller, section controller
            /// and level index.
            /// </summary>
            public MatchLogic matchLogic;
            public bool gameWon;
            public int numStars;
            public int score;
            public UnityAction onClickRestart;
            public UnityAction onClickExit;
            public UnityAction onClickBack;
            /// <summary>
            /// Chooses between Next plus the play animations, and Doors plus a pulsing retry.
            /// </summary>
            public bool showNextButton;
            public int currentLevelGlobalIdx;
            public string secretMissionText;
        }
    }
}
