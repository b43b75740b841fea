/*
 * Drives one neighbour row in the gifting dialog: it shows the neighbour's picture, name and
 * favourite star, and turns a click on the gift button into a gift. A gift to a known neighbour
 * goes through GiftingManager. An entry with no user info opens a platform game request, and the
 * number of gifts it reports as sent is taken from the tickets. A successful send plays a tween
 * that flies the gift icon in an arc to the profile picture, shrinks it and bounces the picture,
 * then advances the golden heart meter. The dialog's blockInput flag is raised while this runs; it
 * is cleared and progress saved when the animation ends, and it is cleared when a gift fails.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Game.Tutorial;
using Game.Social;
using Util.Tweens;

namespace Game.UI
{
	public class NeighbourEntryLogic : MonoBehaviour
	{
		// Public variables.
		public App.FacebookUserInfo fbInfo;
		public Image profilePicImage;
		public Image giftIcon;
		public TMP_Text nameText;
		public Button giftButton;
		public Transform arcAnchor;
		public GoldenHeartUIController heartOfGold;
		public GameObject favouriteStar;
		public Button selectButton;
		public UnityAction<NeighbourEntryLogic> onSelectCallback;

		// Private variables.
		private Vector3 giftIconInitialPos;
		/// <summary>
		/// Non-null while a gift animation runs. AnimateGifitng only builds a new tween when this
		/// is null, and it is reset to null once the heart increment has finished.
		/// </summary>
		private Tweener giftAnimation;
		/// <summary>
		/// Captured in Awake, before any tween shrinks the icon, so that the scale can be restored
		/// after each gift.
		/// </summary>
		private Vector3 initialGiftScale;
		private GiftingDialogCanvasLogic giftingDialog;
		private Street.StreetCameraLogic streetLogic;
      
		/// <summary>
		/// An ID of -1 marks an unknown neighbour: the profile picture is left unchanged and a
		/// translated placeholder name is shown. The dialog passed in here replaces the one Awake
		/// found among the parents.
		/// </summary>
		public void Initialize(App.FacebookUserInfo fbInfo, GiftingDialogCanvasLogic giftingDialog, UnityAction<NeighbourEntryLogic> onSelectCallback, Street.StreetCameraLogic streetLogic)
		{
			this.fbInfo = fbInfo;
			if (fbInfo.ID != -1L)
			{
				profilePicImage.sprite = fbInfo.profilePic;
				nameText.text = fbInfo.FullName;
			}
			else
			{
				nameText.text = StringUtility.Translate("UnknownNeighbour");
			}
			this.giftingDialog = giftingDialog;
			this.streetLogic = streetLogic;
			heartOfGold.Init();
			this.onSelectCallback = onSelectCallback;
		}
		
		void Awake()
		{
			giftButton.onClick.AddListener(OnClickGift);
			initialGiftScale = giftIcon.transform.localScale;
			giftingDialog = GetComponentInParent<GiftingDialogCanvasLogic>();
			if (selectButton)
			{
				selectButton.onClick.AddListener(OnClickSelect);
			}
		}
		
		// Use this for initialization
		void Start ()
		{
		
		}
		
		// Update is called once per frame
		void Update ()
		{
			// The gift tween only moves when it is stepped here each frame, and stepping stops
			// once IsDone is true.
			if (giftAnimation != null && !giftAnimation.IsDone)
			{
				giftAnimation.Update();
			}
			if (favouriteStar && fbInfo != null)
			{
				// Re-read every frame so the star follows changes to the favourite flag.
				favouriteStar.SetActive(fbInfo.favourite);
			}
		}
		
		private void OnClickSelect()
		{
			if (onSelectCallback != null)
			{
				onSelectCallback(this);
			}
		}
		
		private void OnClickGift()
		{
			App.StaticGameData.FMODManager.TriggerEvent("event:/Street_Level/Click_Gift", false);

            // Clicks are ignored while a gift is in flight or infinite hearts mode is on; the
            // click sound above has already played.
            if (giftingDialog.blockInput || InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn())
                return;

            // With no tickets, the ticket widget flashes and an error sound plays instead of a
            // gift being sent.
            if (App.StaticGameData.CurrentProgressData.GiftTicketsAmount <= 0)
            {
				giftingDialog.FlashHideTicketWidget();
				App.StaticGameData.FMODManager.TriggerEvent("event:/UI/Generic_Error", false);
                return;
            }

			// A null fbInfo means no specific neighbour. A platform request is offered for up to
			// the current ticket count, and the reported count is clamped to the tickets held. For
			// example, 5 sent with 3 tickets spends 3 and advances the heart meter by 3.
			if (fbInfo == null)
			{
				App.FacebookController.GameRequest(App.StaticGameData.CurrentProgressData.GiftTicketsAmount, (int giftSent) =>
				{
					if (giftSent > 0)
					{
						giftSent = Mathf.Min(App.StaticGameData.CurrentProgressData.GiftTicketsAmount, giftSent);
						giftingDialog.blockInput = true;
						App.StaticGameData.CurrentProgressData.GiftTicketsAmount -= giftSent;
						AnimateGifitng(onFinish: () =>
						{
							giftingDialog.blockInput = false;
							App.StaticGameData.SaveProgressDataToFile();
						}, giftSent: giftSent);
					}
				});
				return;
			}

			PerformGfiting();
		}

		/// <summary>
		/// Sends one gift to this neighbour's playfab id, and raises blockInput right after the
		/// request is issued. PendingConnection stays true until either callback runs. On success
		/// the fly animation plays and giftSent tickets are spent; on failure an error prompt is
		/// shown and input is unblocked.
		/// </summary>
		private void PerformGfiting(int giftSent = 1)
		{
			bool canSpawnItemForGiver = true; // Temporary measure for not spawning a gift item for giver because there are some odd timings issues

			// Stopgap.
			if (streetLogic != null)
			{
				// During the gifting tutorial, no item is spawned for the giver.
				canSpawnItemForGiver = streetLogic.GetActiveTutorialType() != TutorialType.Gifting;
			}

			GameObject prefab = App.UI.UIManager.Instance.UIPrefabs[App.UI.UIPrefabKey.InfoDialog];

			ADConnectionManager.PendingConnection = true;

            GiftingManager.Instance.Gift(fbInfo.playfabId, () =>
            {
                AnimateGifitng(onFinish: () =>
                {
                    giftingDialog.blockInput = false;
                    App.StaticGameData.SaveProgressDataToFile();
                }, giftSent: 1);

				App.StaticGameData.CurrentProgressData.GiftTicketsAmount -= giftSent;

				ADConnectionManager.PendingConnection = false;
            }, () =>
            {
                OKMessageCanvasLogic.ShowMessage(prefab, "GiftingErrorTitle", "GiftingErroMsg", "GiftingOk", gameObject, "event:/UI/Prompt_Error", null);

                giftingDialog.blockInput = false;
                ADConnectionManager.PendingConnection = false;
            }, canSpawnItemForGiver, string.Empty);

            giftingDialog.blockInput = true;
        }
		
		/// <summary>
		/// Records the icon's start position and the heart steps filled before the gift, then
		/// builds the tween once. When the flight ends, the meter animates from the old count to
		/// the new one, capped at goalHeartFillSteps. For example, 4 steps plus 1 gift with a
		/// maximum of 5 reaches 5: this spawns the giver reward and closes the dialog instead of
		/// storing the count, and any lower result is stored. In infinite hearts mode the meter
		/// animates but nothing is stored.
		/// </summary>
		private void AnimateGifitng(UnityAction onFinish, int giftSent = 1)
		{
			App.StaticGameData.FMODManager.TriggerEvent("event:/Street_Level/Gift_Packaged", false);
			giftIconInitialPos = giftIcon.transform.position;
			int lastStepsFilled = App.StaticGameData.CurrentProgressData.GoldenHeartStepsFilled;

			if (giftAnimation == null)
			{
				giftAnimation = GetFriendGiftTweener().SetOnFinish(() =>
					{
						App.StaticGameData.FMODManager.TriggerEvent("event:/Street_Level/Gift_Send", false);

						int currentStepsFilled = Mathf.Min(App.StaticGameData.CurrentProgressData.GoldenHeartStepsFilled + giftSent, App.StaticGameData.baseGamePrefs.goldenHeartFillSteps);

						heartOfGold.ShowIncrement(lastStepsFilled, currentStepsFilled, () =>
							{
							if (!InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn())
							{
								if (currentStepsFilled == App.StaticGameData.baseGamePrefs.goldenHeartFillSteps)
								{
									GiftingManager.Instance.SpawnRewardForGiverScreen(); // Reward given at home
									giftingDialog.DiscardDialog();
								}
								else
								{
									App.StaticGameData.CurrentProgressData.GoldenHeartStepsFilled = currentStepsFilled;
								}
							}
								// Puts the icon back at its resting place and scale, and clears
								// giftAnimation so that the next gift can build a fresh tween.
								giftIcon.transform.localScale = initialGiftScale;
								giftIcon.rectTransform.anchoredPosition = Vector3.zero;
								giftAnimation = null;
								if (onFinish != null)
								{
									onFinish();
								}
							}
						);
					});
			}
		}
		
		private void DiscardRootDialog()
		{
			giftingDialog.DiscardDialog();
		}
		
		/// <summary>
		/// Chains three tweens in order: the flight, a 0.2 s shrink of the icon to zero, and a 0.5
		/// s elastic bounce of the picture's container from 80% back to its starting scale.
		/// </summary>
		private Tweener GetFriendGiftTweener()
		{
			Tweener movingTweener = new FloatTweener(origin: 0, destination: 1,
				setter: (float value) =>
				{
					float valueX, valueY, valueZ;
					
					// X and Z move linearly from the start to the profile picture over the whole
					// tween. Y rises to arcAnchor in the first half on a square-root curve and
					// falls back to the start height in the second half on a squared curve. At
					// value 0.25, Y is sqrt(0.5), about 0.71 of the way up; at 0.75, vv is 0.5 and
					// Y is 0.25 of the way down.
					if (value <= 0.5f)
					{
						valueX = Mathf.Lerp(giftIconInitialPos.x, profilePicImage.transform.position.x, value);
						valueY = Mathf.Lerp(giftIconInitialPos.y, arcAnchor.position.y, Mathf.Sqrt(value * 2.0f));
						valueZ = Mathf.Lerp(giftIconInitialPos.z, profilePicImage.transform.position.z, value);
					}
					else
					{
						float vv = 2.0f * (value - 0.5f);
						valueX = Mathf.Lerp(giftIconInitialPos.x, profilePicImage.transform.position.x, value);
						valueY = Mathf.Lerp(arcAnchor.position.y, giftIconInitialPos.y, vv * vv);
						valueZ = Mathf.Lerp(giftIconInitialPos.z, profilePicImage.transform.position.z, value);
					}
					giftIcon.transform.position = new Vector3(valueX, valueY, valueZ);
				}).SetEasingCurve(Tweener.EasingCurve.IN_OUT_QUADRATIC);
			
			// Only the x component is read, and the shrink applies that value to all three axes.
			Vector3 currentScale = giftIcon.transform.localScale;
			Tweener disappearingIcon = new FloatTweener(origin: currentScale.x, destination: 0,
				setter: (float value) =>
				{
					giftIcon.transform.localScale = Vector3.one * value;
				}).SetEasingCurve(Tweener.EasingCurve.IN_OUT_BOUNCE).SetDuration(0.2f).SetOnFinish(() => {});
			
			Transform profilePicContainer = profilePicImage.transform.parent;
			Vector3 containerStartScale = profilePicContainer.transform.localScale;
			Tweener containerBounceIn = new FloatTweener(origin: containerStartScale.x * 0.8f, destination: containerStartScale.x,
				setter: (float value) =>
				{
					profilePicContainer.localScale = Vector3.one * value;
				}).SetEasingCurve(Tweener.EasingCurve.OUT_ELASTIC).SetDuration(0.5f);
			
			return new SequenceTweener(movingTweener, disappearingIcon, containerBounceIn);
		}
	}
}
