/*
 * A press-and-drag button in the house decorator panel. Pointer down swaps in an active material
 * and sets bPointerDown. A drag cancels the press and forwards begin, drag and end events to
 * DecoratorLogic through listeners added in Start. Pointer up acts only if the press is still
 * live: it may confirm a purchase, rearranges the panels, resets the look and calls
 * ApplyButtonBehaviour. That method clears the new-item ribbon, then either paints through a child
 * ColorButtonBehavior or sets the house part chosen by the b flags. It records owned choices in
 * the house data and saves when the save timer allows. Start must run before pointer events,
 * because it caches decorator and Xform.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

using Util.Tweens;


public class UIButton : Selectable, IEventSystemHandler, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerUpHandler
{

	/// <summary>
	/// Copied from DecoratorLogic in Start. When true, a color button calls ReverseAssignHouseColor
	/// instead of assigning colors to the house.
	/// </summary>
	private bool saveColors;

	public class DragEvent : UnityEngine.Events.UnityEvent {}
	public class BeginDragEvent : UnityEngine.Events.UnityEvent {}
	public class EndDragEvent : UnityEngine.Events.UnityEvent {}
	public class PointerUpEvent : UnityEngine.Events.UnityEvent {}

	private DragEvent		onDragEvent = new DragEvent ();
	private BeginDragEvent	onBeginDragEvent = new BeginDragEvent ();
	private EndDragEvent	onEndDragEvent = new EndDragEvent ();
	private PointerUpEvent	onPointerUpEvent = new PointerUpEvent ();

	private DecoratorLogic decorator;

    /// <summary>
    /// Passed to RearrangeDecoratorPanels on every accepted pointer up.
    /// </summary>
    public static float ScaleFactor = 1.4f;

    /// <summary>
    /// Part index handed to the DecoratorLogic setter and stored in the house data.
    /// </summary>
    public int buttonIndex;
	/// <summary>
	/// Only the first true flag, in the order door, ornament, windows, walls, roof, flag, is
	/// applied by ApplyButtonBehaviour.
	/// </summary>
	public bool bDoor;
	public bool bOrnament;
	public bool bWindows;
	public bool bWalls;
	public bool bRoof;
	public bool bFlag;
	public bool bLocked;
	public bool bPurchaseable;
	public bool bMystery;
	public int itemCatalogNumber; //Only valid for bOrnament true
	public  bool bIsOptionsButton = false;

	/// <summary>
	/// Set by OnPointerDown and cleared by CancelButton. OnPointerUp does nothing unless it is set,
	/// so a drag that cancelled the press also suppresses the tap.
	/// </summary>
	public				bool 				bPointerDown = false;
	public				PointerEventData 	pointerData;
	private				Transform 			Xform;
	public 				Util.Juggler 		tweenJuggler;
	/// <summary>
	/// Rest position. A press offsets it by 0.16 along local z, and CancelButton tweens back to it.
	/// </summary>
	public				Vector3 			localStartPosition;

	public				GameObject 			previewText; //This may be able to go, its no longer used because we didn't go with text refresh.

	public				GameObject 			newItemRibbon;

	/// <summary>
	/// Filled only by SetInactiveMaterial, from the Renderer's material; CancelButton restores it
	/// on non-options buttons.
	/// </summary>
	private Material inactiveMaterial;

	private bool bClicked = false;

	public DragEvent				onDrag				{ get { return onDragEvent;}		set { onDragEvent=value; } }
	public void				OnDrag				( PointerEventData data)					{ onDragEvent.Invoke(); }

	public BeginDragEvent			onBeginDrag			{ get { return onBeginDragEvent;}	set { onBeginDragEvent=value; } }
	/// <summary>
	/// Cancelling before the event clears bPointerDown, so the pointer up that ends this drag is
	/// ignored.
	/// </summary>
	public void				OnBeginDrag			( PointerEventData data)					{ pointerData = data; CancelButton();onBeginDragEvent.Invoke();  }

	public EndDragEvent				onEndDrag			{ get { return onEndDragEvent;}		set { onEndDragEvent=value; } }
	public void 			OnEndDrag			( PointerEventData data)					{ onEndDragEvent.Invoke(); }

	public PointerUpEvent			onPointerUp			{ get { return onPointerUpEvent;}	set { onPointerUpEvent=value; } }
	public void				OnPointerUp			( PointerEventData data)					
	
	{ 
	
		if (bPointerDown == true)
		{
			if(!bIsOptionsButton )
			{
				if(!bMystery)
				{
	
					// A purchase is confirmed only when the price label is already focused, which
					// FocusPriceLabel allows only for purchasable buttons.
					if (IsPriceLabelFocused())
						decorator.OnItemPurchaseButtonConfirmTap(this);

					decorator.RearrangeDecoratorPanels(transform.parent,transform, ScaleFactor); 
				}
			}

			// bPointerDown is cleared before listeners run and before the behaviour is applied.
			CancelButton();
			onPointerUpEvent.Invoke();
			ApplyButtonBehaviour();
		}
	}

	public void ApplyButtonBehaviour()
	{
		RemoveNewRibbon();

		// Runs before the bBuilderUp check, so the house is redecorated from myHouseData even when
		// the method returns early.
		if (!DecoratorLogic.Instance.saveColors)
			PopulateNeighborhood.Instance.DecorateHouse(PopulateNeighborhood.myHouseData.houseObject, PopulateNeighborhood.myHouseData);

		if (!DecoratorLogic.Instance.bBuilderUp)
			return;

		// A first child with ColorButtonBehavior makes this a color button; any other child makes
		// it a part button. A button with no children gets only the ribbon and redecoration steps.
		if (this.gameObject.transform.childCount > 0)
		{
			// set colors
			ColorButtonBehavior cbb = this.gameObject.transform.GetChild(0).GetComponent<ColorButtonBehavior>();
			App.FacebookUserInfo playerFbInfo = Game.Social.FriendsManager.Instance.playerFbInfo;

			if (cbb != null)
			{
				if (saveColors)
				{
					cbb.ReverseAssignHouseColor();
				}

				else if(!bMystery)
				{
					cbb.AssignRoofColor(DecoratorLogic.HouseRoof);

					if (                DecoratorLogic.HouseDoor != null)
						cbb.AssignDoorColors(DecoratorLogic.HouseDoor);
					if (      DecoratorLogic.HouseOrnament != null)
						cbb.AssignOrnamentColors(DecoratorLogic.HouseOrnament.transform);
					if (              DecoratorLogic.HouseWindows != null)
						cbb.AssignWindowColors(DecoratorLogic.HouseWindows.transform);

					// Locked or purchasable choices are shown on the house but are not written to
					// the house data or marked dirty.
					if(!bLocked && !bPurchaseable)
					{
						PopulateNeighborhood.myHouseData.color = cbb.colorIndex;
						decorator.SetDirtyFlag(true);
					}
					// Throttled save: it runs only when the timer has reached 3 and PlayFab
					// reports a login, and the timer is reset afterwards.
					if (DecoratorLogic.timeSinceLastSave >= 3f && PlayFab.PlayFabClientAPI.IsClientLoggedIn())
					{
						Backend.BackEndController.SaveHouseData();
						DecoratorLogic.timeSinceLastSave = 0;
					}

					DecoratorLogic.PlaySoundEvent("event:/UI/Build_House_Paint", 0.75f);
				}
			}

			// set houses
			else
			{
				//Set house parts
				if (bDoor)
				{
					DecoratorLogic.SetDoor(this.buttonIndex);
					DecoratorLogic.PlaySoundEvent("event:/UI/Build_House_Door", 0.75f);

					if(!bLocked && !bPurchaseable)
					{
						PopulateNeighborhood.myHouseData.door = buttonIndex;
						decorator.SetDirtyFlag(true);
					}
				}
				else if(bOrnament)
				{
					DecoratorLogic.SetOrnament(this.buttonIndex);
					DecoratorLogic.PlaySoundEvent("event:/UI/Build_House_Trim", 0.75f);

					if(!bLocked && !bPurchaseable)
					{
						PopulateNeighborhood.myHouseData.ornament = buttonIndex;
						decorator.SetDirtyFlag(true);
					}
				}
				else if (bWindows)
				{
					DecoratorLogic.SetWindows(this.buttonIndex);
					DecoratorLogic.PlaySoundEvent("event:/UI/Build_House_Windows", 0.75f);

					if(!bLocked && !bPurchaseable)
					{
						PopulateNeighborhood.myHouseData.windows = buttonIndex;
						decorator.SetDirtyFlag(true);
					}
				}
				else if (bWalls)
				{
					DecoratorLogic.SetWall(this.buttonIndex);
					DecoratorLogic.PlaySoundEvent("event:/UI/Build_House_Bricks", 0.75f);

					if(!bLocked && !bPurchaseable)
					{
						PopulateNeighborhood.myHouseData.wall = buttonIndex;
						decorator.SetDirtyFlag(true);
					}
				}
				else if (bRoof)
				{
					DecoratorLogic.SetRoof(this.buttonIndex);
					DecoratorLogic.PlaySoundEvent("event:/UI/Build_House_Bricks", 0.75f);

					if(!bLocked && !bPurchaseable)
					{
						PopulateNeighborhood.myHouseData.roof = buttonIndex;
						decorator.SetDirtyFlag(true);
					}
				}
				else if (bFlag)
				{
					DecoratorLogic.SetFlag(this.buttonIndex);
					DecoratorLogic.PlaySoundEvent("event:/UI/Build_House_Flag", 0.75f);

					if(!bLocked && !bPurchaseable)
					{
						PopulateNeighborhood.myHouseData.flag = buttonIndex;
						decorator.SetDirtyFlag(true);
					}
				}

				if (DecoratorLogic.timeSinceLastSave >= 3f && PlayFab.PlayFabClientAPI.IsClientLoggedIn())
				{
					Backend.BackEndController.SaveHouseData();
					DecoratorLogic.timeSinceLastSave = 0;
				}
			}

			// For a locked item, the PadlockLogic in the children is passed to DiscardAll and then
			// given the click.
			if (bLocked)
			{
				LevelSelect.PadlockLogic pl = GetComponentInChildren<LevelSelect.PadlockLogic>();
				LevelSelect.PadlockLogic.DiscardAll(pl);
				pl.OnClickButton();
			}

			// Points the player's social info at the current house data after any change above.
			if (playerFbInfo != null)
				playerFbInfo.HouseInfo = PopulateNeighborhood.myHouseData;
		}
	}

	public void RemoveNewRibbon()
	{
		App.PlayerProgressData progress = App.StaticGameData.CurrentProgressData;
		
		// Moves the item from new to previewed; the Contains check keeps previewedItems free of
		// duplicates.
		bool bIsInNewItems = progress.newItems.Contains(itemCatalogNumber);
		
		if(bIsInNewItems)
		{
			progress.newItems.Remove(itemCatalogNumber);
			if(!progress.previewedItems.Contains(itemCatalogNumber))
				progress.previewedItems.Add(itemCatalogNumber);
		}

		RefreshNewRibbon();
	}

	public void RefreshNewRibbon(int posInGroup = -1)
	{
		App.PlayerProgressData progress = App.StaticGameData.CurrentProgressData;

		bool bIsInNewItems = progress.newItems.Contains(itemCatalogNumber);
		bool bIsInPreviewed = progress.previewedItems.Contains(itemCatalogNumber);

		// The ribbon shows only for items that are new and not yet previewed, so it hides after
		// RemoveNewRibbon.
		if(bIsInNewItems && !bIsInPreviewed)
		{
			if(newItemRibbon != null)
			{
				newItemRibbon.SetActive(true);

				if(posInGroup > -1)
				{
					GlassBehaviour glass = newItemRibbon.GetComponent<GlassBehaviour>();
					// Offsets repeat every ten slots. For example, posInGroup 13 gives 13 % 10 =
					// 3, so yoffset = -8 - 3.3 = -11.3, while slots 0 and 10 both give -8.
					glass.yoffset = -8f - (Mathf.Floor((float)posInGroup % 10f) * 1.1f);
				}
			}
		}
		else
		{
			if(newItemRibbon != null)
				newItemRibbon.SetActive(false);
		}
	}
    void Awake ()
	{
		tweenJuggler = new Util.Juggler();
	}

	void Start()
	{
		// Cached RectTransform targeted by the press tweens.
		Xform = this.gameObject.GetComponent<RectTransform>();
		decorator = DecoratorLogic.Instance;
		saveColors = decorator.saveColors;

		// Each listener looks up DecoratorLogic.Instance when it fires. Drag events that arrive
		// before Start reach no listener.
		onDrag.AddListener(() => {
			DecoratorLogic.Instance.OnDragButton(this);
		});

		onBeginDrag.AddListener(() => {
			DecoratorLogic.Instance.OnBeginDragButton(this);
		});

		onEndDrag.AddListener(() => {
			DecoratorLogic.Instance.OnEndDragButton(this);
		});
	}

	void Update()
	{
		if (tweenJuggler != null)
			tweenJuggler.Update();
	}
	public void SetInactiveMaterial()
	{inactiveMaterial = GetComponent<Renderer>().material;}

    public void OnPointerDown(PointerEventData eventData)
    {
        // Pressed position: 0.16 along local z from rest, over 0.05, against 0.2 for the return in
        // CancelButton.
        Util.Tweens.Tweener anim = new Util.Tweens.LocalPositionTweener(Xform, localStartPosition + new Vector3(0,0,0.16f));
		anim.SetEasingCurve(Tweener.EasingCurve.IN_OUT_EXPONENTIAL);
        anim.SetDuration (0.05f);

		// Options buttons and panel buttons use separate static active materials from
		// DecoratorLogic.
		if(this.bIsOptionsButton)
		{
		   this.GetComponent<MeshRenderer>().material = DecoratorLogic.activeButtonMaterial;
		}
		else
		{
		   this.GetComponent<MeshRenderer>().material = DecoratorLogic.activePanelMaterial;
		}
		bPointerDown = true;
	}

	public void CancelButton()
	{

		if(bPointerDown)
		{
			Util.Tweens.Tweener anim = new Util.Tweens.LocalPositionTweener(Xform, localStartPosition);
			anim.SetEasingCurve(Tweener.EasingCurve.IN_OUT_EXPONENTIAL);
			anim.SetDuration (0.2f);
		}

		if(this.bIsOptionsButton)
		{
			this.GetComponent<MeshRenderer>().material = DecoratorLogic.inactiveButtonMaterial;
		}
		else
		{
			this.GetComponent<MeshRenderer>().material = inactiveMaterial;
		}

		bPointerDown = false;
	}

	public void FocusPriceLabel()
	{
		if(bPurchaseable)
		{
			// A purchasable button needs a PriceLabel on the same GameObject.
			Decorator.UI.PriceLabel priceLabel = this.gameObject.GetComponent<Decorator.UI.PriceLabel>();
			priceLabel.Focus();
		}
	}

	public void UnfocusPriceLabel()
	{
		if(bPurchaseable)
		{
			Decorator.UI.PriceLabel priceLabel = this.gameObject.GetComponent<Decorator.UI.PriceLabel>();
			priceLabel.Unfocus();
		}
	}

	public bool IsPriceLabelFocused()
	{
		if(bPurchaseable)
		{
			Decorator.UI.PriceLabel priceLabel = this.gameObject.GetComponent<Decorator.UI.PriceLabel>();
			return priceLabel.Focused;
		}

		// Non-purchasable buttons never count as focused, so their taps never confirm a purchase.
		return false;
    }

	public void SetDecoratorButtonTexture(bool isDecorator)
	{
		// Only options buttons switch icons: child 0 shows in decorator mode, child 1 otherwise,
		// and the other child is hidden.
		if (!bIsOptionsButton)
			return;

		if (isDecorator)
		{
			transform.GetChild(0).gameObject.SetActive(true);
			transform.GetChild(1).gameObject.SetActive(false);
		}
		else
		{
			transform.GetChild(1).gameObject.SetActive(true);
			transform.GetChild(0).gameObject.SetActive(false);
		}
	}
}
