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

		void Destroy()
		{
			gameObject.SetActive(false);
		}
	}
}
