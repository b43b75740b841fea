/*
 * Finds an object's camera by asking the UI manager for the UI camera of that object's layer.
 */
using UnityEngine;

namespace App.UI
{
	public class UICameraFinder: FSPCameraFinder
	{
		public UICameraFinder()
		{
		}

		public override Camera FindCameraForObject(GameObject obj)
		{
			return UIManager.Instance.FindUICameraForLayer(obj.layer);
		}
	}
}
