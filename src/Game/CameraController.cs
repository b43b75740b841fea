/*
 * Builds the match camera's pose each frame by combining a base pose, a screen-orientation
 * rotation, device tilt, shake, a decaying pinch-zoom offset, a UI framing shift and a ground
 * clamp. While the level-start zoom tween runs, Update instead pulls the camera back along its
 * view direction and eases it in. SetBaseTransforms, fed by tweeners or by screen changes, keeps
 * basePosition, baseRotation, lookAtPoint and distFromGridToBasePos consistent, and Update reads
 * them. Touch callbacks and a countdown form a double-tap window that releases the pinch-zoom
 * lock.
 */
using System.Collections.Generic;
using App.UI.Settings;
using Game;
using LevelDesigner;
using UnityEngine;
using UnityEngine.Events;
using Util;
using Util.Tweens;

namespace Game
{
	public class CameraController : MatchLogicComponent
	{
		/// <summary>
		/// Snapshot of a camera pose, kept on the push/pop stack.
		/// </summary>
		public class CameraTransformData
		{
			public Vector3 position;

			public Quaternion rotation;

			public CameraTransformData(Vector3 position, Quaternion rotation)
			{
				this.position = position;
				this.rotation = rotation;
			}
		}

		/// <summary>
		/// Eases position with Lerp and rotation with Slerp using one shared t, and hands both to
		/// the setter. GetLinearTweener routes them into SetBaseTransforms, so the tween moves the
		/// base pose rather than the camera directly.
		/// </summary>
		public class LinearTweener : Tweener
		{
			public delegate void Setter(Vector3 position, Quaternion rotation);

			private Vector3 startPosition;

			private Vector3 endPosition;

			private Quaternion startRotation;

			private Quaternion endRotation;

			private Setter setter;

			public LinearTweener(Vector3 startPosition, Vector3 endPosition, Quaternion startRotation, Quaternion endRotation, Setter setter)
			{
				this.startPosition = startPosition;
				this.endPosition = endPosition;
				this.startRotation = startRotation;
				this.endRotation = endRotation;
				this.setter = setter;
			}

			protected override void PerformEasing(float t)
			{
				// Clamping before easing keeps the curve's input within 0..1, so the pose stays
				// between its endpoints.
				t = EaseValue(Mathf.Clamp(t, 0f, 1f), easingCurve);
				setter(Vector3.Lerp(startPosition, endPosition, t), Quaternion.Slerp(startRotation, endRotation, t));
			}
		}

		public Camera camera;

		public Vector3 basePosition;

		public Quaternion baseRotation;

		public Quaternion screenOrientationRotation;

		public Quaternion screenOrientationTargetRotation;

		/// <summary>
		/// Distance along the base view ray from basePosition to the grid plane. Update places the
		/// camera this far behind lookAtPoint.
		/// </summary>
		public float distFromGridToBasePos;

		public Vector3 lookAtPoint;

		public Vector3 shakePositionOffset;

		/// <summary>
		/// Last-in-first-out stack; PopCameraTransform needs a prior push, because popping an empty
		/// list indexes -1 and throws.
		/// </summary>
		private List<CameraTransformData> transformStack = new List<CameraTransformData>(32);

		public float camShakeTimer;

		private bool firstUpdate = true;

		public bool pinchZoomTargetLocked = false;

		public Vector3 pinchZoomTarget;

		public Vector3 zoomOffset;

		/// <summary>
		/// -1 means no double-tap window is open; a positive value is the time left in the window.
		/// </summary>
		private float zoomCancelTimeOut;

		public float shakeIntensity = 0.2f;

		private Util.CameraTiltController cameraTiltCtrl;

		public UnityAction OnPostCameraUpdate = null;

		public UnityAction OnLevelStartZoomComplete = null;

		public UnityAction OnCameraHasChanged;

		private DeviceOrientation lastOrientation;

		private int lastScreenWidth;

		private int lastScreenHeight;

		private bool foundLevelGroundPlane;

		private float levelStartZoomProgress;

		private Tweener levelStartZoomTweener;

		public Vector3 ForwardVector
		{
			get
			{
				return baseRotation * Vector3.forward;
			}
			set
			{
				camera.transform.forward = value;
				baseRotation = camera.transform.rotation;
			}
		}

