/*
 * Turns gyroscope attitude into yaw and pitch angles that measure how far the device has turned
 * from its recent average pose. Two quaternion samplers keep sliding windows: the stationary one
 * holds 60 samples taken at 60 Hz, about a second, and the momentum one holds 15 samples.
 * GatherAccValues feeds both windows with the current attitude. Update compares their averages
 * once both windows are full, applies sensitivity and limits, and reports zero while disabled or
 * still filling. Reset empties both windows, so the angles read zero again until the windows
 * refill.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Util {
  public class CameraTiltController {
    public enum Mode {
      None,
      Accelerometer,
      Gyro,
    }

    Vector3 filteredValue;
    Mode mode = Mode.Gyro;

    QuaternionSampler stationaryValue;
    QuaternionSampler momentumValue;

    float filteringFactor = 0.05f;
    public float sensitivity = 0.7f;

    public float yaw;
    public float pitch;
    public float roll;

    public float horizontalLimit = 15;
    public float verticalLimit = 20;

    public bool enabled;

    public class Vector3Sampler {
      float timeToNextSample;
      List<Vector3> samples;

      public int sampleCount = 60;
      public float sampleRefreshRate = 1f / 60;

      public Vector3Sampler() {
        samples = new List<Vector3>();
      }

      public void UpdateWithValue(Vector3 value) {
        timeToNextSample += Time.deltaTime;

        bool doSample = false;

        // All elapsed intervals are drained, but at most one sample is added per call. A 0.05 s
        // frame at a 1/60 s rate therefore adds one sample, and the remaining time carries over.
        while (timeToNextSample >= sampleRefreshRate) {
          timeToNextSample -= sampleRefreshRate;
          doSample = true;
        }

        if (doSample) {
          samples.Add(value);
        }

        while (samples.Count > sampleCount) {
          samples.RemoveAt(0);
        }
      }

      public Vector3 GetAvgValue() {
        Vector3 result = Vector3.zero;

        // Returns zero until the window is full, rather than averaging a partial one.
        if (samples.Count < sampleCount) {
          return result;
        }

        foreach (Vector3 v in samples) {
          result += v;
        }

        result /= samples.Count;

        return result;
      }
    }

    public class QuaternionSampler {
      float timeToNextSample;
      List<Quaternion> samples;
      Vector4 cummulative;

      public int sampleCount = 60;
      public float sampleRefreshRate = 1f / 60;

      public QuaternionSampler() {
        samples = new List<Quaternion>();
      }

      public void Reset() {
        samples.Clear();
        cummulative = Vector4.zero;
        timeToNextSample = 0;
      }

      public bool SamplesFilled() {
        return samples.Count == sampleCount;
      }

      public void UpdateWithValue(Quaternion value) {
        timeToNextSample += Time.deltaTime;

        bool doSample = false;

        while (timeToNextSample >= sampleRefreshRate) {
          timeToNextSample -= sampleRefreshRate;
          doSample = true;
        }

        if (doSample) {
          samples.Add(value);
        }

        while (samples.Count > sampleCount) {
          samples.RemoveAt(0);
        }
      }

      public Quaternion GetAvgValue() {
        Quaternion result = Quaternion.identity;

        // Identity until the window is full.
        if (samples.Count < sampleCount) {
          return result;
        }

        foreach (Quaternion q in samples) {
          // The accumulator and the first sample are handed to AverageQuaternion on each pass, and
          // the value kept is the one from the final sample. The accumulator is cleared after the
          // loop so the next call starts fresh.
          result = QuaternionUtility.AverageQuaternion(ref cummulative, q, samples[0], samples.Count);
        }

        cummulative = Vector4.zero;

        return result;
      }
    }

    public CameraTiltController() {
      enabled = true;

      stationaryValue = new QuaternionSampler();
      momentumValue = new QuaternionSampler();
      // Because each update adds at most one sample, this window effectively holds the last 15
      // calls whenever frames last longer than a millisecond.
      momentumValue.sampleRefreshRate = 1f / 1000;
      momentumValue.sampleCount = 15;

      // Gyro is the default mode, so the gyroscope is switched on at construction.
      if (mode == Mode.Gyro) {
        Input.gyro.enabled = true;
      }

      yaw = 0;
      pitch = 0;
      roll = 0;
    }

    public void Reset() {
      stationaryValue.Reset();
      momentumValue.Reset();
    }

    public void GatherAccValues() {
      stationaryValue.UpdateWithValue(Input.gyro.attitude);
      momentumValue.UpdateWithValue(Input.gyro.attitude);
    }

    public void Update() {
      if (!enabled) {
        yaw = 0;
        pitch = 0;
        roll = 0;

        return;
      }

      switch (mode) {
        case Mode.Accelerometer:
          break;
        case Mode.Gyro:
          break;
      }

      // After a reset, the angles stay zero for about a second until the 60-sample window fills.
      if (!stationaryValue.SamplesFilled() || !momentumValue.SamplesFilled()) {
        yaw = 0;
        pitch = 0;
        roll = 0;

        return;
      }

      switch (mode) {
        case Mode.Accelerometer:
            filteredValue = Input.acceleration * filteringFactor + filteredValue * (1.0f - filteringFactor);
          break;
        case Mode.Gyro:
          // Without a gyroscope the method returns early and the angles keep their last values.
          if (SystemInfo.supportsGyroscope == false) {
            return;
          }

          Quaternion first = stationaryValue.GetAvgValue();
          Quaternion second = momentumValue.GetAvgValue();

          // The rotation from the long average to the short average, as Euler angles in the range
          // 0 to 360.
          Vector3 rot = (Quaternion.Inverse(first) * second).eulerAngles;

          yaw = rot.x;
          // Maps angles above 180 to negatives, so 350 becomes -10.
          if (yaw > 180) {
            yaw = -360 + yaw;
          }
          // Scaled, then clamped: 30 × 0.7 = 21, which is clamped to 15.
          yaw = Mathf.Clamp(yaw * sensitivity, -horizontalLimit, horizontalLimit);

          pitch = rot.y;
          if (pitch > 180) {
            pitch = -360 + pitch;
          }
          pitch = Mathf.Clamp(pitch * sensitivity, -verticalLimit, verticalLimit);

          // Roll is passed on without scaling, clamping or the 180 wrap.
          roll = rot.z;
          break;
      }
    }
  }
}
