/*
 * Keeps a bar of heart widgets in step with the player's lives and opens the energy menu. Life
 * counts reach the bar three ways: an energy-change event subscribed while enabled, a poll every
 * frame in Update that also enables the indicator button only below the energy cap, and full
 * redraws without animation after extra energy changes or a purchase. A global request to show the
 * energy screen is acted on only after Initialize has run. Purchases go through a single yes/no
 * dialog, then either succeed at once in editor mode or go through the store, with the result
 * shown in a message prompt.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using Fabric;
using App;
using App.Purchases;
using App.UI;
using UnityEngine.UI;

namespace Game.UI
{
	public class EnergyIndicatorLogic : MonoBehaviour
	{
		public Button energyIndicatorButton;
		public Button extraEnergyButton;
		public UnityEngine.Object energyMenuLandscapePrefab;
		Vector3 energyIndicatorTargetPosition;
		/// <summary>
		/// Stepped once per frame by HandleAnimations while it is non-null.
		/// </summary>
		IEnumerator energyIndicatorAnim;
		/// <summary>
		/// True from PopupEnergyScreen until the menu's finish callback runs; the request-flag path
		/// checks it so it doesn't open a second menu.
		/// </summary>
		private bool energyScreenDisplayed;

		private UnityEngine.Events.UnityAction onEnergyScreenAppearCallback;
		private UnityEngine.Events.UnityAction onEnergyScreenDisappearCallback;
		private bool initialized;
		/// <summary>
		/// Lives seen on the previous frame, so the poll only pushes Fill to the bar when the count
		/// moved.
		/// </summary>
		private int lastEnergyAmount;
		public HeartWidgetsBar heartWidgetBar;
		public GameObject yesNoCanvasPrefab;
		public GameObject okMessagePrefab;
		/// <summary>
		/// The one open yes/no dialog; while it is non-null no other dialog is spawned.
		/// </summary>
		private CanvasLogic energyPurchaseDialog;

		/// <summary>
		/// Stores the callbacks run when the energy menu opens and closes. Until this runs,
		/// StaticGameData.shouldShowEnergyScreen stays set and is not acted on.
		/// </summary>
		public void Initialize(
			UnityEngine.Events.UnityAction onEnergyScreenAppearCallback,
			UnityEngine.Events.UnityAction onEnergyScreenDisappearCallback)
		{
			this.onEnergyScreenAppearCallback = onEnergyScreenAppearCallback;
			this.onEnergyScreenDisappearCallback = onEnergyScreenDisappearCallback;
			this.initialized = true;
		}
		
		void Awake()
		{
			energyIndicatorButton.onClick.AddListener(OnClickEnergyIndicator);
			extraEnergyButton.onClick.AddListener(OnClickAddEnergySlot);
			energyIndicatorTargetPosition = transform.localPosition;
		}

		void Start()
		{
			StaticGameData.CurrentProgressData.OnExtraEnergyChanged = OnExtraEnergyChanged;

			int numberOfHearts = StaticGameData.EnergyTimeKeeper.CurrentLives;
			lastEnergyAmount = numberOfHearts;

			// The bar is laid out here without animation; OnEnergyChange then sets Fill to the
			// same count, which the bar's setter ignores when lives haven't changed in between.
			heartWidgetBar.Initialize(numberOfHearts);
			OnEnergyChange();
		}

		private void OnEnable()
		{
			// Paired with the removal in OnDisable, so a disabled indicator gets no energy events.
			StaticGameData.EnergyTimeKeeper.OnEnergyChange += OnEnergyChange;
			InitLevelSelectCallbacks();
		}

		private void OnDisable()
		{
			StaticGameData.EnergyTimeKeeper.OnEnergyChange -= OnEnergyChange;

			if (LevelSelect.LevelSelectLogic.Get() != null) {
				// Cleared so level select stops calling into this indicator while it is disabled.
				LevelSelect.LevelSelectLogic.Get().OnHeartIncreaseInit = null;
				LevelSelect.LevelSelectLogic.Get().OnHeartIncreaseAnimation = null;
			}
		}

		private void OnDestroy()
		{
			StaticGameData.CurrentProgressData.OnExtraEnergyChanged -= OnExtraEnergyChanged;
		}

		private void InitLevelSelectCallbacks()
		{
			int currLives = StaticGameData.EnergyTimeKeeper.CurrentLives;

			if (LevelSelect.LevelSelectLogic.Get() != null)
			{
				// Both delegates use currLives as read when they were installed. Init draws the
				// bar with val fewer lives, floored at 0, and Animation sets Fill back to
				// currLives so the bar animates the gain: with 6 lives and val 2 the bar shows 4,
				// then steps up to 6.
				LevelSelect.LevelSelectLogic.Get().OnHeartIncreaseInit = delegate(int val)
				{
					heartWidgetBar.Initialize(Mathf.Max(0, currLives - val));
				};

				LevelSelect.LevelSelectLogic.Get().OnHeartIncreaseAnimation = delegate(int val)
				{
					heartWidgetBar.Fill = currLives;
				};
			}
		}

		void Update()
		{
			HandleAnimations();
			CheckEnergyRechargePopUpFlag();
			CheckAndHandleEnergyChange();
		}

		void HandleAnimations()
		{
			if (energyIndicatorAnim != null) {
				energyIndicatorAnim.MoveNext();
			}
		}

		void CheckEnergyRechargePopUpFlag()
		{
			// The flag is cleared even when a menu is already showing, so that request is dropped
			// rather than queued.
			if (StaticGameData.shouldShowEnergyScreen && this.initialized) {
				StaticGameData.shouldShowEnergyScreen = false;

				if (!energyScreenDisplayed)
				{
					PopupEnergyScreen();
				}
			}
		}

		void CheckAndHandleEnergyChange()
		{
			int numberOfEnergy = StaticGameData.EnergyTimeKeeper.CurrentLives;
			int maxEnergy = StaticGameData.GetPlayerEnergyCap();

			if (numberOfEnergy != lastEnergyAmount) {
				heartWidgetBar.Fill = StaticGameData.EnergyTimeKeeper.CurrentLives;
			}

			// Disabled only when lives equal the cap exactly; any other count enables the button.
			if (numberOfEnergy == maxEnergy) {
				energyIndicatorButton.enabled = false;
			} else {
				energyIndicatorButton.enabled = true;
			}

			lastEnergyAmount = numberOfEnergy;
		}

		void OnEnergyChange()
		{
			heartWidgetBar.Fill = StaticGameData.EnergyTimeKeeper.CurrentLives;
		}

		void OnClickEnergyIndicator()
		{
			PopupEnergyScreen();
		}

		void OnClickAddEnergySlot()
		{
		}

		public void PopupEnergyScreen()
		{
			if (onEnergyScreenAppearCallback != null)
			{
				onEnergyScreenAppearCallback();
			}

			// Set before spawning so a request arriving in the same frame sees the menu as open.
			this.energyScreenDisplayed = true;

			UIManager canvasManager = UIManager.Instance;
			CanvasLogic menu = canvasManager.SpawnCanvasLogic(this.energyMenuLandscapePrefab, null);
			
			// The finish callback destroys this menu, clears energyScreenDisplayed and runs the
			// disappear callback. Each opening gets a new PurchaseController.
			menu.SetModelAndInitialize(new EnergyMenuCanvasLogic.EnergyMenuModel()
			                           {
				onFinishCallback = delegate() {
					
					canvasManager.DestroyCanvas(menu);
					this.energyScreenDisplayed = false;
					if (onEnergyScreenDisappearCallback != null)
					{
						onEnergyScreenDisappearCallback();
					}
					}, 
					shopController = new PurchaseController()});
		}

		public void ShowEnergyIndicator()
		{
			Vector3 offset = Vector3.zero;
			// Raises the indicator by five times its own height: with a height of 80 the local
			// position moves up by 400. Each call adds the offset again. The cast requires this
			// object to have a RectTransform.
			offset.y = ((RectTransform)this.transform).sizeDelta.y * 5f;
			this.transform.localPosition += offset;
		}
		
		private UnityEngine.Events.UnityAction GetConfirmBuyAction(IAPItem item)
		{
			return delegate {
				OnConfirmPurchaseItem(item);
			};
		}

		private UnityEngine.Events.UnityAction GetCancelBuyAction(IAPItem item)
		{
			return delegate {
				OnCancelPurchaseItem(item);
			};
		}

		private void PopUpFakePurchaseDialog(string message, UnityAction onClickYes, UnityAction onClickNo)
		{
			// While a dialog is open, later calls are ignored and their message and callbacks are
			// dropped.
			if (this.energyPurchaseDialog == null)
			{
				UIManager canvasManager = UIManager.Instance;
				this.energyPurchaseDialog = canvasManager.SpawnCanvasLogic(this.yesNoCanvasPrefab,
					new YesNoPromptCanvasLogic.YesNoPromptModel()
					{
						message = message,
						onClickYesCallback = onClickYes, 
						onClickNoCallback = onClickNo,
					widgetToActivate = MsgPromptWidgetType.CoinWidget});
			}
		}
		
		private void DestroyFakePurchaseDialog()
		{
			if (this.energyPurchaseDialog != null)
			{
				UIManager canvasManager = UIManager.Instance;
				canvasManager.DestroyCanvas(this.energyPurchaseDialog);
				this.energyPurchaseDialog = null;
			}
		}

		private void OnConfirmPurchaseItem(IAPItem item)
		{
			// The dialog closes before the purchase starts, so cancel and confirm both leave no
			// dialog behind.
			DestroyFakePurchaseDialog();

			// In Editor mode the success path runs directly without contacting the store.
			if (IAPManager.purchasingMode == IAPPurchasingMode.Editor)
			{
				OnRealPurchaseSucceeded(item.productID);
			}
			else
			{
				// The store reports back by product ID through one of the two callbacks.
				StoreController.Get().AttemptProductPurchase(item.productID, 
				                                             this.OnRealPurchaseSucceeded, 
				                                             this.OnRealPurchaseFailed);
			}
		}

		private void OnRealPurchaseSucceeded(string productID)
		{
			// Fulfils first, then shows the success prompt and redraws the bar from current lives
			// without animation.
			StoreController.Get().FullfillProduct(productID);

			OKMessageCanvasLogic.ShowMessage(this.okMessagePrefab, "ShopPurchaseSuccessTitle", "ShopPurchaseSuccessMsg", "ShopOk",
			                                 null, "event:/UI/Prompt_Appear", null);
			
			heartWidgetBar.Initialize(StaticGameData.EnergyTimeKeeper.CurrentLives);
		}

		private void OnRealPurchaseFailed(string productID)
		{
			OKMessageCanvasLogic.ShowMessage(this.okMessagePrefab, "ShopPurchaseFailedTitle", "ShopPurchaseFailedMsg", "ShopOk", 
			                                 null, "event:/UI/Prompt_Error", null);
		}

		private void OnCancelPurchaseItem(IAPItem item)
		{
			DestroyFakePurchaseDialog();
		}

		private void OnExtraEnergyChanged()
		{
			heartWidgetBar.Initialize(StaticGameData.EnergyTimeKeeper.CurrentLives);
		}
  }
}
