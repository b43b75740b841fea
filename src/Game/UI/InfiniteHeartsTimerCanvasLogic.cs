/*
 * Drives a pop-up that announces infinite hearts and then shows a countdown timer. On Initialize
 * the model builds its tweeners once. Each Update then moves through four phases in order: the
 * heart animation, the timer appearing, the timer hiding (when hideTimer is set), and a looping
 * alpha pulse. The tween setters write only to model fields, and UpdateAnimations copies those
 * fields onto the images, label and dim plane every frame. When the hide tween finishes,
 * OnPostDissapear runs the callback, destroys the parent canvas and resets the model.
 */
namespace Game.UI
{
	using App.UI;
	using TMPro;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;
	using Util.Tweens;

	public class InfiniteHeartsTimerCanvasLogic : PopUpDialogLogic
	{
		public Image heart;
		public Image heartBorder;
		public Image infinityImage;
		public TMP_Text timerLabel;
		public Image timerImage;

		public class InfiniteHeartsTimerCanvasModel : CanvasLogic.Model
		{
			public Tweener heartTweener;
			public Tweener timerTweener;
			public Tweener timerHideTweener;
			public bool animationsInitialized;
			public float heartAlpha;
			public float heartScale;
			public float infinityAlpha;
			public float infinityScale;
			public float timerAlpha;
			public float timerScale;
			public float bgAlpha;
			public float timerPulseAlphaMin = 0.15f;
			public float timerPulseAlphaMax = 0.8f;
			public float timerPulseProgress;
			public bool skipHeart;
			public bool heartShown;
			public bool timerShown;
			public bool hideTimer;
			public bool pulsate;
			public int infiniteHeartsDuration;
			public UnityAction onFinishCallback;

			/// <summary>
			/// Clears the phase flags and animationsInitialized, so the next Initialize rebuilds
			/// the tweeners. Alphas, scales, pulsate and the callback keep their values.
			/// </summary>
			public void Reset()
			{
				skipHeart = false;
				heartShown = false;
				timerShown = false;
				hideTimer = false;
				infiniteHeartsDuration = 0;
				animationsInitialized = false;
			}

			public void ResetTweeners()
			{
				heartTweener.Reset ();
				timerTweener.Reset ();
				timerHideTweener.Reset ();
			}

			public void InitializeTweeners()
			{
				// With skipHeart set, no heart sequence is built and heartShown starts true, so
				// UpdateAnimations goes straight to the timer phase.
				if (!skipHeart)
				{
					Tweener t1 = new FloatTweener (0.0f, 0.6f, (float alpha) => bgAlpha = alpha).SetDuration (0.3f);
					MultiTweener heartAppear = new MultiTweener
					(
						new FloatTweener (0.0f, 1.0f, (float alpha) => heartAlpha = alpha).SetDuration (0.15f),
						new FloatTweener (0.0f, 1.0f, (float scale) => heartScale = scale).SetDuration (0.5f).SetEasingCurve (Tweener.EasingCurve.OUT_BACK)
					);
					MultiTweener infinityAppear = new MultiTweener
					(
						new FloatTweener (0.0f, 1.0f, (float alpha) => infinityAlpha = alpha).SetDuration (0.1f),
						new FloatTweener (0.0f, 1.0f, (float scale) => infinityScale = scale).SetDuration (0.3f).SetEasingCurve (Tweener.EasingCurve.OUT_BACK)
					);
					WaitTweener wait = new WaitTweener (1.0f);
					MultiTweener heartDissapear = new MultiTweener
					(
						new FloatTweener (1.0f, 0.0f, (float scale) => heartScale = scale).SetDuration (0.5f).SetEasingCurve (Tweener.EasingCurve.IN_BACK),
						new FloatTweener (1.0f, 0.0f, (float alpha) => heartAlpha = alpha).SetDuration (0.15f)
					);
					MultiTweener infinityDissapear = new MultiTweener
					(
						new FloatTweener (1.0f, 0.0f, (float scale) => infinityScale = scale).SetDuration (0.3f).SetEasingCurve (Tweener.EasingCurve.IN_BACK),
						new FloatTweener (1.0f, 0.0f, (float alpha) => infinityAlpha = alpha).SetDuration (0.1f)
					);
					// The steps run in the listed order: background fade-in, heart appear,
					// infinity appear, a 1 s hold, then infinity leaves before the heart.
					heartTweener = new SequenceTweener (t1, heartAppear, infinityAppear, wait, infinityDissapear, heartDissapear);
				}
				else
				{
					heartShown = true;
				}

				// The background only reached 0.6 if the heart sequence ran. With skipHeart a
				// zero-length wait takes the fade-out's place.
				Tweener t2 = skipHeart ? (Tweener)new WaitTweener (0.0f) : new FloatTweener (0.6f, 0.0f, (float alpha) => bgAlpha = alpha).SetDuration (0.3f);
				timerTweener = new SequenceTweener
				(
					new MultiTweener
					(
						new FloatTweener (timerAlpha, 1.0f, (float alpha) => timerAlpha = alpha).SetDuration (1.15f),
						new FloatTweener (timerScale, 1.0f, (float scale) => timerScale = scale).SetDuration (0.5f).SetEasingCurve (Tweener.EasingCurve.OUT_BACK)
					),
					t2
				);
				animationsInitialized = true;
			}
		}

