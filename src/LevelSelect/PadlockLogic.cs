/*
 * Places a padlock bubble over a fixed world position on the level-select screen, projecting it
 * onto the UI camera every frame. The first Initialize path handles a key-gated level. It plays a
 * fade-in, hold and fade-out tweener at once and, when an unlock callback is given, waits for the
 * animator to reach "PadlockDead" before calling it. The second path displays a reward condition
 * and animates only when tapped. Update drives the active tweener and flips the pointer and bubble
 * to whichever side of the screen the padlock is on. DiscardAll silences every other padlock.
 */
namespace LevelSelect
{
	using Game.Rewards;
	using System;
	using TMPro;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;
	using Util.Tweens;

	public class PadlockLogic : MonoBehaviour
	{
		public TMP_Text numberRequiredText;
		public TMP_Text numberAcquiredText;
		public Button button;
		public ParticleSystem partcileSystem;
		public Animator animator;
		public CanvasGroup canvasGroup;
		public GameObject leftPointer;
		public GameObject rightPointer;
		public GameObject bubble;
		public Transform flippedAnchor;

		private Vector3 bubbleInitialPosition;
		private Camera uiCamera;
		private Camera worldCamera;
		/// <summary>
		/// Taken in Awake because Update overwrites transform.position every frame with the
		/// projected UI position, so this is the only record of the world spot.
		/// </summary>
		private Vector3 initialPosition;
		private Vector3 cameraTargetAfterUnlock = Vector3.zero;
		/// <summary>
		/// Update advances only the automatic tweener; a tap replays the manual one by assigning it
		/// to this field.
		/// </summary>
		private Tweener autoNumberAcquiredTweener;
		private Tweener manualNumberAcquiredTweener;
		private UnityAction OnUnlocked;
		/// <summary>
		/// Set by the automatic tweener's callback and polled in Update until the animator reaches
		/// the dead state.
		/// </summary>
		private bool readyToUnlock;
		/// <summary>
		/// Set when Initialize receives null conditions, which makes taps do nothing.
		/// </summary>
		private bool disabled;

		[SerializeField]
		public RewardConditionIconDictionary icons;

		private void Awake()
		{
			button.onClick.AddListener(OnClickButton);
			initialPosition = transform.position;
			bubbleInitialPosition = bubble.transform.localPosition;
		}

		public void Initialize(int numberAcquired, int numberRequired, Camera uiCamera, Camera worldCamera, UnityAction onUnlocked)
		{
			this.uiCamera = uiCamera;
			this.worldCamera = worldCamera;
			GetComponent<Canvas>().worldCamera = uiCamera;

			numberRequiredText.text = numberRequired.ToString();

			//Clicking on the padlock will perform the animation and reward

			//Automatically play animation, and once finished, unlock
			bool isMissingKey = onUnlocked != null;
			OnUnlocked = onUnlocked;

			SetIcon(ADRewardEventType.KeyAcquired);

			// A non-null unlock callback selects the automatic path, which plays at once and
			// unlocks; otherwise the animation waits for a tap.
			if (isMissingKey)
			{
				animator.SetTrigger("ShowHint");
				GetComponent<FMODUnity.StudioEventEmitter>().Play();

				// The callback fires 2s in, after the fade-in and the hold, and before the
				// fade-out.
				autoNumberAcquiredTweener = GetSinglePresentationTweener(numberAcquired, () => 
				{
					readyToUnlock = true;
					animator.SetBool("Unlock", true);
					animator.SetTrigger("HideHint");
				});
			}
			else 
			{
				//Manual play animation as key has already been acquired
				manualNumberAcquiredTweener = GetSinglePresentationTweener(numberAcquired, () => 
				{
					animator.SetBool("Unlock", false);
					animator.SetTrigger("HideHint");
				});
			}
			// Setting this after building the tweener is harmless because the callback only runs
			// later, from Update.
			readyToUnlock = false;
		}

