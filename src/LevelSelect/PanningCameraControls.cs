using App.UI;
using Game;
using UnityEngine;

namespace LevelSelect
{
    /// <summary>
    /// Drag panning of the map camera. A drag moves the camera so the point under the finger on the
    /// plane through the focal point stays under it; on release the camera glides on and slows
    /// down, at no more than the orientation's velocity limits. The camera may be dragged a little
    /// past its bounds box and springs back into it when released. While the next room's box is
    /// active the bounds grow toward it by the second collider's influence (0 to 1), which lets
    /// the camera travel into the next room. A tap is handed to the onClick callback.
    /// </summary>
    public class PanningCameraControls
    {
        public TouchController touchController;
        public bool allowYPanning = true;

        public float inertiaDamping = 4.0f;
        public float maxOvershoot = 2.0f;
        public float springBackSpeed = 8.0f;

        private Camera camera;
        private Transform focalPoint;

        private Bounds bounds;
        private bool hasBounds;
        private Bounds nextBounds;
        private bool hasNextBounds;
        private bool nextBoundsActive;
        private float secondColliderInfluence;

        // Negative limits mean no limit.
        private Vector2 maxVelocityPortrait = new Vector2(-1.0f, -1.0f);
        private Vector2 maxVelocityLandscape = new Vector2(-1.0f, -1.0f);

        private Vector3 velocity;
        private bool dragging;

        /// <summary>
        /// May be called again on a room change; the touch state is kept so a drag in progress goes
        /// on.
        /// </summary>
        public void Initialize(Camera camera, TouchController.OnClickCallback onClick, Transform focalPoint)
        {
            this.camera = camera;
            this.focalPoint = focalPoint;

            if (touchController == null)
            {
                touchController = new TouchController(null);
                touchController.trySingleTouchCallback = delegate { return true; };
                touchController.onDragCallback = OnDrag;
            }
            touchController.onClickCallback = onClick;
        }

        /// <summary>
        /// maxX and maxY are the highest glide speeds in world units per second, for portrait or
        /// landscape; a negative value sets no limit.
        /// </summary>
        public void SetPanningVelocityLimits(float maxX, float maxY, bool portrait)
        {
            if (portrait)
            {
                maxVelocityPortrait = new Vector2(maxX, maxY);
            }
            else
            {
                maxVelocityLandscape = new Vector2(maxX, maxY);
            }
        }

        public void SetBoundsFromCollider(BoxCollider collider, bool nextCollider = false)
        {
            if (collider == null)
            {
                return;
            }

            if (nextCollider)
            {
                nextBounds = collider.bounds;
                hasNextBounds = true;
            }
            else
            {
                bounds = collider.bounds;
                hasBounds = true;
            }
        }

        public void ActivateNextBoundsCollider(bool active)
        {
            nextBoundsActive = active;
        }

        public void SetSecondColliderInfluence(float influence)
        {
            secondColliderInfluence = Mathf.Clamp01(influence);
        }

        /// <summary>
        /// Ends the glide; a drag in progress goes on.
        /// </summary>
        public void StopPan()
        {
            velocity = Vector3.zero;
        }

        public void Update()
        {
            if (touchController != null)
            {
                touchController.Update();
                // Also ends a drag that was cut off by disabled input, which sends no release.
                dragging = touchController.currentState == TouchController.State.SingleTouchDrag;
            }

            if (camera == null)
            {
                return;
            }

            if (!dragging)
            {
                if (velocity != Vector3.zero)
                {
                    camera.transform.position += velocity * Time.deltaTime;
                    velocity *= Mathf.Max(0.0f, 1.0f - inertiaDamping * Time.deltaTime);
                    if (velocity.sqrMagnitude < 0.0001f)
                    {
                        velocity = Vector3.zero;
                    }
                }

                SpringBackIntoBounds();
            }
        }

        private void OnDrag(Vector3 position, Vector3 oldPosition)
        {
            if (camera == null)
            {
                return;
            }

            Vector3 delta = PointOnFocalPlane(oldPosition) - PointOnFocalPlane(position);
            delta.z = 0.0f;
            if (!allowYPanning)
            {
                delta.y = 0.0f;
            }

            Vector3 target = camera.transform.position + delta;
            if (hasBounds)
            {
                Bounds limits = GetBounds();
                target.x = Mathf.Clamp(target.x, limits.min.x - maxOvershoot, limits.max.x + maxOvershoot);
                if (allowYPanning)
                {
                    target.y = Mathf.Clamp(target.y, limits.min.y - maxOvershoot, limits.max.y + maxOvershoot);
                }
            }

            if (Time.deltaTime > 0.0f)
            {
                velocity = LimitVelocity((target - camera.transform.position) / Time.deltaTime);
            }
            camera.transform.position = target;
        }

        /// <summary>
        /// Where the screen point's ray meets the plane through the focal point that faces the
        /// camera.
        /// </summary>
        private Vector3 PointOnFocalPlane(Vector3 screenPosition)
        {
            Vector3 planePoint = focalPoint != null ? focalPoint.position : camera.transform.position + camera.transform.forward * 10.0f;
            Plane plane = new Plane(-camera.transform.forward, planePoint);
            Ray ray = camera.ScreenPointToRay(screenPosition);
            float distance;
            if (plane.Raycast(ray, out distance))
            {
                return ray.GetPoint(distance);
            }
            return planePoint;
        }

        private Vector3 LimitVelocity(Vector3 value)
        {
            DeviceOrientation orientation = UIManager.Instance.CurrentOrientation;
            bool portrait = orientation != DeviceOrientation.LandscapeLeft && orientation != DeviceOrientation.LandscapeRight;
            Vector2 limits = portrait ? maxVelocityPortrait : maxVelocityLandscape;

            if (limits.x >= 0.0f)
            {
                value.x = Mathf.Clamp(value.x, -limits.x, limits.x);
            }
            if (limits.y >= 0.0f)
            {
                value.y = Mathf.Clamp(value.y, -limits.y, limits.y);
            }
            return value;
        }

        private void SpringBackIntoBounds()
        {
            if (!hasBounds)
            {
                return;
            }

            Bounds limits = GetBounds();
            Vector3 position = camera.transform.position;
            Vector3 inside = position;
            inside.x = Mathf.Clamp(inside.x, limits.min.x, limits.max.x);
            if (allowYPanning)
            {
                inside.y = Mathf.Clamp(inside.y, limits.min.y, limits.max.y);
            }

            if (inside != position)
            {
                // The glide stops at the edge, and the camera eases back inside.
                velocity = Vector3.zero;
                camera.transform.position = Vector3.Lerp(position, inside, Mathf.Clamp01(springBackSpeed * Time.deltaTime));
            }
        }

        private Bounds GetBounds()
        {
            if (!nextBoundsActive || !hasNextBounds)
            {
                return bounds;
            }

            Bounds both = bounds;
            both.Encapsulate(nextBounds);
            Bounds result = new Bounds();
            result.SetMinMax(Vector3.Lerp(bounds.min, both.min, secondColliderInfluence),
                             Vector3.Lerp(bounds.max, both.max, secondColliderInfluence));
            return result;
        }
    }
}
