/*
 * Tags a map path node; its nextMarker flag is read when collecting nodes.
 */
using UnityEngine;

namespace LevelSelect
{
    public class NextMarkerLogic : MonoBehaviour
    {
        public bool nextMarker = true;

        void Start()
        {

        }

        void Update()
        {

        }
    }
}
