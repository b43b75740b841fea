/*
 * Prepares shop placement by reading the orientation from the VMShopPanelLogic on the same object.
 * It also finds the "RootOffset" child anywhere below. It loads the portrait or landscape screen
 * prefab from Resources unless one is already assigned. The offset and scale fields are only held
 * here for other code to read.
 */
using Game;
using UnityEngine;

namespace Game.UI
{
	public class VMShopPlacementConfig : MonoBehaviour
	{
		public bool portrait;
		public float offsetX;
		public float offsetY;
		public float scaleOffset;
		public Object targetPrefab;
		public Transform rootOffset;

		public void Init()
		{
			// Init requires a VMShopPanelLogic on this object, since isLandscape is read from it
			// without a null check.
			VMShopPanelLogic api = this.GetComponent<VMShopPanelLogic>();

			this.portrait = !api.isLandscape;
			this.rootOffset = TransformUtility.FindChildRecursive(base.gameObject.transform,"RootOffset");

			// A prefab set in the inspector is kept. A failed load is only logged, and
			// targetPrefab stays null.
			if (targetPrefab == null) 
			{
	            if (portrait )
	            {
	                targetPrefab = ResourcesUtility.Load("UI3D/Prefabs/VMShopScreenPortrait");
	
	                Debug.Log("TargetPrefab: " + targetPrefab);
	                if (targetPrefab == null)
	                {
	                    Debug.Log("Failed to load prefab!");
	                }
	            }
	            else
	            {
					targetPrefab = ResourcesUtility.Load("UI3D/Prefabs/VMShopScreenLandscape");

	                Debug.Log("TargetPrefab: " + targetPrefab);
	                if (targetPrefab == null)
	                {
	                    Debug.Log("Failed to load prefab!");
	                }
	            }
			}	
		}
	}
}
