/*
 * Drives the in-match booster slots: it links each anchor to its button, shows or hides the slots,
 * handles clicks and drags, and offers a purchase when the player has none of a booster. Anchor
 * and count lists come from the constructor or RefreshPanel, and GatherBoosterButtons builds a
 * button list that lines up with the anchors by index. Button drag events come back through the
 * private handlers. In tutorial mode, highlightedSlot marks the slot the player must use. A
 * successful use in tutorial mode hides that slot's button and clears the mark, and any successful
 * use raises OnBoosterUsed.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Game.Boosters;
using App.UI;
using App.Purchases;
using Util.Tweens;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.UI
{
	public class BoosterPanelController
	{
		private const string boosterHighlighterPrefabPath = "Prefabs/HUD/BoosterHighlighter";

		private List<Transform> boosterAnchors;
		private List<TMP_Text> boosterCounts;
		private List<GameObject> boosterButtonObjs;

		private HudLogic.HudModel hudModel;
		private SpriteRenderer boosterHighlighterSprite;
		private float initialBoosterObjScale;
		private Tweener highlightGlowTween;
		private Tweener highlightScaleTween;

		public UnityAction OnBoosterUsed;

		/// <summary>
		/// -1 means no slot is highlighted.
		/// </summary>
		private int highlightedSlot = -1;
		private bool tutorialMode;

		public BoosterPanelController(HudLogic.HudModel hudModel, Transform[] boosterAnchors, TMP_Text[] boosterCounts)
		{
			this.hudModel = hudModel;

			this.InitHighlighter();

			this.boosterAnchors = new List<Transform>(boosterAnchors);
			this.boosterCounts = new List<TMP_Text>(boosterCounts);

			this.boosterButtonObjs = new List<GameObject>();
		}

		void InitHighlighter()
		{
			// Loads the highlighter prefab, instantiates it and keeps it hidden. If either step
			// fails, an error is logged and boosterHighlighterSprite stays null.
			var boosterHighlighterPrefab = ResourcesUtility.Load(BoosterPanelController.boosterHighlighterPrefabPath, false);
			if (boosterHighlighterPrefab != null)
			{
				GameObject boosterHighlighterObject = (GameObject)GameObject.Instantiate(boosterHighlighterPrefab);
				if (boosterHighlighterObject != null)
				{
					this.boosterHighlighterSprite = boosterHighlighterObject.GetComponent<SpriteRenderer>();
					this.boosterHighlighterSprite.gameObject.name = "BoosterHighlighter";
					this.boosterHighlighterSprite.gameObject.SetActive(false);
				}
				else
				{
					Debug.LogError("Could not instantiate Booster Highlighter object.");
				}
			}
			else
			{
				Debug.LogError("Could not find Booster Highlighter object prefab.");
			}
		}

		public void ShowBoosterSlot(bool show, int slot)
		{
			// Indexes anchors and buttons directly, so slot must be within both lists.
			this.boosterAnchors[slot].gameObject.SetActive(show);
			this.boosterButtonObjs[slot].gameObject.SetActive(show);
		}

		public void ShowBoosters(bool show)
		{
			GatherBoosterButtons();

			var boosterController = this.hudModel.matchLogic.boosterController;
			if (boosterController != null)
			{
				int idx = -1;
				// idx advances only for slots whose type is not None, so the visible slots are
				// packed into the first anchors. For example, slot types [Joker, None, Super] use
				// anchors 0 and 1.
				foreach (var type in boosterController.slotTypes)
				{
					if (type != Booster.BoosterType.None)
					{
						idx++;
						this.boosterAnchors[idx].gameObject.SetActive(show);
						this.boosterCounts[idx].gameObject.SetActive(show);
						if (this.boosterButtonObjs[idx] != null)
						{
							this.boosterButtonObjs[idx].gameObject.SetActive(show);
						}
					}
				}
			}
		}

		public void RefreshPanel(Transform[] boosterAnchors, TMP_Text[] boosterCounts)
		{
			this.boosterAnchors = new List<Transform>(boosterAnchors);
			this.boosterCounts = new List<TMP_Text>(boosterCounts);

			this.SetHighlighterRotation();
			this.GatherBoosterButtons();
		}

		public void GatherBoosterButtons()
		{
			// Drag callbacks are removed from the old buttons before the list is cleared, so stale
			// buttons no longer call into this controller.
			foreach (var boosterButtonObj in boosterButtonObjs)
			{
				if (boosterButtonObj != null)
				{
					var btnLogic = boosterButtonObj.GetComponent<BoosterButtonLogic>();

					btnLogic.OnDragStarted = null;
					btnLogic.OnDragCancelled = null;
					btnLogic.OnDragDropSucceeded = null;
				}
			}
			boosterButtonObjs.Clear();

			foreach (var boosterAnchor in boosterAnchors)
			{
				var boosterButton = boosterAnchor.GetComponentInChildren<BoosterButtonLogic>(true);
				if (boosterButton != null)
				{
					this.AddBoosterButton(boosterButton.gameObject);
				}
				else
				{
					// A null entry keeps the button list aligned with the anchors by index when an
					// anchor has no button.
					this.AddBoosterButton(null);
				}
			}
		}

		public void SetTutorialMode(bool tutorialMode)
		{
			this.tutorialMode = tutorialMode;
		}

		public void SetHighlighterRotation()
		{
			// The highlighter is only oriented in tutorial mode, and only when the match has a HUD
			// canvas.
			if (!tutorialMode)
			{
				return;
			}

			if (this.hudModel.matchLogic.HudCanvasLogic != null)
			{
				if (highlightedSlot != -1)
				{
					this.boosterHighlighterSprite.transform.forward = this.boosterAnchors[highlightedSlot].forward;
				}
				// Landscape turns the highlighter -90 degrees about z, and portrait resets it to
				// no rotation.
				if (this.hudModel.matchLogic.HudCanvasLogic.isLandscape)
				{
					this.boosterHighlighterSprite.transform.localRotation = Quaternion.AngleAxis(-90f, new Vector3(0, 0, 1));
				}
				else
				{
					this.boosterHighlighterSprite.transform.localRotation = Quaternion.AngleAxis(0f, new Vector3(0, 0, 1));
				}
			}
		}

		public void EnableButtons(bool enable)
		{
			var boosterController = this.hudModel.matchLogic.boosterController;
			if (boosterController != null)
			{
				int idx = -1;
				// Unlike ShowBoosters, idx advances for every slot type, including None. Buttons
				// past the end of the list, or null, are skipped.
				foreach (var type in boosterController.slotTypes)
				{
					idx++;
					if (this.boosterButtonObjs != null && this.boosterButtonObjs.Count > idx && this.boosterButtonObjs[idx] != null)
					{
						this.boosterButtonObjs[idx].GetComponent<BoosterButtonLogic>().enabled = enable;
					}
				}
			}
		}

		public void HighlightSlot(int slot)
		{
			highlightedSlot = slot;
		}

		public void Refresh()
		{
			if (highlightedSlot == -1)
			{
				ShowBoosters(false);
			}
			else
			{
				ShowBoosterSlot(true, highlightedSlot);
				HighlightSlot(highlightedSlot);
			}
		}

		public void AddBoosterButton(GameObject buttonObj)
		{
			boosterButtonObjs.Add(buttonObj);

			if (buttonObj != null)
			{
				var boosterButtonLogic = buttonObj.GetComponent<BoosterButtonLogic>();

				boosterButtonLogic.OnDragStarted = this.OnBoosterButtonDragStarted;
				boosterButtonLogic.OnDragCancelled = this.OnBoosterButtonDragCancelled;
				boosterButtonLogic.OnDragDropSucceeded = this.OnBoosterButtonDragDropSucceeded;

				// The field is overwritten by each button, so it ends up holding the x scale of
				// the last non-null button added.
				initialBoosterObjScale = boosterButtonLogic.initialButtonscale.x;
			}
		}

		public void Update()
		{
			// Each tween that finishes is reset and started again, so it loops for as long as the
			// field stays set.
			if (this.highlightGlowTween != null)
			{
				this.highlightGlowTween.Update();
				if (this.highlightGlowTween.IsDone)
				{
					this.highlightGlowTween.Reset();
					this.highlightGlowTween.Start();
				}
			}
			if (this.highlightScaleTween != null)
			{
				this.highlightScaleTween.Update();
				if (this.highlightScaleTween.IsDone)
				{
					this.highlightScaleTween.Reset();
					this.highlightScaleTween.Start();
				}
			}

			if (Input.GetKeyUp(KeyCode.A))
			{
				this.HighlightSlot(0);
			}

		}

		public void OnBoosterButtonClicked(int slot, HudLogic hudLogic)
		{
			var playerProgressData = App.StaticGameData.CurrentProgressData;
			Booster.BoosterType boosterType = Game.Boosters.BoosterController.GetBoosterTypeForSlot(slot);
			// Tutorial mode treats the stock as 1 and never reaches the purchase branch. Otherwise
			// a stock of 0 opens the purchase prompt.
			int boosterQuantity = tutorialMode ? 1 : playerProgressData.GetBoosterAmount(boosterType);

			if (boosterQuantity > 0 || tutorialMode)
			{
				var buttonLogic = this.boosterButtonObjs[slot].GetComponent<BoosterButtonLogic>();
				buttonLogic.SelectBooster();
				buttonLogic.OnInstantActivationClick();
				if (tutorialMode)
				{
					// The highlight is moved to the clicked slot so the success handler hides and
					// resets this button.
					highlightedSlot = slot;
				}
				OnBoosterButtonDragDropSucceeded();
				buttonLogic.DeselectBooster();
			}
			else
			{
				TriggerBoosterPurchase(boosterType, hudLogic);
			}
		}

		private void TriggerBoosterPurchase(Booster.BoosterType boosterType, HudLogic hudLogic)
		{
			// Only these three booster types have product IDs. Any other type makes the lookup
			// below throw.
			Dictionary<Booster.BoosterType, string> boosterProductMap = new Dictionary<Booster.BoosterType, string>();
			boosterProductMap.Add(Booster.BoosterType.TrainChanger, "InGame_Swapper");
			boosterProductMap.Add(Booster.BoosterType.Joker, "InGame_Joker");
			boosterProductMap.Add(Booster.BoosterType.Super, "InGame_Super");

			string productID = boosterProductMap[boosterType];
			ADProduct boosterProduct = hudLogic.shopCtrl.GetProductFromID(productID);

			UIManager uiManager = UIManager.Instance;
			CanvasLogic yesNoCanvasLogic = uiManager.SpawnCanvasLogic(hudLogic.yesNoPromptPrefab, null);

			// HUD input stays blocked while the prompt is open. Both answers restore it before the
			// prompt is destroyed, and only Yes starts the purchase.
			hudLogic.GetComponent<CanvasGroup>().interactable = false;
			hudLogic.GetComponent<GraphicRaycaster>().enabled = false;

			yesNoCanvasLogic.SetModelAndInitialize(new YesNoPromptCanvasLogic.YesNoPromptModel()
			{
				message = StringUtility.Translate("BoosterSelectBuyBooster", boosterProduct.title, boosterProduct.price),
				onClickYesCallback = () =>
				{
					hudLogic.GetComponent<CanvasGroup>().interactable = true;
					hudLogic.GetComponent<GraphicRaycaster>().enabled = true;

					uiManager.DestroyCanvas(yesNoCanvasLogic);
					hudLogic.OnAttemptBoosterPurchase(productID);
				},
				onClickNoCallback = () =>
				{
					hudLogic.GetComponent<CanvasGroup>().interactable = true;
					hudLogic.GetComponent<GraphicRaycaster>().enabled = true;

					uiManager.DestroyCanvas(yesNoCanvasLogic);
				},
				widgetToActivate = MsgPromptWidgetType.CoinWidget
			});
		}

		private void OnBoosterButtonDragStarted()
		{
			// Starting a drag in tutorial mode stops and drops both highlight tweens and hides the
			// highlighter sprite.
			if (tutorialMode)
			{
				if (this.highlightGlowTween != null)
				{
					this.highlightGlowTween.Reset();
					this.highlightGlowTween = null;
				}
				if (this.highlightScaleTween != null)
				{
					this.highlightScaleTween.Reset();
					this.highlightScaleTween = null;
				}
				this.boosterHighlighterSprite.gameObject.SetActive(false);
			}
		}

		private void OnBoosterButtonDragCancelled()
		{
			if (tutorialMode && highlightedSlot != -1)
			{
				HighlightSlot(highlightedSlot);
			}
		}

		private void OnBoosterButtonDragDropSucceeded()
		{
			// In tutorial mode, highlightedSlot must be a valid slot here, because it indexes the
			// button list directly.
			if (tutorialMode)
			{
				this.boosterButtonObjs[highlightedSlot].GetComponent<BoosterButtonLogic>().Reset();
				this.boosterButtonObjs[highlightedSlot].SetActive(false);
				highlightedSlot = -1;
			}

			if (OnBoosterUsed != null)
			{
				OnBoosterUsed();
			}
		}

		public Transform GetBoosterHighlightObject(int slot)
		{
			// Returns null for a slot beyond the button list or a slot with no button. The anchor
			// getters below do not check bounds.
			if (boosterButtonObjs.Count > slot && boosterButtonObjs[slot] != null)
			{
				return boosterButtonObjs[slot].transform;
			}

			return null;
		}

		public Vector3 GetBoosterSlotAnchorPos(int slot)
		{
			return boosterAnchors[slot].transform.position;
		}

		public Transform GetBoosterSlotAnchor(int slot)
		{
			return boosterAnchors[slot].transform;
		}
	}
}