		public CameraController(MatchLogic matchLogic, Camera camera)
			: base(matchLogic)
		{
			this.camera = camera;
			this.camera.nearClipPlane = 0.1f;
			basePosition = camera.transform.position;
			baseRotation = camera.transform.rotation;
			screenOrientationRotation = Quaternion.identity;
			screenOrientationTargetRotation = Quaternion.identity;
			shakePositionOffset = Vector3.zero;
			camShakeTimer = 0f;
			zoomCancelTimeOut = -1f;
			// Plain assignment, so this replaces any touch callback registered earlier.
			matchLogic.touchController.onTouchRegisteredCallback = OnGameAreaClick;
			GamePrefs gamePrefs = matchLogic.gamePrefs;
			cameraTiltCtrl = new Util.CameraTiltController();
			bool tiltOn = true;
			// A saved PlayerPrefs value wins over the gamePrefs default; any nonzero stored int
			// means tilt is on.
			tiltOn = ((!PlayerPrefs.HasKey(TiltSwitchComponent.TiltOnPlayerPrefsKey)) ? gamePrefs.tiltOn : ((PlayerPrefs.GetInt(TiltSwitchComponent.TiltOnPlayerPrefsKey) == 0) ? false : true));
			cameraTiltCtrl.enabled = tiltOn;
			cameraTiltCtrl.sensitivity = gamePrefs.tiltSensitivity;
			cameraTiltCtrl.horizontalLimit = gamePrefs.tiltHorizonalAngle;
			cameraTiltCtrl.verticalLimit = gamePrefs.tiltVerticalAngle;
			camera.gameObject.AddComponent<FSPRenderController>();
		}

		public override void Cleanup()
		{
			OnPostCameraUpdate = null;
		}

		public void BeginLevelStartZoom()
		{
			LevelCache.SectionInfo levelSectionInfo = matchLogic.sectionController.currentSection.levelSectionInfo;
			float offsetAtStart = levelSectionInfo.GetOffsetAtStart();
			float cameraStartZoomSpeed = matchLogic.gamePrefs.cameraStartZoomSpeed;
			levelStartZoomProgress = 0f;
			levelStartZoomTweener = new FloatTweener(0f, 1f, delegate(float p)
			{
				levelStartZoomProgress = p;
			}, false);
			// Duration scales with how far the camera starts back. Example: offset 20 at speed 10
			// gives a 2 second zoom.
			levelStartZoomTweener.Duration = offsetAtStart / cameraStartZoomSpeed;
			levelStartZoomTweener.SetEasingCurve(Tweener.EasingCurve.OUT_EXPONENTIAL);
			levelStartZoomTweener.Start();
		}

