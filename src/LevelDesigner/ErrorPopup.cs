/*
 * Shows error text in the registered popup, or logs it when no popup has registered itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LevelDesigner
{
	public class ErrorPopup
	{
		public static ErrorPopupMessageLogic popupMessageLogic = null;

		public static void PopupMessage(string message)
		{
			if (popupMessageLogic == null)
			{
				Debug.LogError(message);
				return;
			}
			popupMessageLogic.ShowMessage(message);
		}
	}
}
