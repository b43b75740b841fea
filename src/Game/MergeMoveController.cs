using UnityEngine;

namespace Game
{
    /// <summary>
    /// Glides its object onto target (a glow merging into another) and then follows it.
    /// </summary>
    public class MergeMoveController : MonoBehaviour
    {
        public float speed = 8.0f;

        [HideInInspector]
        public Transform target;

        /// <summary>
        /// Lets go of the target and returns the effect.
        /// </summary>
        public void CleanLeftovers()
        {
            target = null;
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

        private void Update()
        {
            if (target == null)
            {
                return;
            }

            // Exponential approach: the gap shrinks by the same share every second.
            float blend = 1.0f - Mathf.Exp(-speed * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, target.position, blend);
        }
    }
}
