/*
 * Three layer states, numbered implicitly 0 to 2 in listed order.
 */
using UnityEngine;

namespace LevelDesigner
{
    public enum ActiveLayerState
    {
        All,
        Visible,
        Selected,
    }
}
