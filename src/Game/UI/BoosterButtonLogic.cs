/*
 * Drives a draggable booster icon in the match HUD. A drag begins by selecting this button's
 * booster type and queuing a pickup tween. Each drag step moves the icon under the pointer, kept
 * on one side of its start position, and highlights a train piece the booster can land on. A drop
 * tries the booster at the pointer and animates the icon home. The animations are iterators
 * stepped by hand once per Update, not Unity coroutines, and the pickup and return iterators each
 * clear the other's field on their first step. The component starts disabled and Initialize must
 * run before any handler.
 */
using UnityEngine;
using System.Collections;
using Util.Tweens;
using Game.Boosters;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using App.UI;

namespace Game.UI
{
	/// <summary>
	/// The handlers below take BaseEventData, the signature EventTrigger entries call.
	/// </summary>
	[RequireComponent(typeof(EventTrigger))]
	public class BoosterButtonLogic : MonoBehaviour
	{
		private MatchLogic matchLogic;
		private HudLogic hudLogic;
		private Booster.BoosterType type;
		
		private int slot;

		/// <summary>
		/// These are captured once in Initialize, after any landscape rotation of the button. Reset
		/// and AnimateReturn restore the image to them, and the world position is the limit the
		/// drag clamp uses.
		/// </summary>
		private Vector3 initialButtonPosition;
		private Vector3 initialButtonPositionWorld;
		private Quaternion initialButtonRotation;
		/// <summary>
		/// Initialize does not set this field. Only its x component is read, as a uniform scale for
		/// all three axes.
		/// </summary>
		public Vector3 initialButtonscale;
		
		/// <summary>
		/// These are iterators stepped by Update, and null means nothing is running.
		/// </summary>
		private IEnumerator activateAnim;
		private IEnumerator wobbleAnim;
		private IEnumerator pickupAnim;
		private IEnumerator returnAnim;

		public RectTransform imageTransform;
		
		/// <summary>
		/// Holds the train that currently shows a drop highlight, so the highlight can be hidden
		/// when the pointer leaves it or the drag ends. The drop also reads it to decide whether
		/// the booster is tried at all.
		/// </summary>
		private Train lastFocusedTrain;
		
		public UnityAction OnDragStarted;
		public UnityAction OnDragCancelled;
		public UnityAction OnDragDropSucceeded;
		
		/// <summary>
		/// Holds the last seen screen size and orientation. Initialize seeds them and
		/// CheckForScreenResize refreshes all three when any one changes.
		/// </summary>
		private int lastScreenWidth;
		private int lastScreenHeight;
		private DeviceOrientation lastOrientation;
		
		void Awake()
		{
			// While disabled, Update does not step the animations and every drag handler returns
			// early. Nothing in this class enables it again.
			enabled = false;
		}
		
		public void Initialize(MatchLogic matchLogic, HudLogic hudLogic, int slot, Booster.BoosterType type)
		{
			this.matchLogic = matchLogic;
			this.hudLogic = hudLogic;
			
			this.type = type;
			this.slot = slot;
			
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
			lastOrientation = UIManager.Instance.CurrentOrientation;
			
			// In landscape the whole button is turned -90 degrees about Z before the image is
			// read, so the captured world position and rotation reflect the rotated layout.
			if (hudLogic.isLandscape)
			{
				transform.localRotation = Quaternion.AngleAxis(-90f, Vector3.forward);
			}

			// This needs a child named Image with a RectTransform. Without one the result is null
			// and the next line throws.
			imageTransform = transform.Find("Image") as RectTransform;
			initialButtonPosition = imageTransform.localPosition;
			initialButtonPositionWorld = imageTransform.position;
			initialButtonRotation = imageTransform.localRotation;
		}
		
		/// <summary>
		/// Snaps the icon to its captured rest pose without animating and drops any pickup or
		/// return in progress. The pivot goes back to the centre because the pickup moves it.
		/// </summary>
		public void Reset()
		{
			pickupAnim = null;
			returnAnim = null;
			
			// The initial position and rotation fields are captured from the image in Initialize.
			imageTransform.localPosition = initialButtonPosition;
			imageTransform.localRotation = initialButtonRotation;
			imageTransform.localScale = new Vector3(initialButtonscale.x, initialButtonscale.x, initialButtonscale.x);
			imageTransform.pivot = new Vector2(0.5f, 0.5f);
		}
		
