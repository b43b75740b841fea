/*
 * Runs a pop-up that shows one friend's picture and name, the player's gift ticket count and a
 * gift button. Update refreshes these fields every frame from the model and the saved progress
 * data. OnClickGift sends a gift through GiftingManager and keeps input locked until the success
 * or failure callback runs. On exit, the model's exit callback is stored as
 * postTransitionCallback, and OnPostDissapear runs it once the dialog has finished disappearing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using App;
using App.UI;
using Game.Social;

using TMPro;

namespace Game.UI
{
    public class FriendsGiftingCanvasLogic : PopUpDialogLogic
    {
        /// <summary>
        /// Filled in by the caller; fbInfo must be set before Update runs, because Update reads it
        /// without a null check.
        /// </summary>
        public class FriendsGiftingModel : CanvasLogic.Model
        {
            public UnityAction onClickExitCallback;
            public FacebookUserInfo fbInfo;
            public UnityAction postTransitionCallback;
            public bool initialized;
            public string message;
        }

        public new FriendsGiftingModel Model
        {
            get { return (FriendsGiftingModel)model; }
        }

        public Button bgButton;

        public Button exitButton;
        public Button giftButton;

        public Button inviteFriendsButton;

        public Image profilePicImage;

        public TMP_Text nameText;
        public TMP_Text titleText;
        public TMP_Text giftNumberText;

        /// <summary>
        /// Set while a gift request is pending, so repeated taps send only one request.
        /// </summary>
        private bool claimInProgress;

        public override void Initialize()
        {
            base.Initialize();
            // Reports to the stats controller that the settings screen was entered; OnClickExit
            // reports the matching exit.
            Statistics.PlayerStatsController.Get().OnSettingsScreenEntered();
        }

        private void Awake()
        {
            RegisterOnQuitTriggers(OnClickExit, exitButton, bgButton);
            giftButton.onClick.AddListener(OnClickGift);
            inviteFriendsButton.onClick.AddListener(OnClickInvite);
        }

        private void OnClickExit()
        {
            // Holding the exit callback here, rather than calling it now, delays it until
            // OnPostDissapear runs after the closing transition.
            Model.postTransitionCallback = Model.onClickExitCallback;

            CloseDialog();

            Statistics.PlayerStatsController.Get().OnSettingsScreenExited();
        }

        private void OnClickGift()
        {
            // With zero or fewer tickets the tap does nothing, so the count never goes below zero.
            if (StaticGameData.CurrentProgressData.GiftTicketsAmount <= 0)
            {
                return;
            }

            // Fetched before the request so the failure callback can show the info dialog with it.
            GameObject infoPrefab = UIManager.Instance.UIPrefabs[UIPrefabKey.InfoDialog];

            if (claimInProgress)
            {
                return;
            }
            claimInProgress = true;

            // The back action stays blocked until one of the two callbacks calls UnblockGoBack.
            BlockGoBack();

            GiftingManager.Instance.Gift(
                Model.fbInfo.playfabId,
                delegate
                {
                    GiftingManager.Instance.SpawnRewardForGiverScreen();
                    StaticGameData.FMODManager.TriggerEvent("event:/UI/Gift_Send");
                    // The ticket is spent only after the gift succeeds, and the new count is saved
                    // to file right away.
                    StaticGameData.CurrentProgressData.GiftTicketsAmount--;
                    StaticGameData.SaveProgressDataToFile();
                    claimInProgress = false;

                    UnblockGoBack();
                },
                delegate
                {
                    // On failure no ticket is used; the player sees an error dialog and can try
                    // again.
                    OKMessageCanvasLogic.ShowMessage(infoPrefab, "GiftingErrorTitle", "GiftingErroMsg", "GiftingOk", gameObject, "event:/UI/Prompt_Error");
                    claimInProgress = false;

                    UnblockGoBack();
                }, true);
        }

        private void OnClickInvite()
        {
             Game.Social.FriendsManager.Instance.Invite();
        }

        public override void Update()
        {
            // An ID of -1 marks an anonymous entry, which shows the title text in place of the
            // name.
            bool isAnonymous = Model.fbInfo.ID == -1;

            base.Update();
            profilePicImage.sprite = Model.fbInfo.profilePic;
            nameText.text = Model.fbInfo.FullName;
            giftNumberText.text = StaticGameData.CurrentProgressData.GiftTicketsAmount.ToString();

            nameText.gameObject.SetActive(!isAnonymous);
            titleText.gameObject.SetActive(isAnonymous);


            bool infiniteHeartsMode = InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn();
            // The gift button is hidden while infinite hearts mode is on.
            giftButton.gameObject.SetActive(!infiniteHeartsMode);
        }

        protected override void OnPreAppear()
        {
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Settings_Dialog");
        }

        protected override void OnPostDissapear()
        {
            if (Model.postTransitionCallback != null)
                Model.postTransitionCallback();
        }
    }
}
