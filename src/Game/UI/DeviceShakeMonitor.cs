using UnityEngine;
using UnityEngine.Events;

namespace Game.UI
{
    /// <summary>
    /// Detects shakes of the device: FixedUpdate compares the accelerometer with its slow average,
    /// and a jolt stronger than shakeThreshold (in g) is reported with its strength.
    /// </summary>
    public class DeviceShakeMonitor
    {
        public float shakeThreshold = 1.5f;
        public float averagingRate = 0.1f;

        public UnityAction<float> OnShake;

        private Vector3 averageAcceleration;
        private bool hasAverage;

        public void FixedUpdate()
        {
            Vector3 acceleration = Input.acceleration;
            if (!hasAverage)
            {
                averageAcceleration = acceleration;
                hasAverage = true;
                return;
            }

            // The average follows slowly, so gravity and a steady tilt cancel out.
            averageAcceleration = Vector3.Lerp(averageAcceleration, acceleration, averagingRate);
            float shakeMagnitude = (acceleration - averageAcceleration).magnitude;

            if (shakeMagnitude >= shakeThreshold && OnShake != null)
            {
                OnShake(shakeMagnitude);
            }
        }
    }
}
