using System.Collections.Generic;
using UnityEngine;

namespace Util
{
    /// <summary>
    /// Keeps instances of prefabs for reuse, one bucket per prefab. Spawning hands out an inactive
    /// instance of the bucket (growing the bucket when all are out); destroying deactivates it and
    /// puts it back under the pool's container, ready for the next spawn.
    /// </summary>
    public class ObjectPool
    {
        /// <summary>
        /// The container object that holds the instances not handed out.
        /// </summary>
        public Transform parentTransform;

        Dictionary<GameObject, List<PooledObject>> buckets = new Dictionary<GameObject, List<PooledObject>>();
        Dictionary<GameObject, PooledObject> entryForInstance = new Dictionary<GameObject, PooledObject>();

        public ObjectPool() : this(null, "ObjectPool")
        {
        }

        /// <summary>
        /// Makes a container object with the given name under parent (at the scene root for null).
        /// </summary>
        public ObjectPool(Transform parent, string name)
        {
            parentTransform = new GameObject(name).transform;
            SetParentTransform(parent);
        }

        /// <summary>
        /// Moves the container under parent, at its origin.
        /// </summary>
        public void SetParentTransform(Transform parent)
        {
            parentTransform.SetParent(parent, false);
            parentTransform.localPosition = Vector3.zero;
            parentTransform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Fills the prefab's bucket up to capacity inactive instances; a bucket already that big is
        /// left as it is.
        /// </summary>
        public void InitializeBucket(GameObject prefab, int capacity)
        {
            List<PooledObject> bucket;
            if (!buckets.TryGetValue(prefab, out bucket))
            {
                bucket = new List<PooledObject>(capacity);
                buckets.Add(prefab, bucket);
            }

            while (bucket.Count < capacity)
            {
                GameObject instance = (GameObject)Object.Instantiate(prefab, parentTransform, false);
                instance.name = prefab.name;
                instance.SetActive(false);
                PooledObject entry = new PooledObject(bucket.Count, instance, instance.transform);
                // Callers change the sprite of a pooled skin through its entry (a bomb's idle sprite).
                entry.spriteRendererComponent = instance.GetComponent<SpriteRenderer>();
                bucket.Add(entry);
                entryForInstance[instance] = entry;
            }
        }

        public bool HasBucket(GameObject prefab)
        {
            return prefab != null && buckets.ContainsKey(prefab);
        }

        public bool IsInitialized(GameObject prefab)
        {
            return HasBucket(prefab) && buckets[prefab].Count > 0;
        }

        /// <summary>
        /// All entries of the prefab's bucket, handed out or not; null when it has no bucket.
        /// </summary>
        public List<PooledObject> GetBucket(GameObject prefab)
        {
            List<PooledObject> bucket;
            buckets.TryGetValue(prefab, out bucket);
            return bucket;
        }

        public PooledObject SpawnObject(GameObject prefab)
        {
            return SpawnObject(prefab, Vector3.zero);
        }

        /// <summary>
        /// Hands out an inactive instance of prefab, activated and placed at position, under
        /// alternateParent when given (otherwise it stays under the container). position is local
        /// to that parent when useLocalPosition is set, a world position otherwise. A prefab
        /// without a bucket gets one, and a bucket with every instance out is doubled.
        /// </summary>
        public PooledObject SpawnObject(GameObject prefab, Vector3 position, Transform alternateParent = null, bool useLocalPosition = false)
        {
            List<PooledObject> bucket = GetBucket(prefab);
            PooledObject entry = bucket != null ? bucket.Find(e => !e.active && e.gameObject != null) : null;
            if (entry == null)
            {
                int count = bucket != null ? bucket.Count : 0;
                InitializeBucket(prefab, Mathf.Max(1, count * 2));
                entry = buckets[prefab][count];
            }

            entry.active = true;
            entry.transform.SetParent(alternateParent != null ? alternateParent : parentTransform, false);
            if (useLocalPosition)
            {
                entry.transform.localPosition = position;
            }
            else
            {
                entry.transform.position = position;
            }
            entry.gameObject.SetActive(true);
            return entry;
        }

        /// <summary>
        /// The entry whose instance is gameObject; null for an object this pool did not make.
        /// </summary>
        public PooledObject GetPooledObject(GameObject gameObject)
        {
            PooledObject entry;
            if (gameObject != null && entryForInstance.TryGetValue(gameObject, out entry))
            {
                return entry;
            }
            return null;
        }

        /// <summary>
        /// The first entry, handed out or not, of the bucket whose prefab has that name.
        /// </summary>
        public PooledObject FindPooledObject(string name)
        {
            foreach (KeyValuePair<GameObject, List<PooledObject>> bucket in buckets)
            {
                if (bucket.Key != null && bucket.Key.name == name && bucket.Value.Count > 0)
                {
                    return bucket.Value[0];
                }
            }
            return null;
        }

        public void DestroyObject(GameObject gameObject)
        {
            DestroyObject(GetPooledObject(gameObject));
        }

        /// <summary>
        /// Deactivates the entry and puts it back under the container, free for the next spawn.
        /// </summary>
        public void DestroyObject(PooledObject entry)
        {
            if (entry == null || entry.gameObject == null)
            {
                return;
            }
            entry.active = false;
            entry.gameObject.SetActive(false);
            if (entry.transform.parent != parentTransform)
            {
                entry.transform.SetParent(parentTransform, false);
            }
        }

        /// <summary>
        /// Takes every entry back.
        /// </summary>
        public void Reset()
        {
            foreach (List<PooledObject> bucket in buckets.Values)
            {
                foreach (PooledObject entry in bucket)
                {
                    DestroyObject(entry);
                }
            }
        }
    }
}
