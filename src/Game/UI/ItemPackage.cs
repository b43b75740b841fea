/*
 * Exposes a MeshRenderer reference set in the inspector and has no behaviour of its own.
 */
using UnityEngine;

using Game;

namespace Game.UI
{
    public class ItemPackage: MonoBehaviour
    {
        public MeshRenderer meshRenderer;
    }
}
