using UnityEngine;

namespace FX
{
    /// <summary>
    /// Shadow of a character, projected by ingameShadowProjector (wired in the editor). FadeOut
    /// shrinks the shadow away over fadeTime seconds and then switches the projector off.
    /// </summary>
    public class CharacterShadowController : MonoBehaviour
    {
        public ShadowProjector ingameShadowProjector;
        public float fadeTime = 0.3f;

        private float startSize;
        private float fadeLeft;
        private bool fading;

        private void OnEnable()
        {
            if (fading)
            {
                // Reused from a pool: the shadow comes back whole.
                fading = false;
                ingameShadowProjector.ShadowSize = startSize;
                ingameShadowProjector.enabled = true;
            }
        }

        public void FadeOut()
        {
            if (fading || ingameShadowProjector == null)
            {
                return;
            }
            fading = true;
            startSize = ingameShadowProjector.ShadowSize;
            fadeLeft = fadeTime;
        }

        private void Update()
        {
            if (!fading || fadeLeft <= 0.0f)
            {
                return;
            }

            fadeLeft -= Time.deltaTime;
            float share = fadeTime > 0.0f ? Mathf.Clamp01(fadeLeft / fadeTime) : 0.0f;
            ingameShadowProjector.ShadowSize = startSize * share;
            if (fadeLeft <= 0.0f)
            {
                ingameShadowProjector.enabled = false;
            }
        }
    }
}
