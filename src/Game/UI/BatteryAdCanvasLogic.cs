/*
 * Shows a timed advertisement screen that fades in and calls back after twenty seconds. Awake
 * tilts the battery image and creates the fade coroutine. Update steps that coroutine by hand,
 * advances the timer, fires the stored callback once, and rewrites the countdown label.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Util.Tweens;

namespace Game.UI
{
	public class BatteryAdCanvasLogic : MonoBehaviour
	{
		public CanvasGroup myCanvasGroup;
		public Image batteryImage;
		public Text adText;
		public Text countdownText;

		private UnityAction onFinishCallback;
		private IEnumerator anim;

		private float adTimer;

		private void Awake()
		{
			// Tilts the battery image 30 degrees clockwise about the view axis.
			this.batteryImage.transform.localRotation = Quaternion.AngleAxis(-30f, Vector3.forward);
			// The enumerator is never passed to StartCoroutine; Update advances it with MoveNext
			// every frame instead.
			this.anim = this.AnimateBattery();

		}

		public void Initialize(UnityAction onFinishCallback)
		{
			this.onFinishCallback = onFinishCallback;
		}

		/// <summary>
		/// Fades the canvas group alpha from 0 to 1 over one second, driven by a MultiTweener that
		/// starts at once and is fed Time.deltaTime on each step.
		/// </summary>
		IEnumerator AnimateBattery()
		{
			var alphaTweener = new FloatTweener(new FloatTweenModel()
			{
				onUpdate = (value) => 
				{
					this.myCanvasGroup.alpha = value;
				},
				fromValue = 0f,
				toValue = 1f,
				duration = 1f
			});

			var animTweener = new MultiTweener(new MultiTweenModel()
			{
				tweeners = new Tweener[] { alphaTweener },
				loopCount = null,
				autoStart = true,
			});

			while (true)
			{
				animTweener.UpdateForCoroutine(Time.deltaTime);
				yield return null;
			}
		}

		private void Update()
		{
			if (this.anim != null)
			{
				anim.MoveNext();
			}
			// The clamp keeps the countdown at zero rather than negative. For example, after 5
			// seconds the label shows 15 seconds.
			this.adTimer = Mathf.Min(this.adTimer + Time.deltaTime, 20f);
			if (this.adTimer >= 20f && this.onFinishCallback != null)
			{
				// The field is cleared before the callback runs, so the callback fires at most
				// once. A callback that calls Initialize again keeps its new value.
				var callback = this.onFinishCallback;
				this.onFinishCallback = null;
				callback();
			}
			// Countdown shows 20 seconds minus adTimer; adTimer advances each frame up to
			// the full 20 seconds.
			this.countdownText.text = "Advertisement ends in " + EnergyMenuCanvasLogic.GetClockDisplayString(TimeSpan.FromSeconds(20 - this.adTimer));
		}
	}
}
