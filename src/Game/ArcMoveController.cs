using UnityEngine;

namespace Game
{
    /// <summary>
    /// Moves its object along a curve from where it is to a target, bending towards a control
    /// point (local positions). At the end the finish callback runs and the effect goes back to
    /// its pool.
    /// </summary>
    public class ArcMoveController : MonoBehaviour
    {
        public float duration = 0.5f;

        private SpawnableFX.Callback onFinish;
        private Vector3 start;
        private Vector3 control;
        private Vector3 target;
        private float elapsed;
        private bool moving;

        public void SetOnFinish(SpawnableFX.Callback onFinish)
        {
            this.onFinish = onFinish;
        }

        public void Trigger(Vector3 target, Vector3 control)
        {
            start = transform.localPosition;
            this.control = control;
            this.target = target;
            elapsed = 0.0f;
            moving = true;
        }

        /// <summary>
        /// Stops any move and returns the effect, without the finish callback.
        /// </summary>
        public void CleanLeftovers()
        {
            moving = false;
            onFinish = null;
            Despawn();
        }

        private void Update()
        {
            if (!moving)
            {
                return;
            }

            elapsed += Time.deltaTime;
            float t = duration > 0.0f ? Mathf.Clamp01(elapsed / duration) : 1.0f;
            // Quadratic Bezier: start at t = 0, target at t = 1, pulled towards control between.
            float u = 1.0f - t;
            transform.localPosition = u * u * start + 2.0f * u * t * control + t * t * target;

            if (t >= 1.0f)
            {
                moving = false;
                SpawnableFX.Callback callback = onFinish;
                onFinish = null;
                if (callback != null)
                {
                    callback();
                }
                Despawn();
            }
        }

        private void Despawn()
        {
            SpawnableFX spawnable = GetComponent<SpawnableFX>();
            if (spawnable != null)
            {
                spawnable.Finish();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