		/// <summary>
		/// Steps each active animation by one frame. A finished iterator stays in its field and
		/// MoveNext on it returns false, so pickupAnim stays non-null after the pickup ends, which
		/// the drag and pointer-up handlers depend on.
		/// </summary>
		void Update()
		{
			if (activateAnim != null)
				activateAnim.MoveNext();
			
			if (wobbleAnim != null)
				wobbleAnim.MoveNext();
			
			if (pickupAnim != null)
				pickupAnim.MoveNext();
			
			if (returnAnim != null)
				returnAnim.MoveNext();

			CheckForScreenResize();
		}
		
		public void OnBeginDragBoosterButton (BaseEventData eventData)
		{
			if (!enabled)
			{
				return;
			}
			
			// A drag is refused while the touch or booster controller is busy. This leaves
			// pickupAnim null, so the drag steps and pointer-up that follow are ignored too.
			if (matchLogic.touchController.isBusy || matchLogic.boosterController.isBusy)
				return;

			// A pickup is created only if none exists, so a repeated begin-drag does not restart
			// the tween. SelectBooster still runs each time.
			if (pickupAnim == null)
			{
				pickupAnim = AnimatePickup();
			}
			
			SelectBooster();
		}
		
		public void OnDragBoosterButton (BaseEventData eventData)
		{
			if (!enabled)
			{
				return;
			}
			
			if (pickupAnim == null)
				return;

			// OnDragStarted fires on every drag step, not once per drag.
			if (OnDragStarted != null)
				OnDragStarted.Invoke();

			var ped = eventData as PointerEventData;
			if (ped != null)
			{
				Vector3 worldMousePos;
				// If the pointer cannot be projected onto the image's plane, the icon is aimed at
				// the world origin, still subject to the clamp.
				Vector3 mouse = Vector3.zero;
				if (RectTransformUtility.ScreenPointToWorldPointInRectangle(imageTransform, ped.position, ped.pressEventCamera, out worldMousePos))
				{
					mouse = worldMousePos;
				}
				
				imageTransform.position = GetBoosterPosForDragPos(mouse);
				
				int[] pos = matchLogic.sectionController.currentSection.GetTilePositionAtScreenPos(ped.position);
				
				Lane lane;
				var boosterCtrl = matchLogic.boosterController;
				var currentSection = matchLogic.sectionController.currentSection;
				Train train = currentSection.laneController.FindTrainAt(pos[0], pos[1], out lane);
				
				TileGrid tileGrid;
				int idx;
				
				// A train is highlighted only when three things hold: its lane has no booster
				// applied yet, the current booster accepts that train, and the tile check passes.
				// Otherwise any earlier highlight is cleared.
				if (train != null && lane != null && lane.appliedBoosters.Count == 0 &&
				    boosterCtrl.CurrentBooster.CanDropOnTrain(train) &&
				    boosterCtrl.CurrentBooster.CheckForTileTouch(pos, currentSection, out tileGrid, out idx, true))
				{
					train.HighlightTrainPieceAt(pos[0], pos[1]);
					lastFocusedTrain = train;
				}
				else if (lastFocusedTrain != null)
				{
					lastFocusedTrain.HideTrainPieceHighlights();
					lastFocusedTrain = null;
				}
			}
		}
		
