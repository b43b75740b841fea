/*
 * Covers the view with an image in fromColor on a fully opaque canvas group, then fades the
 * group's alpha from 1 to 0 over duration seconds and destroys its own GameObject. Update steps
 * the Animate enumerator by hand, one yield per frame, instead of using StartCoroutine.
 */
using System.Collections;
using Util.Tweens;
using UnityEngine;
using UnityEngine.UI;

namespace Util
{
    public class QuickFadeFromColorLogic : MonoBehaviour
    {
		public Color fromColor = Color.black;
		public float duration = 0.5f;
		
		public CanvasGroup canvasGroup;
		public Image image;

		IEnumerator anim;
		
		void Awake ()
		{
			canvasGroup.alpha = 1;
			image.color = fromColor;
		}
			
		void Start ()
		{
			anim = Animate ();
		}
		
		private void Update()
		{
			if (anim != null)
			{
				anim.MoveNext();
			}
		}
		
		IEnumerator Animate ()
		{
			Tweener fadeTween = new FloatTweener (1, 0, delegate (float value) {
				canvasGroup.alpha = value;
			}, false).SetDuration (duration);
			
			while (!fadeTween.IsDone)
			{
				yield return null;
				fadeTween.Update ();
			}
			
			Destroy (gameObject);
		}
    }
}
