/*
 * Animates one text character's mesh. Show, hide and match transitions share transitionProgress,
 * which runs from 0 to 1 and is fed through AnimationCurves for scale and alpha. Each entry method
 * clears the other two transitions, so only one of them runs at a time. Separately, an idle wobble
 * adds a small Y rotation and a blink modulates alpha. The final alpha is the transition alpha
 * times the blink alpha, written to _TintColor on every material. OnFinished fires when a hide or
 * a match completes. Each frame the character eases toward the position last given to
 * SetTargetPosition, except right after ShowUp, when the next target snaps.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Game
{
    public class TMPCharacter : MonoBehaviour
    {
        // References
        public AnimationCurve idleRotationCurve;
        public AnimationCurve showUpScaleCurve;
        public AnimationCurve showUpAlphaCurve;
        public AnimationCurve hideScaleCurve;
        public AnimationCurve hideAlphaCurve;
        public AnimationCurve matchScaleCurve;
        public AnimationCurve matchAlphaCurve;
        public AnimationCurve blinkCurve;

        // Parameters
        private float showUpSpeed = 10f;
        private float hideSpeed   = 10f;
        private float matchSpeed  = 4f;
        /// <summary>
        /// Transition alpha; multiplied by blinkAlpha every time alpha is written.
        /// </summary>
        private float baseAlpha   = 1f;
        private float blinkAlpha  = 1f;
        private float blinkSpeed  = 2f;

        // States
        private bool showUp;
        private bool hide;
        private bool match;
        private bool idle;
        private bool blink;

        // Animation Progress
        private float transitionProgress;
        private float idleProgress;
        private float matchDelay;
        private float blinkTimer;

        // Callbacks
        public UnityAction<TMPCharacter> OnFinished;

        public Vector3 baseUp;
        public Vector3 baseRight;
        public Vector3 baseForward;
        private Vector3 targetPosition;
        private float targetProgress;
        /// <summary>
        /// Orientation built from baseUp and baseRight at ShowUp; Update combines it with a fixed
        /// tilt and the idle wobble.
        /// </summary>
        private Quaternion baseRotation;
        private Quaternion idleRotation;
        private Renderer charRenderer;
        /// <summary>
        /// Set by ShowUp so the next SetTargetPosition snaps instead of easing.
        /// </summary>
        private bool posDirty;

        public void Awake()
        {
            // Needs a MeshRenderer in the children.
            charRenderer = GetComponentInChildren<MeshRenderer>();
            charRenderer.sortingLayerName = "Text Overlays";
        }

        public void ShowUp()
        {
            if (!showUp)
            {
                showUp = true;
                transform.up = baseUp;
                transform.right = baseRight;
                baseRotation = transform.localRotation;
                // Snaps to the last known target, which SetTargetPosition replaces right after
                // because posDirty is set.
                transform.position = targetPosition;
                posDirty = true;
                Idle(true);

                if (hide)
                {
                    // Mirrors the progress so a hide stopped at 0.3 resumes as a show at 0.7
                    // instead of restarting.
                    transitionProgress = 1f - transitionProgress;
                }
                else
                {
                    transitionProgress = 0f;
                }

                hide = false;
                match = false;
            }
        }

        private void HandleShowUp()
        {
            // Only a fresh show starts at 0, and it snaps the position again.
            if (transitionProgress == 0f)
            {
                transform.position = targetPosition;
            }

            // At speed 10 a full transition takes 0.1 seconds.
            transitionProgress = Mathf.Clamp(transitionProgress + Time.deltaTime * showUpSpeed, 0f, 1f);
            float scale = showUpScaleCurve.Evaluate(transitionProgress);
            baseAlpha = showUpAlphaCurve.Evaluate(transitionProgress);
            transform.localScale = new Vector3(scale, scale, scale);
            SetAlpha(baseAlpha * blinkAlpha);

            if (transitionProgress == 1f)
            {
                // Exact comparison works because Clamp returns 1 itself once it is reached.
                showUp = false;
            }
        }

        public void Hide()
        {
            if (!hide)
            {
                hide = true;

                if (showUp)
                {
                    transitionProgress = 1f - transitionProgress;
                }
                else
                {
                    transitionProgress = 0f;
                }

                showUp = false;
                match = false;
            }
        }

        public bool IsHiding()
        {
            return this.hide;
        }

        private void HandleHide()
        {
            transitionProgress = Mathf.Clamp(transitionProgress + Time.deltaTime * hideSpeed, 0f, 1f);
            float scale = hideScaleCurve.Evaluate(transitionProgress);
            baseAlpha = hideAlphaCurve.Evaluate(transitionProgress);
            transform.localScale = new Vector3(scale, scale, scale);
            SetAlpha(baseAlpha * blinkAlpha);

            if (transitionProgress == 1f)
            {
                // Cleared before the callback, so OnFinished fires once per hide.
                hide = false;

                if (OnFinished != null)
                {
                    OnFinished(this);
                }
            }
        }

        public void Match(float delay)
        {
            // Ignored while a match is running; the match always restarts from progress 0.
            if (!match)
            {
                transitionProgress = 0f;
                matchDelay = delay;
                match = true;
                hide = false;
                showUp = false;
            }
        }

        private void HandleMatch()
        {
            if (matchDelay > 0f)
            {
                matchDelay -= Time.deltaTime;
            }

            // Progress starts in the same frame the delay reaches zero; at speed 4 the match takes
            // 0.25 seconds after the delay.
            if (matchDelay <= 0f)
            {
                transitionProgress = Mathf.Clamp(transitionProgress + Time.deltaTime * matchSpeed, 0f, 1f);
                float scale = matchScaleCurve.Evaluate(transitionProgress);
                baseAlpha = matchAlphaCurve.Evaluate(transitionProgress);
                transform.localScale = new Vector3(scale, scale, scale);
                SetAlpha(baseAlpha * blinkAlpha);

                if (transitionProgress == 1f)
                {
                    match = false;

                    if (OnFinished != null)
                    {
                        OnFinished(this);
                    }
                }
            }
        }

        public void Idle(bool idle)
        {
            this.idle = idle;
        }

        private void HandleIdle()
        {
            idleProgress += Time.deltaTime;

            // Wraps the phase into one-second cycles, so 1.03 becomes 0.03.
            if (idleProgress > 1f)
            {
                idleProgress = idleProgress % 1f;
            }

            // The curve value is scaled to degrees (times 5) and applied around the Y axis.
            idleRotation = Quaternion.AngleAxis(idleRotationCurve.Evaluate(idleProgress) * 5f, new Vector3(0f, 1f, 0f));
        }

        public void Blink(bool blink)
        {
            // The timer restarts only when blinking switches on, not on repeated calls with true.
            if (this.blink != blink)
            {
                this.blink = blink;

                if (this.blink)
                {
                    blinkTimer = 0f;
                }
            }
        }

        private void HandleBlink()
        {
            blinkTimer += Time.deltaTime * blinkSpeed;
            // Maps a curve value of 0 to 1 onto 0.1 to 1, so a curve at 0 gives alpha 0.1;
            // blinkTimer keeps growing, so repetition past the last key depends on the curve's
            // wrap mode.
            blinkAlpha = blinkCurve.Evaluate(blinkTimer) * 0.9f + 0.1f;
            SetAlpha(baseAlpha * blinkAlpha);
        }

        /// <summary>
        /// Alpha is written every frame through one of the blink branches, so it keeps up with
        /// transition changes.
        /// </summary>
        public void Update()
        {
            // Animation Controls
            if (showUp)
            {
                HandleShowUp();
            }

            if (hide)
            {
                HandleHide();
            }

            if (match)
            {
                HandleMatch();
            }
            
            if (idle)
            {
                HandleIdle();
            }
            else
            {
                // Tween to reset to neutral rotation
                idleRotation = Quaternion.Lerp(idleRotation, Quaternion.identity, Time.deltaTime * 10f);
            }            

            if (blink)
            {
                HandleBlink();
            }
            else
            {
                // Tween to reset to default alpha
                blinkAlpha = Mathf.Lerp(blinkAlpha, 1f, Time.deltaTime * 10f);
                SetAlpha(baseAlpha * blinkAlpha);
            }

            // A fixed 30-degree tilt around Z sits between the base orientation and the idle
            // wobble.
            transform.localRotation = baseRotation *  Quaternion.AngleAxis(30f, new Vector3(0f, 0f, 1f)) * idleRotation;

            if ((transform.position - targetPosition).magnitude != 0)
            {
                // distRatio rises from 1 when on target to 4 at a distance of 20 or more, because
                // Lerp clamps its factor.
                float distRatio = Vector3.Magnitude(transform.position - targetPosition) / 20f;
                distRatio = Mathf.Lerp(1f, 4f, distRatio);
                // The lerp factor divides by the distance, so the step is 30 × distRatio ×
                // deltaTime units per frame; at distance 10 that is 75 units per second, and once
                // the factor exceeds 1 Lerp clamps and lands on the target.
                transform.position = Vector3.Lerp(transform.position, targetPosition,
                    1f / (transform.position - targetPosition).magnitude * 30f * distRatio * Time.deltaTime);
            }
        }

        public void SetTargetPosition(Vector3 targetPosition)
        {
            this.targetPosition = targetPosition;

            // Snaps only for the first target after ShowUp; later targets are eased to by Update.
            if (posDirty)
            {
                posDirty = false;
                transform.position = targetPosition;
            }
        }

        private void SetAlpha(float alpha)
        {
            // Renderer.materials returns this renderer's own material instances, so the tint
            // affects only this character.
            int end = charRenderer.materials.Length;

            for (int i = 0; i < end; ++i)
            {
                Material mat = charRenderer.materials[i];
                mat.SetVector("_TintColor", new Vector4(1f, 1f, 1f, alpha));
            }
        }
    }
}
