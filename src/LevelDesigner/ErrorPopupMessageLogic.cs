using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace LevelDesigner
{
	public class ErrorPopupMessageLogic : MonoBehaviour
	{
		public CanvasGroup canvasGroup;
		public Text errorText;

		IEnumerator anim = null;

		void Start()
		{
			// Registers before deactivating, so the popup can later be shown while hidden.
			ErrorPopup.popupMessageLogic = this;
			
			gameObject.SetActive(false);	// comment out this line to design errorbox
		}

		/// <summary>
		/// Steps the current animation enumerator once per frame, without a coroutine.
		/// </summary>
		void Update()
		{
			if (anim != null)
			{
				anim.MoveNext();
			}
		}

		/// <summary>
		/// Shows the message: the box fades in, stays for a few seconds, then fades out and hides.
		/// </summary>
		public void ShowMessage(string message)
		{
			errorText.text = message;
			gameObject.SetActive(true);
			anim = AnimateMessage();
		}

		IEnumerator AnimateMessage()
		{
			for (float t = 0f; t < 1f; t += Time.deltaTime * 4f)
			{
				canvasGroup.alpha = t;
				yield return null;
			}
			canvasGroup.alpha = 1f;
			for (float t = 0f; t < 3f; t += Time.deltaTime)
			{
				yield return null;
			}
			for (float t = 1f; t > 0f; t -= Time.deltaTime * 4f)
			{
				canvasGroup.alpha = t;
				yield return null;
			}
			canvasGroup.alpha = 0f;
			anim = null;
			Destroy();
		}

		void Destroy()
		{
			gameObject.SetActive(false);
		}
	}
}
