using UnityEngine;
using UnityEngine.UI;
using Util.Tweens;

namespace Game.UI
{
	/// <summary>
	/// Heart icon that fills in steps toward a golden heart and pulses while unlimited-lives mode
	/// is on.
	/// </summary>
	public class GoldenHeartWidget : MonoBehaviour
	{
		public Image fillImage;
		public Image goldenFillImage;

		private int totalFillSteps;
		private Tweener goldenHeartTransitionAnim = null;
		private Tweener goldenHeartAnim = null;

		/// <summary>
		/// -1 means no refresh has happened yet, so a first refresh at 0 steps does not play the
		/// transition.
		/// </summary>
		private int prevStepsFilled = -1;
		private Vector3 initialScale;

		void Awake()
		{
			this.goldenFillImage.gameObject.SetActive(false);
		}

		void Start()
		{
			// Subscribed on a static event, so OnDestroy must unsubscribe or the destroyed widget
			// keeps being called.
			App.PlayerProgressData.OnGoldenHeartStepsFilledChange += OnGoldenHeartStepsFilledChange;
			RefreshHeartFill();

			// Captured after RefreshHeartFill; a transition or pulse started there builds its
			// scale from initialScale, which is still Vector3.zero when its first frame runs.
			this.initialScale = this.transform.localScale;
		}

		private void RefreshHeartFill()
		{
			App.PlayerProgressData pd = App.StaticGameData.CurrentProgressData;
			int stepsFilled = pd.GoldenHeartStepsFilled;

			this.totalFillSteps = App.StaticGameData.baseGamePrefs.goldenHeartFillSteps;

			// Example: 2 of 5 steps gives a fill of 0.4. A goldenHeartFillSteps of 0 would divide
			// by zero.
			this.fillImage.fillAmount = (float)stepsFilled / (float)this.totalFillSteps;

			// Steps dropping from a positive count to 0 means the heart just completed: fade the
			// golden layer in and pop the scale.
			if (stepsFilled == 0 && this.prevStepsFilled > 0)
			{
				this.goldenFillImage.gameObject.SetActive(true);
				this.goldenHeartTransitionAnim = new SequenceTweener(
					new FloatTweener(0.0f, 1.0f, delegate(float a) {
						goldenFillImage.SetAlpha(a);
				}).SetDuration(0.5f),
				new FloatTweener(0.9f, 1.0f, delegate(float s) {
					transform.localScale = new Vector3(initialScale.x * s, initialScale.y * s, initialScale.z);
				}).SetDuration(0.5f).SetEasingCurve(Tweener.EasingCurve.OUT_BACK));
					
				this.StartGoldenHeartAnimation();
			}
			else if (InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn())
			{
				// Waits until any running transition finishes before swapping the fill images.
				if (goldenHeartTransitionAnim == null || goldenHeartTransitionAnim.IsDone)
				{
					this.goldenFillImage.gameObject.SetActive(true);
					this.fillImage.gameObject.SetActive(false);

					if(this.goldenHeartAnim == null)
					{
						this.StartGoldenHeartAnimation();
					}
				}
			}
			else
			{
				this.fillImage.gameObject.SetActive(true);
			}

			this.prevStepsFilled = stepsFilled;
		}

		private void OnDestroy()
		{
			App.PlayerProgressData.OnGoldenHeartStepsFilledChange -= OnGoldenHeartStepsFilledChange;
		}

		private void StartGoldenHeartAnimation()
		{
			this.goldenHeartAnim = new FloatTweener(0.9f, 1.0f, delegate(float s) {
				transform.localScale = new Vector3(initialScale.x * s, initialScale.y * s, initialScale.z);
			}).SetDuration(0.7f).SetEasingCurve(Tweener.EasingCurve.OUT_BACK);
		}

		void Update()
		{
#if UNITY_EDITOR
			if (Input.GetKeyUp(KeyCode.Alpha0))
			{
				App.StaticGameData.CurrentProgressData.GoldenHeartStepsFilled += 1;
			}

			if (Input.GetKeyUp(KeyCode.Alpha9))
			{
				App.StaticGameData.CurrentProgressData.GoldenHeartStepsFilled -= 1;
			}
#endif

			if(goldenHeartTransitionAnim != null && !goldenHeartTransitionAnim.IsDone)
			{
				goldenHeartTransitionAnim.Update();
				if (goldenHeartTransitionAnim.IsDone)
				{
					goldenHeartTransitionAnim = null;
				}
			}

			if (goldenHeartAnim != null && !goldenHeartAnim.IsDone)
			{
				goldenHeartAnim.Update();
				if (goldenHeartAnim.IsDone)
				{
					if (InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn())
					{
						// While unlimited mode stays on, the pulse restarts and loops; once it
						// ends, the golden layer fades out and hides.
						goldenHeartAnim.Reset();
						goldenHeartAnim.Start();
					}
					else
					{
						goldenHeartAnim = null;
						
						goldenHeartTransitionAnim =
							new FloatTweener(1.0f, 0.0f, delegate(float a) {
							goldenFillImage.SetAlpha(a);
						}).SetDuration(0.5f).SetOnFinish(delegate() {
							goldenFillImage.gameObject.SetActive(false);
						});
					}
				}
			}
		}

		void OnGoldenHeartStepsFilledChange()
		{
			this.RefreshHeartFill();
		}
	}
}
