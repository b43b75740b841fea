/*
 * Shows why a reward was granted, counting the achieved amount up on screen before fading out.
 * Initialize looks up the reward by ID and writes the starting text. ShowUp resets state,
 * activates the objects and fades the canvas group in. The per-frame Update advances the fade-in,
 * then a count-up that rewrites mainLabel through GetRewardReasonMessage, then the fade-out
 * started by Hide. When the fade-out ends the objects are deactivated and onFinished fires, and
 * gift rewards also trigger a sound event and a particle burst as the fade-out begins.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

using Util.Tweens;

namespace Game.Rewards
{
	public class RewardReasonScreenController : MonoBehaviour
	{
		public TMP_Text mainLabel;

		public CanvasGroup containerCanvasGroup;

		public UnityAction onFinished;

		/// <summary>
		/// Optional; InitGiftExplosion checks it for null before playing.
		/// </summary>
		public ParticleSystem giftExplosion;

		bool messageDisplayDone = false;
		float messageDisplayProgress = 0.0f;

		ADReward adReward = null;

		bool showUp = false;
		bool hide = false;

		Tweener showUpTweener = null;
		Tweener hideTweener = null;
	    
		public void Initialize(int rewardID)
		{
			Reset();

			// Reset does not clear adReward, so the reward set here survives the Reset inside
			// ShowUp; Hide and GetRewardReasonMessage read it without a null check.
			adReward = ADRewardManager.Get().GetRewardForID(rewardID);
			
			// Progress is 0 right after Reset, so counted types start at "0/N".
			mainLabel.text = GetRewardReasonMessage(messageDisplayProgress);
		}

		void Reset()
		{
			messageDisplayProgress = 0.0f;
			messageDisplayDone = false;

			showUp = false;
			hide = false;

			showUpTweener = null;
			hideTweener = null;
		}

		public void ShowUp()
		{
			// Restarts the count-up so the same screen can be shown again.
			Reset();

			this.gameObject.transform.parent.gameObject.SetActive(true);
			this.gameObject.SetActive(true);

			showUp = true;
			hide = false;

			showUpTweener = new FloatTweener(0.0f, 1.0f, (float val) => containerCanvasGroup.alpha = val);
			// No duration is set on the fade-in, so the FloatTweener default applies.
			showUpTweener.Update();

			showUpTweener.onFinish = OnShowUpFinished;
		}

		public void Hide()
		{
			hide = true;
			showUp = false;

			hideTweener = new FloatTweener(1.0f, 0.0f, (float val) => containerCanvasGroup.alpha = val);

			// Only gift rewards get the explicit 0.5 s duration and the explosion; other kinds
			// fade out with the tweener's default duration.
			if(adReward.rewardCondition.rewardEvent == ADRewardEventType.GiftReceived)
			{
				InitGiftExplosion();
				hideTweener.SetDuration(0.5f);
			}

            hideTweener.onFinish = OnHideFinished;
		}
		
		void InitGiftExplosion()
		{
			//submit event to FMOD
            App.StaticGameData.FMODManager.TriggerEvent("event:/UI/Small_Bubble_Explosion");

			if(giftExplosion != null)
			{
				giftExplosion.Play();
			}
		}

		private void OnShowUpFinished()
		{
			showUp = false;
		}

		private void OnHideFinished()
		{
			hide = false;

			// Deactivates the screen and its parent before notifying, so onFinished sees it
			// hidden.
			this.gameObject.transform.parent.gameObject.SetActive(false);
			this.gameObject.SetActive(false);

			if(onFinished != null)
			{
				onFinished();
			}
		}

		public void Update()
		{
			if(showUp)
			{
				if(showUpTweener != null)
				{
					showUpTweener.Update();
				}

				return;
			}

			if(hide)
			{
				if(hideTweener != null)
				{
					hideTweener.Update();
				}

				return;
			}

			if(!messageDisplayDone)
			{
				// Advances 1.5 per second, so the count-up runs about 0.67 s before Hide starts.
				messageDisplayProgress = Mathf.Min(messageDisplayProgress + Time.deltaTime * 1.5f, 1.0f);
				mainLabel.text = GetRewardReasonMessage(messageDisplayProgress);
			
				if(messageDisplayProgress == 1.0f)
				{
					messageDisplayDone = true;
					Hide();
				}   
			}
		}

		string GetRewardReasonMessage(float messageDisplayProgress)
		{
			string reward = string.Empty;

			// An event type not listed below yields an empty string.
			switch(adReward.rewardCondition.rewardEvent)
			{
			case ADRewardEventType.StarGained:
				// The cast truncates, e.g. progress 0.5 with starCount 7 gives (int)3.5 = 3, shown
				// as "3/7"; the numerator reaches the total only once progress is clamped to 1.
				reward = ((int)(messageDisplayProgress * adReward.rewardCondition.starCount)) + "/" + adReward.rewardCondition.starCount;
				break;

			case ADRewardEventType.KeyAcquired:
				reward = ((int)(messageDisplayProgress * adReward.rewardCondition.keyCount)) + "/" + adReward.rewardCondition.keyCount;
				break;

			case ADRewardEventType.LevelCompleted:
				reward = ((int)(messageDisplayProgress * adReward.rewardCondition.levelCount)) + "/" + adReward.rewardCondition.levelCount;
				break;

			case ADRewardEventType.PropertyValueIncreased:
				// Shows only the counted value, with no total.
				reward = ((int)(messageDisplayProgress * adReward.rewardCondition.propertyValue)).ToString();
				break;

			case ADRewardEventType.StreakCompleted:
				
				// The room's index plus the streak index, shown 1-based, e.g. room index 4 and
				// streak 2 give "No. 7 completed".
				int globalRoomIndex = App.StaticGameData.roomMetadata.GetRoomIndex(adReward.rewardCondition.roomName);
				int globalStreakIdx = globalRoomIndex + adReward.rewardCondition.streakIndex;

				reward = "No. " + (globalStreakIdx + 1) + " completed"; //this is the streak index relative to the global timeline of all streaks of all levels of the game...
				break;

			case ADRewardEventType.GiftReceived:
				// The gift and streak texts do not depend on progress, so they stay fixed during
				// the count-up.
				reward = StringUtility.Translate ("GiftingReceived", adReward.rewardCondition.annonation);
				break;
			}

			return reward;
		}
    }
 }
