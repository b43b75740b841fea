using UnityEngine;

namespace FX
{
    /// <summary>
    /// Marks the shadow of a blocker or barrier; the blocks place their projector through
    /// GameEntityShadowManager.
    /// </summary>
    public class BlockerShadowController : MonoBehaviour
    {
    }
}
