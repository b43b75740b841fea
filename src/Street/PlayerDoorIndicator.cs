using UnityEngine;

namespace Street
{
    /// <summary>
    /// The marker over the player's front door. It bobs up and down while shown; the street hides
    /// it during tutorials and while the decorator is open.
    /// </summary>
    public class PlayerDoorIndicator : MonoBehaviour
    {
        public float bobHeight = 0.1f;
        public float bobSpeed = 3.0f;

        private Vector3 restPosition;
        private float bobTime;

        void Awake()
        {
            restPosition = transform.localPosition;
        }

        void OnEnable()
        {
            bobTime = 0.0f;
        }

        void Update()
        {
            bobTime += Time.deltaTime * bobSpeed;
            transform.localPosition = restPosition + Vector3.up * (Mathf.Sin(bobTime) * bobHeight);
        }
    }
}
