/*
 * Drives the pre-level booster selection dialog. Initialize fills the level title, spawns the
 * objectives and rankings lists, sets up the secret mission widget, and marks each booster slot as
 * locked or shows its inventory count. Clicking a booster asks for confirmation in a prompt, then
 * runs a purchase through a PurchaseController and refreshes the counts. The objectives and secret
 * mission panels swap through a coroutine tween held in switchPanelAnim, which Update advances;
 * activePanel and lastActivePanel record which panel is showing and where to return. Play and quit
 * store a model callback in onFinish, and it runs only after the dialog has fully disappeared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App;
using App.Purchases;
using App.UI;
using Backend;
using Game.Boosters;
using Game.Statistics;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Util;
using Util.Tweens;
using Object = UnityEngine.Object;

namespace Game.UI
{
    public class BoosterSelectCanvasLogic : PopUpDialogLogic
    {
        //Sounds
        [FMODUnity.EventRef]
        public string[] soundEventList;
        public Object yesNoPromptLandscapePrefab;
        public Object hcShopLandscapePrefab;
        public Object okMessagePrefab;

        //UI
        public Button bgButton;
        public Button playButton;
        public Button xButton;
        public TMP_Text levelNameText;

        [Header("Right Panel")]
        public Object objectivesListPrefab;
        public GameObject objectivesListPanel;
        public CanvasGroup objectivesSwitchPanelCanvasGroup;
        public Button objectivesButton;
        public Transform goalsTutoMaskTarget;
        public Transform goalsTutoPlayMaskTarget;

        public Object rankingsListPrefab;
        public GameObject rankingsListPanel;

        [Header("Center Panel")]
        public CanvasGroup secretMissionPanelCanvasGroup;
        public Button secretMissionButton;
        public Button secretMissionBackButton;
        public SecretMissionWidgetLogic secretMissionWidgetLogic;

        [Header("Booster selection")]
        public List<BoosterCanvasSlot> boosterPanelSlots;

        public GameObject facebookConnectGroup;

        /// <summary>
        /// One inspector-configured booster button. orderInPanel is the index that
        /// OnBoosterButtonClicked receives, and lockObjectLabel shows the level at which the
        /// booster unlocks.
        /// </summary>
        [Serializable]
        public class BoosterCanvasSlot
        {
            public Booster.BoosterType boosterType;
            public int orderInPanel;
            public Button boosterButton;
            public TMP_Text amountLabel;
            public GameObject lockObject;
            public TMP_Text lockObjectLabel;
        }

        /// <summary>
        /// Data the opener passes in. The three callbacks are run by the play and close handlers,
        /// and highlightObjectives is forwarded to the objectives list.
        /// </summary>
        public class BoosterSelectCanvasModel : App.UI.CanvasLogic.Model
        {
            public SectionController sectionController;
            public GlobalPerLevelMetaData levelMetaPrefs;
            public List<SectionMetaPrefs> sectionMetaPrefs;

            public String levelSceneName;

            public int globalLevelIndex; //For displaying level number and future levels
            public UnityAction onClickPlayButtonCallback;
            public UnityAction beforeXButtonCallback;
            public UnityAction onClickXButtonCallback;

            public bool highlightObjectives;
        }

        private PurchaseController shopCtrl;

        /// <summary>
        /// The panel currently visible in the switch area. It is set at the start of each switch,
        /// not at the end, so a second click sees the target panel.
        /// </summary>
        private CanvasGroup activePanel;
        /// <summary>
        /// Panel to return to when the secret mission panel is closed again.
        /// </summary>
        private CanvasGroup lastActivePanel;

        private BoosterSelectCanvasConfig boosterSelectUIConfig;

        /// <summary>
        /// Non-null while a panel switch is running. Every switch handler checks it and ignores
        /// clicks until the coroutine clears it.
        /// </summary>
        private UninterruptibleAnimation switchPanelAnim;
        private bool transitioningOut;
        /// <summary>
        /// Callback chosen by play or quit, run in OnPostDissapear after the close animation.
        /// </summary>
        private UnityAction onFinish;
        private ObjectivesListLogic objectivesListLogic;
        private UnityAction onFriendsManagerRefreshed;

        private ButtonWobbler buttonWobbler = new ButtonWobbler();

        public BoosterSelectCanvasModel Model {
            get {
                return (BoosterSelectCanvasModel)model;
            }
        }

        /// <summary>
        /// The X button and the background both route to OnClickQuit.
        /// </summary>
        void Awake()
        {
            RegisterOnQuitTriggers(OnClickQuit, xButton, bgButton);
        }

        public override void Initialize()
        {
            base.Initialize();

            // globalLevelIndex is zero-based and the shown number is one-based, so index 0
            // displays as level 1.
            levelNameText.text = StringUtility.Translate ("BoosterSelectLevelName", Model.globalLevelIndex + 1);
            playButton.onClick.AddListener(OnClickPlay);

            // instanciate goals list
            GameObject objectivesListGameObject = gameObject.SpawnUIElementAsChild(objectivesListPrefab, objectivesListPanel, false);
            objectivesListLogic = objectivesListGameObject.GetComponent<ObjectivesListLogic>();
            // Section prefs are converted one by one to the runtime type. A null list gives an
            // empty list rather than an error.
            List<SectionPrefs> convertedSectionPrefs = new List<SectionPrefs>();
            if (Model.sectionMetaPrefs != null) {
                for (int i = 0; i < Model.sectionMetaPrefs.Count; i++) {
                    convertedSectionPrefs.Add(Model.sectionMetaPrefs[i].ToSectionPrefs());
                }
            }
            objectivesListLogic.Initialize(Model.sectionController, convertedSectionPrefs, Model.levelSceneName, Model.highlightObjectives, 1.25f, false);

            // instanciate rankings list
            GameObject rankingsListGameObject = gameObject.SpawnUIElementAsChild(rankingsListPrefab, rankingsListPanel, false);

            if (BackEndController.IsFacebookLinked) {
                RankingsListLogic rankingsListLogic = rankingsListGameObject.GetComponent<RankingsListLogic>();
                rankingsListLogic.Initialize(Model.sectionController, Model.levelMetaPrefs, Model.globalLevelIndex);
            }

            facebookConnectGroup.SetActive(!BackEndController.IsFacebookLinked);

            // The secret mission panel starts hidden and transparent. Both its open button and its
            // back button call the same toggle handler.
            secretMissionPanelCanvasGroup.alpha = 0;
            secretMissionPanelCanvasGroup.gameObject.SetActive(false);
            secretMissionButton.onClick.AddListener(OnClickSecretMissionButton);
            secretMissionBackButton.onClick.AddListener(OnClickSecretMissionButton);

            // Objectives panel starts centred and opaque as the active panel, the state the switch
            // animation expects its first canvasA to be in.
            objectivesSwitchPanelCanvasGroup.transform.localPosition = Vector3.zero;
            objectivesSwitchPanelCanvasGroup.alpha = 1;
            objectivesSwitchPanelCanvasGroup.gameObject.SetActive(true);
            activePanel = objectivesSwitchPanelCanvasGroup;

            CheckSecretMissionRestrictions();

            shopCtrl = new PurchaseController();

            SetUpBoosterPanels();
            SetBoosterPanelLabels();

            UpdateLayers(rankingsListPanel);
            UpdateLayers(objectivesListGameObject);
            // Passes the one-based level number, so the first level (index 0) gets the reduced
            // tutorial layout.
            CheckUIRestrictionsForLevel(Model.globalLevelIndex + 1);
            // Clears any callback left over from an earlier use of this dialog.
            onFinish = null;
        }

        /// <summary>
        /// For each slot, BoosterController says whether the booster is locked by level progress
        /// and which level unlocks it. Locked slots show the lock with that level and disable the
        /// Button component so clicks are ignored. Unlocked slots hide the lock and re-enable the
        /// button.
        /// </summary>
        void SetUpBoosterPanels()
        {
            for (int i = 0; i < boosterPanelSlots.Count; i++)
            {
                BoosterCanvasSlot slot = boosterPanelSlots[i];
                Booster.BoosterType boosterType = slot.boosterType;

                int targetLevel = 0;
                bool isBoosterProgressLocked = BoosterController.IsBoosterLevelProgressLocked(boosterType, out targetLevel);

                if (isBoosterProgressLocked)
                {
                    slot.lockObject.SetActive(true);
                    slot.lockObjectLabel.text = targetLevel.ToString();
                    slot.boosterButton.enabled = false;
                }
                else
                {
                    slot.lockObject.SetActive(false);
                    slot.boosterButton.enabled = true;
                }
            }

            SetBoosterPanelLabels();
        }

        /// <summary>
        /// Writes each slot's owned count from the current progress data. A booster type missing
        /// from the inventory dictionary shows as "x0", and a count of 3 shows as "x3".
        /// </summary>
        void SetBoosterPanelLabels()
        {
            PlayerProgressData playerProgress = StaticGameData.CurrentProgressData;
            Dictionary<Booster.BoosterType, int> inventory = playerProgress.boosterInventory;

            for (int i = 0; i < boosterPanelSlots.Count; i++)
            {
                BoosterCanvasSlot slot = boosterPanelSlots[i];
                Booster.BoosterType boosterType = slot.boosterType;

                int availableBoosters = 0;

                if (inventory.ContainsKey(boosterType))
                {
                    availableBoosters = inventory[boosterType];
                }

                slot.amountLabel.text = "x" + availableBoosters;
            }
        }

        // Update is called once per frame
        void Update () {
            // The switch coroutine and the wobbler only advance when this Update runs.
            base.Update ();

            if (switchPanelAnim != null) {
                switchPanelAnim.Update();
            }

            buttonWobbler.Update();
        }

        public void OnClickPlay() {
            // The callback is stored rather than called here, so it fires only after the dialog
            // finishes disappearing.
            this.onFinish = Model.onClickPlayButtonCallback;
            CloseDialog(RetractBehaviour.All);
        }

        public void OnClickQuit () {
            // beforeXButtonCallback runs at once, before the close starts. onClickXButtonCallback
            // waits until after the dialog disappears.
            if (Model.beforeXButtonCallback != null) {
                Model.beforeXButtonCallback();
            }

            this.onFinish = Model.onClickXButtonCallback;
            CloseDialog(RetractBehaviour.All);
        }

        /// <summary>
        /// Starts a switch back to the objectives panel from whatever panel is active, with the
        /// same one-switch-at-a-time guard.
        /// </summary>
        private void OnClickRankingsButton () {
            if (switchPanelAnim == null) {
                switchPanelAnim = new UninterruptibleAnimation(this, AnimateSwitchPanel(activePanel, objectivesSwitchPanelCanvasGroup, 1f));
            }
        }

        /// <summary>
        /// Toggles the secret mission panel. Opening remembers the current panel and reports the
        /// hint press to stats, and closing animates back to the remembered panel. Both directions
        /// use direction 1.
        /// </summary>
        public void OnClickSecretMissionButton () {
            if (switchPanelAnim == null) {
                if (activePanel != secretMissionPanelCanvasGroup) {
                    lastActivePanel = activePanel;
                    switchPanelAnim = new UninterruptibleAnimation(this, AnimateSwitchPanel(activePanel, secretMissionPanelCanvasGroup, 1f));
                    PlayerStatsController.Get().OnSecretMissionHintButtonTriggered(null, Model);
                }
                else {
                    switchPanelAnim = new UninterruptibleAnimation(this, AnimateSwitchPanel(secretMissionPanelCanvasGroup, lastActivePanel, 1f));
                }
            }
        }

        /// <summary>
        /// Fades and slides canvasA out, then canvasB in, at 0.15 s per half. The offsets are a
        /// third of each rect's x (its left edge relative to the pivot) times direction. For
        /// example, rect.x of -300 with direction 1 starts canvasB at x -100 and moves canvasA to
        /// +100. The objectives list hide factor follows canvasA's fading alpha when canvasA holds
        /// the objectives list, and otherwise follows canvasB's rising alpha.
        /// </summary>
        IEnumerator AnimateSwitchPanel(CanvasGroup canvasA, CanvasGroup canvasB, float direction) {
            float widthA = ((RectTransform)canvasA.transform).rect.x;
            float widthB = ((RectTransform)canvasB.transform).rect.x;

            // The target is activated before the tween so its fade-in is visible. activePanel is
            // updated now, so a toggle during the animation already sees the new panel.
            canvasB.gameObject.SetActive(true);
            activePanel = canvasB;

            canvasA.transform.localPosition = new Vector3 ();
            canvasB.transform.localPosition = new Vector3 (widthB * 1/3f * direction, 0, 0);

            bool isCanvasAObjective = (canvasA.GetComponentInChildren<ObjectivesListLogic>() != null);

            var tween = new SequenceTweener(
                new MultiTweener(
                    new FloatTweener(1, 0, (value) => {
                        canvasA.alpha = value;
                        if (isCanvasAObjective) {
                            objectivesListLogic.SetHideFactor(value);
                        }
                    }).SetDuration(0.15f),
                    new LocalPositionTweener(canvasA.transform, new Vector3((widthA * 1/3f) * -direction, 0, 0) ).SetDuration(0.15f)),
                new MultiTweener(
                    new FloatTweener(0, 1, (value) => {
                        canvasB.alpha = value;
                        if (!isCanvasAObjective) {
                            objectivesListLogic.SetHideFactor(value);
                        }
                    }).SetDuration(0.15f),
                    new LocalPositionTweener(canvasB.transform, new Vector3() ).SetDuration(0.15f))
                );    
            // Yields once before each tween step, so the first step runs on the next frame.
            while (!tween.IsDone)
            {
                yield return null;
                tween.Update();
            }

            // The outgoing panel is only deactivated once both halves are done. Clearing
            // switchPanelAnim then allows the next switch.
            canvasA.gameObject.SetActive(false);

            switchPanelAnim = null;
        }

        public void OnBoosterButtonClicked(int boosterCanvasSlot)
        {
            // Only these three booster types have a store product. A slot with any other type
            // would fail the dictionary lookup below.
            Dictionary<Booster.BoosterType, string> boosterTypeToProductID = new Dictionary<Booster.BoosterType, string>();

            //Swap
            boosterTypeToProductID.Add(Booster.BoosterType.TrainChanger, "PreLevel_Swapper");
            boosterTypeToProductID.Add(Booster.BoosterType.Joker, "PreLevel_Joker");
            boosterTypeToProductID.Add(Booster.BoosterType.Super, "PreLevel_Super");

            // Joker is the fallback when no slot has this orderInPanel. If several slots match,
            // the last one in the list wins.
            Booster.BoosterType boosterType = Booster.BoosterType.Joker;

            foreach (BoosterCanvasSlot slot in boosterPanelSlots)
            {
                if (slot.orderInPanel == boosterCanvasSlot)
                {
                    boosterType = slot.boosterType;
                }
            }

            string productID = boosterTypeToProductID[boosterType];
            ADProduct product = shopCtrl.GetProductFromID(productID);

            var uiManager = UIManager.Instance;
            CanvasLogic msgCanvasLogic = uiManager.SpawnCanvasLogic(yesNoPromptLandscapePrefab, null);
            // Input to this dialog stays blocked while the prompt is open, and each prompt button
            // restores it before destroying the prompt.
            GetComponent<CanvasGroup>().interactable = false;
            GetComponent<GraphicRaycaster>().enabled = false;
            msgCanvasLogic.SetModelAndInitialize(new YesNoPromptCanvasLogic.YesNoPromptModel
                {
                    message = StringUtility.Translate("BoosterSelectBuyBooster", product.title, product.price),
                    onClickYesCallback = delegate { 
                        GetComponent<CanvasGroup>().interactable = true;
                        GetComponent<GraphicRaycaster>().enabled = true;
                        uiManager.DestroyCanvas(msgCanvasLogic); 
                        // The purchase is attempted only after the prompt is gone and input is
                        // restored.
                        OnAttemptBoosterPurchase(productID);
                    },
                    onClickNoCallback = delegate { 
                        GetComponent<CanvasGroup>().interactable = true;
                        GetComponent<GraphicRaycaster>().enabled = true;
                        uiManager.DestroyCanvas(msgCanvasLogic); 
                    },
                    widgetToActivate = MsgPromptWidgetType.CoinWidget
                });


        }

        /// <summary>
        /// Returns true only when the purchase succeeds, and then refreshes the counts. A shortage
        /// of coins opens the soft-currency shop and returns false. Any other status just returns
        /// false.
        /// </summary>
        public bool OnAttemptBoosterPurchase(string productID)
        {
            PurchaseController.PurchaseStatus status = shopCtrl.AttemptPurchase(productID, false);
            if (status == PurchaseController.PurchaseStatus.Succeeded)
            {
                SetBoosterPanelLabels();
                return true;
            }
            else if (status == PurchaseController.PurchaseStatus.FailedNotEnoughCoins)
            {
                StoreController.SpawnCurrencyShop(CurrencyShopType.SoftCurrency, gameObject, null);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Hides the secret mission button and widget first, then shows them only when level
        /// progress data and meta prefs exist, the level has a secret mission, and the level is
        /// past the key tutorial. With a tutorial index of 5, index 6 qualifies, index 5 needs a
        /// score above 0, and index 4 stays hidden.
        /// </summary>
        private void CheckSecretMissionRestrictions () {
            int levelIdxWithKeyTutorial = StaticGameData.levelIdxWithKeyTutorial;

            boosterSelectUIConfig = gameObject.GetComponent<BoosterSelectCanvasConfig>();

            LevelProgressData levelData = StaticGameData.GetLevelProgressData(Model.globalLevelIndex);

            if (boosterSelectUIConfig != null)
                boosterSelectUIConfig.EnableSecretMissionButton(false);
            secretMissionWidgetLogic.gameObject.SetActive(false);

            if (levelData == null || Model.levelMetaPrefs == null)
                return;
            
            if (Model.levelMetaPrefs.HasSecretMission)
            {

                string secretMissionName = StringUtility.Translate(Model.levelMetaPrefs.secretMissionGoal.ToString());

                bool levelIsUnlocked = Model.globalLevelIndex > StaticGameData.levelIdxWithKeyTutorial || (Model.globalLevelIndex == StaticGameData.levelIdxWithKeyTutorial && levelData.score > 0);
                if (!levelIsUnlocked) {
                    return;
                }

                // An unscored level shows the mission as locked with "?" instead of its name. A
                // scored level shows key obtained or unlocked, depending on levelData.key.
                if (levelData.score == 0) {
                    secretMissionWidgetLogic.Initialize(Model.globalLevelIndex, GoalController.SecretMissionState.Locked, false, "?", true);
                }
                else if (levelData.key == true)
                {
                    secretMissionWidgetLogic.Initialize(Model.globalLevelIndex, GoalController.SecretMissionState.KeyObtained, false, secretMissionName, true);
                }
                else
                {
                    secretMissionWidgetLogic.Initialize(Model.globalLevelIndex, GoalController.SecretMissionState.Unlocked, false, secretMissionName, true);
                }

                if (boosterSelectUIConfig != null)
                    boosterSelectUIConfig.EnableSecretMissionButton(true);
            }
        }

        /// <summary>
        /// Level 1 shows only the plain-text objective panel, with the cleaner, objectives and
        /// rankings panels turned off. Every other level shows the objectives panel and button plus
        /// the cleaner panel. Nothing changes if the config component is absent.
        /// </summary>
        private void CheckUIRestrictionsForLevel(int level)
        {
            //Turn off and on objectives and "slider" UI switch menu
            boosterSelectUIConfig = gameObject.GetComponent<BoosterSelectCanvasConfig>();

            if (boosterSelectUIConfig != null)
            {
                if (level == 1)
                {
                    boosterSelectUIConfig.EnablePlainTextObjectivePanel(true);
                    boosterSelectUIConfig.EnableCleanerPanel(false);
                    boosterSelectUIConfig.EnableObjectivesPanel(false);
                    boosterSelectUIConfig.EnableRankingsPanel(false);
                }
                else
                {
                    boosterSelectUIConfig.EnableObjectivesPanel(true);
                    boosterSelectUIConfig.EnableObjectivesButton(true);
                    boosterSelectUIConfig.EnablePlainTextObjectivePanel(false);
                    boosterSelectUIConfig.EnableCleanerPanel(true);
                }
            }
        }

        #region Activities

        protected override void OnPreAppear ()
        {
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Level_Select_Appear", true);
        }

        /// <summary>
        /// Runs the stored play or quit callback, if any, once the dialog is gone, then stops
        /// listening for the friends-manager event.
        /// </summary>
        protected override void OnPostDissapear ()
        {
            if (onFinish != null) {
                onFinish();
            }

            SimpleEventManager.Instance.StopListening("FriendsManagerLoaded", onFriendsManagerRefreshed);
        }
        #endregion
    }
}
