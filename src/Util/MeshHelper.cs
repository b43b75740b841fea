using UnityEngine;

namespace Util
{
    /// <summary>
    /// Mesh display helpers.
    /// </summary>
    public static class MeshHelper
    {
        /// <summary>
        /// Shows or hides a model by enabling or disabling every renderer in it and its children,
        /// inactive ones included; the objects themselves stay active.
        /// </summary>
        public static void SetVisibility(GameObject model, bool visible)
        {
            foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = visible;
            }
        }
    }
}
