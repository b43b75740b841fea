/*
 * Shows the pre-level booster panel. Each slot is locked or unlocked by level progress and
 * labelled with the player's owned count. Clicking a slot opens a yes/no prompt to buy that
 * booster through the PurchaseController that Initialize creates. While the prompt is open, the
 * main panel's CanvasGroup and GraphicRaycaster are off, and either answer turns them back on and
 * destroys the prompt. Labels refresh after a successful purchase and when the progress data
 * reports an inventory change.
 */
using UnityEngine;
using Util.Tweens;
using TMPro;
using App.UI;
using Game.Boosters;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using App.Purchases;

namespace Game.UI
{
	public class BoosterInidcatorLogic : MonoBehaviour {

		public Object yesNoPromptLandscapePrefab;
		public Object hcShopLandscapePrefab;
		public Object okMessagePrefab;

		private PurchaseController shopCtrl;

		/// <summary>
		/// Describes one panel entry in the serialized list. orderInPanel is the number a button
		/// click passes in, and it can differ from the list index.
		/// </summary>
		[System.Serializable]
		public class BoosterCanvasSlot{
			public Booster.BoosterType boosterType;
			public int orderInPanel;
			public Button boosterButton;
			public TMP_Text amountLabel;
			public GameObject lockObject;
			public TMP_Text lockObjectLabel;
		}
		
		public GameObject mainPanel;
		public List<BoosterCanvasSlot> boosterPanelSlots;
		
		public void Initialize()
		{
			SetUpBoosterPanels();
			SetBoosterPanelLabels();

			shopCtrl = new PurchaseController();
		}

		private void Start()
		{

			var playerProgress = App.StaticGameData.CurrentProgressData;
			playerProgress.OnBoosterInventoryChanged = OnBoosterInventoryChanged;
		}

		/// <summary>
		/// Unhooks the handler from the shared progress data when this panel is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			var playerProgress = App.StaticGameData.CurrentProgressData;
			playerProgress.OnBoosterInventoryChanged -= OnBoosterInventoryChanged;
		}

		private void SetUpBoosterPanels() {
			for (int i = 0; i < boosterPanelSlots.Count; i++) {
				BoosterCanvasSlot slot = boosterPanelSlots[i];
				Booster.BoosterType type = slot.boosterType;

				int neededLevel;
				// A locked slot shows its lock object with the level returned through neededLevel
				// and disables the button component. An unlocked slot hides the lock and enables
				// the button.
				bool locked = BoosterController.IsBoosterLevelProgressLocked(type, out neededLevel);

				if (!locked) {
					slot.lockObject.SetActive(false);
					slot.boosterButton.enabled = true;
				}
				else{
					slot.lockObject.SetActive(true);
					slot.lockObjectLabel.text = neededLevel.ToString();
					slot.boosterButton.enabled = false;

				}
			}
			SetBoosterPanelLabels();
		}
		
		private void SetBoosterPanelLabels()
		{
			var playerProgress = App.StaticGameData.CurrentProgressData;
			var dict = playerProgress.boosterInventory;
			for (int i = 0; i<boosterPanelSlots.Count; i++)
			{
				var slot = boosterPanelSlots[i];
				Booster.BoosterType type = slot.boosterType;
				// A type missing from the inventory shows as x0, and a count of 3 shows as x3.
				int value = 0;
				bool keyExists = dict.ContainsKey(type);
				if (keyExists)
				{
					value = dict[type];
				}

				slot.amountLabel.text = "x"+value;
			}
		}

		/// <summary>
		/// Maps the clicked slot to a booster type and then to a shop product ID. If no slot has
		/// that orderInPanel, the type stays Joker, and if several match, the last one wins. A type
		/// with no entry in the product map makes the indexer throw KeyNotFoundException.
		/// </summary>
		public void OnBoosterButtonClicked(int boosterCanvasSlot) {
			//could go into a separate class.
			var prodDictionary = new Dictionary<Booster.BoosterType, string>();
			prodDictionary.Add(Booster.BoosterType.TrainChanger, "PreLevel_Swapper");
			prodDictionary.Add(Booster.BoosterType.Joker, "PreLevel_Joker");
			prodDictionary.Add(Booster.BoosterType.Super, "PreLevel_Super");


			//Get target boosterPanelSlot from passed
			//in int (important for formations)
			Booster.BoosterType type = Booster.BoosterType.Joker;
			foreach (var slot in boosterPanelSlots) {
				if (slot.orderInPanel == boosterCanvasSlot) {
					type = slot.boosterType;
				}
			}
			string productID = prodDictionary[type];

			var product = shopCtrl.GetProductFromID(productID);
			var ui = UIManager.Instance;

			var dialog = ui.SpawnCanvasLogic(yesNoPromptLandscapePrefab);
			
			//Disable the interactions to what is behind.
			mainPanel.GetComponent<CanvasGroup>().interactable = false;
			mainPanel.GetComponent<GraphicRaycaster>().enabled = false;

			dialog.SetModelAndInitialize(new YesNoPromptCanvasLogic.YesNoPromptModel
			                             {
				message = StringUtility.Translate("BoosterSelectBuyBooster", new object[]{product.title, product.price}),
				onClickYesCallback = () => {
				
					//Enable more interactions.
					mainPanel.GetComponent<CanvasGroup>().interactable = true;
					mainPanel.GetComponent<GraphicRaycaster>().enabled = true;
					ui.DestroyCanvas(dialog);
					OnAttemptBoosterPurchase(productID);

				},
				onClickNoCallback = delegate{

					//Enable more interactions.
					mainPanel.GetComponent<CanvasGroup>().interactable = true;
					mainPanel.GetComponent<GraphicRaycaster>().enabled = true;
					ui.DestroyCanvas(dialog);
				}
			});

		}

		/// <summary>
		/// Returns true only on success, after refreshing the labels. With too few coins it opens
		/// the soft-currency shop under mainPanel and returns false. Any other status returns
		/// false.
		/// </summary>
		public bool OnAttemptBoosterPurchase(string productID){

			var result = shopCtrl.AttemptPurchase(productID);
			switch(result) {
				case PurchaseController.PurchaseStatus.Succeeded:
					SetBoosterPanelLabels();
					return true;
				case PurchaseController.PurchaseStatus.FailedNotEnoughCoins:

					StoreController.SpawnCurrencyShop(CurrencyShopType.SoftCurrency, mainPanel, null);

					return false;
				default:
					return false;
				}
				
		}

		private void OnBoosterInventoryChanged() {
			SetBoosterPanelLabels();
		}
	}
}
