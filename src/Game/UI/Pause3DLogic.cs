/*
 * Runs the in-game pause menu. Awake wires the buttons, and Initialize fills the objectives list
 * from the model, syncs the sound icons and starts the appear animation, which Update then steps
 * each frame. Restart and quit open a single yes/no prompt through SpawnYesNoPrompt. While that
 * prompt or the settings canvas is open, this canvas takes no input, and DestroyYesNoPrompt gives
 * input back. Confirming runs the model's callback and then discards the current streak. The
 * go-back listener is unregistered while a prompt is open and registered again when it closes.
 * CloseAndRun plays the closing animation and then runs the given action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Tutorial;
using App;
using App.UI;
using Util.Tweens;

using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

namespace Game.UI
{
    public class Pause3DLogic : BaseDialogLogic
    {
        #region Public Members

        /// <summary>
        /// Caller-supplied data. Every callback is null-checked before use, and levelPrefData may
        /// be null, but sectionController is dereferenced during restart and prompt building, so it
        /// must be set.
        /// </summary>
        public class PauseMenuModel : CanvasLogic.Model
        {
            public SectionController sectionController;
            public LevelLoaderLogic.LevelPrefData levelPrefData;
            public UnityAction onClickResumeCallback;
            public UnityAction onConfirmRestartCallback;
            public UnityAction onConfirmQuitCallback;
            public bool showObjectives;

        }


        public Animation animationComponent;
        public GameObject dimPlane;
        public CanvasGroup canvasGroup;
        public GameObject sfxOffIcon;
        public GameObject bgmOffIcon;
        public Button sfxButton;
        public Button bgmButton;
        public Button resumeButton;
        public Button restartButton;
        public Button settingsButton;
        public Button exitButton;
        public Button bgButton;
        public GameObject pauseRoot;
        public GameObject[] objectivesPanelElements;
        public UnityEngine.Object objectivesListPrefab;
        public UnityEngine.Object settingsCanvasPrefab;
        public GameObject objectivesListPanel;
        public UnityEngine.Object yesNoPromptLandscape;

        #endregion

        #region Private Members

        /// <summary>
        /// Holds either the yes/no prompt or the settings canvas. While it is non-null,
        /// SpawnYesNoPrompt does nothing, so only one prompt can open at a time.
        /// </summary>
        private CanvasLogic promptMenu;
        /// <summary>
        /// Initialize sets this to the appear animation and CloseAndRun replaces it with the
        /// disappear one; Update advances whichever is current.
        /// </summary>
        private UninterruptibleAnimation anim;
        
        #endregion

        private PauseMenuModel Model { get { return (PauseMenuModel)model; } }

        #region Initialization
        
        private void Awake()
        {
            bgmButton.onClick.AddListener(OnClickBgmButton);
            sfxButton.onClick.AddListener(OnClickSfxButton);
            resumeButton.onClick.AddListener(OnClickResume);
            restartButton.onClick.AddListener(OnClickRestart);
            settingsButton.onClick.AddListener(OnClickSettings);
            exitButton.onClick.AddListener(OnClickQuit);
            
        }

        public override void Initialize()
        {
            base.Initialize();
            // Stays hidden until AnimateAppear activates it, so nothing shows before the animation
            // starts.
            pauseRoot.SetActive(false);
            anim = new UninterruptibleAnimation(this, AnimateAppear(null));
            
            // Invoking resumeButton's event means a background tap runs exactly the same listeners
            // as the resume button.
            bgButton.onClick.AddListener(() => { resumeButton.onClick.Invoke(); });
            
            GameObject objectivesList = gameObject.SpawnUIElementAsChild(objectivesListPrefab, objectivesListPanel, false);
            ObjectivesListLogic objList = objectivesList.GetComponent<ObjectivesListLogic>();
            List<SectionPrefs> sectionPrefsData = new List<SectionPrefs>();
            // With no level data the section list stays empty and a null scene name is passed on.
            if(Model.levelPrefData != null)
            {
                foreach(var section in Model.levelPrefData.sections) {
                    sectionPrefsData.Add(section.sectionPrefs);
                }
            }
            // Input is blocked until the appear tween's finish handler re-enables it.
            canvasGroup.interactable = false;
            GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true;
            
            objList.Initialize(Model.sectionController, sectionPrefsData, Model.levelPrefData != null ? Model.levelPrefData.levelSceneName : null, false, 1.15f);
            float sfx = App.StaticGameData.FMODManager.GetSFXVolume();
            float bgm = App.StaticGameData.FMODManager.GetMusicVolume();
            // An icon shows "off" only when the volume is exactly zero.
            sfxOffIcon.SetActive(sfx == 0);
            bgmOffIcon.SetActive(bgm == 0);

            if (!Model.showObjectives) {
                foreach(GameObject element in objectivesPanelElements) {
                    element.gameObject.SetActive(false);
                }
            }

            UpdateLayers(objectivesList);
            
            // A go-back press while paused opens the quit confirmation.
            UIManager.Instance.RegisterGoBackListener(OnClickQuit);
        }

        /// <summary>
        /// Plays Pause_Incoming forward from time 0 alongside the dim-plane tween, waiting the
        /// clip's length. Each frame it yields before updating the combined tweener, and it loops
        /// until that tweener reports done.
        /// </summary>
        IEnumerator AnimateAppear(UnityAction onFinish)
        {
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Pause_Menu_Appear");
            pauseRoot.SetActive(true);
            animationComponent.clip = animationComponent.GetClip("Pause_Incoming");
            AnimationState animState = animationComponent["Pause_Incoming"];
            animState.speed = 1;
            animState.time = 0;
            animationComponent.Play("Pause_Incoming");
            Tweener dialogTween = UIManager.Instance.GetAppearTweener(dimPlane);

            Tweener waitTweener = new MultiTweener(new Tweener[] { new WaitTweener(animState.length), dialogTween }).
                                    SetOnFinish(() => { canvasGroup.interactable = true; });

            while(!waitTweener.IsDone) {
                yield return null;
                waitTweener.Update();
            }

            if(onFinish != null) {
                onFinish();
            }
            
        }
        
        IEnumerator AnimateDisappear(UnityAction onFinish)
        {
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Pause_Menu_Disappear", true);
            canvasGroup.interactable = false;
            animationComponent.clip = animationComponent.GetClip("Pause_Incoming");
            AnimationState animState = animationComponent["Pause_Incoming"];
            // A negative speed starting at the clip's end plays it backwards at double rate; a 1 s
            // clip rewinds in about 0.5 s.
            animState.speed = -2;
            animState.time = animState.length;
            animationComponent.Play("Pause_Incoming");
            Tweener dialogTween = UIManager.Instance.GetDisappearTweener(null, dimPlane, true);
            MultiTweener waitTweener = new MultiTweener(new Tweener[] { new WaitTweener(animState.length), dialogTween });
            while(!waitTweener.IsDone) {
                yield return null;
                waitTweener.Update();
            }
            if(onFinish != null) {
                onFinish();
            }
        }
        
        void Update()
        {
            if(anim != null) {
                anim.Update();
            }
            
            // Polled every frame so the icons follow volume changes made elsewhere, such as in the
            // settings canvas.
            RefreshSoundControlButtons();
        }
        
        void RefreshSoundControlButtons()
        {
            bgmOffIcon.SetActive(StaticGameData.FMODManager.GetMusicVolume() == 0);
            sfxOffIcon.SetActive(StaticGameData.FMODManager.GetSFXVolume() == 0);
        }

        #endregion

        #region Button Callbacks

        /// <summary>
        /// Stores the settings canvas in promptMenu, so its exit callback can reuse
        /// DestroyYesNoPrompt to close it and restore input.
        /// </summary>
        void OnClickSettings()
        {
            canvasGroup.interactable = false;
            GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
            UIManager uiManager = UIManager.Instance;
            promptMenu = uiManager.SpawnCanvasLogic(settingsCanvasPrefab, new SettingsCanvasLogic.SettingsModel { 
                onClickExitCallback = () => DestroyYesNoPrompt()
                });
        }

        void OnClickResume()
        {
            if(Model.onClickResumeCallback != null) {
                Model.onClickResumeCallback();
            }
            // Removes the go-back hook that Initialize registered.
            UIManager.Instance.UnregisterGoBackListener(OnClickQuit);
        }

        void OnClickRestart()
        {
            YesNoExtraInfoType extraInfoType = YesNoExtraInfoType.None;
            // Restarting warns about lost energy on every level except the initial game tutorial.
            if (!TutorialController.IsLevelInitialGameTutorial(Model.sectionController.matchLogic.globalLevelIdx)){
                extraInfoType = YesNoExtraInfoType.LostEnergy;
            }
            SpawnYesNoPrompt(GetMessageForPrompt("RestartConfirmation"), extraInfoType, OnConfirmRestart);
        }

        void OnConfirmRestart()
        {
            // The prompt is destroyed first, which re-registers the go-back listener and
            // re-enables input, before the caller's restart runs.
            DestroyYesNoPrompt();
            if(Model.onConfirmRestartCallback != null) {
                Model.onConfirmRestartCallback();
            }

            StaticGameData.CurrentProgressData.DiscardCurrentStreak();
        }

        void OnClickQuit()
        {
            SpawnYesNoPrompt(GetMessageForPrompt("ExitConfirmation"), YesNoExtraInfoType.None, OnConfirmQuit);
            // Unregistered so go-back doesn't fire again while the prompt is up;
            // DestroyYesNoPrompt registers it again.
            UIManager.Instance.UnregisterGoBackListener(OnClickQuit);
        }

        void OnConfirmQuit()
        {
            // Game music is stopped only if a MusicController exists.
            if(MusicController.Get() != null) {
                MusicController.Get().Stop(MusicController.MusicType.Game);
            }

            DestroyYesNoPrompt();
            if(Model.onConfirmQuitCallback != null) {
                Model.onConfirmQuitCallback();
            }

            StaticGameData.CurrentProgressData.DiscardCurrentStreak();
        }

        /// <summary>
        /// Blocks this canvas's input and raycasts and spawns the prompt. When a streak is active,
        /// it also spawns a streak-loss canvas that destroys itself through its finish callback.
        /// </summary>
        void SpawnYesNoPrompt(string message, YesNoExtraInfoType extraInfoType, UnityAction onConfirm)
        {
            if(promptMenu == null) {
                canvasGroup.interactable = false;
                GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
                UIManager uiManager = UIManager.Instance;
                promptMenu = uiManager.SpawnCanvasLogic(yesNoPromptLandscape, new YesNoPromptCanvasLogic.YesNoPromptModel { 
                    message = message, 
                    onClickYesCallback = onConfirm,
                    onClickNoCallback = () => DestroyYesNoPrompt(), 
                    extraInfoType = extraInfoType
                }); 
                if (StaticGameData.CurrentProgressData.currentStreakInfo != null){
                    var streakPrefab = uiManager.UIPrefabs[UIPrefabKey.StreakLose];
                    // Spawned with no model; the model is set afterwards so its callback can
                    // capture the spawned logic.
                    CanvasLogic logic = uiManager.SpawnCanvasLogic(streakPrefab, null);
                    logic.SetModelAndInitialize(new StreakLoseCanvasLogic.StreakLoseModel{
                        onFinishCallback = () => uiManager.DestroyCanvas(logic)
                    });
                }
            }
        }

        /// <summary>
        /// Reverses SpawnYesNoPrompt. When nothing is open it does nothing, so a repeated call has
        /// no effect.
        /// </summary>
        void DestroyYesNoPrompt()
        {
            if(promptMenu != null) {
                canvasGroup.interactable = true;
                GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true;
                UIManager uiManager = UIManager.Instance;
                uiManager.DestroyCanvas(promptMenu);
                promptMenu = null;
                UIManager.Instance.RegisterGoBackListener(OnClickQuit);
            }
        }

        #endregion

        #region OnClick Callbacks

        public void OnClickSfxButton()
        {
            // Passes whether the off icon is showing: if sound is currently off (true), it is
            // turned on, and otherwise it is turned off.
            StaticGameData.FMODManager.TurnSfxOn(sfxOffIcon.activeSelf);
        }

        public void OnClickBgmButton()
        {
            StaticGameData.FMODManager.TurnMusicOn(bgmOffIcon.activeSelf);
        }
        #endregion

        /// <summary>
        /// Input is cut first so no button fires during the closing animation; the action runs only
        /// after AnimateDisappear finishes.
        /// </summary>
        public void CloseAndRun(UnityAction action)
        {
            canvasGroup.interactable = false;
            GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
            anim = new UninterruptibleAnimation(this, AnimateDisappear(action));
        }

        string GetMessageForPrompt(string mainMessageKey)
        {
            GoalController.SecretMissionState secretMissionState = this.Model.sectionController.matchLogic.goalController.CurrentSecretMissionState;
            // Adds a key-loss warning line when the secret mission key is held only tentatively.
            if(secretMissionState == GoalController.SecretMissionState.KeyObtainedTentative) {
                return StringUtility.Translate(mainMessageKey) + "\n" + StringUtility.Translate("KeyLossWarning");
            }
            else {
                return StringUtility.Translate(mainMessageKey);
            }
        }


        public override void Destroy()
        {
            base.Destroy();

            // Makes sure no go-back hook outlives the dialog.
            UIManager.Instance.UnregisterGoBackListener(OnClickQuit);
        }
        
    }
}
