/*
 * Holds the effect prefabs and per-key pool capacities, and keeps an overlay camera aligned with
 * the game camera. SetCameraController copies the tile camera's settings once, and LateUpdate then
 * follows the main camera every frame, removing the controller's shake offset.
 */
using UnityEngine;

namespace Game {
	public class FXManagerConfig : MonoBehaviour {

		[System.Serializable]
		public class FXObjectsDictionary : SerializableDictionaryBase<FXObjectKey, GameObject> { }

		[System.Serializable]
		public class FXCpacityDictionary : SerializableDictionaryBase<FXObjectKey, int> { }

		[SerializeField]
		public FXObjectsDictionary fxObjectsSkins;
		[SerializeField]
		public FXCpacityDictionary fxCustomCapacity;

		public int defaultCapacityPerBucket;

		/// <summary>
		/// Cached in Awake because CopyFrom in SetCameraController overwrites the mask with the
		/// tile camera's.
		/// </summary>
		int fxUICullingMask = 0;

		public int fxDepth;
		public int charDepth;

		public Camera fxUIOverlayCamera;
        public CameraController cameraController;

		void UpdateFXUICamera() {
			if(cameraController != null) {
				fxUIOverlayCamera.transform.rotation = cameraController.camera.transform.rotation;
				fxUIOverlayCamera.transform.position = cameraController.camera.transform.position - cameraController.shakePositionOffset;
				fxUIOverlayCamera.fieldOfView = cameraController.camera.fieldOfView;
			}
		}

		void Awake () {
			fxUICullingMask = fxUIOverlayCamera.cullingMask;
		}

		public void SetCameraController(CameraController cameraController) {
			this.cameraController = cameraController;

			Camera tileCam = cameraController.camera;
			if( tileCam == null ) {
				return;
			}

			// After the copy, the cached mask is restored and only depth is cleared, so the
			// overlay draws on top of what lower-depth cameras have rendered. Depth 51 sets its
			// draw order.
			fxUIOverlayCamera.CopyFrom(tileCam);
			fxUIOverlayCamera.cullingMask = fxUICullingMask;
			fxUIOverlayCamera.clearFlags = CameraClearFlags.Depth;
			fxUIOverlayCamera.depth = 51;
		}

		void LateUpdate() {
			//We were seeing a couple frames of delay between the FX camera and the game camera positions
			// so this late update looks like the place to try and handle the shake.

			if(Camera.main != null) {
				fxUIOverlayCamera.transform.rotation = Camera.main.transform.rotation;
				fxUIOverlayCamera.transform.position = Camera.main.transform.position;
				fxUIOverlayCamera.fieldOfView = Camera.main.fieldOfView;
			}

            // Takes the controller's shake offset back out of the position copied from the main
            // camera.
            if (Camera.main != null && cameraController != null) {
				fxUIOverlayCamera.transform.position -= cameraController.shakePositionOffset;
			}
		}
	}
}