		/// <summary>
		/// Assigns no worldCamera, so Update repositions the padlock only if an earlier call
		/// already set one.
		/// </summary>
		public void Initialize(ADRewardConditions rewardConditions, Camera uiCamera, bool standAlone = true)
		{
			//Show normal bubble, touching will give rewards if applicable
			this.uiCamera = uiCamera;
			int numberAcquired = 0;
			int numberRequired = 0;

			// With null conditions, no manual tweener is created, so tapping has no effect.
			if (rewardConditions == null)
			{
				disabled = true;
				return;
			}

			// Each case writes the condition's threshold to numberRequiredText and reads the
			// player's current progress count into numberRequired. The streak, friend, gift and
			// daily cases leave numberRequired at 0.
			switch (rewardConditions.rewardEvent)
			{
				case ADRewardEventType.KeyAcquired:
					numberRequiredText.text = rewardConditions.keyCount.ToString();
					numberRequired = App.StaticGameData.CurrentProgressData.GetTotalKeysEarned();
					break;
				case ADRewardEventType.StarGained:
					numberRequiredText.text = rewardConditions.starCount.ToString();
					numberRequired = App.StaticGameData.CurrentProgressData.GetTotalStarsEarned();
					break;
				case ADRewardEventType.LevelCompleted:
					numberRequiredText.text = rewardConditions.levelCount.ToString();
					numberRequired = App.StaticGameData.CurrentProgressData.GetTotalLevelsCompleted();
					break;
				case ADRewardEventType.PropertyValueIncreased:
					numberRequiredText.text = rewardConditions.propertyValue.ToString();
					numberRequired = App.StaticGameData.CurrentProgressData.PropertyValue;
					break;
				case ADRewardEventType.StreakCompleted:

					int roomIndex = App.StaticGameData.roomMetadata.GetRoomIndex(rewardConditions.roomName);
					// The streak number is counted across rooms and shown 1-based: room index 2
					// plus streak index 1 gives 3, shown as "No. 4".
					int entirePackIndex = roomIndex + rewardConditions.streakIndex;
					numberRequiredText.text = "No. " + (entirePackIndex + 1);
					break;

				case ADRewardEventType.FriendAdded:
					numberRequiredText.text = rewardConditions.friendCount.ToString();
					break;
				case ADRewardEventType.GiftReceived:
					break;
				case ADRewardEventType.DailyGameLaunch:
					break;
			}

			SetIcon(rewardConditions.rewardEvent);


			manualNumberAcquiredTweener = GetSinglePresentationTweener(numberRequired, () =>
			{
				animator.SetBool("Unlock", false);
				animator.SetTrigger("HideHint");
			});

			// When embedded in another view, both the button and its feedback are turned off so
			// taps cannot replay the animation.
			if (!standAlone) 
			{
				button.enabled = false;
				var feedback = GetComponentInChildren<UIButtonFeedback>();
				if (feedback != null)
				{
					feedback.enabled = false;
				}
			}
		}

		private Tweener GetSinglePresentationTweener(int numberToDisplay, Tweener.Callback onFinish)
		{
			// Runs for 3s in total: alpha rises from 0 to 1 over 1s, holds for 1s with onFinish
			// firing at the end of the hold, then falls from 1 to 0 over 1s.
			SequenceTweener allTweeners = new SequenceTweener(
				//Show fade in
				new FloatTweener(0.0f, 1.0f, (float val) => { canvasGroup.SetAlpha(val); }).SetDuration(1.0f),
				new WaitTweener(1.0f).SetOnFinish(onFinish),
				//Show fade out
				new FloatTweener(1.0f, 0.0f, (float val) => { canvasGroup.SetAlpha(val); }).SetDuration(1.0f)
			);

			return allTweeners;
		}

		/// <summary>
		/// If the type has no entry in icons, every icon stays hidden.
		/// </summary>
		private void SetIcon(ADRewardEventType type)
		{
			//Disable all icons
			foreach (var icon in icons.Values)
			{
				if (icon != null)
				{
					icon.SetActive(false);
				}
			}

			//Enable correct Icon
			GameObject targetIcon = null;
			icons.TryGetValue(type, out targetIcon);
			if (targetIcon != null)
			{
				targetIcon.SetActive(true);
			}
		}

		public Vector3 GetCameraTargetAfterUnlock()
		{
			return cameraTargetAfterUnlock;
		}

		public void TriggerFireworks()
		{
			//trigger the fireworks effect if any
			if (partcileSystem != null)
			{
				partcileSystem.Play();
			}
		}

		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
			if (uiCamera != null && worldCamera != null)
			{
				App.UI.UIManager uiManager = App.UI.UIManager.Instance;
				// The world position is mapped to viewport coordinates and back out through the UI
				// camera, so the bubble follows its world spot on the canvas. Its rotation matches
				// the canvas root for the current orientation.
				Vector3 vpPosition = worldCamera.WorldToViewportPoint(initialPosition);
				Vector3 newPosition = uiCamera.ViewportToWorldPoint(vpPosition);
				transform.position = newPosition;
				transform.localRotation = uiManager.GetCanvasRootRotation(uiManager.CurrentOrientation);
			}

