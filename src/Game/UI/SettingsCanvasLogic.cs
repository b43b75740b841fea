/*
 * Settings pop-up that logs entry and exit statistics, plays a sound when appearing and can open
 * the credits screen. The exit button, the background button and any other quit trigger all call
 * OnClickExit.
 */
#define UNITY_ASSERTIONS

using App;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TMPro;
using App.UI;
using Backend;
using Util;
using Util.Tweens;
using Game.Statistics;
using UnityEngine.Purchasing;
using UnityEngine.Events;

#pragma warning disable 649

namespace Game.UI
{
    public class SettingsCanvasLogic : PopUpDialogLogic
    {
        public Button bgButton;
        public Button exitButton;

        public SettingsModel Model
        {
            get { return (SettingsModel)model; }
        }


        public override void Initialize()
        {
            base.Initialize();
            PlayerStatsController.Get().OnSettingsScreenEntered();
        }

        void Awake()
        {
            //It should be the same action as exit button
            RegisterOnQuitTriggers(OnClickExit, new Button[] { exitButton, bgButton });
        }

        /// <summary>
        /// The exit callback is copied into postTransitionCallback, so it runs from OnPostDissapear
        /// only after the dialog has finished disappearing.
        /// </summary>
        void OnClickExit()
        {
            Model.postTransitionCallback = Model.onClickExitCallback;
            CloseDialog(RetractBehaviour.All);

            PlayerStatsController.Get().OnSettingsScreenExited();
        }

        /// <summary>
        /// The credits stat is logged and the credits canvas is spawned before the optional click
        /// callback runs.
        /// </summary>
        public void OnCreditsClicked()
        {
            PlayerStatsController.Get().OnSettingsCreditsTriggered();
            ShowCredits();

            if (Model.onCreditsClickCallback != null)
            {
                Model.onCreditsClickCallback();
            }
        }

        protected override void OnPreAppear()
        {
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Settings_Dialog", false);

        }

        protected override void OnPostDissapear()
        {
            if (Model.postTransitionCallback != null)
            {
                Model.postTransitionCallback();
            }
        }

        /// <summary>
        /// The credits canvas gets a new, empty CreditsModel each time it is spawned.
        /// </summary>
        private void ShowCredits()
        {
            UIManager uiManager = UIManager.Instance;

            //Spawn credits screen                      
            CreditsCanvasLogic.CreditsModel creditsModel =
                new CreditsCanvasLogic.CreditsModel();

            CanvasLogic creditsLogic =
                uiManager.SpawnCanvasLogic(UIPrefabKey.CreditsScreen, creditsModel);
        }

        public class SettingsModel : CanvasLogic.Model
        {
            public bool initialized;
            public string message;
            public UnityAction onClickExitCallback;
            public UnityAction postTransitionCallback;
            public UnityAction onCreditsClickCallback;
        }
    }
}
