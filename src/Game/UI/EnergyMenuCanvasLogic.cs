/*
 * Shows a pop-up about the player's energy: how many levels the current lives allow, the countdown
 * to the next life, and a button to refill. Energy is counted in lives, and a level costs
 * costInLivesToEnterLevel lives, so most displays divide lives by that cost. Update polls the
 * energy keeper every frame to refresh the timer, redraw the text when lives change, switch the
 * refill button at the cap and drive the heart widget. Each close path records which callback to
 * run, and OnPostDissapear runs it once the dialog has gone.
 */
using App;
using App.UI;
using System.Collections;
using Util.Tweens;
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using App.Purchases;

namespace Game.UI 
{
    public class EnergyMenuCanvasLogic : PopUpDialogLogic {
        public EnergyMenuModel Model { get { return (EnergyMenuModel)model; } }

        public class EnergyMenuModel : CanvasLogic.Model {
            public UnityEngine.Events.UnityAction onFinishCallback;
            public bool timeLeftDeployed = false;
            public bool rechargeAvailable = true;
            /// <summary>
            /// Lives seen on the previous frame; Update compares against it to spot a change.
            /// </summary>
            public int lastEnergyAmount = -1;
            public PurchaseController shopController;
        }

        /// <summary>
        /// Used both to read the refill price and to buy the refill through the purchase
        /// controller.
        /// </summary>
        public static readonly string EnergyRechargeProductID = "LS_Energy_Recharge";

        public TMP_Text timerText;
        public TMP_Text energyText;
        public TMP_Text energyAmountText;
        public Image[] energyAmountIcons;
        public Button dimPanelButton;
        public Button quitButton;
        public Button hcRechargeButton;
        public TMP_Text hcRechargeAmountText;
        public UnityEngine.Object hcShopPrefab;
        public UnityEngine.Object okMessagePrefab;
        public UnityEngine.Object vmLandscapeUI;
        public UnityEngine.Object vmPrefab;
        public UnityEngine.Object fakeAdCanvasPrefab;
        public HeartWidget heartWidget;
        private UninterruptibleAnimation energyAnim;
        private Tweener energyIncAnim;

        /// <summary>
        /// Scale of the energy text at Initialize; the pop animation adds to it rather than
        /// replacing it.
        /// </summary>
        private float energyTextBaseScale = 1.0f;

        private CanvasLogic vmShopUI;

        /// <summary>
        /// Set by the close path, quit or refill, and run by OnPostDissapear; it stays null if the
        /// dialog closes some other way, and then nothing runs.
        /// </summary>
        private UnityEngine.Events.UnityAction onCloseCallback;

        /// <summary>
        /// Set when lives change after Initialize, so the next Update with no wait running fills
        /// the heart once.
        /// </summary>
        private bool incOnNextCycle = false;
        private bool initialized = false;

        public override void Initialize() {
            base.Initialize();
            energyTextBaseScale = energyText.transform.localScale.x;
            Model.lastEnergyAmount = (int)StaticGameData.EnergyTimeKeeper.CurrentLives;
            UpdateEnergyText(false);
            ADProduct product = Model.shopController.GetProductFromID(EnergyRechargeProductID);
            // The refill button shows the recharge product's price from the purchase controller.
            hcRechargeAmountText.text = product.price.ToString();

            // The remainder is lives modulo the level cost, e.g. 7 lives at a cost of 3 give 2
            // levels and 1 left over, and it seeds the heart widget.
            int levelCost = StaticGameData.EnergyTimeKeeper.CurrentLives / StaticGameData.baseGamePrefs.costInLivesToEnterLevel;
            int remainder = (int)StaticGameData.EnergyTimeKeeper.CurrentLives - (levelCost * StaticGameData.baseGamePrefs.costInLivesToEnterLevel);
            heartWidget.Initialize(remainder);

            initialized = true;
        }

        void Awake()
        {
            // The quit button and the dim backdrop both go through OnClickQuit, which hands over
            // onFinishCallback.
            RegisterOnQuitTriggers(OnClickQuit, quitButton, dimPanelButton);
            hcRechargeButton.onClick.AddListener(OnClickHCRecharge);
        }

