using UnityEngine;
using Util.Tweens;

/// <summary>
/// Scale animations of one mold piece: it grows in from nothing, shrinks away, or is set to a
/// fraction of the scale it was made with. The running animation is updated here.
/// </summary>
public class MoldBehaviour : MonoBehaviour
{
    public float scaleUpDuration = 0.3f;

    private Vector3 initialScale;
    private Tweener activeAnimation;

    void Awake()
    {
        initialScale = transform.localScale;
    }

    void Update()
    {
        if (activeAnimation != null)
        {
            activeAnimation.Update();
            if (activeAnimation != null && activeAnimation.IsDone)
            {
                activeAnimation = null;
            }
        }
    }

    /// <summary>
    /// Stops any animation and sets the scale at once; 1 is the scale the piece was made with.
    /// </summary>
    public void SetInitialScale(float scale = 1.0f)
    {
        activeAnimation = null;
        transform.localScale = initialScale * scale;
    }

    /// <summary>
    /// Grows the piece from zero to its full scale.
    /// </summary>
    public void SetScaleUpAnimation()
    {
        transform.localScale = Vector3.zero;
        activeAnimation = new FloatTweener(0.0f, 1.0f, SetScaleFactor)
            .SetEasingCurve(Tweener.EasingCurve.OUT_BACK)
            .SetDuration(scaleUpDuration);
    }

    /// <summary>
    /// Waits delay seconds, then shrinks the piece to zero over duration seconds; onScaledDown
    /// runs when it has vanished. The returned tweener finishes right after, so its SetOnFinish
    /// runs last.
    /// </summary>
    public Tweener SetScaleDownAnimation(Tweener.Callback onScaledDown, float duration = 0.25f, float delay = 0.0f)
    {
        float startFactor = initialScale.x != 0.0f ? transform.localScale.x / initialScale.x : 1.0f;
        Tweener shrink = new FloatTweener(startFactor, 0.0f, SetScaleFactor)
            .SetEasingCurve(Tweener.EasingCurve.IN_BACK)
            .SetDuration(duration)
            .SetOnFinish(onScaledDown);

        activeAnimation = new SequenceTweener(new WaitTweener(delay), shrink);
        return activeAnimation;
    }

    private void SetScaleFactor(float factor)
    {
        transform.localScale = initialScale * factor;
    }
}
