using UnityEngine;
using UnityEngine.UI;

namespace Util
{
    /// <summary>
    /// Entry of an ImagePool: a pooled UI object and its Image.
    /// </summary>
    public class PooledImage : PooledObject
    {
        public Image imageComponent;

        public PooledImage(int poolIdx, GameObject gameObject, Image imageComponent, Transform transform)
            : base(poolIdx, gameObject, transform)
        {
            this.imageComponent = imageComponent;
        }
    }
}
