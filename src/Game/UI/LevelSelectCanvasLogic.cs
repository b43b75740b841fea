/*
 * Drives the level-select HUD canvas. Initialize restores the overlay state, creates the dim panel
 * once, switches buttons between the street and non-street layouts, passes the model's overlay
 * callbacks to the energy and currency indicators, and registers a back handler outside the
 * street. The model outlives the canvas and keeps deployed, overlayOpen and the dim panel between
 * Initialize and Destroy. Button handlers forward to model callbacks, which may be null, and the
 * swipe handlers move the street camera and close the decorator. Update hides each arrow when the
 * camera reaches that end of the neighborhood.
 */
using Facebook.Unity;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using App;
using App.UI;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace Game.UI
{
    public class LevelSelectCanvasLogic : BaseDialogLogic
    {
        public class LevelSelectCanvasModel : CanvasLogic.Model
        {
            /// <summary>
            /// Picks the layout in Initialize, and decides whether the back listener is registered
            /// in Initialize and removed in Destroy and OnExit.
            /// </summary>
            public bool inStreet = false;
            /// <summary>
            /// Set true by the first Initialize and false by Destroy; while it is true, a later
            /// Initialize replays the overlay state.
            /// </summary>
            public bool deployed = false;
            /// <summary>
            /// Written by OnOverlayOpen and OnOverlayClose, and read back by Initialize to restore
            /// the overlay through the callbacks.
            /// </summary>
            public bool overlayOpen = false;
            /// <summary>
            /// Kept on the model so a canvas initialized again reuses the same dim panel instead of
            /// instantiating another.
            /// </summary>
            public GameObject dimPanelInstance = null;

            public UnityAction onOverlayOpen;
            public UnityAction onOverlayClose;
            public UnityAction onClickEraseAllButton;
            public UnityAction onVMShopClickCallback;
            public UnityAction onHomeButtonClickCallback;
            public UnityAction onSettingsButtonClickCallback;
            public UnityAction onGiftButtonClickCallback;
        }

        public LevelSelectCanvasModel Model { get { return model as LevelSelectCanvasModel; } }

        // References to the children components
        public EnergyIndicatorLogic energyIndicator;
        public CurrencyIndicatorLogic softCurrencyIndicator;
        public CurrencyIndicatorLogic hardCurrencyIndicator;
        public KeyIndicatorLogic keyIndicator;
        public BoosterInidcatorLogic boosterIndicatorLogic;
        public GameObject houseButton;
        public GameObject decoratorButton;
        public GameObject settingsButton;
        public GameObject giftingButton;
        public UnityEngine.UI.Button eraseAllButton;
        public UnityEngine.Events.UnityAction<RoomSequence> onRoomChange;
        public UnityEngine.Object dimPanelPrefab;
        public Transform middleBar;
        public Transform leftArrow;
        public Transform rightArrow;

        public override void Initialize()
        {
            // On a redeploy, reapplies the remembered overlay state; both callbacks are invoked
            // here without a null check, so they must be set.
            if (Model.deployed)
            {
                if (Model.overlayOpen)
                {
                    Model.onOverlayOpen();
                }
                else
                {
                    Model.onOverlayClose();
                }
            }

            if (Model.dimPanelInstance == null)
            {
                // Instantiated with no parent and at most once per model; it always starts hidden.
                var dimPanel = Instantiate(dimPanelPrefab) as GameObject; 
                Model.dimPanelInstance = dimPanel;
            }
            Model.dimPanelInstance.SetActive(false);

            // The street layout shows the decorator, middle bar and gift buttons and hides the
            // house button; the other layout is the reverse. The booster indicator is hidden in
            // both.
            if (Model.inStreet)
            {
                houseButton.SetActive(false);
                decoratorButton.SetActive(true);
                boosterIndicatorLogic.gameObject.SetActive(false);

                middleBar.gameObject.SetActive(true);
                giftingButton.SetActive(true);
            }
            else
            {
                houseButton.SetActive(true);
                decoratorButton.SetActive(false);
                boosterIndicatorLogic.gameObject.SetActive(false);

                middleBar.gameObject.SetActive(false);
                giftingButton.SetActive(false);
            }

            // The indicators get the model's callbacks rather than this class's OnOverlayOpen and
            // OnOverlayClose, so the model's owner decides how the overlay state changes.
            energyIndicator.Initialize(Model.onOverlayOpen, Model.onOverlayClose);
            softCurrencyIndicator.Initialize(Model.onOverlayOpen, Model.onOverlayClose);
            hardCurrencyIndicator.Initialize(Model.onOverlayOpen, Model.onOverlayClose);
            boosterIndicatorLogic.Initialize();

            if (!Model.deployed)
            {
                Model.deployed = true;
            }

            // Only the non-street layout answers the go-back action.
            if (!Model.inStreet)
            {
                UIManager.Instance.RegisterGoBackListener(OnExit);
            }
        }

        /// <summary>
        /// An arrow is switched only when its active state differs from what the camera bounds call
        /// for, so SetActive is not called every frame; a null arrow is skipped.
        /// </summary>
        void Update()
        {
            if (TMP_Street_CameraController.Instance != null)
            {
                if (TMP_Street_CameraController.Instance.AtNeighborhoodLeft())
                {
                    if (leftArrow != null && leftArrow.gameObject.activeSelf)
                    {
                        leftArrow.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (leftArrow != null && !leftArrow.gameObject.activeSelf)
                    {
                        leftArrow.gameObject.SetActive(true);
                    }
                }

                if (TMP_Street_CameraController.Instance.AtNeighborhoodRight())
                {
                    if (rightArrow != null && rightArrow.gameObject.activeSelf)
                    {
                        rightArrow.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (rightArrow != null && !rightArrow.gameObject.activeSelf)
                    {
                        rightArrow.gameObject.SetActive(true);
                    }
                }
            }
        }

        public void OnOverlayOpen()
        {
            // Turning off both the canvas group and the raycaster blocks every click on this
            // canvas while an overlay sits on top.
            GetComponent<CanvasGroup>().interactable = false;
            GetComponent<GraphicRaycaster>().enabled = false;
            Model.overlayOpen = true;
        }

        public void OnOverlayClose()
        {
            GetComponent<CanvasGroup>().interactable = true;
            GetComponent<GraphicRaycaster>().enabled = true;
            Model.overlayOpen = false;
        }

        public void OnVMShopIconPressed()
        {
            if (Model.onVMShopClickCallback != null) Model.onVMShopClickCallback();
        }

        public void OnHomeIconPressed()
        {
            if( Model.onHomeButtonClickCallback != null) Model.onHomeButtonClickCallback();
        }

        public void OnGiftIconPressed()
        {
            if( Model.onGiftButtonClickCallback != null) Model.onGiftButtonClickCallback();
        }

        /// <summary>
        /// Closes any open decorator after the swipe so it does not stay open for the previous
        /// view.
        /// </summary>
        public void OnLeftSwipeClicked()
        {
            if (TMP_Street_CameraController.Instance != null)
            {
                TMP_Street_CameraController.Instance.SwipeLeft();
            }
            
            if (DecoratorLogic.Instance != null)
            {
                DecoratorLogic.Instance.ForceDecoratorClose();
            }
        }

        public void OnRightSwipeClicked()
        {
            if (TMP_Street_CameraController.Instance != null)
            {
                TMP_Street_CameraController.Instance.SwipeRight();
            }
            if (DecoratorLogic.Instance != null)
            {
                DecoratorLogic.Instance.ForceDecoratorClose();
            }
        }

        public void OnSettingsIconPressed()
        {
            if (Model.onSettingsButtonClickCallback != null) Model.onSettingsButtonClickCallback();
        }

        /// <summary>
        /// Clearing deployed makes the next Initialize skip the overlay replay; the listener
        /// removal mirrors the registration in Initialize.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            Model.deployed = false;
            if (!Model.inStreet)
            {
                UIManager.Instance.UnregisterGoBackListener(OnExit);
            }
        }

        /// <summary>
        /// Acts like the home button, then unregisters itself so one back press is handled once;
        /// Destroy may unregister it again.
        /// </summary>
        private void OnExit()
        {
            if (!Model.inStreet)
            {
                OnHomeIconPressed();
                UIManager.Instance.UnregisterGoBackListener(OnExit);
            }
        }
    }
}
