/*
 * Shows a queue of rewards one at a time, always working on the head of Model.rewardsToIssue. For
 * each reward, it may show a reason screen keyed by the reward's event type, then the claim
 * screen, then a next-reward screen if the reward manager has a follow-up reward. Each sub-screen
 * controller reports back through a callback that drives TransitionToState. OnFinish then removes
 * the head and either restarts the flow or closes the dialog. Tapping the claim item claims the
 * reward and plays a tap sound, and after the dialog disappears, the finish callback runs and the
 * parent canvas is destroyed.
 */
#define UNITY_ASSERTIONS

using App;
using System;
using System.Collections.Generic;
using App.UI;
using Game.Rewards;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;
using Util;

#pragma warning disable 649

namespace Game.UI
{
    /// <summary>
    /// Every step reads Model.rewardsToIssue[0], so the list must be non-empty from Initialize
    /// until the last OnFinish removes its final entry.
    /// </summary>
    public class RewardNotificationCanvasLogic : PopUpDialogLogic
    {
        public Button rewardOkButton;
        public GameObject rewardClaimScreenGO;
        private RewardClaimScreenController rewardClaimScreenCtrl;
        public GameObject nextRewardScreenGO;
        private NextRewardScreenController nextRewardScreenCtrl;
        public TMP_Text descriptionText;

        /// <summary>
        /// Concrete subclasses of the generic dictionary base, so each map can be serialized as an
        /// inspector field.
        /// </summary>
        [Serializable]
        public class RewardReasonScreensDict :
            SerializableDictionaryBase<ADRewardEventType, GameObject>
        {

        };

        [Serializable]
        public class NextRewardMessagesDict :
            SerializableDictionaryBase<ADRewardEventType, string>
        {

        };

        // Reward prefabs for specific reward conditions
        [SerializeField]
        public RewardReasonScreensDict rewardsReasonScreens;

        // next reward messages for specific reward conditions;
        [SerializeField]
        public NextRewardMessagesDict nextRewardMessages;

        /// <summary>
        /// Uses the string dictionary type, so icons are stored as strings per event type.
        /// </summary>
        [SerializeField]
        public NextRewardMessagesDict nextRewardMessageIcons;

        private RewardNotificationCanvasState currentState;
        private RewardReasonScreenController rewardReasonScreenCtrl;

        private App.FMODManager.ParamEventInstance soundEvent;

        // Needed for sound purposes;
        private bool firstTap = true;

        public RewardNotificationModel Model
        {
            get { return (RewardNotificationModel)model; }
        }

        void Awake()
        {
            RegisterOnQuitTriggers(OnForceClose);
        }


        /// <summary>
        /// firstTap is reset after the first screen is activated, so the first claim tap of each
        /// showing uses sound progress 0.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            ActivateRewardScreenForReward();

            firstTap = true;
        }

        /// <summary>
        /// Activates the right reward screen for the reward
        /// by going through the appropriate states in order
        /// </summary>
        private void ActivateRewardScreenForReward()
        {
            Debug.Log("ActivateRewardScreenForReward()");

            for (int i = 0; i < Model.rewardsToIssue.Count; i++)
            {
                Debug.Log("Reward to issue: " + Model.rewardsToIssue[i]);
            }

            // Only the head entry is examined; if a reason screen is registered for its event
            // type, that screen comes first, otherwise the flow goes straight to claiming.
            ADReward reward =
                    ADRewardManager.Get().GetRewardForID(Model.rewardsToIssue[0]);

            ADRewardEventType rewardEventType = reward.rewardCondition.rewardEvent;

            // check if has special reward reason screen
            if (RewardEventHasRewardReasonScreen(rewardEventType))
            {
                TransitionToState(RewardNotificationCanvasState.RewardReason);
            }
            else
            {
                TransitionToState(RewardNotificationCanvasState.ClaimReward);
            }
        }

