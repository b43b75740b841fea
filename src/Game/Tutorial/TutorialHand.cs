/*
 * Drives a pointer hand sprite for tutorials. It plays press-down and release clips on its
 * Animator, keeps a booster sprite as an inactive child, and turns the end of each clip into the
 * public UnityAction callbacks. SetHandMode chooses between game-world and UI-layer rendering, and
 * LateUpdate re-aims the hand every frame to suit that mode. Because of this, the matchLogic field
 * must be set before the hand becomes active. The booster follows the clips: it hides together
 * with the release clip, and it reappears only after a press-down clip has finished while
 * ShowTutoBooster is true.
 */
using UnityEngine;
using Game.Tiles;
using UnityEngine.Events;
using System;
namespace Game.Tutorial
{
    public class TutorialHand : MonoBehaviour
    {
        public Transform handSpriteTransform;
        public Transform boosterSpriteTransform;
        public enum HandState
        {
            PressDown,
            FollowPath,
            Release
        }

        const string tutorialBoosterPrefabPath = "Prefabs/Tutorial/TutorialHandBooster";
        Animator handAnimator;

        public UnityAction OnHandShowUpFinished;
        public UnityAction OnHandHideFinished;
        public UnityAction OnHandHideMidFinished;

        const string showUpAnimName = "Hand_PressDown";
        const string hideAnimName = "Hand_Release";

        HandMode handMode = HandMode.GameWorld;
        Camera handCamera;
        Camera uiCamera0;

        /// <summary>
        /// Scale captured in Awake, before any mode change, so that switching back to GameWorld can
        /// undo the fixed 0.11 UI scale.
        /// </summary>
        Vector3 initialScale;

        TutorialHandBooster tutorialHandBooster;


        public void Awake()
        {
            handAnimator = GetComponent<Animator>();
            initialScale = gameObject.transform.localScale;
            InitTutorialBooster();
        }

        public void Start()
        {
            // Looked up once here because LateUpdate in UI mode reads uiCamera0's right vector
            // every frame. The layer is the UI layer name pattern with the suffix 0.
            int uiLayer0 = LayerMask.NameToLayer(App.UI.UIManager.UILayerNamePattern + "0");
            uiCamera0 = App.UI.UIManager.Instance.FindUICameraForLayer(uiLayer0);
        }


        /// <summary>
        /// Creates the booster from its prefab and parents it to the hand so it moves with the
        /// hand. It stays inactive until a show clip finishes. On a missing prefab or a failed
        /// instantiation it only logs an error, leaving tutorialHandBooster unset.
        /// </summary>
        void InitTutorialBooster()
        {
            UnityEngine.Object tutorialHandBoosterPrefab = ResourcesUtility.Load(tutorialBoosterPrefabPath);
            if (tutorialHandBoosterPrefab != null)
            {
                GameObject tutorialHandBoosterObject = (GameObject)Instantiate(tutorialHandBoosterPrefab);
                if (tutorialHandBoosterObject != null)
                {
                    tutorialHandBooster = tutorialHandBoosterObject.GetComponent<TutorialHandBooster>();
                    tutorialHandBooster.transform.parent = this.transform;
                    tutorialHandBooster.gameObject.SetActive(false);
                    boosterSpriteTransform = tutorialHandBooster.transform;

                }
                else
                {
                    Debug.LogError("Could not instantiate Tutorial Hand Booster object.");
                }
            }
            else
            {
                Debug.LogError("Could not find Tutorial Hand Booster object prefab.");
            }
        }

        public void ShowUp()
        {
            handAnimator.Play(showUpAnimName);
        }

        public void Hide()
        {
            // The booster hide starts together with the release clip, so both leave at the same
            // time.
            if (showTutoBooster)
            {
                tutorialHandBooster.Hide();
            }

            handAnimator.Play(hideAnimName);
        }

        public HandMode HandMode
        {
            get { return handMode; }
        }

