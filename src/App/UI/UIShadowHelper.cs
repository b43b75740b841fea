/*
 * Ensures that at most one camera in a layer list has its FSPShadowROController components clear
 * the shadow texture: the last active camera that carries such controllers. The constructor calls
 * Init, which does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.UI
{
    public class UIShadowHelper
    {
        public UIShadowHelper()
        {
            Init();
        }

        private void Init()
        {
        }

        /// <summary>
        /// Turns off clearShadowTexture on the shadow controllers of all cameras,
        /// then turns it on for the last active camera that has such controllers.
        /// </summary>
        public void SetClearingUIShadowROControllers(List<UIManager.UICameraInfo> cameraLayerList, int clearLayerIdx)
        {
            // Stays -1 when no active camera has controllers; otherwise later matches overwrite
            // earlier ones, so cameras 0 and 2 both qualifying gives idx 2.
            var idx = -1;
            for (var layer = 0; layer < cameraLayerList.Count; layer++)
            {
                var allClearShadowRoScrList = cameraLayerList[layer].cameraComponent.GetComponents<FSPShadowROController>();
                var allExist = allClearShadowRoScrList != null && allClearShadowRoScrList.Length > 0;
                if (allExist && cameraLayerList[layer].cameraComponent.gameObject.activeInHierarchy)
                {
                    idx = layer;
                }
                // Clearing is switched off on every camera, active or not, before one is chosen.
                foreach (var controller in allClearShadowRoScrList)
                {
                    controller.clearShadowTexture = false;
                }
            }
            // With no qualifying camera, every controller is left with clearing off.
            if (idx != -1)
            {
                var allClearShadowRoScrList = cameraLayerList[idx].cameraComponent.GetComponents<FSPShadowROController>();
                foreach (var controller in allClearShadowRoScrList)
                {
                    controller.clearShadowTexture = true;
                }
            }
        }
    }
}
