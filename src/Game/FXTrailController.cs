using UnityEngine;
using UnityEngine.Events;

namespace Game
{
    /// <summary>
    /// Bubble trail behind a character: it follows root and leans against the character's
    /// motion. Stop lets it fade for fadeTime seconds, then OnFinished hands the object back.
    /// </summary>
    public class FXTrailController : MonoBehaviour
    {
        public float fadeTime = 0.5f;

        [HideInInspector]
        public Transform root;
        [HideInInspector]
        public Vector3 velocity;

        public UnityAction<GameObject> OnFinished;

        private bool stopping;
        private float fadeLeft;

        private void OnEnable()
        {
            stopping = false;
        }

        public void Stop()
        {
            if (!stopping)
            {
                stopping = true;
                fadeLeft = fadeTime;
            }
        }

        private void Update()
        {
            if (stopping)
            {
                fadeLeft -= Time.deltaTime;
                if (fadeLeft <= 0.0f)
                {
                    stopping = false;
                    if (OnFinished != null)
                    {
                        OnFinished(gameObject);
                    }
                }
                return;
            }

            if (root != null)
            {
                transform.position = root.position;
                if (velocity.sqrMagnitude > 0.0f)
                {
                    transform.rotation = Quaternion.LookRotation(-velocity.normalized, root.up);
                }
            }
        }
    }
}
