/*
 * Shows the player's total earned stars in a TextMeshPro label and animates it when stars are
 * gained on the level-select screen. On Start and OnEnable it refreshes the label and installs two
 * callbacks on the LevelSelectLogic singleton. One callback shows a reduced count ahead of time,
 * and the other counts the label up to the new total with an elastic scale bounce. The tweener is
 * advanced by hand in Update. Tapping opens a message comparing earned stars with the next star
 * reward threshold.
 */
namespace Game.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;
	using LevelSelect;
	using Util.Tweens;
	using Game.Rewards;
	using UnityEngine.Events;

	public class StarIndicatorLogic : MonoBehaviour 
	{
		public TextMeshProUGUI amountText;
		public GameObject okMessageUIPrefab;
		public GameObject mainPanel;

		private int totalStarsInGame;
		/// <summary>
		/// Captured once in Awake so the bounce scales from the original size and repeated
		/// animations do not compound.
		/// </summary>
		private Vector3 initLocalScale;
		private Tweener animationTweener;

		// Use this for initialization
		void Awake () 
		{
			totalStarsInGame = App.StaticGameData.GetTotalEarnableStarCount();
			initLocalScale = transform.localScale;
		}

		private void Start () 
		{
			UpdateAmountLabel();
			// The delegates are assigned with = rather than +=, so registering from both Start and
			// OnEnable never stacks duplicate handlers.
			InitLevelSelectCallbacks();
		}

		private void OnEnable()
		{
			UpdateAmountLabel();
			InitLevelSelectCallbacks();
		}

		private void OnDisable()
		{
			if (LevelSelectLogic.Get() != null)
			{
				//Clear the callbacks, these are destroyed with the level
				LevelSelectLogic.Get().OnStarIncreaseInit = null;
				LevelSelectLogic.Get().OnStarIncreaseAnimation = null;
			}
		}

		private void InitLevelSelectCallbacks()
		{
			if (LevelSelectLogic.Get() != null)
			{
				LevelSelectLogic.Get().OnStarIncreaseAnimation = AnimateUpdate;
				// The level select passes how many stars are about to be added: with 12 earned and
				// 3 new, the label shows 9 until AnimateUpdate counts it back up.
				LevelSelectLogic.Get().OnStarIncreaseInit = (int val) => { UpdateAmountLabel(val); };
			}
		}

		private void UpdateAmountLabel(int substract = 0)
		{
			int endStarCount = GetTargetStarCount();
			int targetStarCount = App.StaticGameData.GetTotalStarsEarned() - substract;

			amountText.text = targetStarCount.ToString();
		}

		public void AnimateUpdate(int starAdded)
		{
			int endStarCount = App.StaticGameData.GetTotalStarsEarned();

			// 0.5s wait, then in parallel: the text counts from endStarCount - starAdded to
			// endStarCount over 1s, and the scale eases from 0.8 to 1.0 of its initial size over
			// 1.8s. Assigning it here discards any running animation.
			animationTweener = new SequenceTweener(
				new WaitTweener(0.5f),
				new MultiTweener(
					new NumberTextMeshProTweener(amountText, endStarCount - starAdded, endStarCount, 1).SetDuration(1.0f),
					new FloatTweener(0.8f, 1.0f, (float val) => 
					{
						transform.localScale = initLocalScale * val;
					})
					.SetEasingCurve(Tweener.EasingCurve.OUT_ELASTIC).SetDuration(1.8f)
				)
			);
		}

		public void OnTap()
		{
			var uiManager = App.UI.UIManager.Instance;
			string message = string.Empty;
			ADReward next = ADRewardManager.Get().GetNextStarReward();
			int targetStarCount = GetTargetStarCount();
			int totalStars = App.StaticGameData.GetTotalStarsEarned();

			// Both message keys receive the same two format arguments, the earned total and the
			// threshold.
			if (next != null)
			{
				message = StringUtility.Translate("StarsMessageKey", totalStars, targetStarCount);
			}
			else
			{
				message = StringUtility.Translate("AllStarsMessageKey", totalStars, targetStarCount);
			}

			OKMessageCanvasLogic.ShowMessage(okMessageUIPrefab, "StarsKey", message, "ShopOk", null, "event:/UI/Prompt_Appear");
		}

		/// <summary>
		/// Returns the star count needed for the next star reward, or every earnable star once no
		/// such reward remains; with the next reward at 30 stars, it returns 30.
		/// </summary>
		private int GetTargetStarCount()
		{
			int targetStarCount = 0;
			ADReward next = ADRewardManager.Get().GetNextStarReward();
			
			if (next != null)
			{
				targetStarCount = next.rewardCondition.starCount;
			}
			else
			{
				targetStarCount = totalStarsInGame;
			}
			return targetStarCount;
		}

		// Update is called once per frame
		void Update () 
		{
			// The tweener is updated each frame until IsDone, then the reference is dropped so
			// Update does nothing further.
			if (animationTweener != null)
			{
				if (!animationTweener.IsDone)
				{
					animationTweener.Update();
				}
				else 
				{
					animationTweener = null;
				}
			}
		}
	}
}
