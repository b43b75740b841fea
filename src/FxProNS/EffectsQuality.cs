/*
 * Four effect quality levels, from High at 0 to Fastest at 3.
 */
using UnityEngine;

namespace FxProNS {
    public enum EffectsQuality {
        High, Normal, Fast, Fastest
    }
}
