/*
 * Runs the animated title screen and its one-time camera fly-in to the street view. Start either
 * sets up the title pose (on first access when not skipped) or hides the screen at once. From
 * Update, Space, R and S start, reset and skip the transition. Starting builds a set of tweeners
 * that Update advances each frame while inTransition is set. Timed callbacks hand the camera to
 * the street controller and reveal the UI. Once no tweener is still active, the screen is hidden
 * and a static flag keeps it hidden on later loads. A back press opens an exit confirmation, and
 * its No path restores the back listener.
 */
using System;
using System.Collections.Generic;
using static App.FMODManager;
using App.UI;
using Backend;
using Game.UI;
using Util.Tweens;
using UnityEngine;

namespace Street
{
	public class TitleScreen : MonoBehaviour
	{
		/// <summary>
		/// Static, so it outlives scene reloads. It is cleared once the street transition finishes,
		/// after which Start goes straight to the street view.
		/// </summary>
		public static bool initialTitleScreenAccess = true;

		public bool skipTitleScreen;

		public Camera mainCamera;
		public TMP_Street_CameraController streetCameraCtrl;
		public StreetCameraLogic streetCameraLogic;
		private Camera streetCam;

		public Transform titleScreenCamTransform;
		public Transform streetCamTransform;
		public Transform camRefTransform;
		public Transform hillsTransform;
		public Transform skyTransform;

		public List<GameObject> decoratorUI;
		public MeshRenderer skyRenderer;

		private Tweener transitionToStreetPos;
		private Tweener transitionToStreetRot;
		private Tweener transitionBlend;
		private Tweener screenMoveOutTweener;
		private Tweener uiTransitionToStreet;
		private Tweener cameraStabilizeWait;
		private Tweener skyOffsetTweener;
		private Tweener logoAlphaTweener;

		/// <summary>
		/// Seconds. The blend, position and rotation tweens use the full value. The stabilize wait,
		/// sky lift and logo fade use 80%, 30% and 20% of it, which is 4, 1.5 and 1 s.
		/// </summary>
		private float toStreetTransitionTime = 5f;

		private Vector3 hillsInitialPos;
		private Vector3 initialTitleScreenPos;

		private UIManager uiManager;
		private CanvasLogic levelSelectUICanvas;

		private Quaternion baseTitleScreenRotation;

		// Logo stuff
		public Transform logoElements;
		private Material logoMaterial;
		public List<ParticleSystem> particles;
		public UIButtonFeedback uiButtonFeedback;

		private bool inTransition;

		public UnityEngine.Events.UnityAction OnTransitionToStreetComplete;
		private float rotationDelay = .1f;
		/// <summary>
		/// Scale the level-select canvas is inflated to while hidden. The transition scales it back
		/// down to 1.
		/// </summary>
		private float uiHideScale = 1.5f;
		private float uiAlpha = 1f;

		private float skyScrollOffset;

		public UnityEngine.Object yesNoPromptPrefab;
		private CanvasLogic promptMenu;

		private ParamEventInstance soundEvent;

		private void Start()
		{
			uiManager = UIManager.Instance;

			baseTitleScreenRotation = transform.rotation;
			streetCameraCtrl.baseRotation = Quaternion.identity;

			// Reset, Skip and the scale-up tween all rely on it being set, on later loads too.
			levelSelectUICanvas = uiManager.FindCanvas("LevelSelectUI");

			// Captured before Reset lowers the hills, so this holds the raised position that the
			// transition later moves them back to.
			hillsInitialPos = hillsTransform.position;
			initialTitleScreenPos = transform.position;

			if (initialTitleScreenAccess && !skipTitleScreen)
			{
				Reset();
			}
			else
			{
				EnableTitleScreen(false);
				streetCameraCtrl.cameraLerp = 1;
			}

			if (logoElements != null)
			{
				// Reading .material gives this renderer its own material instance, so the alpha
				// fade affects only the logo.
				logoMaterial = logoElements.GetComponent<MeshRenderer>().material;
				logoMaterial.SetColor("_Color", Color.white);
			}

			MusicController.Get().Play(MusicController.MusicType.Street, false);

			App.UI.UIManager.Instance.RegisterGoBackListener(OnExit);

			// Handle changing logo scales when the game view is Portrait
			UIManager.Instance.OnOrientationChangeCallback += OnOrientationChange;

			// Force a recalulation on the off chance that the orientation changes when this object is active
			OnOrientationChange();
		}

		private void OnDestroy()
		{
			// Mirrors the two registrations made in Start.
			UIManager.Instance.OnOrientationChangeCallback -= OnOrientationChange;
			App.UI.UIManager.Instance.UnregisterGoBackListener(OnExit);
		}