        void OnEnable(){
            UpdateEnergyText(false);
        }

        void Update() {
            base.Update();

            long secondsToNextLife = StaticGameData.EnergyTimeKeeper.SecondsToNextLife;
            // -1 means no life is pending, and the timer shows dashes instead of a countdown.
            if (secondsToNextLife != -1) {
                if (!Model.timeLeftDeployed) {
                    Model.timeLeftDeployed = true;
                }
                timerText.text = GetClockDisplayString(TimeSpan.FromSeconds(secondsToNextLife));
            }
            else {
                if (Model.timeLeftDeployed) {
                    Model.timeLeftDeployed = false;
                }
                timerText.text = "--/--";
            }

            //check for energy to update text
            if (Model.lastEnergyAmount != StaticGameData.EnergyTimeKeeper.CurrentLives) {
                // The pop animation plays only when the number of affordable levels changes, e.g.
                // 5 to 6 lives at cost 3 goes from 1 to 2 levels, while 4 to 5 stays at 1 and
                // redraws without it.
                int lastLevelCount = Model.lastEnergyAmount / StaticGameData.baseGamePrefs.costInLivesToEnterLevel;
                int newLevelCount = StaticGameData.EnergyTimeKeeper.CurrentLives / StaticGameData.baseGamePrefs.costInLivesToEnterLevel;

                Model.lastEnergyAmount = (int)StaticGameData.EnergyTimeKeeper.CurrentLives;
                bool gotAnim = lastLevelCount != newLevelCount;
                UpdateEnergyText(gotAnim);

                if (initialized) {
                    incOnNextCycle = true;
                }
            }

            int energyCap = StaticGameData.GetPlayerEnergyCap();

            // rechargeAvailable remembers the button state, so the button is switched off when
            // lives reach the cap and on again once they drop below it.
            if (Model.rechargeAvailable) {
                if (StaticGameData.EnergyTimeKeeper.CurrentLives == energyCap) {
                    Model.rechargeAvailable = false;
                    hcRechargeButton.interactable = false;
                }
                else {
                    hcRechargeButton.interactable = true;
                }
            }
            else {
                if (StaticGameData.EnergyTimeKeeper.CurrentLives != energyCap) {
                    Model.rechargeAvailable = true;
                    hcRechargeButton.interactable = true;
                }
            }
            //we check for the animation after up because we need to ensure a delay after the last increment happened (if it did, minus timer change)
            if (energyIncAnim != null) {//we are wating for increment done
                if (!energyIncAnim.IsDone) {
                    energyIncAnim.Update();
                }
                else {
                    energyIncAnim = null;
                }
            }
            else if (incOnNextCycle) {
                heartWidget.ChangeFill(true);
                incOnNextCycle = false;
            }
            else {
                // Below the cap, both fill calls run and a 2-second wait starts before they can
                // run again.
                if (CanIncreaseMore()) {
                    heartWidget.ChangeFill(true);
                    heartWidget.ChangeFill(false,1);
                    //WaitTweener is just a generic shortcut for timing tweens
                    energyIncAnim = new WaitTweener(2f);
                }
            }

            if (energyAnim != null) {
                energyAnim.Update();
            }
        }

        private bool CanIncreaseMore(){
            return StaticGameData.EnergyTimeKeeper.CurrentLives != StaticGameData.GetPlayerEnergyCap();
        }

        /// <summary>
        /// Splits the span into whole minutes and rounded-up remaining seconds, both padded to two
        /// digits, e.g. 125 seconds gives 02 and 05 for the translated template.
        /// </summary>
        public static string GetClockDisplayString(TimeSpan span) {
            double totalSeconds = span.TotalSeconds;
            int minutes = (int)(totalSeconds / 60.0);
            int seconds = Mathf.CeilToInt((float)(totalSeconds - (minutes * 60.0)));
            return StringUtility.Translate("EnergyTimeText", new object[] { minutes.ToString("d2"), seconds.ToString("d2") });
        }

