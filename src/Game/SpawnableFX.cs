using System;
using System.Collections.Generic;
using UnityEngine;
using Util;

namespace Game
{
    /// <summary>
    /// A pooled visual effect. Activate starts it (after an optional delay) and, unless told not
    /// to, ends it after lifeTime seconds: the finish callback runs and the object goes back to
    /// its pool. The parts listed in fxParts are spawned by an FXSpawnController on the same
    /// object, from the same pool.
    /// </summary>
    public class SpawnableFX : MonoBehaviour
    {
        /// <summary>
        /// A sub-effect spawned with this one, at localPosition under it.
        /// </summary>
        [Serializable]
        public class FxPartParams
        {
            public GameObject prefab;
            public Vector3 localPosition;
        }

        public delegate void Callback();

        public List<FxPartParams> fxParts;
        public float lifeTime = 1.0f;

        /// <summary>
        /// False: the effect leaves the parent it was spawned under when it starts, keeping its
        /// world position, so it does not move with it.
        /// </summary>
        [HideInInspector]
        public bool stickToRoot = true;

        protected ObjectPool objectPool;
        protected PooledObject pooledObject;

        private Callback onFinish;
        private Vector3 baseScale;
        private bool baseScaleKnown;
        private bool inUse;
        private bool activated;
        private bool started;
        private bool selfDestroy;
        private float delayLeft;
        private float timeLeft;

        public void SetObjectPool(ObjectPool objectPool, PooledObject pooledObject)
        {
            this.objectPool = objectPool;
            this.pooledObject = pooledObject;
        }

        /// <summary>
        /// Called on each spawn from the pool: clears what the previous use left.
        /// </summary>
        public virtual void Init()
        {
            if (!baseScaleKnown)
            {
                baseScale = transform.localScale;
                baseScaleKnown = true;
            }
            transform.localScale = baseScale;
            onFinish = null;
            inUse = true;
            activated = false;
            started = false;
        }

        public void SetScaleMultiplier(float multiplier)
        {
            if (!baseScaleKnown)
            {
                baseScale = transform.localScale;
                baseScaleKnown = true;
            }
            transform.localScale = baseScale * multiplier;
        }

        public SpawnableFX SetOnFinish(Callback onFinish)
        {
            this.onFinish = onFinish;
            return this;
        }

        public SpawnableFX Activate()
        {
            return Activate(0.0f);
        }

        public SpawnableFX Activate(float delay)
        {
            activated = true;
            selfDestroy = true;
            started = false;
            delayLeft = delay;
            timeLeft = lifeTime;
            if (delay <= 0.0f)
            {
                Begin();
            }
            return this;
        }

        /// <summary>
        /// Starts the effect without an end; the owner ends it (Finish) or returns it.
        /// </summary>
        public SpawnableFX ActivateWithNoSelfDestroy()
        {
            activated = true;
            selfDestroy = false;
            Begin();
            return this;
        }

        /// <summary>
        /// Ends the effect now: the finish callback runs, the parts and the effect go back to the
        /// pool. Does nothing if the effect is already back.
        /// </summary>
        public void Finish()
        {
            if (!inUse)
            {
                return;
            }
            inUse = false;
            activated = false;

            Callback callback = onFinish;
            onFinish = null;

            OnEnd();

            FXSpawnController spawnController = GetComponent<FXSpawnController>();
            if (spawnController != null)
            {
                spawnController.Cleanup();
            }

            if (callback != null)
            {
                callback();
            }

            if (objectPool != null && pooledObject != null)
            {
                objectPool.DestroyObject(pooledObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Runs when the effect ends, before the finish callback.
        /// </summary>
        protected virtual void OnEnd()
        {
        }

        protected virtual void Begin()
        {
            started = true;

            if (!stickToRoot && objectPool != null && transform.parent != objectPool.parentTransform)
            {
                transform.SetParent(objectPool.parentTransform, true);
            }

            FXSpawnController spawnController = GetComponent<FXSpawnController>();
            if (spawnController != null)
            {
                spawnController.SpawnParts(objectPool, fxParts);
            }
        }

        protected virtual void Update()
        {
            if (!activated)
            {
                return;
            }

            if (!started)
            {
                delayLeft -= Time.deltaTime;
                if (delayLeft <= 0.0f)
                {
                    Begin();
                }
                return;
            }

            if (selfDestroy)
            {
                timeLeft -= Time.deltaTime;
                if (timeLeft <= 0.0f)
                {
                    Finish();
                }
            }
        }
    }
}
