/*
 * Pulses a GameObject's scale around the scale captured in Awake: progress advances by deltaTime ×
 * speed, and the scale is multiplied by 1 + sin(progress) × amount, so the defaults swing between
 * 0.96× and 1.04× about every 1.57 s.
 */
using UnityEngine;

namespace Util
{
    public class Pulsation : MonoBehaviour
    {
	    private float progress;
		private Vector3 initialScale;
		
		public float amount = 0.04f;
	    public float speed = 4.0f;
		
		public bool ignoreY = false;
		public bool ignoreZ = false;
		
		public bool play = true;
				
		private void Awake()
		{
			Reset();
			initialScale = transform.localScale;
		}
		
		public void Reset()
		{
			progress = 0.0f;
		}
		
		// Update is called once per frame
		void Update()
		{
			if (play)
			{
				progress += Time.deltaTime * speed;
				
				float multiplier = 1.0f + (Mathf.Sin (progress) * amount);
				
				transform.localScale = new Vector3 (initialScale.x * multiplier, ignoreY ? initialScale.y : initialScale.y * multiplier, ignoreZ ? initialScale.z : initialScale.z * multiplier);
			}
			else
			{
				// With play off, the scale snaps back to the captured one.
				transform.localScale = initialScale;
			}
		}
	}
}
