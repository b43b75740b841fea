/*
 * Creates the energy and currency indicators as children of this HUD when it wakes. Each indicator
 * gets the same open/close pair of handlers, so either indicator's overlay drives one shared busy
 * flag.
 */
using Game.UI;
using UnityEngine;

namespace Street
{
    public class StreetHudCanvasLogic : MonoBehaviour
    {
        public Object hcIndicatorPrefab;
        [HideInInspector]
        public CurrencyIndicatorLogic hcIndicator;
        public Object energyIndicatorPrefab;
        [HideInInspector]
        public EnergyIndicatorLogic energyIndicator;
        
        /// <summary>
        /// True between an indicator's overlay open and close callbacks. Because both indicators
        /// share this flag, closing either one clears it.
        /// </summary>
        public bool busy;

        private void Awake()
        {
            var energyIndicatorObj = GameObjectExtensions.AddPrefabAsChild(gameObject, energyIndicatorPrefab);
            energyIndicator = energyIndicatorObj.GetComponent<EnergyIndicatorLogic>();
            energyIndicator.Initialize(OnOverlayOpen, OnOverlayClose);

            var hcIndicatorObj = GameObjectExtensions.AddPrefabAsChild(gameObject, hcIndicatorPrefab);
            hcIndicator = hcIndicatorObj.GetComponent<CurrencyIndicatorLogic>();
            hcIndicator.Initialize(OnOverlayOpen, OnOverlayClose);
        }
        
        private void OnOverlayOpen()
        {
            busy = true;
        }
        
        private void OnOverlayClose()
        {
            busy = false;
        }

        public void ShowEnergyIndicator()
        {
            energyIndicator.ShowEnergyIndicator();
        }
    }
}
