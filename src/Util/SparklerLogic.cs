/*
 * Emits short-lived sparkle images at a steady rate around an origin rect. Awake builds a 32-image
 * pool and the emitter iterator, and Update drives everything by hand: it steps the iterator once,
 * advances every live tween, then purges finished ones. Each sparkle's finish callback returns its
 * image to the pool and marks it dead for the purge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Util.Tweens;

namespace Util
{
    public partial class SparklerLogic : MonoBehaviour 
    {
        public RectTransform sparkleOriginNode = null;
        public UnityEngine.Object sparklePrefab;
        private IEnumerator anim = null;
        private ImagePool imagePool = null;
        public float sparklesPerSecond = 3f;
        Dictionary<PooledImage, Tweener> sparkleAnims = new Dictionary<PooledImage, Tweener>();
        HashSet<PooledImage> deadAnims = new HashSet<PooledImage>();

        void Awake()
        {
            this.imagePool = new ImagePool(sparklePrefab, 32, transform);
            // The iterator is stepped from Update with MoveNext rather than started as a
            // coroutine, so it advances once per Update.
            this.anim = AnimateSparkles();
        }

		void Start () 
        {
		}
		
		void Update () 
        {
            if(anim != null) { anim.MoveNext(); }
            foreach (var sparkle in sparkleAnims)
            {
                sparkle.Value.Update();
            }
            ClearDeadObjects();
		}

        IEnumerator AnimateSparkles()
        {
            var timer = 0f;
            while(true)
            {
                // The delay is recomputed every frame, so a change to sparklesPerSecond takes
                // effect at once. At 3 per second the delay is about 0.333 s, and a 0.5 s frame
                // spawns one sparkle and carries 0.167 s over. At 0 the delay is infinite and
                // nothing spawns.
                var sparkleDelay = 1f / sparklesPerSecond;
                timer += Time.deltaTime;
                while (timer >= sparkleDelay)
                {
                    timer -= sparkleDelay;
                    GenerateSingleSparkle(0f);
                }
                yield return null;
            }
        }

        /// <summary>
        /// startTime above zero starts the sparkle that far into its animation.
        /// </summary>
        void GenerateSingleSparkle(float startTime)
        {
            // This falls back to this object's transform, and the cast throws if that is not a
            // RectTransform. The sparkle lands at a random point in the origin's sizeDelta box; a
            // 100 x 40 origin gives offsets within ±50 and ±20.
            RectTransform origin = sparkleOriginNode != null ? sparkleOriginNode : (RectTransform)transform;
            Vector3 position = origin.localPosition +
                new Vector3(origin.sizeDelta.x * (UnityEngine.Random.value - 0.5f), origin.sizeDelta.y * (UnityEngine.Random.value - 0.5f), 0f);
            PooledImage sparkle = imagePool.SpawnImage(null, position, 0, null);
            sparkle.transform.SetUniformLocalScale(0f);

            float duration = UnityEngine.Random.Range(0.6f, 1f);
            // Rotation over the whole duration runs alongside a grow-then-shrink sequence. For a
            // 0.8 s duration the image scales up for 0.32 s and back to zero for 0.48 s.
            Tweener tweener = new MultiTweener(
                new LocalAngleAxisTweener(sparkle.transform, UnityEngine.Random.Range(-90f, 90f), Vector3.forward)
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

        Tweener.Callback GetSuicideFunc(PooledImage obj)
        {
            return () => 
            {
                imagePool.DestroyImage(obj);
                // Removal is only recorded here. ClearDeadObjects drops the entry after Update's
                // loop, so sparkleAnims is never changed while it is being enumerated.
                deadAnims.Add(obj);
            };
        }

        void ClearDeadObjects()
        {
            foreach (var obj in deadAnims) 
            { 
                sparkleAnims.Remove(obj); 
            }
            deadAnims.Clear();
        }
    }
}