		public override void Update()
		{
			// While the intro zoom runs, tilt is left out of the rotation and the normal
			// positioning path is skipped.
			bool isZooming = levelStartZoomTweener != null && !levelStartZoomTweener.IsDone;
			cameraTiltCtrl.GatherAccValues();
			App.UI.UIManager instance = App.UI.UIManager.Instance;
			screenOrientationTargetRotation = instance.GetTargetCameraRotation();
			float angle = Quaternion.Angle(screenOrientationRotation, screenOrientationTargetRotation);
			// Snaps once within 1 degree; otherwise Slerp moves a fraction deltaTime*10 of the way
			// each frame (about a sixth at 60 fps).
			if (Mathf.Abs(angle) < 1f)
			{
				screenOrientationRotation = screenOrientationTargetRotation;
			}
			else
			{
				screenOrientationRotation = Quaternion.Slerp(screenOrientationRotation, screenOrientationTargetRotation, Time.deltaTime * 10f);
			}
			// The rotation is set before any position work, because both branches read
			// camera.transform.forward.
			camera.transform.rotation = baseRotation * screenOrientationRotation * ((!isZooming) ? Quaternion.Euler(cameraTiltCtrl.yaw, cameraTiltCtrl.pitch, 0f) : Quaternion.identity);
			if (!isZooming)
			{
				DebugTilt();
				CalculateShakeOffset();
				CalculatePinchZoom();
				cameraTiltCtrl.Update();
				// Because the position is derived from the just-rotated forward vector, tilt
				// swings the camera around lookAtPoint instead of turning it in place.
				Vector3 targetPosition = lookAtPoint - distFromGridToBasePos * camera.transform.forward;
				Quaternion tiltRotation = Quaternion.Euler(cameraTiltCtrl.yaw, cameraTiltCtrl.pitch, 0f);
				camera.transform.position = targetPosition + shakePositionOffset + tiltRotation * zoomOffset;
			}
			else
			{
				LevelCache.SectionInfo levelSectionInfo = matchLogic.sectionController.currentSection.levelSectionInfo;
				float offsetAtStart = levelSectionInfo.GetOffsetAtStart();
				levelStartZoomTweener.Update();
				// Progress 0 puts the camera offsetAtStart units behind basePosition and 1 puts it
				// at basePosition. Example: offset 20 at progress 0.5 gives 10 units back.
				Vector3 position = Vector3.Lerp(basePosition, basePosition - camera.transform.forward * offsetAtStart, 1f - levelStartZoomProgress);
				camera.transform.position = position;
				if (levelStartZoomProgress > 0.9f)
				{
					// The downward probe runs only near the end of the zoom; a hit enables the
					// ground clamp below for all later frames.
					if (!foundLevelGroundPlane && Physics.Raycast(new Ray(camera.transform.position, new Vector3(0f, -1f, 0f)), 100000f, 1 << LayerMask.NameToLayer("CameraGroundCheck")))
					{
						foundLevelGroundPlane = true;
					}
					if (OnLevelStartZoomComplete != null)
					{
						OnLevelStartZoomComplete();
						// Cleared after the call so the completion callback fires once per
						// assignment.
						OnLevelStartZoomComplete = null;
					}
				}
			}
			UpdateZoomTimeOut();
			if (OnPostCameraUpdate != null)
			{
				OnPostCameraUpdate();
			}
			// The UI shift is added after the pose is final, and a screen change here resets the
			// base pose that the next frame uses.
			ApplyCameraPosOffsetForUI();
			CheckForScreenChanges();
			if (foundLevelGroundPlane)
			{
				RaycastHit hitInfo;
				// Casts down first and then up. A hit is used when it is within 0.1 or when its
				// normal faces downward, which covers a camera lying beneath a surface.
				if (Physics.Raycast(new Ray(camera.transform.position, new Vector3(0f, -1f, 0f)), out hitInfo, 100000f, 1 << LayerMask.NameToLayer("CameraGroundCheck")) || Physics.Raycast(new Ray(camera.transform.position, new Vector3(0f, 1f, 0f)), out hitInfo, 100000f, 1 << LayerMask.NameToLayer("CameraGroundCheck")))
				{
					if (hitInfo.distance <= 0.1f || hitInfo.normal.y < 0f)
					{
						float groundY = hitInfo.point.y;
						Vector3 cameraPosition = camera.transform.position;
						// The height is the hit distance scaled by |normal.y|; with a
						// downward-facing normal the camera is put exactly at the surface's
						// height.
						float heightAboveGround = Mathf.Abs(hitInfo.normal.y) * hitInfo.distance;
						if (hitInfo.normal.y < 0f)
						{
							heightAboveGround = 0f;
						}
						cameraPosition.y = groundY + heightAboveGround;
						camera.transform.position = cameraPosition;
					}
				}
			}
			if (camera.transform.hasChanged)
			{
				if (OnCameraHasChanged != null)
				{
					OnCameraHasChanged();
				}
				// Reset so the next frame reports only changes made after this point.
				camera.transform.hasChanged = false;
			}
		}

		private void DebugTilt()
		{
		}

		private void ApplyCameraPosOffsetForUI()
		{
			camera.transform.position += GetCameraPosOffsetForUI();
		}

