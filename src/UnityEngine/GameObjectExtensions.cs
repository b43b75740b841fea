using UnityEngine;
using App.UI;
using Util;

namespace UnityEngine
{
    /// <summary>
    /// Extensions for GameObject: adding prefab instances as children, spawning and despawning UI
    /// elements through the UIManager's pool, and layer and parent lookups over a hierarchy.
    /// </summary>
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Instantiates prefab and parents it under gameObject. worldPositionStays is passed to
        /// SetParent: false keeps the prefab's local position, rotation and scale.
        /// </summary>
        public static GameObject AddPrefabAsChild(this GameObject gameObject, Object prefab, bool worldPositionStays = true)
        {
            GameObject child = (GameObject)Object.Instantiate(prefab);
            child.transform.SetParent(gameObject.transform, worldPositionStays);
            return child;
        }

        /// <summary>
        /// Takes an instance of prefab from the UIManager's pool when the pool holds that prefab,
        /// otherwise instantiates one (logging it unless silent). The element is left at the scene
        /// root, active, as Instantiate leaves a new object.
        /// </summary>
        public static GameObject SpawnUIElement(this GameObject gameObject, Object prefab, bool silent = true)
        {
            PooledObject pooledObject;
            if (UIManager.Instance.TrySpawnFromPool(prefab, out pooledObject))
            {
                pooledObject.transform.SetParent(null, false);
                return pooledObject.gameObject;
            }

            if (!silent)
            {
                Debug.Log("UI element " + prefab.name + " has no pool; instantiating it.");
            }
            return (GameObject)Object.Instantiate(prefab);
        }

        /// <summary>
        /// SpawnUIElement, then parents the element under parent, or under gameObject when parent
        /// is null, keeping the prefab's local position, rotation and scale.
        /// </summary>
        public static GameObject SpawnUIElementAsChild(this GameObject gameObject, Object prefab, GameObject parent = null, bool silent = true)
        {
            GameObject element = gameObject.SpawnUIElement(prefab, silent);
            element.transform.SetParent((parent != null ? parent : gameObject).transform, false);
            return element;
        }

        /// <summary>
        /// The same spawn made for owner; the receiver plays no part.
        /// </summary>
        public static GameObject SpawnUIElementAsChild(this GameObject gameObject, GameObject owner, Object prefab, GameObject parent, bool silent)
        {
            return owner.SpawnUIElementAsChild(prefab, parent, silent);
        }

        /// <summary>
        /// Returns an element from the UIManager's pool to the pool; any other object is destroyed.
        /// </summary>
        public static void Despawn(this GameObject gameObject)
        {
            UIManager uiManager = UIManager.Instance;
            PooledObject pooledObject = uiManager.GetPooledObject(gameObject);
            if (pooledObject != null)
            {
                uiManager.DespawnPooledObject(pooledObject);
            }
            else
            {
                Object.Destroy(gameObject);
            }
        }

        public static void SetLayerRecursively(this GameObject gameObject, int layer)
        {
            gameObject.transform.SetLayerRecursively(layer);
        }

        /// <summary>
        /// Moves gameObject and each descendant that is on oldLayer to newLayer; objects on other
        /// layers keep theirs.
        /// </summary>
        public static void ReplaceLayerRecursively(this GameObject gameObject, int oldLayer, int newLayer)
        {
            if (gameObject.layer == oldLayer)
            {
                gameObject.layer = newLayer;
            }
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.ReplaceLayerRecursively(oldLayer, newLayer);
            }
        }

        /// <summary>
        /// The first T on gameObject or on one of its parents, nearest first; null when none has
        /// one.
        /// </summary>
        public static T FindInParents<T>(this GameObject gameObject) where T : Component
        {
            Transform current = gameObject.transform;
            while (current != null)
            {
                T component = current.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
                current = current.parent;
            }
            return null;
        }
    }
}
