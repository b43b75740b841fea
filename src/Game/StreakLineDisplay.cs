/*
 * Pulses the alpha of the renderer's material over time while keeping its starting RGB.
 */
using UnityEngine;

namespace Game
{
    public class StreakLineDisplay : MonoBehaviour
    {
        public float speed = 3f;
        public float start = 0.5f;

        private Color initColor;

        void Start()
        {
            initColor = GetComponent<Renderer>().material.color;
        }

        void Update()
        {
            var range = 1.0f - start;
            var wave = 0.5f * (1.0f + Mathf.Sin(Time.timeSinceLevelLoad * speed));
            // Alpha swings between start and start + (1 - start) × initial alpha. For example,
            // start 0.5 with alpha 1 gives 0.5 to 1.0.
            var value = start + wave * range * initColor.a;

            GetComponent<Renderer>().material.color = new Color(initColor.r, initColor.g, initColor.b, value);
        }
    }
}