		/// <summary>
		/// Shifts the camera by a fraction of the frustum height at its distance to the grid: 4.5%
		/// along the grid's -right in landscape and other orientations, 0.75% along its -up in
		/// portrait. Example: a frustum height of 10 gives 0.45 units in landscape.
		/// </summary>
		public Vector3 GetCameraPosOffsetForUI()
		{
			Vector3 offset = Vector3.zero;
			RectTransform gridTransform = matchLogic.sectionController.currentSection.gridTransform;
			float distance = Vector3.Distance(gridTransform.position, camera.transform.position);
			float frustumHeight = CameraUtility.ViewFrustumHeightAtDistance(camera, distance);
			switch (App.UI.UIManager.Instance.CurrentOrientation)
			{
			case DeviceOrientation.LandscapeLeft:
			case DeviceOrientation.LandscapeRight:
			default:
			{
				float shift = frustumHeight * 0.09f * 0.5f;
				offset = -gridTransform.right * shift;
				break;
			}
			case DeviceOrientation.Portrait:
			case DeviceOrientation.PortraitUpsideDown:
			{
				float shift = frustumHeight * 0.015f * 0.5f;
				offset = -gridTransform.up * shift;
				break;
			}
			}
			return offset;
		}

		/// <summary>
		/// While the timer runs, each frame picks a fresh random point inside the unit sphere,
		/// scaled by shakeIntensity. When the timer expires the offset returns to zero.
		/// </summary>
		private void CalculateShakeOffset()
		{
			if (!(camShakeTimer > 0f))
			{
				return;
			}
			camShakeTimer -= Time.deltaTime;
			if (camShakeTimer <= 0f)
			{
				camShakeTimer = 0f;
				shakePositionOffset = Vector3.zero;
				return;
			}
			Vector3 insideUnitSphere = Random.insideUnitSphere;
			shakePositionOffset = insideUnitSphere * shakeIntensity;
		}

		/// <summary>
		/// Decays zoomOffset toward zero unless the target is locked. Speed is the offset's share
		/// of the distance from basePosition to the view point times 1000, clamped to 10..1000 per
		/// second. Example: offset 2 at distance 20 gives speed 100, so at dt 0.016 it shrinks to
		/// 0.4.
		/// </summary>
		private void CalculatePinchZoom()
		{
			if (pinchZoomTargetLocked || !(zoomOffset.magnitude > 0f))
			{
				return;
			}
			LevelSection currentSection = matchLogic.sectionController.currentSection;
			if (!(currentSection != null))
			{
				return;
			}
			Vector3 viewPointInClickArea = currentSection.GetViewPointInClickArea(camera.WorldToScreenPoint(camera.transform.position), true);
			float distanceToView = (basePosition - viewPointInClickArea).magnitude;
			float magnitude = zoomOffset.magnitude;
			if (magnitude > 0.05f)
			{
				float zoomRatio = Mathf.Clamp(magnitude / distanceToView, 0f, 1f);
				float maxSpeed = 1000f;
				float speed = Mathf.Clamp(zoomRatio * maxSpeed, 10f, maxSpeed);
				// A step that would pass zero sets the offset to zero instead, so it never flips
				// direction.
				if ((zoomOffset.normalized * speed * Time.deltaTime).magnitude < magnitude)
				{
					zoomOffset -= zoomOffset.normalized * speed * Time.deltaTime;
				}
				else
				{
					zoomOffset = Vector3.zero;
				}
			}
			else
			{
				zoomOffset = Vector3.zero;
			}
		}

		public void ShakeFor(float time)
		{
			// Only extends a shake: a shorter request than the time left is ignored.
			if (!(camShakeTimer >= time))
			{
				camShakeTimer = time;
			}
		}

		public void SetShakeIntensity(float intensity)
		{
			shakeIntensity = intensity;
		}

		public void PushCameraTransform()
		{
			transformStack.Add(new CameraTransformData(camera.transform.position, camera.transform.rotation));
		}

		public void PopCameraTransform()
		{
			int index = transformStack.Count - 1;
			CameraTransformData cameraTransformData = transformStack[index];
			camera.transform.position = cameraTransformData.position;
			camera.transform.rotation = cameraTransformData.rotation;
			transformStack.RemoveAt(index);
		}

		/// <summary>
		/// Update rewrites both rotation and position every frame, so this direct set lasts only
		/// until the next Update.
		/// </summary>
		public void SetBaseTransform()
		{
			camera.transform.position = basePosition;
			camera.transform.rotation = baseRotation;
		}

		public void SetFov(float angle)
		{
			camera.fieldOfView = angle;
		}

