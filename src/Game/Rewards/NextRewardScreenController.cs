/*
 * Shows a fade-in, hold and fade-out overlay that tells the player what the reward after a given
 * one needs. Initialize looks up the reward and its successor through ADRewardManager, fills the
 * message with the gap between their conditions and picks which label shows it. ShowUp starts a
 * fade-in of the canvas group alpha. The per-frame Update then advances that fade, then a hold
 * timer, then the fade-out started by Hide, and onFinished fires when the fade-out ends. The
 * showUp and hide flags decide which of these phases Update advances.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

using Game.Rewards;
using Util.Tweens;

namespace Game.Rewards
{
	public class NextRewardScreenController : MonoBehaviour
	{
	    
		public TMP_Text mainLabel;
		public TMP_Text extraLabel;
		public TMP_Text alternateLabel;

		public CanvasGroup containerCanvasGroup;

		/// <summary>
		/// Invoked once the fade-out ends; it may be null, which is checked before the call.
		/// </summary>
		public UnityAction onFinished;

		/// <summary>
		/// Hold timer: progress climbs from 0 to 1 while neither fade runs, and reaching 1 sets
		/// messageDisplayDone and calls Hide exactly once.
		/// </summary>
		bool messageDisplayDone = false;
		float messageDisplayProgress = 0.0f;

		/// <summary>
		/// The reward whose successor is described; it is only read inside Initialize.
		/// </summary>
		ADReward adReward = null;

		/// <summary>
		/// At most one of these is true at a time, since ShowUp and Hide each clear the other and
		/// each finish callback clears its own.
		/// </summary>
		bool showUp = false;
		bool hide = false;

		Tweener showUpTweener = null;
		Tweener hideTweener = null;

		public void Initialize(int rewardID, string nextRewardMsg, string nextRewardMsgIcon)
		{
			// Clears the timer, phase flags and tweens so a reused screen starts its hold from
			// zero.
			Reset();

			adReward = ADRewardManager.Get().GetRewardForID(rewardID);
	
			// nextReward's condition is read below without a null check, so the given reward needs
			// a successor.
			ADReward nextReward = ADRewardManager.Get().GetNextRewardForReward(adReward);
			
			switch (nextReward.rewardCondition.rewardEvent)
			{
			case ADRewardEventType.StarGained:
			{
				// The template gets the remaining gap, e.g. next reward at 10 stars and this one
				// at 6 gives starDiff 4, passed along with the icon.
				int starDiff = nextReward.rewardCondition.starCount - adReward.rewardCondition.starCount;
				nextRewardMsg = StringUtility.Translate(nextRewardMsg, starDiff, nextRewardMsgIcon);
			}
			break;

			case ADRewardEventType.KeyAcquired:
			{
				int keyDiff = nextReward.rewardCondition.keyCount - adReward.rewardCondition.keyCount;
				nextRewardMsg = StringUtility.Translate(nextRewardMsg, keyDiff, nextRewardMsgIcon);
			}
			break;

			case ADRewardEventType.LevelCompleted:
			{
				int levelDiff = nextReward.rewardCondition.levelCount - adReward.rewardCondition.levelCount;
				nextRewardMsg = StringUtility.Translate(nextRewardMsg, levelDiff,nextRewardMsgIcon);
			}
			break;

			case ADRewardEventType.PropertyValueIncreased:
			{
				int valueDiff = nextReward.rewardCondition.propertyValue - adReward.rewardCondition.propertyValue;
				nextRewardMsg = StringUtility.Translate(nextRewardMsg, valueDiff, nextRewardMsgIcon);
			}
			break;

			// Other event types, GiftReceived included, get a plain translation with no numeric
			// argument.
			default:
				nextRewardMsg = StringUtility.Translate(nextRewardMsg);
			break;
			}

	        // Gift rewards show only alternateLabel, and every other kind shows mainLabel and
	        // extraLabel; extraLabel's text is not set here.
	        mainLabel.gameObject.SetActive(nextReward.rewardCondition.rewardEvent != ADRewardEventType.GiftReceived);
	        extraLabel.gameObject.SetActive(nextReward.rewardCondition.rewardEvent != ADRewardEventType.GiftReceived);
	        alternateLabel.gameObject.SetActive(nextReward.rewardCondition.rewardEvent == ADRewardEventType.GiftReceived);
			
	        if(nextReward.rewardCondition.rewardEvent == ADRewardEventType.GiftReceived)
	        {
	            alternateLabel.text = nextRewardMsg;
	        }
	        else
	        {
	            mainLabel.text = nextRewardMsg; 
	        }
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
			// The parent is activated too, since a child stays hidden under an inactive parent.
			this.gameObject.transform.parent.gameObject.SetActive(true);
			this.gameObject.SetActive(true);

			showUp = true;
			hide = false;

			showUpTweener = new FloatTweener(0.0f, 1.0f, (float val) => containerCanvasGroup.alpha = val);
			showUpTweener.SetDuration(0.5f);

			showUpTweener.Update();

			showUpTweener.onFinish = OnShowUpFinished;
		}

		public void Hide()
		{
			hide = true;
			showUp = false;

			// Fades from 1 to 0 over 0.5 s, the same length as the fade-in.
			hideTweener = new FloatTweener(1.0f, 0.0f, (float val) => containerCanvasGroup.alpha = val);


			hideTweener.SetDuration(0.5f);

            hideTweener.onFinish = OnHideFinished;
		}

		private void OnShowUpFinished()
		{
			showUp = false;
		}

		private void OnHideFinished()
		{
			// The objects stay active here; onFinished is the only signal the caller gets that the
			// screen is done.
			hide = false;

			if(onFinished != null)
			{
				onFinished();
			}
		}

		public void Update()
		{
			// While either fade runs, Update returns early and the hold timer does not advance.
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
				// Advances 0.7 per second, so the hold lasts about 1 / 0.7 ≈ 1.43 s; Min clamps to
				// exactly 1.0 so the equality test below can match.
				messageDisplayProgress = Mathf.Min(messageDisplayProgress + Time.deltaTime * 0.7f, 1.0f);
			
				if(messageDisplayProgress == 1.0f)
				{
					messageDisplayDone = true;
					Hide();
				}   
			}
		}
    }
 }
