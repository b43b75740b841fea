using UnityEngine;

namespace Game.Tiles.Components
{
    /// <summary>
    /// Unique type for all BlockComponent
    /// </summary>
    public enum BlockComponentType
    {
        /// <summary>
        /// The only member so far, at 0x00, which is also the default of an unset field of this
        /// type.
        /// </summary>
        Durability                  = 0x00
    }
}
