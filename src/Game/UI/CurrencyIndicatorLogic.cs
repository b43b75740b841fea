/*
 * Shows the player's soft or hard currency total and opens the matching currency shop when the
 * button is clicked. Update reads the amount from the progress data every frame, and on any change
 * it rewrites the text and wobbles it. Opening and closing the shop call the two callbacks passed
 * to Initialize, each only if non-null.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using App;
using App.UI;
using App.Purchases;
using UnityEngine.Events;

namespace Game.UI
{
	public class CurrencyIndicatorLogic : MonoBehaviour
	{
		[System.Serializable] public enum CurrencyIndicatorType {
			SoftCurrency = 0,
			HardCurrency = 1
		}
		
		public CurrencyIndicatorType indicatorType;
		public TextMeshProUGUI amountText;
		public Button button;
		public Object currencyShopPrefab;
		public Object okMessagePrefab;


		/// <summary>
		/// -1 means no amount has been shown yet. Awake fills it in, and Update spots later changes
		/// by comparison.
		/// </summary>
		private int lastKnownCurrencyAmount = -1;
		Util.ButtonWobbler wobbler = new Util.ButtonWobbler();
		
		private CanvasLogic currencyShopCanvas;

		private Vector3 currencyIndicatorTargetPosition;

		private UnityAction onEnergyScreenAppearCallback;
		private UnityAction onEnergyScreenDisappearCallback;

		public void Initialize(UnityAction onEnergyScreenAppearCallback, UnityAction onEnergyScreenDisappearCallback)
		{
			this.onEnergyScreenAppearCallback = onEnergyScreenAppearCallback;
			this.onEnergyScreenDisappearCallback = onEnergyScreenDisappearCallback;
		}
		
		void Awake()
		{
			SetCurrencyAmount(GetIndicatorCurrencyAmount());
			button.onClick.AddListener(delegate {
				SpawnCurrencyShop();

			});
			currencyIndicatorTargetPosition = transform.localPosition;
		}
		
		void Update()
		{
			var ad = App.StaticGameData.CurrentProgressData;

			var newValue = GetIndicatorCurrencyAmount();
			
			if (lastKnownCurrencyAmount != newValue)
			{
				SetCurrencyAmount(newValue);
				wobbler.MakeScoreWobble(amountText.gameObject, true);
			}
			
			wobbler.Update();
		}
		
		private void SpawnCurrencyShop()
		{
			Debug.Log("Spawn currency shop!");
			// Only one shop canvas opens at a time. A click while one is open, or with no prefab
			// assigned, does nothing.
			if (currencyShopCanvas == null && currencyShopPrefab != null)
			{
				// Soft is cast to shop type 0 and Hard to 1, so this relies on CurrencyShopType
				// listing them in that order.
				var cstype = (CurrencyShopType)(indicatorType == CurrencyIndicatorType.SoftCurrency ? 0 : 1);
				currencyShopCanvas = StoreController.SpawnCurrencyShop(cstype, null, this.CloseCurrencyShopMenu);
				if (onEnergyScreenAppearCallback != null)
					onEnergyScreenAppearCallback();
			}
		}
		
		/// <summary>
		/// The shop receives this as its close callback. The disappear callback fires even if no
		/// canvas was open.
		/// </summary>
		private void CloseCurrencyShopMenu()
		{
			if (currencyShopCanvas != null)
			{
				UIManager ui = UIManager.Instance;
				ui.DestroyCanvas(currencyShopCanvas);
				currencyShopCanvas = null;
			}
			
			if (onEnergyScreenDisappearCallback != null)
				onEnergyScreenDisappearCallback();
		}
		
		public void SetCurrencyAmount(int amount)
		{
			amountText.text = amount.ToString();
			lastKnownCurrencyAmount = amount;
		}
		
		/// <summary>
		/// Moves the indicator up by five times its own height on each call, so repeated calls add
		/// up. With a height of 40 it moves 200 local units.
		/// </summary>
		public void ShowCurrencyIndicator()
		{
			var offs = Vector3.zero;
			offs.y = ((RectTransform)transform).sizeDelta.y * 5f;
			
			transform.localPosition += offs;
		}
		
		private int GetIndicatorCurrencyAmount()
		{
			var ad = App.StaticGameData.CurrentProgressData; 
			var ret = indicatorType == CurrencyIndicatorType.HardCurrency ? ad.GetHCAmount() : ad.GetSCAmount();
			
			return ret;
		}
	}
}
