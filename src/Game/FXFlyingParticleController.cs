using System;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Flies a debris effect from where it spawned to a point given by a callback (a goal icon of
    /// the HUD, asked again every frame since the HUD can move), bending sideways on the way.
    /// On arrival the effect ends, which runs its finish callback. With no point (zero) it plays
    /// in place for the flight time.
    /// </summary>
    public class FXFlyingParticleController : MonoBehaviour
    {
        public float flightTime = 0.6f;
        public float arcHeight = 2.0f;

        private Func<Vector3> getConvergencePoint;
        private Vector3 start;
        private Vector3 bendAxis;
        private float elapsed;
        private bool flying;

        public void SetConvergencePointCallback(Func<Vector3> getConvergencePoint, bool isLandscape)
        {
            this.getConvergencePoint = getConvergencePoint;
            start = transform.position;
            // The HUD sits at the top in portrait and at the side in landscape; the path bends
            // across the direction of flight.
            bendAxis = isLandscape ? Vector3.up : Vector3.right;
            elapsed = 0.0f;
            flying = true;

            SpawnableFX spawnable = GetComponent<SpawnableFX>();
            if (spawnable != null)
            {
                spawnable.ActivateWithNoSelfDestroy();
            }
        }

        private void Update()
        {
            if (!flying)
            {
                return;
            }

            elapsed += Time.deltaTime;
            float t = flightTime > 0.0f ? Mathf.Clamp01(elapsed / flightTime) : 1.0f;

            Vector3 target = getConvergencePoint != null ? getConvergencePoint() : Vector3.zero;
            if (target != Vector3.zero)
            {
                // Eases in, so the debris speeds up towards the goal.
                float eased = t * t;
                transform.position = Vector3.Lerp(start, target, eased) + bendAxis * (arcHeight * Mathf.Sin(eased * Mathf.PI));
            }

            if (t >= 1.0f)
            {
                flying = false;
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
}
