/*
 * Blinks an Image by switching its alpha between the value read at Start and zero. It stays
 * visible for the first half of each duration-long cycle and repeats every cycle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Util.Tweens {
	// Tweens a blinking image
	public class ImageBlinker : Tweener {
		private Image img;
		private bool state;
		private float visibleAlpha;

		public ImageBlinker(Image img) {
			this.img = img;
		}
		
		public override void Start() {
			base.Start();
			
			visibleAlpha = img.color.a;
		}
		
		/// <summary>
		/// Replaces the base Update so the timer wraps instead of ending: with duration 1, timer
		/// 1.2 becomes 0.2.
		/// </summary>
		public override void Update() {
			if(!started) {
				Start();
			}
			
			if(!done) {
				timer += Time.deltaTime;
				if(timer >= duration) {
					timer -= duration;
				}
				
				float t = Mathf.Clamp(timer / duration, 0.0f, 1.0f);
				
				SwitchState(t < 0.5f);
			}
		}
		
		// Switches the current state of the blinker
		private void SwitchState(bool newState) {
			// Alpha is only written when the half changes, not on every frame.
			if(state != newState) {
				state = newState;
				
				if(state) {
					ImageUtility.SetAlpha(img, visibleAlpha); 
				} else {
					ImageUtility.SetAlpha(img, 0.0f);
				}
			}
		}
	}
}