		private void EnableTitleScreen(bool enable)
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				transform.GetChild(i).gameObject.SetActive(enable);
			}
		}

		private void Reset()
		{
			streetCameraCtrl.cameraLerp = 0;
			streetCam = streetCameraCtrl.gameObject.GetComponent<Camera>();

			// Move the titlescreen to a stable position
			camRefTransform.transform.position = titleScreenCamTransform.position;
			camRefTransform.transform.rotation = titleScreenCamTransform.rotation;

			// Lowers the hills by 100 units; StartTransitionToStreet raises them back to
			// hillsInitialPos. Each call lowers them another 100 from wherever they currently are.
			hillsTransform.position -= new Vector3(0, 100, 0);
			transform.position = initialTitleScreenPos;
			levelSelectUICanvas.transform.localScale = new Vector3(uiHideScale, uiHideScale, 1);

			// Hooks the play button's late update so the UI alpha fade can run during the
			// transition.
			uiButtonFeedback.OnLateUpdate = OnPlayButtonLateUpdate;
		}

		private void Skip()
		{
			streetCam = streetCameraCtrl.gameObject.GetComponent<Camera>();

			// Move the titlescreen to a stable position
			camRefTransform.transform.position = streetCamTransform.position;
			camRefTransform.transform.rotation = streetCamTransform.rotation;
			streetCameraCtrl.cameraLerp = 1f;

			hillsTransform.position = hillsInitialPos;
			levelSelectUICanvas.transform.localScale = new Vector3(1, 1, 1);

			for (int i = 0; i < decoratorUI.Count; ++i)
			{
				decoratorUI[i].SetActive(true);
			}

			// Finishes at once without running any tweens: the title children are hidden and the
			// static flag is cleared.
			OnTransitionToStreetFinished();
		}

		private void Update()
		{
			/// An adjustment to the titleScreen Scale to match it with the Portrait orientation
			float titleScreenScale;
			// Portrait uses 1.1 × aspect on both platforms, while landscape is a flat 1.5 on
			// desktop but 1.5 × aspect elsewhere. For example, portrait at aspect 0.5625 gives
			// 0.61875, and non-desktop landscape at aspect 1.78 gives 2.67.
			if (uiManager.DesktopPlatform)
			{
				// Scale based on landscape/portrait
				if (uiManager.CurrentOrientation == DeviceOrientation.Portrait || uiManager.CurrentOrientation == DeviceOrientation.PortraitUpsideDown)
				{
					titleScreenScale = 1.1f * mainCamera.aspect;
				}
				else
				{
					titleScreenScale = 1.5f;
				}
			}
			else
			{
				if (uiManager.CurrentOrientation == DeviceOrientation.Portrait || uiManager.CurrentOrientation == DeviceOrientation.PortraitUpsideDown)
				{
					titleScreenScale = 1.1f * mainCamera.aspect;
				}
				else
				{
					titleScreenScale = 1.5f * mainCamera.aspect;
				}
			}

			transform.localScale = new Vector3(titleScreenScale, titleScreenScale, titleScreenScale);

			if (Input.GetKeyUp(KeyCode.Space))
			{
				StartTransitionToStreet();
			}

			if (Input.GetKeyUp(KeyCode.R))
			{
				Reset();
			}

			if (Input.GetKeyUp(KeyCode.S))
			{
				Skip();
			}

			// Scrolls the sky texture sideways at 0.005 per second. Above 1 the integer part is
			// dropped, so 1.002 wraps to 0.002.
			skyScrollOffset += Time.deltaTime * .005f;
			if (skyScrollOffset > 1)
			{
				skyScrollOffset -= Mathf.FloorToInt(skyScrollOffset);
			}
			skyRenderer.material.SetTextureOffset("_MainTex", new Vector2(skyScrollOffset, 0));

			if (inTransition)
			{
				// Set whenever a tweener is advanced this frame; null or finished tweeners are
				// skipped. The transition ends on the first frame in which nothing was advanced.
				bool inTweens = false;
				if (transitionToStreetPos != null && !transitionToStreetPos.IsDone)
				{
					transitionToStreetPos.Update();
					inTweens = true;
				}

				if (transitionToStreetRot != null && !transitionToStreetRot.IsDone)
				{
					transitionToStreetRot.Update();
					inTweens = true;
				}

				if (transitionBlend != null && !transitionBlend.IsDone)
				{
					transitionBlend.Update();
					inTweens = true;
				}

				if (screenMoveOutTweener != null && !screenMoveOutTweener.IsDone)
				{
					screenMoveOutTweener.Update();
					inTweens = true;
				}

				if (uiTransitionToStreet != null && !uiTransitionToStreet.IsDone)
				{
					uiTransitionToStreet.Update();
					inTweens = true;
				}

				if (cameraStabilizeWait != null && !cameraStabilizeWait.IsDone)
				{
					cameraStabilizeWait.Update();
					inTweens = true;
				}

				if (skyOffsetTweener != null && !skyOffsetTweener.IsDone)
				{
				}

				if (logoAlphaTweener != null && !logoAlphaTweener.IsDone)
				{
					logoAlphaTweener.Update();
					inTweens = true;
				}

				// The flag is cleared before the finish handler runs, so the handler runs only
				// once per transition.
				if (!inTweens)
				{
					inTransition = false;
					OnTransitionToStreetFinished();
				}
			}
		}

		private void StartTransitionToStreet()
		{
			// Calling this again mid-transition replaces every tweener with fresh ones built from
			// the transforms' current positions.
			inTransition = true;

			// The hills and the camera reference move to their street positions together. The
			// rotation turns toward the street controller's rotation over the same duration.
			transitionToStreetPos = new MultiTweener(
				new PositionTweener(hillsTransform, hillsInitialPos),
				new PositionTweener(camRefTransform.transform, streetCamTransform.position));

			transitionToStreetRot = new RotationTweener(camRefTransform.transform, streetCameraCtrl.GetStreetCameraControllerRotation());

			// For some reason, if you don't have a significant amount of blend time, mirrors and sky sphere don't update
			transitionBlend = new FloatTweener(0, 1, value => { streetCameraCtrl.cameraLerp = Mathf.Pow(value, 16); });
			transitionBlend.SetDuration(toStreetTransitionTime);
			transitionBlend.SetEasingCurve(Tweener.EasingCurve.OUT_QUARTIC);

			transitionToStreetPos.SetDuration(toStreetTransitionTime);
			transitionToStreetPos.SetEasingCurve(Tweener.EasingCurve.OUT_QUARTIC);

			transitionToStreetRot.SetDuration(toStreetTransitionTime);
			transitionToStreetRot.SetEasingCurve(Tweener.EasingCurve.OUT_QUARTIC);

			skyOffsetTweener = new LocalPositionTweener(skyTransform, skyTransform.localPosition + new Vector3(0, 250, 0));
			skyOffsetTweener.SetDuration(toStreetTransitionTime * .3f);

			// When this wait finishes, the camera is handed to the live street controller.
			cameraStabilizeWait = new WaitTweener(toStreetTransitionTime * .8f);
			cameraStabilizeWait.SetOnFinish(OnCameraStabilize);

			// The target is 50 units along the main camera's up axis plus 100 units opposite its
			// forward direction tilted by -25° around its right axis. At 7 s, this is the longest
			// of the transition tweens.
			screenMoveOutTweener = new PositionTweener(transform, initialTitleScreenPos
					+ mainCamera.transform.up * 50
					- Quaternion.AngleAxis(-25, mainCamera.transform.right) * mainCamera.transform.forward * 100);
			screenMoveOutTweener.SetDuration(7);

			logoAlphaTweener = new FloatTweener(1, 0, a => SetLogoAlpha(a));
			logoAlphaTweener.SetDuration(toStreetTransitionTime * .2f);

			// Wait first, then scale the UI up
			var scaleUpTween = new FloatTweener(uiHideScale, 1, s => { levelSelectUICanvas.transform.localScale = new Vector3(s, s, 1); });
			scaleUpTween.SetDuration(.7f);
			scaleUpTween.SetEasingCurve(Tweener.EasingCurve.OUT_QUARTIC);

			// The UI reveal callback fires at 4.4 s. The canvas then scales from 1.5 to 1 over 0.7
			// s, finishing at 5.1 s.
			var waitTweener = new WaitTweener(4.4f);
			waitTweener.SetOnFinish(OnUISlideInStart);

			uiTransitionToStreet = new SequenceTweener(waitTweener, scaleUpTween);

			StopLogoParticles();

			if (App.StaticGameData.FMODManager.GetMusicVolume() == 0)
				App.StaticGameData.FMODManager.TriggerEvent("event:/UI/Title_Screen_Go", false);
		}

		private void SetLogoAlpha(float alpha)
		{
			if (logoMaterial != null)
			{
				logoMaterial.SetColor("_Color", new Color(1, 1, 1, alpha));
			}
		}

		private void StopLogoParticles()
		{
			for (int i = 0; i < particles.Count; i++)
				particles[i].Stop();
		}

		/// <summary>
		/// Input is re-enabled only if the first-experience tutorial key exists in PlayerPrefs;
		/// otherwise it is left as it was.
		/// </summary>
		private void OnUISlideInStart()
		{
			ActivateDecorators();

			if (PlayerPrefs.HasKey(StreetCameraLogic.StreetFirstExpTutoKey))
			{
				streetCameraLogic.inputDisabled = false;
			}

			if(OnTransitionToStreetComplete != null)
            {
				OnTransitionToStreetComplete();
            }
		}

		private void OnCameraStabilize()
		{
			// The camera is finished moving, make it 'live'
			streetCameraCtrl.enabled = true;

			if (PlayerPrefs.HasKey(StreetCameraLogic.StreetFirstExpTutoKey))
			{
				streetCameraCtrl.inputDisabled = false;
			}

			// The sky stops being a child of the camera
			skyTransform.SetParent(null);

			streetCameraCtrl.updateCamera = true;
		}

		private void ActivateDecorators()
		{
			for (int i = 0; i < decoratorUI.Count; ++i)
			{
				// Null entries are skipped here, unlike the loop in Skip.
				if (decoratorUI[i] != null)
				{
					decoratorUI[i].SetActive(true);
				}
			}
		}

		public void OnPlayButtonClicked()
		{
			StartTransitionToStreet();
		}

		private void OnPlayButtonLateUpdate()
		{
			if (inTransition && uiAlpha != 0)
			{
				// Fades at 2.5 per second and is clamped at 0, so starting from 1 it reaches 0
				// after 0.4 s. It only changes while a transition is in progress.
				uiAlpha = Mathf.Max(0, uiAlpha - Time.deltaTime * 2.5f);
			}
		}

		private void OnOrientationChange()
		{
			// Portrait puts the logo at local y 0.4 with scale 8.8, and landscape puts it at y 0.1
			// with scale 7. Any other orientation, such as face up, leaves it unchanged.
			if (UIManager.Instance.CurrentOrientation == DeviceOrientation.Portrait || UIManager.Instance.CurrentOrientation ==  DeviceOrientation.PortraitUpsideDown)
			{
				logoElements.transform.localPosition = new Vector3(logoElements.transform.localPosition.x, .4f, logoElements.transform.localPosition.z);
				logoElements.transform.localScale = new Vector3(8.8f, 8.8f, 8.8f);
			}
			else if (UIManager.Instance.CurrentOrientation == DeviceOrientation.LandscapeRight || UIManager.Instance.CurrentOrientation == DeviceOrientation.LandscapeLeft)
			{
				logoElements.transform.localPosition = new Vector3(logoElements.transform.localPosition.x, .1f, logoElements.transform.localPosition.z);
				logoElements.transform.localScale = new Vector3(7f, 7f, 7f);
			}
		}

		private void OnTransitionToStreetFinished()
		{
			EnableTitleScreen(false);
			// Keep the titlescreen animation disabled permanently for the remainder of the game
			initialTitleScreenAccess = false;

            Debug.Log("## NOTIFICATION ## Attempt to resolve notifications ##");
            App.StaticGameData.Notifications.ResolveLocalNotifications();  // If there are any backlogged notifications they'll need to be dealt with
        }

        public void OnExit()
		{
			UIManager uiManager = UIManager.Instance;

			// Yes quits the application, and No destroys the prompt.
			promptMenu = uiManager.SpawnCanvasLogic(yesNoPromptPrefab, new Game.UI.YesNoPromptCanvasLogic.YesNoPromptModel
			{
				message = StringUtility.Translate("ExitConfirmation"),
				onClickYesCallback = () => Application.Quit(),
				onClickNoCallback = DestroyYesNoPrompt,
				extraInfoType = YesNoExtraInfoType.None,
			});

			// Removed while the prompt is open, so further back presses do not call OnExit again.
			// DestroyYesNoPrompt registers it again.
			App.UI.UIManager.Instance.UnregisterGoBackListener(OnExit);

			if (soundEvent != null)
				soundEvent.TriggerCue();

			// Paired with the OnOverlayClose call in DestroyYesNoPrompt.
			streetCameraLogic.OnOverlayOpen();
		}

		void DestroyYesNoPrompt()
		{
			if (promptMenu != null)
			{
				App.UI.UIManager uiManager = UIManager.Instance;
				uiManager.DestroyCanvas(promptMenu);
				promptMenu = null;
			}

			// Restores the back listener that OnExit removed.
			App.UI.UIManager.Instance.RegisterGoBackListener(OnExit);
			streetCameraLogic.OnOverlayClose();
		}
	}
}
