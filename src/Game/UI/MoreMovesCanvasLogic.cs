/*
 * Shows the pop-up that offers extra moves during a match. Initialize fills the texts from the
 * model, shows the player's coin balance and the price of the product chosen from the match's move
 * limit, and spawns an objectives list. The close and buy handlers store a model callback in
 * onDone and close the dialog, and OnPostDissapear runs that callback once the dialog is gone. A
 * buy without enough coins opens the coin shop instead.
 */
using App;
using App.Purchases;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;
using App.UI;

namespace Game.UI
{
	public class MoreMovesCanvasLogic : PopUpDialogLogic
    {
		public class MoreMovesModel : CanvasLogic.Model
        {
			public bool initialized = false;
			public string topPanelMessage;
			public string ranOutMessage;
			public string buttonText;
			public SectionController sectionController;
			public UnityAction onClickClose;
			public UnityAction onClickBuy;
		}

		public MoreMovesModel Model { get { return model as MoreMovesModel; } }

		public Button closeButton;
		public Button moreMovesButton;
		
		public TMP_Text topPanelText;
		public TMP_Text ranOutText;
		public TMP_Text moreMovesButtonText;
		public TMP_Text priceText;
		
		public GameObject objectivesListPanel;
		public UnityEngine.Object objectivesListPrefab;
		public UnityEngine.Object hcShopLandscapePrefab;
		public UnityEngine.Object okMessagePrefab;
		public TMP_Text energyLeftText;
		PurchaseController shopCtrl;
		ObjectivesListLogic objectivesListLogic;

		/// <summary>
		/// Holds the callback to run after the close animation; cleared on each Initialize so a
		/// reused dialog does not repeat an earlier choice.
		/// </summary>
		UnityEngine.Events.UnityAction onDone = null;

		void Awake()
        {
			// Wired in Awake, so the handlers are attached once even if Initialize runs more than
			// once.
			RegisterOnQuitTriggers(OnClickCloseButton,closeButton);
			moreMovesButton.onClick.AddListener(OnClickBuyButton);
			shopCtrl = new PurchaseController();
		}

		public override void Initialize()
        {
			base.Initialize();
			onDone = null;
			
			// A new objectives list is spawned under the panel on every call.
			GameObject objectivesList = gameObject.SpawnUIElementAsChild(objectivesListPrefab, objectivesListPanel);
			objectivesListLogic = objectivesList.GetComponent<ObjectivesListLogic>();
			
			
			if (!Model.initialized)
            {
                Model.initialized = true;
            }


			var playerData = StaticGameData.CurrentProgressData;
			var coinsLeft = playerData.GetSCAmount();
			energyLeftText.text = StringUtility.Translate("BuyMoreMovesCoinsLeft", coinsLeft);
			
			//find move tally from MatchLogic
			int movesUsed = Mathf.Min(Model.sectionController.matchLogic.gamePrefs.maxMovesTotal, 5);

			// Update buying button
			var productID = GetExtraMoveProductIDForRestorableMoves();
			// The price shown is for the same product the buy button tries to purchase.
			ADProduct product = shopCtrl.GetProductFromID(productID);
			priceText.text = product.price.ToString();

			topPanelText.text = Model.topPanelMessage;
			ranOutText.text = Model.ranOutMessage;
			moreMovesButtonText.text = Model.buttonText;
            
			objectivesListLogic.Initialize(Model.sectionController, null, iconsScale:1);
		}
		
		


		private void OnClickCloseButton()
        {
			onDone = Model.onClickClose;
			CloseDialog(RetractBehaviour.AllButFade);
		}
		
		
		private void OnClickBuyButton()
        {
			GamePrefs prefs = StaticGameData.baseGamePrefs;

			string strExtraMoveProductId = GetExtraMoveProductIDForRestorableMoves();
			// Only success and not-enough-coins are handled; any other status leaves the dialog
			// open and changes nothing.
			var buyProductStatus = shopCtrl.AttemptPurchase(strExtraMoveProductId);
			
			if (buyProductStatus == PurchaseController.PurchaseStatus.Succeeded)
            {
                onDone = Model.onClickBuy;
				CloseDialog(RetractBehaviour.AllButFade);

				int movesUsed = Mathf.Min(Model.sectionController.matchLogic.gamePrefs.maxMovesTotal, 5);
				Statistics.PlayerStatsController.Get().OnExtraMovesPurchased(Model.sectionController.matchLogic, movesUsed);
			}
            else  if (buyProductStatus == PurchaseController.PurchaseStatus.FailedNotEnoughCoins)
            {
                // OnMovesPurchasingClose refreshes the coin label when the shop closes, because
                // the balance may have changed.
                StoreController.SpawnCurrencyShop(CurrencyShopType.SoftCurrency, gameObject, OnMovesPurchasingClose);
            }
		}

        private void OnMovesPurchasingClose()
        {
            PlayerProgressData prog = StaticGameData.CurrentProgressData;
            int coinsLeft = prog.GetSCAmount();
            energyLeftText.text = StringUtility.Translate("BuyMoreMovesCoinsLeft", coinsLeft);
        }


        /// <summary>
        /// The match's maxMovesTotal, capped at 5, picks one of five product IDs: 3 gives
        /// "InGame_Move3" and 8 gives "InGame_Move5". The value must be at least 1, or the index
        /// falls below the array.
        /// </summary>
        public string GetExtraMoveProductIDForRestorableMoves()
        {
			PlayerProgressData prog = StaticGameData.CurrentProgressData;

			int eventUsedMoves = Mathf.Min(Model.sectionController.matchLogic.gamePrefs.maxMovesTotal, 5);
            int totalCoins = prog.GetSCAmount();
			string[] moveNamesArray = new string[5] {"InGame_Move1","InGame_Move2","InGame_Move3","InGame_Move4","InGame_Move5"};
			string extraMovesProductID = moveNamesArray[eventUsedMoves-1];
			return extraMovesProductID;
        }
        
        public int GetExtraMovesPrice()
        {
            string productId = GetExtraMoveProductIDForRestorableMoves();
            ADProduct product = shopCtrl.GetProductFromID( productId );            
            return product.price;
        }

		protected override void OnPreAppear()
        {
			StaticGameData.FMODManager.TriggerEvent("event:/UI/Buy_More_Moves_Appear", false);
		}
		
		/// <summary>
		/// Runs after the dialog has fully disappeared, so the stored callback acts on a closed
		/// dialog.
		/// </summary>
		protected override void OnPostDissapear()
        {
			if (onDone != null)
				onDone();
		}
	}
}
