using System;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class CameraUtility
    {
        /**
         * Return the exact position where the camera should be to comprise the diameter of the target object inside the camera frustum
         * parameter camera : the camera that gazes at the scene
         * parameter referenceCanvas : the canvas containing the target
         * parameter canvasZoneRectangle : the rectangle that boundary-is the target.
         * parameter boxCollider : the box collider just around the target mesh.
         */
        public static Vector3 GetCameraPositionToFrameBoxInRectangle(this Camera camera, Canvas referenceCanvas, UnityEngine.UI.CanvasScaler referenceCanvasScaler, RectTransform canvasZoneRectangle, BoxCollider boxCollider) {
            // Converts canvas units to pixels, per axis.
            Vector2 canvasScaleFactor = referenceCanvas.GetCanvasScaleFactorCorrect(referenceCanvasScaler);

            Vector2 scaledCanvasSizeInPixels = Vector2Utility.Mul(((RectTransform)referenceCanvas.transform).sizeDelta, canvasScaleFactor);
            Vector2 scaledRectangleSizeInPixels = Vector2Utility.Mul(canvasZoneRectangle.sizeDelta, canvasScaleFactor);

            // Get the size of the target
            Vector2 targetDiameter = new Vector2(
                boxCollider.size.x * (scaledCanvasSizeInPixels.x / scaledRectangleSizeInPixels.x),
                boxCollider.size.y * (scaledCanvasSizeInPixels.y / scaledRectangleSizeInPixels.y));

            // Distance at which the whole target fits in the frustum
            float distance = Mathf.Max(
                camera.MinimumDistanceToCompriseDiameterVertically(targetDiameter.y),
                camera.MinimumDistanceToCompriseDiameterHorizontally(targetDiameter.x));

            Vector3 targetPosition = boxCollider.transform.position + boxCollider.center;

            Vector2 parentRectSize = ((RectTransform)referenceCanvas.transform).sizeDelta;
            Vector2 parentRelativePositionOfRect = canvasZoneRectangle.transform.localPosition.ToVec2();

            // Zone center relative to the canvas center, in -1 to 1 per axis; e.g. a zone at local
            // x 270 on a 1080 wide canvas gives 0.5.
            Vector2 parentRelativeCenterOfRect = Vector2Utility.Div(parentRelativePositionOfRect, parentRectSize / 2);

            // Get the frustum size at the target distance
            float width = camera.ViewFrustumWidthAtDistance(distance);
            Vector2 frustumPart = new Vector2(width, width / camera.aspect);

            // Compute the position and apply the return movement
            Vector3 differentialMovement = (
                camera.transform.right * frustumPart.x * parentRelativeCenterOfRect.x
                + camera.transform.up * frustumPart.y * parentRelativeCenterOfRect.y)
                / 2;

            // The camera is moved back along its forward axis, then shifted sideways so the target
            // lands at the zone's center rather than the screen's.
            return targetPosition - differentialMovement - camera.transform.forward * distance;
        }

        public static float horizontalFieldOfView(this Camera camera)
        {
            return GetHorizontalFieldOfView(camera.fieldOfView, camera.aspect);
        }

        /**
         * Converts a vertical field of view to the horizontal
         */
        static float GetHorizontalFieldOfView(float angle, float aspect)
        {
            return 2 * Mathf.Atan(Mathf.Tan(Mathf.Deg2Rad * angle / 2) * aspect);
        }

        /**
         * Convert the accessible area of the camera to the length at a given distance. In other terms, get the size of what is shown by the camera at a given distance between him and the target.
         */
        public static float ViewFrustumWidthAtDistance(this Camera camera, float distance)
        {
            // horizontalFieldOfView already returns radians, so no Deg2Rad is applied here.
            return 2.0f * distance * Mathf.Tan(camera.horizontalFieldOfView() / 2.0f);
        }

        public static float ViewFrustumHeightAtDistance(this Camera camera, float distance)
        {
            return 2.0f * distance * Mathf.Tan(Mathf.Deg2Rad * camera.fieldOfView / 2.0f);
        }

        /**
         * Distance from target so its entirely visible horizontally
         */
        public static float MinimumDistanceToCompriseDiameterHorizontally(this Camera camera, float diameter)
        {
            return diameter / (2.0f * Mathf.Tan(camera.horizontalFieldOfView() / 2.0f));
        }

        /**
         * Distance from target so its entirely visible vertically
         */
        public static float MinimumDistanceToCompriseDiameterVertically(this Camera camera, float diameter)
        {
            return diameter / (2.0f * Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2.0f));
        }

        /**
         * Convert the screen band size in pixels to the associated size in the game world.
         */
        static float GetScreenBandWorldSize(float bandScreenSize, float screenSize, float objectSize)
        {
            float height = bandScreenSize / screenSize;
            return (objectSize * height) / (1 - height);
        }

        public static float MinimumDistanceToCompriseDiameterVerticallyWithBand(this Camera camera, float diameter, float bandHeight, float screenHeight)
        {
            return camera.MinimumDistanceToCompriseDiameterVertically(diameter + GetScreenBandWorldSize(bandHeight, screenHeight, diameter));
        }

        /// <summary>
        /// Turns the camera about its forward axis to match device orientation; on desktop or an
        /// unlisted orientation only the base rotation is used.
        /// </summary>
        public static void CrappyAutoRotate (this Camera camera, Quaternion? optionalBaseRotation = null)
        {
            Quaternion baseQuaternion = optionalBaseRotation.HasValue ? optionalBaseRotation.Value : Quaternion.identity;
            if (!App.UI.UIManager.Instance.DesktopPlatform)
            {
                switch (App.UI.UIManager.Instance.CurrentOrientation)
                {
                    case DeviceOrientation.Portrait:
                    default:
                        camera.transform.rotation = baseQuaternion;
                        break;
                    case DeviceOrientation.LandscapeLeft:
                        camera.transform.rotation = baseQuaternion * Quaternion.AngleAxis (90, Vector3.forward);
                        break;
                    case DeviceOrientation.LandscapeRight:
                        camera.transform.rotation = baseQuaternion * Quaternion.AngleAxis (-90, Vector3.forward);
                        break;
                    case DeviceOrientation.PortraitUpsideDown:
                        camera.transform.rotation = baseQuaternion * Quaternion.AngleAxis (180, Vector3.forward);
                        break;
                }
            }
            else
            {
                camera.transform.rotation = baseQuaternion;
            }
        }
    }
}
