/*
 * Base class for time-driven tweens. Update advances a timer by Time.deltaTime, divides it by
 * duration and passes that progress to PerformEasing, which subclasses override to apply a value.
 * Start runs lazily on the first Update or Prime, so subclasses can capture starting values then.
 * Setters return the tweener for chaining, EaseValue maps progress through the selected curve, and
 * GetCoroutine steps the tween once per frame until it is done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Util.Tweens
{
	public abstract class Tweener
	{
		public enum EasingCurve
		{
			LINEAR,
			SMOOTH_STEP,
			IN_SINUSOIDAL,
			IN_QUADRATIC,
			IN_CUBIC,
			IN_QUARTIC,
			IN_QUINTIC,
			IN_EXPONENTIAL,
			IN_CIRCULAR,
			IN_BOUNCE,
			IN_BACK,

			OUT_SINUSOIDAL,
			OUT_QUADRATIC,
			OUT_CUBIC,
			OUT_QUARTIC,
			OUT_QUINTIC,
			OUT_EXPONENTIAL,
			OUT_CIRCULAR,
			OUT_BOUNCE,
			OUT_ELASTIC,
			OUT_BACK,

			IN_OUT_SINUSOIDAL,
			IN_OUT_QUADRATIC,
			IN_OUT_CUBIC,
			IN_OUT_QUARTIC,
			IN_OUT_QUINTIC,
			IN_OUT_EXPONENTIAL,
			IN_OUT_CIRCULAR,
			IN_OUT_BOUNCE,

			ANIMATION_CURVE,
			ANIMATION_CURVE_UNSCALED,

			LINEAR_TO_EASE_OUT_ELASTIC,
			SHARP_ELASTIC
		}

		public delegate void Callback();

		protected float duration = 1f;
		public EasingCurve easingCurve = EasingCurve.SMOOTH_STEP;
		public Callback onFinish;

		protected float timer;

		protected bool done = false;
		protected bool started = false;
		/// <summary>
		/// animationCurve is read only by the two ANIMATION_CURVE modes, and easingInterpolator
		/// only by LINEAR_TO_EASE_OUT_ELASTIC.
		/// </summary>
		protected AnimationCurve animationCurve;
		protected ExponentialInterpolator easingInterpolator;

		protected Tweener()
		{
		}

		public virtual Tweener SetEasingCurve(EasingCurve easingCurve)
		{
			this.easingCurve = easingCurve;
			return this;
		}
		/// <summary>
		/// For LINEAR_TO_EASE_OUT_ELASTIC: the interpolator, read at the tween's progress (0..1),
		/// gives the share of the elastic curve in the blend.
		/// </summary>
		public virtual Tweener SetEasingCurve(EasingCurve easingCurve, ExponentialInterpolator interpolator)
		{
			this.easingInterpolator = interpolator;
			return SetEasingCurve(easingCurve);
		}
		/// <summary>
		/// This also selects the curve mode; with unscaled set, the curve is sampled at elapsed
		/// seconds instead of at normalized progress.
		/// </summary>
		public virtual Tweener SetAnimationCurve(AnimationCurve animationCurve, bool unscaled = false)
		{
			if (unscaled)
			{
				easingCurve = EasingCurve.ANIMATION_CURVE_UNSCALED;
			}
			else
			{
				easingCurve = EasingCurve.ANIMATION_CURVE;
			}
			this.animationCurve = animationCurve;
			return this;
		}

		public virtual Tweener SetDuration(float duration)
		{
			this.duration = duration;
			return this;
		}
		public virtual Tweener SetOnFinish(Callback onFinish)
		{
			this.onFinish = onFinish;
			return this;
		}

		public bool IsDone
		{
			get { return done; }
		}

		public float Duration
		{
			get { return duration; }
			set { SetDuration(value); }
		}

		public virtual void Start()
		{
			started = true;
		}

		/// <summary>
		/// Applies progress 0 at once, so the target shows its starting value before the first
		/// Update; the timer does not move.
		/// </summary>
		public virtual Tweener Prime()
		{
			if (!started)
			{
				Start();
			}
			PerformEasing(0);
			return this;
		}

		public virtual void Update()
		{
			if (!started)
			{
				Start();
			}

			if (!done)
			{
				timer += Time.deltaTime;
				// With a duration of 0.5 and 0.2 s frames, t runs 0.4, 0.8, 1.2, so the tween
				// finishes on the third Update with t above 1, which subclasses clamp. onFinish
				// fires once because done blocks later passes. A zero duration gives infinite t
				// after any positive deltaTime.
				float t = timer / duration;
				PerformEasing(t);
				if (t >= 1f)
				{
					done = true;

					if (onFinish != null)
					{
						onFinish();
					}
				}
			}
		}

		protected virtual void PerformEasing(float t)
		{
		}

		/// <summary>
		/// Keeps started set, so Start and any starting values captured there are not taken again
		/// on replay.
		/// </summary>
		public virtual void Reset()
		{
			done = false;
			timer = 0;
		}

		public float EaseValue(float t, EasingCurve curve)
		{
			switch (curve)
			{
				case EasingCurve.LINEAR:
					return t;
				case EasingCurve.SMOOTH_STEP:
					return Mathf.SmoothStep(0f, 1f, t);

				case EasingCurve.IN_QUADRATIC:
					return t * t;
				case EasingCurve.OUT_QUADRATIC:
					return t * (2f - t);
				case EasingCurve.IN_OUT_QUADRATIC:
					return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;

				case EasingCurve.IN_CUBIC:
					return t * t * t;
				case EasingCurve.OUT_CUBIC:
					// The pre-decrement shifts t to t − 1 for the rest of the expression: at 0.5,
					// OUT_CUBIC gives (−0.5)³ + 1 = 0.875.
					return (--t) * t * t + 1f;
				case EasingCurve.IN_OUT_CUBIC:
					return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;

				case EasingCurve.IN_QUARTIC:
					return t * t * t * t;
				case EasingCurve.OUT_QUARTIC:
					return 1f - (--t) * t * t * t;
				case EasingCurve.IN_OUT_QUARTIC:
					return t < 0.5f ? 8f * t * t * t * t : 1f - 8f * (--t) * t * t * t;

				case EasingCurve.IN_QUINTIC:
					return t * t * t * t * t;
				case EasingCurve.OUT_QUINTIC:
					return 1f + (--t) * t * t * t * t;
				case EasingCurve.IN_OUT_QUINTIC:
					return t < 0.5f ? 16f * t * t * t * t * t : 1f + 16f * (--t) * t * t * t * t;

				case EasingCurve.IN_SINUSOIDAL:
					return 1f - Mathf.Cos(t * Mathf.PI / 2f);
				case EasingCurve.OUT_SINUSOIDAL:
					return Mathf.Sin(t * Mathf.PI / 2f);
				case EasingCurve.IN_OUT_SINUSOIDAL:
					return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;

				case EasingCurve.IN_EXPONENTIAL:
					return Mathf.Pow(2f, 10f * (t - 1f));
				case EasingCurve.OUT_EXPONENTIAL:
					return 1f - Mathf.Pow(2f, -10f * t);
				case EasingCurve.IN_OUT_EXPONENTIAL:
					return t < 0.5f ? Mathf.Pow(2f, 10f * (t * 2 - 1)) / 2f : -(Mathf.Pow(2f, -10f * (2f * t - 1f)) / 2f) + 1f;

				case EasingCurve.IN_CIRCULAR:
					return 1f - Mathf.Sqrt(1f - t * t);
				case EasingCurve.OUT_CIRCULAR:
					return Mathf.Sqrt(1f - (--t) * t);
				case EasingCurve.IN_OUT_CIRCULAR:
					// t is doubled so that each half is a quarter circle scaled into half the
					// output; the second half shifts t into −1..0.
					t *= 2;
					if (t < 1)
					{
						return (1f - Mathf.Sqrt(1f - t * t)) / 2f;
					}
					else
					{
						t -= 2;
						return (Mathf.Sqrt(1f - t * t) + 1f) / 2f;
					}

				case EasingCurve.IN_BOUNCE:
					return 1f - EaseValue(1f - t, EasingCurve.OUT_BOUNCE);
				case EasingCurve.OUT_BOUNCE:
					// Four parabolic arcs split at 1, 2 and 2.5 over 2.75. t = 0.5 falls in the
					// second arc: 7.5625 × (0.5 − 0.5455)² + 0.75 ≈ 0.766.
					if (t < (1f / 2.75f))
					{
						return 7.5625f * t * t;
					}
					else if (t < (2f / 2.75f))
					{
						float c1 = 7.5625f;
						return c1 * (t -= (1.5f / 2.75f)) * t + 0.75f;
					}
					else if (t < (2.5f / 2.75f))
					{
						float c2 = 7.5625f;
						return c2 * (t -= (2.25f / 2.75f)) * t + 0.9375f;
					}
					else
					{
						float c3 = 7.5625f;
						return c3 * (t -= (2.625f / 2.75f)) * t + 0.984375f;
					}
				case EasingCurve.IN_OUT_BOUNCE:
					return t < 0.5f ? EaseValue(t * 2f, EasingCurve.IN_BOUNCE) * 0.5f : EaseValue(t * 2f - 1f, EasingCurve.OUT_BOUNCE) * 0.5f + 0.5f;
				case EasingCurve.OUT_ELASTIC:
					float c4 = 1.70158f;
					float p = 0.3f;
					float a = 0;
					// Because a starts at 0, the first branch sets amplitude 1 and shift p / 4 =
					// 0.075, where the sine is zero and the curve equals 1.
					if (t == 0) return 0;
					if (t == 1) return 1;
					if (a < 1)
					{
						a = 1;
						c4 = p / 4;
					}
					else
					{
						c4 = p / (2 * Mathf.PI) * Mathf.Asin(1 / a);
					}
					return a * Mathf.Pow(2, -10 * t) * Mathf.Sin((t - c4) * (2 * Mathf.PI) / p) + 1;
				case EasingCurve.LINEAR_TO_EASE_OUT_ELASTIC:
					// Linear blended with OUT_ELASTIC; the elastic share is the interpolator's value
					// at t, or t itself without one, so the motion turns elastic toward the end.
					float elasticShare = easingInterpolator != null ? easingInterpolator.Evaluate(t) : t;
					return Mathf.Lerp(t, EaseValue(t, EasingCurve.OUT_ELASTIC), elasticShare);
				case EasingCurve.SHARP_ELASTIC:
					// OUT_ELASTIC with half the period (0.15) and twice the decay: quicker, smaller
					// wobbles that settle sooner.
					if (t == 0) return 0;
					if (t == 1) return 1;
					return Mathf.Pow(2, -20 * t) * Mathf.Sin((t - 0.0375f) * (2 * Mathf.PI) / 0.15f) + 1;
				case EasingCurve.IN_BACK:
					// IN_BACK dips below 0 early: t = 0.5 gives 0.25 × (1.35079 − 1.70158) ≈
					// −0.088. OUT_BACK mirrors this and peaks above 1.
					return t * t * (2.70158f * t - 1.70158f);
				case EasingCurve.OUT_BACK:
					return (t = t - 1) * t * (2.70158f * t + 1.70158f) + 1;
				case EasingCurve.ANIMATION_CURVE:
					return animationCurve.Evaluate(t);
				case EasingCurve.ANIMATION_CURVE_UNSCALED:
					// This uses elapsed seconds in timer, not t, so the curve's time axis is in
					// seconds and the caller's clamp has no effect.
					return animationCurve.Evaluate(timer);
			}
			// Reached only for values outside the declared members, which then ease linearly.
			return t;
		}

		/// <summary>
		/// Sets the clock without applying easing; the next Update adds deltaTime to it and applies
		/// the result.
		/// </summary>
		public virtual void AdvanceToTime(float timer)
		{
			this.timer = timer;
		}

		/// <summary>
		/// Yields before each Update, so the first step comes a frame after the coroutine starts.
		/// </summary>
		public IEnumerator GetCoroutine()
		{
			while (!this.IsDone)
			{
				yield return null;
				this.Update();
			}
			yield break;
		}
	}
}
