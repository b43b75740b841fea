using UnityEngine;

namespace Game
{
    /// <summary>
    /// Light shafts of the hint previewer. factor sets how spread the shafts are (high: thin and
    /// faint); once Animate is called it is written to the shaft materials every frame.
    /// </summary>
    public class LightShaftsAnimationController : MonoBehaviour
    {
        public Renderer[] shaftRenderers;
        public string factorPropertyName = "_Factor";

        [HideInInspector]
        public float factor = 1.0f;

        private bool animating;

        public void Animate()
        {
            animating = true;
            ApplyFactor();
        }

        private void Update()
        {
            if (animating)
            {
                ApplyFactor();
            }
        }

        private void ApplyFactor()
        {
            if (shaftRenderers == null)
            {
                return;
            }
            foreach (Renderer shaftRenderer in shaftRenderers)
            {
                if (shaftRenderer != null)
                {
                    shaftRenderer.material.SetFloat(factorPropertyName, factor);
                }
            }
        }
    }
}
