using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Util
{
    /// <summary>
    /// Reusable instances of one UI image prefab, the Image twin of SpritePool. A spawn hands out
    /// a free instance; when none is free the pool doubles if autoAllocate is set, and otherwise
    /// the spawn returns null.
    /// </summary>
    public class ImagePool
    {
        public bool autoAllocate = true;

        Object prefab;
        Transform parentTransform;
        List<PooledImage> pool;

        public ImagePool(Object prefab, int capacity, Transform parentTransform)
        {
            this.prefab = prefab;
            this.parentTransform = parentTransform;
            pool = new List<PooledImage>(capacity);
            AllocateImages(capacity);
        }

        /// <summary>
        /// Activates a free image at localPosition under alternateParent (or the pool's parent) as
        /// the sibling at siblingIndex. A null sprite keeps the prefab's sprite.
        /// </summary>
        public PooledImage SpawnImage(Sprite sprite, Vector3 localPosition, int siblingIndex = 0, Transform alternateParent = null)
        {
            PooledImage image = pool.Find(p => !p.active);
            if (image == null)
            {
                if (!autoAllocate)
                {
                    return null;
                }
                int count = pool.Count;
                AllocateImages(Mathf.Max(1, count * 2));
                image = pool[count];
            }

            image.active = true;
            if (sprite != null)
            {
                image.imageComponent.sprite = sprite;
            }
            image.transform.SetParent(alternateParent != null ? alternateParent : parentTransform, false);
            image.transform.SetSiblingIndex(siblingIndex);
            image.transform.localPosition = localPosition;
            image.gameObject.SetActive(true);
            return image;
        }

        /// <summary>
        /// Deactivates the image and returns it to the pool's parent, free for the next spawn.
        /// </summary>
        public void DestroyImage(PooledImage image)
        {
            image.active = false;
            image.gameObject.SetActive(false);
            if (image.transform.parent != parentTransform)
            {
                image.transform.SetParent(parentTransform, false);
            }
        }

        void AllocateImages(int capacity)
        {
            for (int i = pool.Count; i < capacity; i++)
            {
                GameObject imageObject = (GameObject)Object.Instantiate(prefab, parentTransform, false);
                imageObject.SetActive(false);
                pool.Add(new PooledImage(i, imageObject, imageObject.GetComponent<Image>(), imageObject.transform));
            }
        }
    }
}