			//Automatic animation
			if (autoNumberAcquiredTweener != null)
			{
				if (!autoNumberAcquiredTweener.IsDone)
				{
					autoNumberAcquiredTweener.Update();
				}
				else
				{
					autoNumberAcquiredTweener = null;
				}
			}

			//Submission
			if (readyToUnlock)
			{
				// Checks layer 0. The callback runs once and the flag is then cleared; with no
				// callback the flag stays set.
				if (animator.GetCurrentAnimatorStateInfo(0).IsName("PadlockDead"))
				{
					if (OnUnlocked != null)
					{
						OnUnlocked();
						readyToUnlock = false;
					}
				}
			}

			CheckTheSideOfTheScreen();
		}

		/// <summary>
		/// true shows the left pointer with the bubble at its Awake position; false shows the right
		/// pointer and moves the bubble to flippedAnchor.
		/// </summary>
		private void SetLayout(bool left)
		{
			if (left)
			{
				leftPointer.SetActive(true);
				rightPointer.SetActive(false);
				bubble.transform.localPosition = bubbleInitialPosition;
			}
			else
			{
				leftPointer.SetActive(false);
				rightPointer.SetActive(true);
				bubble.transform.localPosition = flippedAnchor.localPosition;
			}
		}

		/// <summary>
		/// The screen half is chosen along the axis that is horizontal for the device orientation.
		/// Landscape modes test y, and upside-down portrait inverts the x test. In portrait at
		/// width 1080, x = 700 exceeds 540 and gives SetLayout(true).
		/// </summary>
		private void CheckTheSideOfTheScreen()
		{
			//Check ths position of the padlock in the screen
			int w = Screen.width;
			int h = Screen.height;
			Camera activeCamera = (uiCamera != null) ? uiCamera : Camera.main;
			Vector3 screenPos = activeCamera.WorldToScreenPoint(transform.position);
			var uiManager = App.UI.UIManager.Instance;

			if (uiManager.DesktopPlatform)
			{
				SetLayout(screenPos.x > w / 2f);
				return;
			}

			switch (uiManager.CurrentOrientation)
			{
				case DeviceOrientation.Portrait:
					SetLayout(screenPos.x > w / 2f);
					break;
				case DeviceOrientation.PortraitUpsideDown:
					SetLayout(screenPos.x < w / 2f);
					break;
				case DeviceOrientation.LandscapeLeft:
					SetLayout(screenPos.y < h / 2f);
					break;
				case DeviceOrientation.LandscapeRight:
					SetLayout(screenPos.y > h / 2f);
					break;
				default:
					SetLayout(screenPos.x > w / 2f);
					break;
			}
		}

		public void OnClickButton()
		{
			//Show manual animation, stop the auto one so it doesnt interfere
			if (autoNumberAcquiredTweener == null && manualNumberAcquiredTweener != null && !disabled)
			{
				animator.SetTrigger("ShowHint");
				// Taps are ignored until a manual tweener exists, because it is only created in
				// Initialize.
				manualNumberAcquiredTweener.Reset();
				// Handing the manual tweener to the automatic field lets Update drive the replay
				// and clear it when done.
				autoNumberAcquiredTweener = manualNumberAcquiredTweener;
				autoNumberAcquiredTweener.Reset();
				GetComponent<FMODUnity.StudioEventEmitter>().Play();
			}
		}

		/// <summary>
		/// Every padlock except toSkip is forced to "Idle" and loses its running animation. Manual
		/// tweeners are kept, so tapping still replays them.
		/// </summary>
		public static void DiscardAll(PadlockLogic toSkip)
		{
			PadlockLogic[] allPadlocks = FindObjectsOfType<PadlockLogic>();
			foreach (PadlockLogic lockComponent in allPadlocks)
			{
				if (lockComponent != toSkip)
				{
					lockComponent.animator.Play("Idle");
					lockComponent.autoNumberAcquiredTweener = null;
				}
			}
		}

		/// <summary>
		/// A concrete non-generic subclass lets Unity serialize the icon map in the inspector.
		/// </summary>
		[System.Serializable]
		public class RewardConditionIconDictionary : SerializableDictionaryBase<ADRewardEventType, GameObject>{};
	}
}