		public InfiniteHeartsTimerCanvasModel Model
		{
			// Casts the base class's model field through object to this canvas's model type.
			get { return (InfiniteHeartsTimerCanvasModel)(object)model; }
		}

		private void Awake()
		{
			// Hides every element before the first Update, so nothing flashes before the tweens
			// set alpha.
			heart.SetAlpha(0.0f);
			heartBorder.SetAlpha(0.0f);
			infinityImage.SetAlpha(0.0f);
			timerLabel.color = new Color (timerLabel.color.r, timerLabel.color.g, timerLabel.color.b, 0.0f);
			timerImage.color = new Color (timerImage.color.r, timerImage.color.g, timerImage.color.b, 0.0f);
		}

		private void OnDisable()
		{
			// Resetting here means a re-enabled canvas rebuilds its tweeners on the next
			// Initialize.
			if (Model != null)
				Model.Reset ();
		}

		public override void Initialize()
		{
			base.Initialize ();

			if (!Model.animationsInitialized)
				InitializeAnimations ();
		}

		private void InitializeAnimations()
		{
			Model.InitializeTweeners ();
		}

		public override void Update()
		{
			UpdateAnimations ();
			UpdateTimer ();
		}

		private void UpdateAnimations()
		{
			// Only one phase advances per frame, and each later phase waits for the earlier one's
			// flag.
			if (!Model.heartShown)
			{
				if (Model.heartTweener != null && !Model.heartTweener.IsDone)
				{
					Model.heartTweener.Update ();

					if (Model.heartTweener.IsDone)
						Model.heartShown = true;
				}
			}
			else if (!Model.timerShown)
			{
				if (!Model.timerTweener.IsDone)
				{
					Model.timerTweener.Update ();

					if (Model.timerTweener.IsDone)
					{
						Model.timerShown = true;
						// Pulsing begins only once the timer has fully appeared.
						Model.pulsate = true;
					}
				}
			}
			else if (Model.hideTimer)
			{
				// Create tween if doesn't exist yet or a previous hide already finished
				if (Model.timerHideTweener == null || Model.timerHideTweener.IsDone)
				{
					Model.timerHideTweener = new MultiTweener
					(
						new SequenceTweener
						(
							new WaitTweener(0.15f),
							new FloatTweener (Model.timerAlpha, 0.0f, (float alpha) => Model.timerAlpha = alpha).SetDuration (0.15f)
						),
						new FloatTweener (Model.timerScale, 0.0f, (float scale) => Model.timerScale = scale)
						.SetDuration (0.4f)
						.SetEasingCurve (Tweener.EasingCurve.IN_BACK)
					);
					// Finishing the hide tween triggers the callback, the canvas destruction and
					// the model reset.
					Model.timerHideTweener.SetOnFinish (OnPostDissapear);
				}

				if (!Model.timerHideTweener.IsDone)
				{
					Model.timerHideTweener.Update ();

					if (Model.timerHideTweener.IsDone)
					{
						// Clearing hideTimer hands control back to the pulse branch if the canvas
						// still exists.
						Model.hideTimer = false;
					}
				}
			}
			else if (Model.pulsate)
			{
				// At 2.5 per second, an alpha of 1.0 left by the show tween drops to 0.8 in 0.08
				// s. After that, alpha follows a lerp from 0.8 to 0.15 by |sin|³, so it sits at
				// 0.8 when sin is 0 and at 0.15 when |sin| is 1. One cycle takes π/2.5 ≈ 1.26 s.
				float pulseTimeDelta = 2.5f;

				if (Model.timerAlpha < Model.timerPulseAlphaMin)
					Model.timerAlpha = Mathf.Min (Model.timerAlpha + Time.deltaTime * pulseTimeDelta, Model.timerPulseAlphaMin);
				else if (Model.timerAlpha > Model.timerPulseAlphaMax)
					Model.timerAlpha = Mathf.Max (Model.timerAlpha - Time.deltaTime * pulseTimeDelta, Model.timerPulseAlphaMax);
				else
				{
					Model.timerPulseProgress += Time.deltaTime * pulseTimeDelta;
					Model.timerAlpha = Mathf.Lerp (Model.timerPulseAlphaMax, Model.timerPulseAlphaMin, Mathf.Pow (Mathf.Abs (Mathf.Sin (Model.timerPulseProgress)), 3.0f));
				}
			}

			if (Model.timerShown)
			{
				// The dim plane stays active only until the timer has been shown.
				dimPlane.gameObject.SetActive (false);
			}
			else
			{
				dimPlane.gameObject.SetActive (true);
			}

			heart.SetAlpha(Model.heartAlpha);
			heart.transform.localScale = new Vector3(Model.heartScale, Model.heartScale, Model.heartScale);
			heartBorder.SetAlpha(Model.heartAlpha);
			heartBorder.transform.localScale = new Vector3(Model.heartScale, Model.heartScale, Model.heartScale);

			infinityImage.SetAlpha(Model.infinityAlpha);
			infinityImage.transform.localScale = new Vector3 (Model.infinityScale, Model.infinityScale, Model.infinityScale);

			timerLabel.color = new Color(timerLabel.color.r, timerLabel.color.g, timerLabel.color.b, Model.timerAlpha);
			// Scales the label's parent, so anything under that parent scales with the timer.
			timerLabel.transform.parent.transform.localScale = new Vector3(Model.timerScale, Model.timerScale, Model.timerScale);
			timerImage.color = new Color(timerImage.color.r, timerImage.color.g, timerImage.color.b, Model.timerAlpha);

			dimPlane.GetComponent<Renderer>().material.SetColor("_Color", new Color(0, 0, 0, Model.bgAlpha));
		}

		private void UpdateTimer()
		{
			// For example, 125 gives 2 and 5, shown as "02:05". Minutes are not capped, so 6000
			// shows "100:00".
			int min = Model.infiniteHeartsDuration / 60, sec = Model.infiniteHeartsDuration % 60;
			timerLabel.text = (min < 10 ? "0" : "") + min + ":" + (sec < 10 ? "0" : "") + sec;
		}

		protected override void OnPreAppear()
		{

		}

		/// <summary>
		/// Order matters here. The callback runs first, the dim plane is re-enabled before the
		/// canvas goes away, and Reset comes last so the next showing rebuilds its tweeners.
		/// </summary>
		protected override void OnPostDissapear()
		{
			if (Model.onFinishCallback != null)
				Model.onFinishCallback ();

			// restore the plane in case we destroy the canvas abruptly
			dimPlane.gameObject.SetActive(true);

			// destroy the canvas
			CanvasLogic canvas = transform.parent.GetComponent<CanvasLogic>();
			UIManager.Instance.DestroyCanvas(canvas);
			Model.Reset();
		}
	}
}