		public LinearTweener GetLinearTweener(Vector3 startPosition, Vector3 endPosition, Quaternion startRotation, Quaternion endRotation)
		{
			return new LinearTweener(startPosition, endPosition, startRotation, endRotation, SetBaseTransforms);
		}

		/// <summary>
		/// Points lookAtPoint where the base view ray meets the grid plane. If the ray misses the
		/// plane, the old lookAtPoint is kept and the distance is measured to it.
		/// </summary>
		private void SetBaseTransforms(Vector3 basePosition, Quaternion baseRotation)
		{
			this.basePosition = basePosition;
			this.baseRotation = baseRotation;
			RectTransform gridTransform = matchLogic.sectionController.currentSection.gridTransform;
			Plane plane = new Plane(gridTransform.forward, gridTransform.position);
			float enter = 0f;
			Ray ray = new Ray(basePosition, baseRotation * Vector3.forward);
			if (plane.Raycast(ray, out enter))
			{
				lookAtPoint = ray.GetPoint(enter);
			}
			distFromGridToBasePos = Vector3.Magnitude(lookAtPoint - basePosition);
		}

		/// <summary>
		/// The cached width and height start at 0, so the first call normally applies the section's
		/// camera settings; after that only orientation or resolution changes reapply them.
		/// </summary>
		private void CheckForScreenChanges()
		{
			DeviceOrientation currentOrientation = GetCurrentOrientation();
			if (currentOrientation != lastOrientation || Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
			{
				LevelCache.SectionInfo levelSectionInfo = matchLogic.sectionController.currentSection.levelSectionInfo;
				Vector3 position = levelSectionInfo.GetPosition();
				Quaternion rotation = levelSectionInfo.GetRotation();
				float fov = levelSectionInfo.GetFOV();
				SetBaseTransforms(position, rotation);
				SetFov(fov);
				camera.nearClipPlane = levelSectionInfo.GetZNear();
				camera.farClipPlane = levelSectionInfo.GetZFar();
				lastScreenWidth = Screen.width;
				lastScreenHeight = Screen.height;
				lastOrientation = currentOrientation;
			}
		}

		/// <summary>
		/// On desktop an aspect above 1 counts as landscape and a square screen counts as portrait.
		/// On mobile without a UIManager the result stays LandscapeLeft.
		/// </summary>
		public static DeviceOrientation GetCurrentOrientation()
		{
			DeviceOrientation result = DeviceOrientation.LandscapeLeft;
			if (Application.isMobilePlatform)
			{
				if (App.UI.UIManager.Instance != null)
				{
					result = App.UI.UIManager.Instance.CurrentOrientation;
				}
			}
			else
			{
				float aspect = (float)Screen.width / (float)Screen.height;
				result = ((!(aspect > 1f)) ? DeviceOrientation.Portrait : DeviceOrientation.LandscapeLeft);
			}
			return result;
		}

		public static bool IsPortrait()
		{
			DeviceOrientation currentOrientation = GetCurrentOrientation();
			if (currentOrientation == DeviceOrientation.Portrait || currentOrientation == DeviceOrientation.PortraitUpsideDown)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// When the countdown reaches 0 it returns to -1, which closes the double-tap window.
		/// </summary>
		private void UpdateZoomTimeOut()
		{
			if (zoomCancelTimeOut > 0f)
			{
				zoomCancelTimeOut = Mathf.Max(0f, zoomCancelTimeOut - Time.deltaTime);
				if (zoomCancelTimeOut == 0f)
				{
					zoomCancelTimeOut = -1f;
				}
			}
		}

		/// <summary>
		/// A canvas tap or a multi-touch closes the window. A first game-area tap opens it, and a
		/// second tap inside it unlocks the pinch target so CalculatePinchZoom can decay the zoom.
		/// </summary>
		private void OnGameAreaClick(bool canvas)
		{
			if (canvas || Input.touchCount > 1)
			{
				zoomCancelTimeOut = -1f;
			}
			else if (zoomCancelTimeOut == -1f)
			{
				zoomCancelTimeOut = matchLogic.gamePrefs.timeBetweenZoomDoubleTapCancel;
			}
			else
			{
				pinchZoomTargetLocked = false;
				zoomCancelTimeOut = -1f;
			}
		}
	}
}
