/*
 * Shows a pop-up shop listing coin or gem packs, picked by the model's currency shop type, and
 * walks the player through confirming and buying one. Initialize reads the matching store's
 * products, turns each into an IAPItem with a display price, and spawns one list entry per item.
 * It keeps shopItems and buyButtons in the same order, so an index names the same product in both.
 * A buy click opens a yes/no prompt; yes hides all buy buttons and starts the purchase, and the
 * success or failure handler shows them again with a message. OnEnable re-reads prices whenever
 * the dialog becomes active.
 */
using App;
using App.UI;
using App.Purchases;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Util;
using TMPro;
using UnityEngine.Events;

namespace Game.UI
{
    public class CurrencyShopCanvasLogic : PopUpDialogLogic {
        public CurrencyShopCanvasModel Model { get { return (CurrencyShopCanvasModel)model; } }
        public UnityEngine.Object iapListEntryPrefab;
        public GameObject listContainer;
        public Button dimPanelButton;
        public Button quitButton;
        public UnityEngine.Object yesNoCanvasPrefab;
        public UnityEngine.Object errorMessageUIPrefab;

        /// <summary>
        /// Buy button objects of the spawned entries, in the same order as shopItems; RefreshItems
        /// indexes them and ActivatePurchaseButtons iterates them.
        /// </summary>
        private List<GameObject> buyButtons;
        /// <summary>
        /// One IAPItem per store product, built in Initialize; null until then, which RefreshItems
        /// checks.
        /// </summary>
        private List<IAPItem> shopItems;

        public class CurrencyShopCanvasModel : CanvasLogic.Model {
            public UnityEngine.Events.UnityAction onCloseCallback;
            /// <summary>
            /// The open yes/no prompt, or null; while it is set, no second prompt can open.
            /// </summary>
            public CanvasLogic confirmationCanvas;
            public CurrencyShopType currencyShopType;
        }

        void Awake()
        {
            // Both the quit button and the dim backdrop close the dialog.
            RegisterOnQuitTriggers(quitButton, dimPanelButton);
        }

        int entryIndex;
        CurrencyShopConfig currencyShopCfg;
        public TMP_Text shopTitleLabel;
        public override void Initialize()
        {
            base.Initialize();

            currencyShopCfg = StaticGameData.CurrencyShopConfig;
            entryIndex = 0;

            StoreController storeController = StoreController.Get();
            // SoftCurrency reads the Coins store; every other shop type reads the Gems store.
            Store thisStore = storeController.GetStore(Model.currencyShopType == CurrencyShopType.SoftCurrency ? StoreType.Coins : StoreType.Gems);
            List<ADProduct> shopItems = thisStore.GetStoreItems();
            this.shopItems = new List<IAPItem>();
            for (int shopItemIdx = 0; shopItemIdx < shopItems.Count; shopItemIdx++)
            {
                ADProduct shopItem = shopItems[shopItemIdx];
                string priceString = GetPriceStringForShopItem(shopItem);
                IAPItem iapItem = new IAPItem(shopItem.uniqueProductID, shopItem.description, priceString, shopItem.quantity, "Buy_Coins_Purchase");
                this.shopItems.Add(iapItem);
            }

            this.buyButtons = new List<GameObject>();
            foreach (IAPItem item in this.shopItems) {
                // The suffix depends only on the shop type, so every entry gets the same word,
                // e.g. an item of 500 is labelled 500 followed by the translated coins or gems
                // plural.
                string description = (Model.currencyShopType == CurrencyShopType.SoftCurrency)
                                      ? (" " + StringUtility.Translate("RewardNameCoinsPlural"))
                                      : (" " + StringUtility.Translate("ShopGemPlural"));
                // Each buy action captures its IAPItem object, so a price later rewritten by
                // RefreshItems is the one shown in the confirmation prompt.
                AddEntry(item.productID, item.currencyAmount + description, item.priceString, GetBuyAction(item));
            }

            shopTitleLabel.text = Model.currencyShopType == CurrencyShopType.SoftCurrency ? StringUtility.Translate("ShopTitleText") : StringUtility.Translate("GemShopTitleText");
        }


