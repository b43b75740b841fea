/*
 * Runs a pop-up that either asks the player to confirm a vending-machine purchase or shows a
 * locked-item notice, together with the player's inventory widget. SpawnVMShopConfirm spawns the
 * canvas, fills a VMShopConfirmModel and passes it to SetModelAndInitialize. Initialize then picks
 * the layout from the model, places the preview object and hands an appear coroutine and a
 * collapse tweener to the base dialog. The window grows and shrinks only along Y through SetScale,
 * which depends on the scale Initialize stores in the model. When the dialog closes, the model's
 * pre-disappear action runs and the inventory widget hides; after the dialog has disappeared, the
 * parent canvas is destroyed.
 */
#define SOUND_ON
using System.Collections;
using System.Collections.Generic;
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
	public class VMShopConfirmLogic : PopUpDialogLogic
	{

        #region Model

        public class VMShopConfirmModel : CanvasLogic.Model
        {
            public VendingMachineController vmCtrl;
            public string title;
            public string description;
            public string okButtonLabel;

            /// <summary>
            /// Taken from the window's x scale in Initialize. SetScale uses it as the full size on
            /// every axis.
            /// </summary>
            public float initialScale;

            public GameObject previewObject;

            /// <summary>
            /// Its integer value indexes the layouts array.
            /// </summary>
            public VMShopConfirmLayout dialogType;

            /// <summary>
            /// Its integer value indexes buyButtonIcons; only the purchase layout uses it.
            /// </summary>
            public VMShopConfirmButtonIcon buttonIconType;

            public UnityAction okButtonAction;

            public UnityAction preDisapearAction;
        }

        private VMShopConfirmModel Model
        {
            get
            {
                return (VMShopConfirmModel)this.model;
            }
        }

        #endregion

        private UIManager uiManager;

        public TMPro.TMP_Text title;
        public TMPro.TMP_Text description;
        public TMPro.TMP_Text price;

        public Transform previewPackageSlot;
        public Transform productPlacementDummy;

        public TMPro.TMP_Text lockTitle;
        public TMPro.TMP_Text lockInfo;

        public Button quitButton;
        public GameObject[] layouts;

        public Transform mainWindowTransform;
        public Transform inventoryWindow;

        public VMPlayerInventoryWidget inventoryWidget;

        public GameObject[] buyButtonIcons;

        private void Awake()
        {
            uiManager = UIManager.Instance;

            uiManager.OnOrientationChangeCallback += OnOrientationChange;

            // Zoom is set here and again at the end of Initialize.
            RefreshShopZoom();
        }

        private void OnDestroy()
        {
            if (uiManager != null)
                uiManager.OnOrientationChangeCallback -= OnOrientationChange;
        }

        public override void Initialize()
        {
            Model.initialScale = mainWindowTransform.localScale.x;
            inventoryWidget.ShowUp();
            // Disappear animation: collapses the height from 1 to 0 in 0.15 s with IN_BACK. When
            // it ends, the GraphicRaycaster is turned off so the closing dialog takes no more
            // clicks.
            var tweener = new FloatTweener(1.0f, 0.0f, (float s) => { SetScale(s); }).SetDuration(0.15f).SetEasingCurve(Tweener.EasingCurve.IN_BACK);
            tweener.SetOnFinish(() => { GetComponent<GraphicRaycaster>().enabled = false; });

            InitWithAnimations(new UninterruptibleAnimation(this, Animate()), tweener);
            
            for (int i = 0; i < layouts.Length; i++)
            {
                layouts[i].SetActive(false);
            }

            // Every layout is turned off first so that only the one matching dialogType stays
            // visible.
            layouts[(int)Model.dialogType].SetActive(true);

            for (int i = 0; i < buyButtonIcons.Length; i++)
            {
                buyButtonIcons[i].SetActive(false);
            }

            if (Model.dialogType == VMShopConfirmLayout.PurchaseConfirm)
            {
                title.text = Model.title;
                description.text = Model.description;

                price.text = Model.okButtonLabel;

                // The preview is moved under the slot and given the dummy's local position,
                // rotation and scale. It is then moved, with its children, onto the slot's layer.
                Model.previewObject.transform.SetParent(previewPackageSlot);
                Model.previewObject.transform.localPosition = productPlacementDummy.localPosition;
                Model.previewObject.transform.localRotation = productPlacementDummy.localRotation;
                Model.previewObject.transform.localScale = productPlacementDummy.localScale;
                TransformUtility.SetLayerRecursively(Model.previewObject.transform, this.previewPackageSlot.gameObject.layer);
                Model.previewObject.SetActive(true);

                buyButtonIcons[(int)Model.buttonIconType].gameObject.SetActive(true);
            }
            else
            {
                lockTitle.text = Model.title;
                lockInfo.text = Model.description;

                // The lock layout allows a null preview object; the purchase branch dereferences
                // it without a check.
                if (Model.previewObject != null)
                    Model.previewObject.SetActive(false);
            }

            RegisterOnQuitTriggers(quitButton);

            // Starts at zero height so the appear coroutine grows it from nothing. initialScale
            // must already be set, because SetScale multiplies by it.
            SetScale(0.0f);

            RefreshShopZoom();
        }

        public void OnBuyPressed()
        {
            // Only runs the supplied action; the dialog does not close itself here.
            if (Model.okButtonAction != null)
                Model.okButtonAction();
        }

        public void OnBackPressed()
        {
            CloseDialog(PopUpDialogLogic.RetractBehaviour.FinishHim);
        }

        protected override void OnPreAppear()
        {
            
        }

        protected override void OnPostDissapear()
        {
            uiManager.DestroyCanvas(transform.parent.GetComponent<CanvasLogic>());
        }
        protected override void OnPreDissapear()
        {
            // The model's exit action runs before the inventory widget starts its fade.
            if (Model.preDisapearAction != null)
                Model.preDisapearAction();

            inventoryWidget.Hide();
        }

        public void OnOrientationChange()
        {
            RefreshShopZoom();
        }

        IEnumerator Animate()
        {

            var scaleTweener = new FloatTweener(0.0f, 1.0f, (float s) => { SetScale(s); });
            scaleTweener.SetDuration(0.2f);
            scaleTweener.SetEasingCurve(Tweener.EasingCurve.OUT_BACK);

            Tweener mainTweener = scaleTweener;

            // registerOnAppear comes from the base dialog. When it is set, back input goes to
            // OnQuit as soon as the appear starts.
            if (registerOnAppear)
            {
                UIManager.Instance.RegisterGoBackListener(OnQuit);
            }

            // The coroutine yields before each Update, so the first step lands one frame after it
            // starts. The CanvasGroup becomes interactable only once the tween is done.
            while (!mainTweener.IsDone)
            {
                yield return null;
                mainTweener.Update();
            }
            GetComponent<CanvasGroup>().interactable = true;
        }

        private void SetScale(float scaleMultiplier)
        {
            // Only the height is scaled: with initialScale 1.2 and multiplier 0.5, the window
            // becomes 1.2 × 0.6 × 1.2.
            float newY = Model.initialScale * scaleMultiplier;
            mainWindowTransform.localScale = new Vector3(Model.initialScale, newY, Model.initialScale);
        }

        private void RefreshShopZoom()
        {
            var currentOrientation = uiManager.CurrentOrientation;

            // Sets the inherited ratioScaler and zoomFactor. Landscape gives 0 and 0.54, and other
            // orientations give 0.9 and 0.65. Off mobile and without DesktopPlatform the test is
            // inverted, so Portrait and PortraitUpsideDown get 0 and 0.54.
            if (Application.isMobilePlatform || UIManager.Instance.DesktopPlatform)
            {
                if (currentOrientation == DeviceOrientation.LandscapeLeft || currentOrientation == DeviceOrientation.LandscapeRight)
                {
                    ratioScaler = 0.0f;
                    zoomFactor = 0.54f;
                }
                else
                {
                    ratioScaler = 0.9f;
                    zoomFactor = 0.65f;
                }
            }
            else
            {
                if (currentOrientation == DeviceOrientation.Portrait || currentOrientation == DeviceOrientation.PortraitUpsideDown)
                {
                    ratioScaler = 0.0f;
                    zoomFactor = 0.54f;
                }
                else
                {
                    ratioScaler = 0.9f;
                    zoomFactor = 0.65f;
                }
            }
        }

        public static CanvasLogic SpawnVMShopConfirm(string title, string info, string buttonLabel, VMShopConfirmButtonIcon iconType, GameObject infoItem, VMShopConfirmLayout layout, UnityAction okButtonAction, UnityAction exitAction)
        {
            App.StaticGameData.FMODManager.TriggerEvent("event:/UI/Dialog_Disappear", false);

            var uiManager = UIManager.Instance;
            // The model is filled after the canvas is spawned; initialScale is left for Initialize
            // to read from the window.
            var canvasLogic = uiManager.SpawnCanvasLogic(UIPrefabKey.VMBuyConfirmCanvas, null);
            var canvasModel = new VMShopConfirmModel();
            canvasModel.title = title;
            canvasModel.description = info;
            canvasModel.okButtonLabel = buttonLabel;
            canvasModel.previewObject = infoItem;
            canvasModel.okButtonAction = okButtonAction;
            // exitAction becomes the pre-disappear action, which runs when the dialog starts to
            // close.
            canvasModel.preDisapearAction = exitAction;
            canvasModel.dialogType = layout;
            canvasModel.buttonIconType = iconType;

            canvasLogic.SetModelAndInitialize(canvasModel);
            return canvasLogic;
        }
	}
}
