/*
 * Fades a sprite overlay in to a fixed partial darkness and back out to transparent, one step per
 * frame. ShowUp and Hide set a direction flag and take the first step, and Update keeps stepping
 * alpha through UpdateAlpha until the target is reached. When a fade-out reaches zero, Reset
 * disables the renderer and clears both flags before onFinished is invoked.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Game
{
    public class SlimeDimmerAnimationController : MonoBehaviour
    {
        public SpriteRenderer dimmerRenderer;
        /// <summary>
        /// Alpha change per second; at 3, a full fade between 0 and darknessAmount 0.5 takes about
        /// 0.5 / 3 ≈ 0.17 seconds.
        /// </summary>
        private float alphaAnimSpeed = 3f;
        private float darknessAmount = 0.5f;

        private bool showUp;
        private bool hide;
        private float alpha;

        public UnityAction onFinished;

        private void Awake()
        {
            Reset();
        }

        private void Start()
        {
            Reset();
        }

        public void Reset()
        {
            showUp = false;
            hide = false;

            dimmerRenderer.enabled = false;

            alpha = 0f;
            SpriteRendererUtility.SetAlpha(dimmerRenderer, 0);
        }

        public void ShowUp()
        {
            // Repeated calls during an ongoing fade-in do nothing, so the fade is not restarted.
            if (!showUp)
            {
                UpdateAlpha();
                gameObject.SetActive(true);
                dimmerRenderer.enabled = true;
                showUp = true;
                hide = false;
            }
        }

        public void Hide()
        {
            if (!hide)
            {
                UpdateAlpha();
                dimmerRenderer.enabled = true;
                hide = true;
                showUp = false;
            }
        }

        private void Update()
        {
            if (showUp || hide)
            {
                if (showUp && alpha < darknessAmount)
                {
                    UpdateAlpha();
                }
                if (hide && alpha > 0f)
                {
                    UpdateAlpha();
                    // The exact comparison works because UpdateAlpha clamps to 0f, so the last
                    // step lands on 0 rather than below it.
                    if (alpha == 0f)
                    {
                        Reset();
                        if (onFinished != null)
                        {
                            onFinished();
                        }
                    }
                }
            }
        }

        private void UpdateAlpha()
        {
            if (showUp)
            {
                alpha = alpha + Time.deltaTime * alphaAnimSpeed;
                alpha = Mathf.Clamp(alpha, 0f, darknessAmount);
            }
            if (hide)
            {
                alpha = alpha - Time.deltaTime * alphaAnimSpeed;
                alpha = Mathf.Clamp(alpha, 0f, darknessAmount);
            }

            SpriteRendererUtility.SetAlpha(dimmerRenderer, alpha);
        }
    }
}