        public void AddEntry(string productID, string descriptor, string priceString, UnityEngine.Events.UnityAction onClickBuy) {
            GameObject entry = gameObject.SpawnUIElementAsChild(iapListEntryPrefab, listContainer);
            
            entry.GetComponent<IAPListEntryLogic>().Initialize(
                descriptor,
                priceString,
                onClickBuy
                );

            //add the icon for this shop item
            CurrencyShopConfigEntry cfg = currencyShopCfg.GetConfigForShopType(Model.currencyShopType);
            // Icons come from the static currency shop config by exact product ID match; with no
            // match SetIcon is not called, and if several configs match, the last one's icon is
            // the one set.
            if (cfg != null) {
                for (int i = 0; i < cfg.itemConfigs.Count; i++) {
                    CurrencyShopItem itemCfg = cfg.itemConfigs[i];
                    if (itemCfg.uniqueProductID == productID) {
                        entry.GetComponent<IAPListEntryLogic>().SetIcon(itemCfg.icon);
                    }
                }
            }

            UpdateLayers(entry);

            // Added in the same order as shopItems, which RefreshItems relies on when it updates
            // prices by index.
            buyButtons.Add(entry.GetComponent<IAPListEntryLogic>().buyButton.gameObject);

            entryIndex++;
        }

        void OnEnable()
        {
            // OnEnable can run before Initialize has built the lists; RefreshItems does nothing in
            // that case.
            RefreshItems();
        }

        void RefreshItems()
        {
            if (shopItems != null && shopItems.Count > 0)
            {
                StoreController storeController = StoreController.Get();
                Store thisStore = storeController.GetStore(Model.currencyShopType == CurrencyShopType.SoftCurrency ? StoreType.Coins : StoreType.Gems);
                // Prices are matched by index, so the store must return the same products in the
                // same order, and no more of them than at Initialize, because shopItemIdx is
                // applied to both shopItems and buyButtons.
                List<ADProduct> shopItems = thisStore.GetStoreItems();
                for (int shopItemIdx = 0; shopItemIdx < shopItems.Count; shopItemIdx++)
                {
                    ADProduct shopItem = shopItems[shopItemIdx];

                    string priceString = GetPriceStringForShopItem(shopItem);
                    this.shopItems[shopItemIdx].priceString = priceString;
                    buyButtons[shopItemIdx].transform.GetComponent<IAPListEntryLogic>().priceText.text = priceString;
                    
                }
            }
        }

        /// <summary>
        /// Starts from priceRM divided by 100 as a plain number, e.g. 199 becomes 1.99. It uses the
        /// purchasing manager's localized string instead only when that manager is initialized and
        /// returns a non-empty string.
        /// </summary>
        string GetPriceStringForShopItem(ADProduct shopItem)
        {
            string priceString = (shopItem.priceRM / 100f).ToString();

            //Translate price string
            IAPManager iapManager = IAPManager.Get();
            if (iapManager.IsInitialized())
            {
                string priceStringIAPTranslation = iapManager.GetLocalizedPriceStringForProductID(shopItem.uniqueProductID);
                if (priceStringIAPTranslation != null && priceStringIAPTranslation.Length > 0)
                {
                    priceString = priceStringIAPTranslation;
                }
            }
            return priceString;
        }


        /// <summary>
        /// Hides or shows every buy button at once, so no second purchase can start while one is
        /// pending.
        /// </summary>
        void ActivatePurchaseButtons(bool activate) {
            for (int i = 0; i < buyButtons.Count; i++) {
                GameObject button = buyButtons[i];
                button.gameObject.SetActive(activate);
            }
        }

        /// <summary>
        /// Plays the coins or gems select sound, then asks for confirmation with a translated
        /// message built from the item's current price, the currency icon tag and the amount.
        /// </summary>
        UnityEngine.Events.UnityAction GetBuyAction(IAPItem item) {
            return delegate () {
                if (Model.currencyShopType == CurrencyShopType.SoftCurrency){
                    StaticGameData.FMODManager.TriggerEvent("event:/UI/Buy_Coins_Select");
                }
                else{
                    StaticGameData.FMODManager.TriggerEvent("event:/UI/Buy_Gems_Select");
                }
                string tmpProText = StoreController.GetTMPTextIconTagForCurrency(Model.currencyShopType);
                PopUpFakePurchaseDialog(StringUtility.Translate("ShopAreYouSure", item.priceString, tmpProText, item.currencyAmount), GetConfirmBuyAction(item), GetCancelBuyAction(item));
            };
        }

        UnityEngine.Events.UnityAction GetConfirmBuyAction(IAPItem item) {
            return delegate () {
                OnConfirmPurchaseItem(item);
            };
        }

