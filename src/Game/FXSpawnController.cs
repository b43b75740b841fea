using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Util;

namespace Game
{
    /// <summary>
    /// Spawns the parts of an effect under it and colours them: the colour set for slot i goes to
    /// part i, whether it was set before or after the parts appeared. Cleanup returns the parts.
    /// </summary>
    public class FXSpawnController : MonoBehaviour
    {
        public List<GameObject> spawnedFXParts = new List<GameObject>();
        public UnityAction OnFXPartsSpawned;

        private Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private List<PooledObject> pooledParts = new List<PooledObject>();
        private ObjectPool partsPool;

        public void SetColor(int index, Color color)
        {
            colors[index] = color;
            if (index < spawnedFXParts.Count)
            {
                ApplyColor(spawnedFXParts[index], color);
            }
        }

        /// <summary>
        /// Spawns each part at its local position under this object, from the pool when there is
        /// one (the parts have buckets in the effects pool), otherwise as new objects.
        /// </summary>
        public void SpawnParts(ObjectPool pool, List<SpawnableFX.FxPartParams> parts)
        {
            Cleanup();
            if (parts == null)
            {
                return;
            }

            partsPool = pool;
            foreach (SpawnableFX.FxPartParams part in parts)
            {
                GameObject partObject;
                if (pool != null)
                {
                    PooledObject pooledPart = pool.SpawnObject(part.prefab, part.localPosition, transform, true);
                    pooledParts.Add(pooledPart);
                    partObject = pooledPart.gameObject;
                }
                else
                {
                    partObject = Instantiate(part.prefab);
                    partObject.transform.SetParent(transform, false);
                }
                partObject.transform.localPosition = part.localPosition;
                partObject.SetActive(true);

                Color color;
                if (colors.TryGetValue(spawnedFXParts.Count, out color))
                {
                    ApplyColor(partObject, color);
                }
                spawnedFXParts.Add(partObject);
            }

            if (OnFXPartsSpawned != null)
            {
                OnFXPartsSpawned();
            }
        }

        public void Cleanup()
        {
            if (partsPool != null)
            {
                foreach (PooledObject pooledPart in pooledParts)
                {
                    partsPool.DestroyObject(pooledPart);
                }
            }
            else
            {
                foreach (GameObject part in spawnedFXParts)
                {
                    if (part != null)
                    {
                        Destroy(part);
                    }
                }
            }
            pooledParts.Clear();
            spawnedFXParts.Clear();
        }

        private static void ApplyColor(GameObject part, Color color)
        {
            foreach (SpriteRenderer spriteRenderer in part.GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.color = color;
            }
            foreach (ParticleSystem particles in part.GetComponentsInChildren<ParticleSystem>())
            {
                particles.startColor = color;
            }
        }
    }
}
