using UnityEngine;
using Util.Tweens;

namespace Util
{
    /// <summary>
    /// The sparkle itself: one pooled image that pops up somewhere in the origin node's rect,
    /// turns a little, shrinks away and goes back to the pool.
    /// </summary>
    public partial class SparklerLogic
    {
        /// <summary>
        /// startTime above zero starts the sparkle that far into its animation.
        /// </summary>
        void GenerateSingleSparkle(float startTime)
        {
            RectTransform origin = sparkleOriginNode != null ? sparkleOriginNode : (RectTransform)transform;
            Vector3 position = origin.localPosition +
                new Vector3(origin.sizeDelta.x * (Random.value - 0.5f), origin.sizeDelta.y * (Random.value - 0.5f), 0f);
            PooledImage sparkle = imagePool.SpawnImage(null, position, 0, null);
            sparkle.transform.SetUniformLocalScale(0f);

            float duration = Random.Range(0.6f, 1f);
            Tweener tweener = new MultiTweener(
                new LocalAngleAxisTweener(sparkle.transform, Random.Range(-90f, 90f), Vector3.forward)
                    .SetDuration(duration),
                new SequenceTweener(
                    new UniformLocalScaleTweener(sparkle.transform, 1f)
                        .SetEasingCurve(Tweener.EasingCurve.OUT_BACK)
                        .SetDuration(duration * 0.4f),
                    new UniformLocalScaleTweener(sparkle.transform, 0f)
                        .SetEasingCurve(Tweener.EasingCurve.IN_QUADRATIC)
                        .SetDuration(duration * 0.6f)))
                .SetOnFinish(GetSuicideFunc(sparkle));

            sparkleAnims.Add(sparkle, tweener);

            if (startTime > 0f)
            {
                tweener.AdvanceToTime(startTime);
            }
        }
    }
}
