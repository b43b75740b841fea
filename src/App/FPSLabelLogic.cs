using UnityEngine;

namespace App
{
    /// <summary>
    /// Frame-rate readout shown by StaticGameData.ShowFPSLabel: counts frames over half-second
    /// spans of real time and draws the last rate in the screen corner.
    /// </summary>
    public class FPSLabelLogic : MonoBehaviour
    {
        const float refreshInterval = 0.5f;

        int framesInInterval;
        float intervalStart;
        float framesPerSecond;

        void OnEnable()
        {
            framesInInterval = 0;
            intervalStart = Time.realtimeSinceStartup;
        }

        void Update()
        {
            framesInInterval++;
            float elapsed = Time.realtimeSinceStartup - intervalStart;
            if (elapsed >= refreshInterval)
            {
                framesPerSecond = framesInInterval / elapsed;
                framesInInterval = 0;
                intervalStart = Time.realtimeSinceStartup;
            }
        }

        void OnGUI()
        {
            GUILayout.Label("FPS: " + framesPerSecond.ToString("0.0"));
        }
    }
}
