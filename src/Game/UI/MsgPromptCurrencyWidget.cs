/*
 * Shows the player's soft or hard currency balance in a prompt, refreshed every frame, and opens
 * the matching currency shop on tap.
 */
using UnityEngine;
using App;
using App.Purchases;
using TMPro;

namespace Game.UI
{
	public class MsgPromptCurrencyWidget : MsgPromptWidget
	{
		public GameObject currencyIcon;
		public TMP_Text text;
		private PlayerProgressData progressData;

		public void OnEnable()
		{
			if (this.progressData == null)
			{
				this.progressData = StaticGameData.CurrentProgressData;
			}
			this.RefreshText();
		}

		private void RefreshText()
		{
			if (this.progressData != null)
			{
				if(this.widgetType == MsgPromptWidgetType.CoinWidget)
				{
					// CoinWidget shows the soft amount; any other widget type shows the hard
					// amount.
					this.text.text = "" + this.progressData.GetSCAmount();
				}
				else
				{
					this.text.text = "" + this.progressData.GetHCAmount();
				}
			}
		}

		public void OnTap()
		{
			if (this.widgetType == MsgPromptWidgetType.CoinWidget)
			{
				StoreController.SpawnCurrencyShop(CurrencyShopType.SoftCurrency, null, null);
			}
			else
			{
				StoreController.SpawnCurrencyShop(CurrencyShopType.HardCurrency, null, null);
			}
		}

		public void Update()
		{
			this.RefreshText();
		}
	}
}
