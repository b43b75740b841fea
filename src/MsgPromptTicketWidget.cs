/*
 * Shows the gift ticket count in a gifting dialog and, on tap, opens the vending machine shop with
 * the ticket widget hidden until the shop is closed.
 */
using App;
using Game.UI;
using TMPro;
using UnityEngine;

public class MsgPromptTicketWidget : MonoBehaviour
{
	public GameObject ticketIcon;
	public TMP_Text text;
	private App.UI.CanvasLogic vmCanvas;
	private VendingMachineController vmController;
	private GiftingDialogCanvasLogic giftingDialog;

	private void RefreshText()
	{
		if (StaticGameData.CurrentProgressData != null)
		{
			this.text.text = "" + StaticGameData.CurrentProgressData.GiftTicketsAmount;
		}
	}

	private void Awake()
	{
		this.giftingDialog = GetComponentInParent<GiftingDialogCanvasLogic>();
	}

	public void OnTap()
	{
		this.giftingDialog.DisplayTicketWidget(false);
		vmCanvas = VMShopPanelLogic.SpawnVendingMachineShop(delegate () { this.giftingDialog.DisplayTicketWidget(true); });
		this.vmController = this.vmCanvas.GetComponentInChildren<VMShopPanelLogic>().VMCtrl;
		this.vmController.OnShowUpFinishedCallback += this.SelectGiftInVM;
	}

	private void SelectGiftInVM()
	{
		// Unsubscribes first, so the selection runs only once per tap, after the shop's show-up
		// animation finishes.
		this.vmController.OnShowUpFinishedCallback -= SelectGiftInVM;
		this.vmController.OnItemSelected(8);
	}

	public void Update()
	{
		this.RefreshText();
	}
}