		/// <summary>
		/// Stops the dragged icon from passing its start position on one axis. On desktop, portrait
		/// keeps y at or above the start y, and every other orientation keeps x at or above the
		/// start x. On devices each orientation has its own axis and direction. For example, in
		/// PortraitUpsideDown with a start y of 2, a pointer at y 5 gives 2 and one at y -1 stays
		/// -1.
		/// </summary>
		private Vector3 GetBoosterPosForDragPos(Vector3 pointerPos)
		{
			var ui = UIManager.Instance;
			
			if (ui.DesktopPlatform)
			{
				switch (ui.CurrentOrientation)
				{
					case (DeviceOrientation.Portrait):
					case (DeviceOrientation.PortraitUpsideDown):
						pointerPos = new Vector3(pointerPos.x, Mathf.Max(pointerPos.y, initialButtonPositionWorld.y), pointerPos.z);

						break;
					default:
						pointerPos = new Vector3(Mathf.Max(pointerPos.x, initialButtonPositionWorld.x), pointerPos.y, pointerPos.z);
						break;
				}
			}
			else
			{
				switch (ui.CurrentOrientation)
				{
				case (DeviceOrientation.Portrait):
					{
						pointerPos = new Vector3(pointerPos.x, Mathf.Max(pointerPos.y, initialButtonPositionWorld.y), pointerPos.z);
						break;
					}
				case (DeviceOrientation.PortraitUpsideDown):
					{
						pointerPos = new Vector3(pointerPos.x, Mathf.Min(pointerPos.y, initialButtonPositionWorld.y), pointerPos.z);
						break;
					}
				case (DeviceOrientation.LandscapeLeft):
					{
						pointerPos = new Vector3(pointerPos.x, Mathf.Min(pointerPos.y, initialButtonPositionWorld.y), pointerPos.z);
						break;
					}
				case (DeviceOrientation.LandscapeRight):
					{
						pointerPos = new Vector3(pointerPos.x, Mathf.Max(pointerPos.y, initialButtonPositionWorld.y), pointerPos.z);
						break;
					}
				default:
					pointerPos = new Vector3(Mathf.Max(pointerPos.x, initialButtonPositionWorld.x), pointerPos.y, pointerPos.z);
					break;
				}

			}
			return pointerPos;
		}
		
		/// <summary>
		/// The return animation is created only the first time, and its presence blocks re-entry
		/// until the next pickup clears it. The booster is tried only if a train was highlighted on
		/// the last drag step. If none was, or TrySingleTouch returns false, the booster is set to
		/// None and OnDragCancelled fires. Train control mode is restored either way.
		/// </summary>
		public void OnDropBoosterButton (BaseEventData eventData)
		{
			if (!enabled)
			{
				return;
			}
			
			if (returnAnim == null)
			{
				returnAnim = AnimateReturn();
				
				// See if dragging on the game works
				PointerEventData ped = eventData as PointerEventData;
				bool result = false;
				if (ped != null && lastFocusedTrain != null)
				{
					result = matchLogic.sectionController.matchLogic.boosterController.CurrentBooster.TrySingleTouch(ped.position);
				}
				if (!result || lastFocusedTrain == null)
				{
					matchLogic.sectionController.matchLogic.boosterController.SetCurrentBooster(Booster.BoosterType.None);
					if (OnDragCancelled != null)
						OnDragCancelled.Invoke();
				}
				else
				{
					if (OnDragDropSucceeded != null)
						OnDragDropSucceeded.Invoke();
				}
				
				DeselectBooster();
			}

			// The highlight is cleared even when the drop was already handled, so a repeated drop
			// event still removes it.
			if (lastFocusedTrain != null)
			{
				lastFocusedTrain.HideTrainPieceHighlights();
				lastFocusedTrain = null;
			}
		}
		
		/// <summary>
		/// Pointer-up counts as a drop only while pickupAnim is set. That is after an accepted
		/// begin-drag and before the return animation's first step.
		/// </summary>
		public void OnDragBoosterUp (BaseEventData eventData)
		{
			if (!enabled)
			{
				return;
			}
			
			if (pickupAnim != null)
			{
				OnDropBoosterButton(eventData);
			}
		}
		
		/// <summary>
		/// Activates whichever booster is current, which is not checked against this button's type.
		/// </summary>
		public void OnInstantActivationClick()
		{
			matchLogic.sectionController.matchLogic.boosterController.CurrentBooster.ActivateInstantly();
		}
		
