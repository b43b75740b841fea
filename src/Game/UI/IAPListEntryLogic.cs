/*
 * Fills one shop list row with a name, a price and a buy action.
 */
using UnityEngine;
using App;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;

namespace Game.UI
{
	public class IAPListEntryLogic : MonoBehaviour
	{
		public TMP_Text itemNameText;
		public Button buyButton;
		public TMP_Text priceText;
		public Image spriteSocket;
		
		public void Initialize(string descriptor, string priceString, UnityAction onClickBuy)
		{
			this.itemNameText.text = descriptor;
			this.priceText.text = priceString;
			
			// Clearing first means a reused row runs only its latest buy action.
			this.buyButton.onClick.RemoveAllListeners();
			this.buyButton.onClick.AddListener(onClickBuy);
		}
		
		public void SetIcon(Sprite icon)
		{
			this.spriteSocket.sprite = icon;
		}
	}
}
