using UnityEngine;

namespace FX
{
    /// <summary>
    /// Shadow projectors of board entities (barriers, blockers, covers, bombs, mold, louvers).
    /// All their shadows share one atlas: a row per GameEntityShadowType, in enum order from the
    /// top, and AtlasColumns shadows per row (one per entity height or variant).
    /// </summary>
    public static class GameEntityShadowManager
    {
        public const int AtlasColumns = 4;

        private static readonly int AtlasRows = System.Enum.GetValues(typeof(GameEntityShadowType)).Length;

        /// <summary>
        /// The atlas rectangle of a type's shadow number index (clamped to the row).
        /// </summary>
        public static Rect GetUVRectForShadowType(GameEntityShadowType shadowType, int index)
        {
            int column = Mathf.Clamp(index, 0, AtlasColumns - 1);
            int row = (int)shadowType;
            float width = 1.0f / AtlasColumns;
            float height = 1.0f / AtlasRows;
            return new Rect(column * width, 1.0f - (row + 1) * height, width, height);
        }

        /// <summary>
        /// A new projector object under parent, at its origin; the caller sets direction, size
        /// and atlas rectangle.
        /// </summary>
        public static GameObject SpawnBaseProjector(GameEntityShadowType shadowType, Transform parent)
        {
            GameObject projectorObject = new GameObject(shadowType + "Shadow");
            projectorObject.transform.SetParent(parent, false);
            projectorObject.transform.localPosition = Vector3.zero;
            projectorObject.transform.localRotation = Quaternion.identity;
            projectorObject.AddComponent<ShadowProjector>();
            return projectorObject;
        }

        /// <summary>
        /// Moves a shadow to another piece of its entity (when the piece it hung from goes),
        /// keeping where it is in the world.
        /// </summary>
        public static void ChangeShadowParent(GameEntityShadowType shadowType, Transform shadow, Transform newParent)
        {
            shadow.SetParent(newParent, true);
            shadow.name = shadowType + "Shadow";
        }
    }
}