		public void SelectBooster()
		{
			matchLogic.sectionController.matchLogic.boosterController.SetCurrentBooster(type);
			
			matchLogic.sectionController.currentSection.currentControlMode = LevelSection.ControlMode.Booster;
			
			App.StaticGameData.FMODManager.TriggerEvent("event:/HUD/Booster_On", false);
		}
		
		public void DeselectBooster()
		{
			App.StaticGameData.FMODManager.TriggerEvent("event:/HUD/Booster_Off", false);
			matchLogic.sectionController.currentSection.currentControlMode = LevelSection.ControlMode.Train;
		}
		
		/// <summary>
		/// Moves the pivot to (0.2, 0.9) at once, near the top-left corner. Over 0.2 s it then
		/// rotates the icon to the orientation's drag angle with an out-quadratic ease. The scale
		/// target equals the rest scale, so the size does not change. The tween is updated after
		/// each yield, so the first step only sets things up.
		/// </summary>
		IEnumerator AnimatePickup()
		{
			imageTransform.pivot = new Vector2(0.2f, 0.9f);

			returnAnim = null;
			MultiTweener tween = new MultiTweener(new Tweener[]{
				new LocalRotationTweener(imageTransform, GetBoosterIconDragRotation()),
				new UniformLocalScaleTweener(imageTransform, initialButtonscale.x*1.0f)
			});
			
			tween.easingCurve = Tweener.EasingCurve.OUT_QUADRATIC;
			float duration = 0.2f;
			 
			tween.SetDuration(duration);
			while (!tween.IsDone)
			{
				yield return null;
				tween.Update();
			}
		}
		
		/// <summary>
		/// The duration scales with how far the icon was dragged, at 50 local units per second, so
		/// a drop 100 units from rest takes 2 s. The pivot eases back to the centre over the same
		/// time.
		/// </summary>
		IEnumerator AnimateReturn()
		{
			pickupAnim = null;

			MultiTweener tween = new MultiTweener(new Tweener[]{
				new LocalPositionTweener(imageTransform, initialButtonPosition),
				new LocalRotationTweener(imageTransform, initialButtonRotation),
				new UniformLocalScaleTweener(imageTransform, initialButtonscale.x),
			});
			
			tween.easingCurve = Tweener.EasingCurve.OUT_QUARTIC;
			float dist = Vector3.Magnitude(initialButtonPosition - imageTransform.localPosition);
			float speed = 50f;
			float duration = dist / speed;
			 
			tween.SetDuration(duration);
			float time = 0;
			Vector2 initialPivot = imageTransform.pivot;
			while (!tween.IsDone)
			{
				yield return null;
				tween.Update();
				
				imageTransform.pivot = Vector2.Lerp(initialPivot, new Vector2(0.5f, 0.5f), time / duration);
				time += Time.deltaTime;
			}

			// This final assignment gives an exact centre pivot even if time/duration stopped
			// short of 1.
			imageTransform.pivot = new Vector2(0.5f, 0.5f);
		}

		/// <summary>
		/// Portrait orientations leave the icon unrotated and landscape ones turn it 90 degrees
		/// about Z. Any other orientation gets identity, the same as the portrait result.
		/// </summary>
		public Quaternion GetBoosterIconDragRotation()
		{
			var ui = UIManager.Instance;

			switch (ui.CurrentOrientation)
			{
				case (DeviceOrientation.Portrait):
				case (DeviceOrientation.PortraitUpsideDown):
					return Quaternion.AngleAxis(0f, Vector3.forward);

				case (DeviceOrientation.LandscapeLeft):
				case (DeviceOrientation.LandscapeRight):
					return Quaternion.AngleAxis(90f, Vector3.forward);

				default:
					return Quaternion.identity;
			}
		}
		
		/// <summary>
		/// Copies all three values when any of them differs from the last seen ones.
		/// </summary>
		private void CheckForScreenResize()
		{
			var ui = UIManager.Instance;

			if (lastScreenWidth != Screen.width || lastScreenHeight != Screen.height || lastOrientation != ui.CurrentOrientation)
			{
				lastScreenWidth = Screen.width;
				lastScreenHeight = Screen.height;
				lastOrientation = ui.CurrentOrientation;
			}
		}
	}
}
