/*
 * Draws an editor grid gizmo centered on this object and computes where a camera should sit to
 * frame that grid. Each CameraConfig holds portrait and landscape framing for a minimum screen
 * size, and GetCameraConfigIdxForScreenSize picks one. GetCameraRepositionParams turns a config
 * into a position, rotation, field of view and clip planes relative to this transform, and
 * RepositionCamera applies them to a Camera. Grid extents are tile counts multiplied by tileSize.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelDesigner.SceneElements
{
    public class GridGizmo : MonoBehaviour
    {
        /// <summary>
        /// The landscape flag chooses between the plain fields and their Landscape counterparts.
        /// screenSize is the smallest screen size this config applies to.
        /// </summary>
        [System.Serializable]
        public class CameraConfig
        {
            public float screenSize;

            public int   gridZoneSize;
            public float camFov                = 60.0f;
            public Vector3 camOffset           = new Vector3(0,0,0);
            public float horizontalCamTilt;
            public float verticalCamTilt;
            public float camStartDistance      = 70.0f;

            public int   gridZoneSizeLandscape;
            public float camFovLandscape       = 60.0f;
            public Vector3 camOffsetLandscape  = new Vector3(0,0,0);
            public float horizontalCamTiltLandscape;
            public float verticalCamTiltLandscape;
            public float camStartDistanceLandscape = 70.0f;

            public Color gizmoColor;
            public float zNear                 = 0.1f;
            public float zFar                  = 1000.0f;
        }

        public float  camFov                = 60.0f;
        public Vector3 camOffset            = new Vector3(0,0,0);
        public float horizontalCamTilt;
        public float verticalCamTilt;

        public bool testLandscape;

        public bool enableScreenPhysicalSizeMonitoring;

        private Vector3 lineOffset;

        /// <summary>
        /// World units per grid tile, used both for drawing and for camera distance.
        /// </summary>
        public static readonly float tileSize = 5f;

        private Camera dummyCamera;

        public List<CameraConfig> cameraConfigs;

        private int lastScreenWidth;
        private int lastScreenHeight;

        private Game.CameraController gameCamCtrl;

        private void OnDrawGizmos()
        {
            // Only the first config is drawn. lineOffset centers the grid on the transform: with
            // gridZoneSize 8 the offset is (-20, -20, 0), and nine lines each way span -20 to 20
            // in local x and y.
            CameraConfig cameraConfig = null;
            if (cameraConfigs != null && cameraConfigs.Count > 0)
            {
                cameraConfig = cameraConfigs[0];
            }
            if (cameraConfig != null)
            {
                float size = cameraConfig.gridZoneSize;
                lineOffset = new Vector3(-size * tileSize * 0.5f, -size * tileSize * 0.5f, 0f);
                for (int i = 0; i < size + 1; i++)
                {
                    DrawXLine(i, size);
                    DrawYLine(i, size);
                }
            }
        }

        /// <summary>
        /// Draws local column i from row 0 to row gridSize, rotated into world space, in
        /// half-transparent white. Gizmos.color is restored afterwards so other gizmo drawing is
        /// unaffected.
        /// </summary>
        private void DrawXLine(int i, float gridSize)
        {
            Color prevColor = Gizmos.color;
            Gizmos.color = new Color(1f, 1f, 1f, 0.5f);
            Gizmos.DrawLine(transform.position + transform.rotation * (lineOffset + new Vector3(i, 0f, 0f) * tileSize), transform.position + transform.rotation * (lineOffset + new Vector3(i, gridSize, 0f) * tileSize));
            Gizmos.color = prevColor;
        }

        /// <summary>
        /// Draws local row i from column 0 to column gridSize, with the same color handling as
        /// DrawXLine.
        /// </summary>
        private void DrawYLine(int i, float gridSize)
        {
            Color prevColor = Gizmos.color;
            Gizmos.color = new Color(1f, 1f, 1f, 0.5f);
            Gizmos.DrawLine(transform.position + transform.rotation * (lineOffset + new Vector3(0f, i, 0f) * tileSize), transform.position + transform.rotation * (lineOffset + new Vector3(gridSize, i, 0f) * tileSize));
            Gizmos.color = prevColor;
        }

        /// <summary>
        /// Picks the config with the largest screenSize not above the given size, keeping the first
        /// one on ties. For example, thresholds 0, 5 and 7 with size 6 give index 1. If none
        /// qualifies, index 0 is returned.
        /// </summary>
        public int GetCameraConfigIdxForScreenSize(float screenSize)
        {
            int cameraConfigIdx = 0;

            float maxFoundScreenSize = float.MinValue;
            for (int i = 0; i < cameraConfigs.Count; ++i)
            {
                CameraConfig cameraConfig = cameraConfigs[i];

                if (screenSize >= cameraConfig.screenSize &&
                     maxFoundScreenSize < cameraConfig.screenSize)
                {
                    cameraConfigIdx     = i;
                    maxFoundScreenSize  = cameraConfig.screenSize;
                }
            }

            return cameraConfigIdx;
        }

        /// <summary>
        /// Requires at least one config, because the chosen index is used directly.
        /// </summary>
        public CameraConfig GetCameraConfigForScreenSize(float screenSize)
        {
            int cameraConfigIdx = GetCameraConfigIdxForScreenSize(screenSize);

            CameraConfig cameraConfig = cameraConfigs[cameraConfigIdx];

            return cameraConfig;
        }

        private void FindCameraController()
        {
        }

        /// <summary>
        /// Searches child cameras, inactive ones included, for the first one named "Camera"
        /// followed by the index, such as "Camera2". Returns null if none matches.
        /// </summary>
        public Camera GetCameraForConfigIdx(int configIdx)
        {
            Camera[] cameras = GetComponentsInChildren<Camera>( true);

            Camera cameraForConfig = null;

            foreach (Camera camera in cameras)
            {
                if ( camera.name == "Camera" + configIdx) {
                    cameraForConfig = camera;
                    break;
                }
            }

            return cameraForConfig;
        }

        private void Update()
        {
            if (!enabled)
                return;
        }

        private void OnPostCameraUpdate()
        {
            if (!enabled)
                return;
        }

        /// <summary>
        /// Sets the camera's aspect to the current screen ratio, and applies the config's field of
        /// view and clip planes, before GetCameraRepositionParams reads the camera. The previous
        /// aspect is restored after positioning, while field of view and clip planes stay set. A
        /// null camera is left alone.
        /// </summary>
        public static void RepositionCamera(GridGizmo gridGizmo, Camera camera, CameraConfig cameraConfig, bool landscape)
        {
            if (camera != null)
            {
                float screenRatio  = (float)Screen.width / (float)Screen.height;
                float oldScreenRatio = camera.aspect;
                camera.aspect = screenRatio;

                camera.fieldOfView = landscape ? cameraConfig.camFovLandscape : cameraConfig.camFov;
                camera.nearClipPlane = cameraConfig.zNear;
                camera.farClipPlane = cameraConfig.zFar;

                Debug.Log("Set zfar/near for " + camera.name);

                Vector3 pos;
                Quaternion rotation;
                float fov;
                float zNear;
                float zFar;

                GetCameraRepositionParams( gridGizmo, camera, cameraConfig, landscape,
                                           out pos, out rotation, out fov,
                                           out zNear, out zFar);

                camera.transform.position   = pos;
                camera.transform.forward    = rotation * Vector3.forward;

                camera.aspect = oldScreenRatio;
            }
        }

        /// <summary>
        /// Moves the camera back from the grid along its negative forward axis, by a distance
        /// fitted to the grid width. It is tilted by the horizontal angle about the grid's up axis
        /// and the vertical angle about its right axis, then shifted by the offset in grid space.
        /// The camera looks toward the grid center before the offset, so the offset moves it
        /// without changing its view direction. Landscape fits the grid horizontally on mobile and
        /// vertically elsewhere; portrait always fits it horizontally.
        /// </summary>
        public static void GetCameraRepositionParams( GridGizmo gridGizmo, Camera camera, CameraConfig cameraConfig, bool landscape,
                                                        out Vector3 pos, out Quaternion rotation, out float fov,
                                                        out float zNear, out float zFar) {
            float screenRatio  = (float)Screen.width / (float)Screen.height;
            float camStartDistance = 0;
            if (landscape)
            {
                if (Application.isMobilePlatform)
                {
                    camStartDistance = CameraUtility.MinimumDistanceToCompriseDiameterHorizontally(camera, cameraConfig.gridZoneSizeLandscape * tileSize);
                } else {
                    camStartDistance = CameraUtility.MinimumDistanceToCompriseDiameterVertically(camera, cameraConfig.gridZoneSizeLandscape * tileSize);
                }

                Quaternion camRotation = Quaternion.AngleAxis(cameraConfig.horizontalCamTiltLandscape, gridGizmo.transform.up) *
                                         Quaternion.AngleAxis(cameraConfig.verticalCamTiltLandscape,   gridGizmo.transform.right);
                Vector3 camDir = camRotation * (-camStartDistance*gridGizmo.transform.forward);
                pos    = gridGizmo.transform.position + camDir + gridGizmo.transform.rotation * cameraConfig.camOffsetLandscape;
                rotation = Quaternion.LookRotation(-camDir.normalized);
                fov      = cameraConfig.camFovLandscape;
            } else {
                camStartDistance = CameraUtility.MinimumDistanceToCompriseDiameterHorizontally(camera, cameraConfig.gridZoneSize * tileSize);

                Quaternion camRotation = Quaternion.AngleAxis(cameraConfig.horizontalCamTilt, gridGizmo.transform.up) *
                                         Quaternion.AngleAxis(cameraConfig.verticalCamTilt,   gridGizmo.transform.right);
                Vector3 camDir = camRotation * (-camStartDistance*gridGizmo.transform.forward);
                pos    = gridGizmo.transform.position + camDir + gridGizmo.transform.rotation * cameraConfig.camOffset;
                rotation = Quaternion.LookRotation(-camDir.normalized);
                fov      = cameraConfig.camFov;
            }
            zNear = cameraConfig.zNear;
            zFar = cameraConfig.zFar;
        }
    }
}
