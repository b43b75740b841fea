/*
 * Keeps a growing set of reusable SpriteRenderer objects under one container, so sprites are
 * recycled instead of created and destroyed. SpawnSprite takes an inactive entry, searching
 * round-robin from the last index handed out, and configures it. When every entry is in use, it
 * doubles the pool and tries again. DestroySprite hides an entry and returns it to the container,
 * and Reset does that for every entry. PooledSpriteSet is a separate set of pooled sprites built
 * on a Dictionary with null values.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Util
{
    /// <summary>
    /// Allocates sprites that can be used repeatedly.  Speeds up run-time performance, dramatically so
    /// on Android.
    /// </summary>
    public class SpritePool
    {
        public SpritePool(int capacity, Transform parentTransform)
        {
            // The container is attached to the caller's transform first. The parentTransform field
            // then refers to the container itself, so every pooled sprite lives under the
            // container.
            spritePoolContainer = new GameObject("SpritePool");
            SetParentTransform(parentTransform);
            this.parentTransform = spritePoolContainer.transform;
            pool = new List<PooledSprite>(capacity);
            defaultSpriteMaterial = new Material(Shader.Find("Sprites/Default"));
            AllocateSprites(capacity);
        }

        /// <summary>
        /// Returns a sprite from the pool that is ready to be used.  It defaults to using the default spritePool's parenting.
        /// </summary>
        /// <param name="sprite">Sprite to use.</param>
        /// <returns>A PooledSprite containing a free SpriteRenderer.</returns>
        public PooledSprite SpawnSprite(Sprite sprite, Vector3 localPosition, int sortingOrder=0, Transform alternateParent=null, 
            Material overrideMaterial=null)
        {
            PooledSprite thisSprite = GetSpriteFromPool();
            
            // If we have a pooled sprite to use:
            if (thisSprite != null)
            {
                thisSprite.spriteRendererComponent.sprite = sprite;
                thisSprite.spriteRendererComponent.sortingOrder = sortingOrder;
                // Every spawn resets renderer state left from earlier use. The sorting layer is
                // always the first entry of Game.TileGridResources.sortingLayerIndices, the color
                // is white, and the material is either the override or the shared default.
                thisSprite.spriteRendererComponent.sortingLayerID = Game.TileGridResources.sortingLayerIndices[0];
                thisSprite.spriteRendererComponent.color = Color.white;
                if (overrideMaterial != null)
                {
                    thisSprite.spriteRendererComponent.material = overrideMaterial;
                }
                else
                {
                    thisSprite.spriteRendererComponent.material = defaultSpriteMaterial;
                }


                // With no alternate parent, the sprite stays under the container and only copies
                // its rotation. With one, it is reparented there, and DestroySprite later moves it
                // back.
                if (alternateParent != null)
                {
                    thisSprite.transform.SetParent(alternateParent);
                }
                else
                {
                    thisSprite.transform.rotation = parentTransform.rotation;
                }
                
                thisSprite.transform.localPosition = localPosition;
                thisSprite.transform.localScale = Vector3.one;
            }

            // If we don't have a PooledSprite to use:
            else
            {
                // double pool size
                int poolDoubleCapacity = (pool.Count * 2);

                // The pool doubles from its current count, so a full pool of 32 grows to 64. The
                // recursive call then finds one of the new inactive entries.
                AllocateSprites(poolDoubleCapacity);

                PooledSprite tryAnotherThisSprite = SpawnSprite(sprite, localPosition, sortingOrder, alternateParent, overrideMaterial);

                if (tryAnotherThisSprite != null)
                {
                    return tryAnotherThisSprite;
                }
            }
            
            return thisSprite;
        }

        /// <summary>
        /// Call this to deactivate the sprite.
        /// </summary>
        /// <param name="sprite"></param>
        public void DestroySprite(PooledSprite sprite)
        {
            // This disables the renderer, moves the object back under the container if it was
            // reparented, and clears the active flag that the pool search checks.
            sprite.spriteRendererComponent.enabled = false;

            if (sprite.gameObject.transform.parent != parentTransform)
            {
                sprite.gameObject.transform.SetParent(parentTransform);
            }
            sprite.active = false;
            sprite.gameObject.SetActive(false);
        }

        /// <summary>
        /// Destroys all sprites.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < pool.Count; i++)
            {
                DestroySprite(pool[i]);
            }
        }

        /// <summary>
        /// Returns an inactive GameObject containing a SpriteRenderer ready to use.
        /// </summary>
        /// <returns>A SpriteRenderer component that has been set to inactive.</returns>
        private PooledSprite GetSpriteFromPool()
        {
            for (int attempt = 0; attempt < pool.Count; attempt++)
            {
                // The search starts at the last index handed out and wraps around; with 8 entries
                // and lastPoolIdx 6 it tries 6, 7, 0, 1 and so on. ActivateSprite both tests an
                // entry and claims it.
                int poolIdx = (lastPoolIdx + attempt) % pool.Count;
                PooledSprite testThis = ActivateSprite(pool[poolIdx]);
                if (testThis != null)
                {
                    lastPoolIdx = poolIdx;
                    return testThis;
                }
            }

            Debug.Log("Failed to get sprite " + pool[0].gameObject.name + " from pool.");
            return null;
        }

        /// <summary>
        /// Activates a sprite and returns it.
        /// </summary>
        /// <param name="sprite"></param>
        private PooledSprite ActivateSprite(PooledSprite sprite)
        {
            // An entry is free when its active flag is clear; GameObject state is not checked.
            if (!sprite.active)
            {
                sprite.active = true;
                sprite.gameObject.SetActive(true);
                sprite.spriteRendererComponent.enabled = true;
                return sprite;
            }
            return null;
        }

        private void AllocateSprites(int capacity)
        {
            // The pool only grows, and a capacity at or below the current count does nothing. New
            // entries get indices continuing from the old count, start inactive with disabled
            // renderers, and take the container's rotation.
            if (capacity <= pool.Count) return;

            int startAt = pool.Count;
            pool.Capacity = (capacity);

            for (int i = startAt; i < capacity; i++)
            {
                GameObject spriteObject = new GameObject();
                SpriteRenderer spriteRender = spriteObject.AddComponent<SpriteRenderer>();
                spriteObject.transform.SetParent(parentTransform);
                spriteObject.transform.rotation = parentTransform.rotation;
                spriteObject.SetActive(false);
                spriteRender.enabled = false;
                pool.Add(new PooledSprite(i, spriteObject, spriteRender, spriteObject.transform));
            }
        }

        /// <summary>
        /// Changes the parent of the pool's container object.
        /// </summary>
        /// <param name="parent"></param>
        public void SetParentTransform(Transform parent)
        {
            // worldPositionStays is false and local position and rotation are reset, so the
            // container sits exactly at the new parent's origin.
            spritePoolContainer.transform.SetParent(parent, false);
            spritePoolContainer.transform.localPosition = Vector3.zero;
            spritePoolContainer.transform.localRotation = Quaternion.identity;
        }

        GameObject spritePoolContainer;
        Transform parentTransform;
        Material defaultSpriteMaterial;

        List<PooledSprite> pool;
        /// <summary>
        /// This is the index of the most recently handed-out entry, where the next search begins.
        /// It starts at 0.
        /// </summary>
        int lastPoolIdx;
    }

    /// <summary>
    /// Packages together a GameObject containing a SpriteRenderer, the SpriteRenderer, and the transform.
    /// </summary>
    public class PooledSprite : PooledObject
    {
        /// <summary>
        /// The renderer is stored on this subclass, and the other arguments go to PooledObject.
        /// </summary>
        public PooledSprite(int poolIdx, GameObject gameObject, SpriteRenderer spriteRendererComponent, Transform rectTransform)
            : base(poolIdx, gameObject, rectTransform)
        {
            this.spriteRendererComponent = spriteRendererComponent;
        }

        public override bool IsSprite()
        {
            return true;
        }
    }

    /// <summary>
    /// Iterable collection.
    /// </summary>
    public class PooledSpriteSet
    {
        /// <summary>
        /// The keys form the set, and the values are always null.
        /// </summary>
        Dictionary<PooledSprite, System.Object> set;

        public PooledSpriteSet(int capacity)
        {
            set = new Dictionary<PooledSprite, System.Object>(capacity);
        }

        /// <summary>
        /// A sprite already present leaves the set unchanged and returns false.
        /// </summary>
        public bool Add(PooledSprite value)
        {
            if (!set.ContainsKey(value))
            {
                set.Add(value, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sprites are yielded in the dictionary's enumeration order. Changing the set during this
        /// iteration throws, as with any Dictionary enumeration.
        /// </summary>
        public IEnumerable<PooledSprite> Contents
        {
            get
            {
                foreach (KeyValuePair<PooledSprite, System.Object> kvp in set)
                {
                    yield return kvp.Key;
                }
            }
        }

        public int Count
        {
            get { return set.Count; }
        }

        public void Clear()
        {
            set.Clear();
        }

        public bool Remove(PooledSprite value)
        {
            return set.Remove(value);
        }
    }
}
