/*
 * Shows the 3D vending machine as a pop-up shop. SpawnVendingMachineShop takes the machine from a
 * pool, rotates it and stores it in the model. Initialize parents the machine under vmParent and
 * wires its VendingMachineController's back, buy, select and hide-finished callbacks to this
 * panel. Closing goes through the machine: OnBackPressed asks it to hide, and only its
 * hide-finished callback runs the close callback and closes the dialog. After the dialog
 * disappears, the machine goes back to the pool and the canvas is destroyed. Zoom settings follow
 * the device orientation and are recomputed on each orientation change.
 */
#define SOUND_ON
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Events;
using App.UI;
using Util.Tweens;
using Util;

namespace Game.UI
{
    public class VMShopPanelLogic : PopUpDialogLogic
    {

        #region Model

        public class VMShopPanelModel : CanvasLogic.Model
        {
            public GameObject vmInstance;
            public PooledObject vmInstancePooledObject;
            public SectionController sectionController;

            public LevelLoaderLogic.LevelPrefData levelPrefData;

            public UnityAction onShopClosedCallback;
            public UnityAction onClickBuyCallback;

        }

        private VMShopPanelModel Model
        {
            get
            {
                return (VMShopPanelModel)this.model;
            }
        }

        #endregion

        public GameObject vmShopPanelRoot;
        public Transform vmParent;

        /// <summary>
        /// Fetched from the machine instance on the first Initialize and kept afterwards.
        /// </summary>
        private VendingMachineController vmCtrl;
        public VendingMachineController VMCtrl
        {
            get
            {
                return vmCtrl;
            }
        }

        private UIManager uiManager;

        private void Awake()
        {
            // Back input is routed to OnBackPressed, so it also goes through the machine's hide
            // animation.
            this.RegisterOnQuitTriggers(OnBackPressed);

            uiManager = UIManager.Instance;
            uiManager.OnOrientationChangeCallback += OnOrientationChange;
            RefreshShopZoom();
        }

        private void OnDestroy()
        {
            if (uiManager != null)
                uiManager.OnOrientationChangeCallback -= OnOrientationChange;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The panel root stays hidden until OnPreAppear, which also starts the machine's
            // show-up.
            vmShopPanelRoot.SetActive(false);

            // Parenting with false keeps local values, which are then reset so the machine sits at
            // vmParent's origin at unit scale. The rotation set at spawn time is kept.
            Model.vmInstance.transform.SetParent(vmParent, false);
            Model.vmInstance.transform.localPosition = Vector3.zero;
            Model.vmInstance.transform.localScale = Vector3.one;
            if (vmCtrl == null)
            {
                vmCtrl = Model.vmInstance.GetComponent<VendingMachineController>();
            }
            vmCtrl.canvasObject = gameObject;
            vmCtrl.OnBackPressedCallback = OnBackPressed;
            vmCtrl.OnBuyPressedCallback = OnBuyPressed;
            vmCtrl.OnItemSelectedCallback = OnItemSelected;
            vmCtrl.OnHideFinishedCallback = OnCloseFinished;
            vmCtrl.shopPanelLogic = this;

            UpdateLayers(Model.vmInstance);

            RefreshShopZoom();
        }

        public void OnBuyPressed()
        {
            if (Model.onClickBuyCallback != null)
                Model.onClickBuyCallback();
        }

        public void OnBackPressed()
        {
            // Does not close the dialog directly; closing continues in OnCloseFinished once the
            // machine has finished hiding.
            vmCtrl.Hide();
        }

        private void OnCloseFinished()
        {
            if (Model.onShopClosedCallback != null)
                Model.onShopClosedCallback();

            // The close callback runs before the dialog starts retracting.
            CloseDialog(PopUpDialogLogic.RetractBehaviour.FinishHim);
        }

        private void OnItemSelected(App.Purchases.ADProduct product)
        {
        }

        protected override void OnPreAppear()
        {
            vmShopPanelRoot.SetActive(true);
            vmCtrl.ShowUp();
        }

        protected override void OnPostDissapear()
        {
            var uiManager = UIManager.Instance;
            // The pooled machine is returned before the canvas that still parents it is destroyed.
            uiManager.DespawnPooledObject(Model.vmInstancePooledObject);
            uiManager.DestroyCanvas(transform.parent.GetComponent<CanvasLogic>());
        }

        public void OnOrientationChange()
        {
            RefreshShopZoom();
        }

        private void RefreshShopZoom()
        {
            // Skipped while the object is inactive in the hierarchy. SpawnVendingMachineShop calls
            // it again after initialization.
            if (!gameObject.activeInHierarchy)
                return;

            var currentOrientation = uiManager.CurrentOrientation;

            // Landscape gives 0 and 0.55, and other orientations give 0.9 and 0.63. Off mobile and
            // without DesktopPlatform the portrait test is used instead, with the same pairs
            // swapped.
            if (Application.isMobilePlatform || UIManager.Instance.DesktopPlatform)
            {
                if (currentOrientation == DeviceOrientation.LandscapeLeft || currentOrientation == DeviceOrientation.LandscapeRight)
                {
                    ratioScaler = 0.0f;
                    zoomFactor = 0.55f;
                }
                else
                {
                    ratioScaler = 0.9f;
                    zoomFactor = 0.63f;
                }
            }
            else
            {
                if (currentOrientation == DeviceOrientation.Portrait || currentOrientation == DeviceOrientation.PortraitUpsideDown)
                {
                    ratioScaler = 0.0f;
                    zoomFactor = 0.55f;
                }
                else
                {
                    ratioScaler = 0.9f;
                    zoomFactor = 0.63f;
                }
            }

            // After the zoom values change, the UIManager is asked for the canvas size of the
            // parent CanvasLogic; without a parent this step is skipped.
            if (transform.parent != null)
                uiManager.GetCanvasSizeForCurrentResolution(transform.parent.GetComponent<CanvasLogic>());
        }

        public override void Update()
        {
            base.Update();
        }

        public static CanvasLogic SpawnVendingMachineShop(UnityAction closeCallback)
        {
            App.StaticGameData.FMODManager.TriggerEvent("event:/VM/On_Appear", false);
            var uiManager = UIManager.Instance;
            var canvasLogic = uiManager.SpawnCanvasLogic(UIPrefabKey.VendingMachineCanvas, null);
            var canvasModel = new VMShopPanelModel();

            PooledObject poolutilGO;

            var vmPrefab = uiManager.UIPrefabs[UIPrefabKey.VendingMachineObject];
            uiManager.TrySpawnFromPool(vmPrefab, out poolutilGO);

            // Turns the machine 90 degrees about Y; Initialize keeps this rotation when it
            // reparents the machine.
            poolutilGO.transform.localRotation = Quaternion.Euler(0.0f, -90.0f, 0.0f);

            canvasModel.vmInstance = poolutilGO.gameObject;
            canvasModel.vmInstancePooledObject = poolutilGO;
            canvasModel.onShopClosedCallback = closeCallback;

            var vmCtrl = canvasModel.vmInstance.GetComponent<VendingMachineController>();
            var shopController = vmCtrl.ShopController;

            // Initialize runs inside this call, so the zoom refresh below sees a panel that is
            // already wired and possibly active.
            canvasLogic.SetModelAndInitialize(canvasModel);
            canvasLogic.GetCurrentCanvas().GetComponent<VMShopPanelLogic>().RefreshShopZoom();

            return canvasLogic;
        }

    }

}
