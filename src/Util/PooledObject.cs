using UnityEngine;

namespace Util
{
    /// <summary>
    /// One entry of a pool: the pooled GameObject, its transform, and whether it is handed out
    /// (active). Sprite entries (PooledSprite) also carry their SpriteRenderer.
    /// </summary>
    public class PooledObject
    {
        public int poolIdx;
        public GameObject gameObject;
        public Transform transform;
        public SpriteRenderer spriteRendererComponent;
        public bool active;

        public PooledObject(int poolIdx, GameObject gameObject, Transform transform)
        {
            this.poolIdx = poolIdx;
            this.gameObject = gameObject;
            this.transform = transform;
        }

        /// <summary>
        /// True for entries of a SpritePool, which go back to that pool rather than to an ObjectPool.
        /// </summary>
        public virtual bool IsSprite()
        {
            return false;
        }
    }
}