        /// <summary>
        /// Re-reads the head reward on each call. States are entered in the order RewardReason
        /// (optional), ClaimReward, NextReward (optional), and each controller's finish callback
        /// triggers the next step.
        /// </summary>
        private void TransitionToState(RewardNotificationCanvasState rewardNotificationState)
        {
            ADReward currentReward =
                    ADRewardManager.Get().GetRewardForID(Model.rewardsToIssue[0]);

            ADRewardEventType rewardEventType = currentReward.rewardCondition.rewardEvent;

            switch (rewardNotificationState)
            {
                case RewardNotificationCanvasState.RewardReason:
                    {
                        // Direct indexer lookup; this state is entered only after
                        // RewardEventHasRewardReasonScreen found the key.
                        GameObject rewardReasonScreenGO =
                            rewardsReasonScreens[rewardEventType];

                        rewardReasonScreenCtrl =
                            rewardReasonScreenGO.GetComponent<RewardReasonScreenController>();

                        rewardReasonScreenCtrl.Initialize(Model.rewardsToIssue[0]);

                        // Assigned rather than added, so a controller reused for a later reward
                        // holds only the current handler.
                        rewardReasonScreenCtrl.onFinished = OnRewardReasonScreenFinished;

                        rewardReasonScreenCtrl.ShowUp();

                        currentState = rewardNotificationState;

                        break;
                    }
                case RewardNotificationCanvasState.ClaimReward:
                    {
                        Debug.Log("Transition to state: Claim Reward");

                        // The controller is taken from the first child of the claim screen object.
                        rewardClaimScreenCtrl =
                            rewardClaimScreenGO.transform.GetChild(0).GetComponent<RewardClaimScreenController>();

                        rewardClaimScreenCtrl.onItemTapCallback = OnItemTap;

                        rewardClaimScreenCtrl.onFinishCallback = OnRewardClaimScreenFinished;

                        rewardClaimScreenCtrl.Initialize(Model.rewardsToIssue[0]);

                        // Moved to the world origin and passed to UpdateLayers before it is
                        // activated and shown.
                        rewardClaimScreenGO.transform.position = Vector3.zero;

                        UpdateLayers(rewardClaimScreenGO);

                        rewardClaimScreenGO.SetActive(true);

                        rewardClaimScreenCtrl.ShowUp();

                        currentState = rewardNotificationState;

                        break;
                    }
                case RewardNotificationCanvasState.NextReward:
                    {
                        nextRewardScreenCtrl =
                            nextRewardScreenGO.transform.GetChild(0).GetComponent<NextRewardScreenController>();

                        ADReward reward =
                            ADRewardManager.Get().GetRewardForID(Model.rewardsToIssue[0]);

                        // Both the message and the icon fall back to empty strings when the event
                        // type has no entry.
                        string messageText = string.Empty;
                        string messageIcon = string.Empty;

                        //Check if message for rewardEvent exists
                        if (nextRewardMessages.ContainsKey(reward.rewardCondition.rewardEvent))
                        {
                            messageText = nextRewardMessages[reward.rewardCondition.rewardEvent];
                        }

                        if (nextRewardMessageIcons.ContainsKey(reward.rewardCondition.rewardEvent))
                        {
                            messageIcon = nextRewardMessageIcons[reward.rewardCondition.rewardEvent];
                        }

                        nextRewardScreenCtrl.Initialize(Model.rewardsToIssue[0], messageText, messageIcon);

                        nextRewardScreenCtrl.onFinished = OnNextRewardScreenFinished;

                        nextRewardScreenCtrl.ShowUp();

                        currentState = rewardNotificationState;

                        break;
                    }
            }
        }

        private void OnRewardReasonScreenFinished()
        {
            TransitionToState(RewardNotificationCanvasState.ClaimReward);
        }