        private bool showTutoBooster;
        /// <summary>
        /// Setting false disables the booster at once. Setting true shows nothing until the next
        /// press-down clip completes in OnShowAnimFinished.
        /// </summary>
        public bool ShowTutoBooster
        {
            get { return showTutoBooster; }
            set
            {
                showTutoBooster = value;
                if (!showTutoBooster)
                {
                    tutorialHandBooster.Disable();
                }
            }
        }

        private void OnShowAnimFinished()
        {
            if (showTutoBooster)
            {
                tutorialHandBooster.ShowUp();
            }

            if (OnHandShowUpFinished != null)
            {
                OnHandShowUpFinished();
            }
        }

        /// <summary>
        /// The callback runs before the booster is disabled. With TutorialHandController listening,
        /// that callback already restarts the hand through ActivateHand and ShowUp, so the booster
        /// stays disabled until the new press-down clip finishes.
        /// </summary>
        private void OnHideAnimFinished()
        {
            if (OnHandHideFinished != null)
            {
                OnHandHideFinished();
            }

            tutorialHandBooster.Disable();
        }

        private void OnHideAnimMidFinished()
        {
            if (OnHandHideMidFinished != null)
            {
                OnHandHideMidFinished();
            }
        }

        /// <summary>
        /// GameWorld renders on the Default layer at the captured scale with the main camera. Any
        /// other mode moves the whole hierarchy to UI layer 0, uses that layer's UI camera and sets
        /// a fixed 0.11 scale.
        /// </summary>
        public void SetHandMode(HandMode handMode)
        {
            this.handMode = handMode;
            if (handMode == HandMode.GameWorld)
            {
                handCamera = Camera.main;
                gameObject.SetLayerRecursively(LayerMask.NameToLayer("Default"));
                transform.localScale = initialScale;

            }
            else
            {
                int uiLayer0 = LayerMask.NameToLayer(App.UI.UIManager.UILayerNamePattern + "0");
                handCamera = App.UI.UIManager.Instance.FindUICameraForLayer(uiLayer0);
                gameObject.SetLayerRecursively(uiLayer0);
                transform.localScale = new Vector3(0.11f, 0.11f, 0.11f);
            }
        }

        public MatchLogic matchLogic;

        public void LateUpdate()
        {
            // Have the "Hand" object always facing the camera, and with the correct up vector (cross against the grid's right vector)

            if (handMode == HandMode.GameWorld)
            {
                transform.forward = Camera.main.transform.forward;

                // Crossing the camera-facing forward with the current section grid's right axis
                // gives an up vector that lies along the grid. The hand therefore lines up with
                // the grid wherever the camera points.
                Vector3 handUp = Vector3.Cross(transform.forward, matchLogic.sectionController.currentSection.gridTransform.right);
                transform.up = handUp;

            }
            else
            {
                // In UI mode the hand faces along the UI camera's negative right axis, then rolls
                // around that axis by the HUD canvas z angle, negated in landscape. Example: a
                // canvas z of 90 degrees gives a roll of -90 in either landscape orientation and
                // +90 otherwise.
                transform.forward = -uiCamera0.transform.right;

                // Follow the HUD canvas rotation, mirrored when in landscape mode.
                DeviceOrientation currentOrientation = App.UI.UIManager.Instance.CurrentOrientation;
                if (currentOrientation == DeviceOrientation.LandscapeLeft || currentOrientation == DeviceOrientation.LandscapeRight)
                {
                    transform.rotation *= Quaternion.AngleAxis(-matchLogic.HudCanvasLogic.transform.rotation.eulerAngles.z, transform.forward);
                }
                else
                {
                    transform.rotation *= Quaternion.AngleAxis(matchLogic.HudCanvasLogic.transform.rotation.eulerAngles.z, transform.forward);
                }

            }
        }


        /// <summary>
        /// Disabling the Animator freezes the current clip where it is until the game is unpaused.
        /// </summary>
        public void NotifyPausedState(bool paused)
        {
            handAnimator.enabled = !paused;
        }
    }
}