        void UpdateEnergyText(bool animation = true) {
            int energyCap = StaticGameData.GetPlayerEnergyCap();
            // With at least one level's worth of lives it shows affordable levels over levels at
            // the cap, e.g. 7 lives, cap 15, cost 3 show 2/5; below one level's cost it shows the
            // need text and 1x.
            if (StaticGameData.EnergyTimeKeeper.CurrentLives >= StaticGameData.baseGamePrefs.costInLivesToEnterLevel) {
                energyText.text = StringUtility.Translate("EnergyYouHave");
                int levelsPerPlayLeft = StaticGameData.EnergyTimeKeeper.CurrentLives / StaticGameData.baseGamePrefs.costInLivesToEnterLevel;
                int maxLevelsPerPlayLeft = energyCap / StaticGameData.baseGamePrefs.costInLivesToEnterLevel;
                energyAmountText.text = levelsPerPlayLeft + "/" + maxLevelsPerPlayLeft;
            }
            else {
                int livesLeftToNextLevel = 1;
                energyText.text = StringUtility.Translate("EnergyYouNeed");
                energyAmountText.text = livesLeftToNextLevel + "x";
            }
            if (animation) {
                // A new animation replaces any running one; Update steps it each frame.
                energyAnim = new UninterruptibleAnimation(this, AnimateEnergyPop());
            }
        }

        void DisplayEnergyIcons(int count) {
            for (int i = 0; i < energyAmountIcons.Length; i++) {
                energyAmountIcons[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Scales the energy text from base plus 0.1 to base plus 0.5 while the timer text fades
        /// in, then holds 1.2 seconds; the loop steps the sequence once per frame.
        /// </summary>
        IEnumerator AnimateEnergyPop() {
            Tweener textIncreaseTween = new FloatTweener(0.1f, 0.5f, (float val) => {
                energyText.transform.localScale = Vector3.one * (val + energyTextBaseScale);
            }, true);

            Tweener textIncreaseUp = new FloatTweener(0f, 1f, (float val) => {
                timerText.alpha = val;
            }, false);

            SequenceTweener forwardTween = new SequenceTweener(new Tweener[]{
                new MultiTweener(textIncreaseTween, textIncreaseUp),
                new WaitTweener(1.2f)
            });

            while (!forwardTween.IsDone) {
                yield return 0;
                forwardTween.Update();
            }
        }

        void OnClickQuit() {
            onCloseCallback = Model.onFinishCallback;
            CloseDialog(RetractBehaviour.All);
        }

        void OnClickHCRecharge() {
            if (StaticGameData.baseGamePrefs.energyRechargeViaVM) //We let player re-charge via Red Gems VM
            {
                // The dialog closes first; LaunchVMAndExecuteFinishCallback then runs from
                // OnPostDissapear.
                onCloseCallback = LaunchVMAndExecuteFinishCallback;
                CloseDialog(RetractBehaviour.All);
            }
            else //We let player re-charge via IAP.
            {
                // AttemptPurchase returns a status at once. On success the dialog closes and runs
                // onFinishCallback; on any other status the coin shop opens while this dialog
                // stays.
                PurchaseController.PurchaseStatus status = Model.shopController.AttemptPurchase(EnergyRechargeProductID);
                if (status == PurchaseController.PurchaseStatus.Succeeded)
                {
                    onCloseCallback = Model.onFinishCallback;
                    CloseDialog(RetractBehaviour.All);
                }
                else
                {
                    StoreController.SpawnCurrencyShop(CurrencyShopType.SoftCurrency, this.gameObject, null);
                }
            }
        }

        /// <summary>
        /// Runs the finish callback if one was given, then opens the vending machine shop with
        /// CloseVMShop as its close handler.
        /// </summary>
        void LaunchVMAndExecuteFinishCallback()
    {
            if (Model.onFinishCallback != null)
            {
                Model.onFinishCallback();
            }

            OnVMShopOpen();
        }

    void OnVMShopOpen() {
            VMShopPanelLogic.SpawnVendingMachineShop(CloseVMShop);
        }

        public void CloseVMShop()
    {
            UIManager.Instance.DestroyCanvas(vmShopUI);
        }

        protected override void OnPreAppear()
        {
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Energy_Screen_Appear");
        }

        protected override void OnPostDissapear()
        {
            if (onCloseCallback != null)
            {
                onCloseCallback();
            }
        }
    }
}