        /// <summary>
        /// After the claim screen, the next-reward screen is shown only when GetNextRewardForReward
        /// returns a reward; otherwise the flow goes directly to OnFinish through
        /// OnNextRewardScreenFinished.
        /// </summary>
        private void OnRewardClaimScreenFinished()
        {
            ADRewardManager rewardManager = ADRewardManager.Get();

            ADReward currentReward =
                    rewardManager.GetRewardForID(Model.rewardsToIssue[0]);

            ADReward nextReward =
                rewardManager.GetNextRewardForReward(currentReward);

            bool hasNextReward = nextReward != null;
            bool noMoreRewards = false;

            //Show the next reward screen
            //if noMoreReward option is disabled and
            //there is actually a next reward
            if (hasNextReward && !noMoreRewards)
            {
                TransitionToState(RewardNotificationCanvasState.NextReward);
            }
            else
            {
                OnNextRewardScreenFinished();
            }
        }

        private void OnNextRewardScreenFinished()
        {
            OnFinish();
        }

        private bool RewardEventHasRewardReasonScreen(ADRewardEventType rewardEventType)
        {
            if (rewardsReasonScreens.ContainsKey(rewardEventType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the issued reward; if any remain, the whole flow restarts for the new head.
        /// Example: with [7, 9], reward 7's screens run and 7 is removed, then 9's run; after 9 is
        /// removed the list is empty and the dialog closes with FinishHim.
        /// </summary>
        private void OnFinish()
        {
            Model.rewardsToIssue.RemoveAt(0);

            if (Model.rewardsToIssue.Count > 0)
            {
                Debug.Log("Found more rewards to issue.");

                ActivateRewardScreenForReward();
            }
            else
            {
                Debug.Log("No more rewards found. Closing.");

                CloseDialog(RetractBehaviour.FinishHim);

                // The glow sound started in OnPreAppear is cued only after the last reward is
                // done.
                if(soundEvent != null)
                {
                    soundEvent.TriggerCue();
                }
            }
        }

        private void OnForceClose()
        {
        }

        /// <summary>
        /// Tap sound progress is 0 on the first tap; after that, it depends on the parity of the
        /// remaining count, including the current reward. Example: 3 left gives 0.59 + 1 × 0.25 =
        /// 0.84, and 2 left gives 0.59.
        /// </summary>
        void OnItemTap()
        {
            float progress = (firstTap) ? (0f) : (0.59f + (Model.rewardsToIssue.Count % 2) * 0.25f);

            StaticGameData.FMODManager.GetEvent("event:/VM/Purchased_Item_Tap")
                .SetParameter("Progress", progress).Start();

            //Give out the right reward for the reason
            ADReward currentReward =
                    ADRewardManager.Get().GetRewardForID(Model.rewardsToIssue[0]);

            // The reward is claimed on the tap itself, before the claim screen finishes, and
            // dontClaim is passed through to the manager.
            ADRewardManager.Get().ClaimReward(currentReward, Model.dontClaim);
            rewardClaimScreenCtrl.Hide();

            firstTap = false;
        }

        protected override void OnPreAppear()
        {
            soundEvent = StaticGameData.FMODManager.GetEvent("event:/VM/Item_Glow").Start();
        }


        /// <summary>
        /// Runs the caller's callback, then destroys the parent canvas, so this object must sit
        /// directly under a CanvasLogic.
        /// </summary>
        protected override void OnPostDissapear()
        {
            if (Model.onFinishCallback != null)
            {
                Model.onFinishCallback();
            }


            CanvasLogic canvasLogic = transform.parent.GetComponent<CanvasLogic>(); //Main camera logic canvas
            UIManager.Instance.DestroyCanvas(canvasLogic);
        }

        /// <summary>
        /// The reward notification model (its a bit special and doesn't override the CanvasModel because it has multiple canvasses)
        /// </summary> 
        public class RewardNotificationModel : CanvasLogic.Model
        {
            /// <summary>
            /// Reward ids consumed from the front, one per pass through the screens.
            /// </summary>
            public List<int> rewardsToIssue;
            public bool showNextReward;
            public bool dontClaim;
            public bool noMoreRewards;
            public UnityAction onFinishCallback;
        }

        /// <summary>
        /// Internal states for the reward screen
        /// </summary>
        public enum RewardNotificationCanvasState
        {
            RewardReason,
            ClaimReward,
            NextReward,
        }
    }
}