        UnityEngine.Events.UnityAction GetCancelBuyAction(IAPItem item) {
            return delegate () {
                OnCancelPurchaseItem(item);
            };
        }


        /// <summary>
        /// Opens at most one prompt; while Model.confirmationCanvas is set, further buy clicks do
        /// nothing. The shop's CanvasGroup stays non-interactive until DestroyFakePurchaseDialog
        /// restores it.
        /// </summary>
        void PopUpFakePurchaseDialog(string message, UnityAction onClickYes, UnityAction onClickNo) {
            if (Model.confirmationCanvas == null) {
                this.GetComponent<CanvasGroup>().interactable = false;

                UIManager uiMan = UIManager.Instance;
                Model.confirmationCanvas = uiMan.SpawnCanvasLogic(yesNoCanvasPrefab, new YesNoPromptCanvasLogic.YesNoPromptModel() {
                    message = message,
                    onClickYesCallback = onClickYes,
                    onClickNoCallback = onClickNo
                });
            }
        }

        /// <summary>
        /// Does nothing when no prompt is open, so it can be called from both the confirm and
        /// cancel paths.
        /// </summary>
        void DestroyFakePurchaseDialog() {
            if (Model.confirmationCanvas != null) {
                this.GetComponent<CanvasGroup>().interactable = true;
                UIManager uiMan = UIManager.Instance;
                uiMan.DestroyCanvas(Model.confirmationCanvas);
                Model.confirmationCanvas = null;
            }
        }

        void OnConfirmPurchaseItem(IAPItem item) {
            //Clicked yes on the prompt.
            ActivatePurchaseButtons(false);
            DestroyFakePurchaseDialog();
            // In Editor mode the product is granted immediately without contacting the store.
            if (IAPManager.purchasingMode == IAPPurchasingMode.Editor)
            {
                OnRealPurchaseSucceeded(item.productID);
            }
            else
            {
                // Both handlers are passed so the store can report the outcome, and each handler
                // re-enables the buy buttons.
                StoreController.Get().AttemptProductPurchase(item.productID, OnRealPurchaseSucceeded, OnRealPurchaseFailed);
            }


        }

        /// <summary>
        /// Grants the product through the store controller, then shows a success message whose text
        /// key depends on the shop type.
        /// </summary>
        void OnRealPurchaseSucceeded(string productID)
        {
            ActivatePurchaseButtons(true);

            StoreController controller = StoreController.Get();

            controller.FullfillProduct(productID);
            string translateKey = Model.currencyShopType == CurrencyShopType.SoftCurrency ? "ShopPurchaseSuccessMsg" : "ShopPurchaseGemsSuccessMsg";

            OKMessageCanvasLogic.ShowMessage(errorMessageUIPrefab,
                "ShopPurchaseSuccessTitle",
                translateKey,
                "ShopOk",
                gameObject,
                "event:/UI/Prompt_Appear");
        }

        /// <summary>
        /// Only re-enables the buttons and shows an error message; nothing is granted.
        /// </summary>
        void OnRealPurchaseFailed(string productID)
        {
            ActivatePurchaseButtons(true);
            OKMessageCanvasLogic.ShowMessage(errorMessageUIPrefab,
                "ShopPurchaseFailedTitle",
                "ShopPurchaseFailedMsg",
                "ShopOk",
                gameObject,
                "event:/UI/Prompt_Error");
        }

        /// <summary>
        /// Cancelling only closes the prompt; the buy buttons were never hidden on this path, so
        /// nothing else needs restoring.
        /// </summary>
        void OnCancelPurchaseItem(IAPItem item) {
            //Clicked no on prompt
            DestroyFakePurchaseDialog();
        }

        /// <summary>
        /// Plays the coins or gems appear sound before the dialog is shown.
        /// </summary>
        protected override void OnPreAppear() {
            if (Model.currencyShopType == CurrencyShopType.SoftCurrency){
                StaticGameData.FMODManager.TriggerEvent("event:/UI/Buy_Coins_Appear");
            }
            else{
                StaticGameData.FMODManager.TriggerEvent("event:/UI/Buy_Gems_Appear");
            }
        }

        protected override void OnPostDissapear() {
            // Invoked without a null check, so whoever opens this shop must set onCloseCallback.
            Model.onCloseCallback();
        }
    }
}
