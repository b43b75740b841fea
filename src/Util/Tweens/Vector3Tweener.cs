/*
 * Eases from a fixed origin to a destination and hands each value to a setter callback, so it can
 * drive any Vector3 property. The origin is set at construction, not read at Start.
 */
using UnityEngine;

namespace Util.Tweens
{
	public class Vector3Tweener : Tweener
	{
		public delegate void Vector3SetterCallback(Vector3 v);

		Vector3 origin;
		Vector3 destination;
		Vector3SetterCallback setter;

		public Vector3Tweener(Vector3 origin, Vector3 destination, Vector3SetterCallback setter)
		{
			this.origin = origin;
			this.destination = destination;
			this.setter = setter;
		}

		protected override void PerformEasing(float t)
		{
			t = EaseValue(Mathf.Clamp(t, 0f, 1f), easingCurve);
			setter(GameMath.LerpWithoutClamping(origin, destination, t));
		}
	}
}
