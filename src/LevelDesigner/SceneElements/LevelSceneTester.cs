/*
 * Holds a level text asset on a component that does nothing on Awake.
 */
using UnityEngine;

namespace LevelDesigner.SceneElements
{
    public class LevelSceneTester : MonoBehaviour
    {
        public TextAsset levelAsset;

        private void Awake()
        {
        }
    }
}
