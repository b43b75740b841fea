using UnityEngine;

namespace Util
{
    /// <summary>
    /// Smooth 2D value noise in 0..1 over integer cells: random values on a lattice every
    /// cellSize cells, blended with smoothstep, summed over octaves of halving size and weight.
    /// </summary>
    public class NoiseMachine
    {
        int octaves;
        int cellSize;
        int seed;

        /// <summary>
        /// A negative seed picks a random one, so each machine gives a new pattern.
        /// </summary>
        public NoiseMachine(int octaves, int cellSize, int seed)
        {
            this.octaves = Mathf.Max(1, octaves);
            this.cellSize = Mathf.Max(1, cellSize);
            this.seed = seed >= 0 ? seed : Random.Range(0, int.MaxValue);
        }

        public bool LessThanThreshold(int x, int y, float threshold)
        {
            return GetValue(x, y) < threshold;
        }

        /// <summary>
        /// The noise at cell (x, y), in 0..1.
        /// </summary>
        public float GetValue(int x, int y)
        {
            float sum = 0f;
            float weightSum = 0f;
            float weight = 1f;
            float size = cellSize;
            for (int octave = 0; octave < octaves; octave++)
            {
                sum += weight * LatticeNoise(x / size, y / size, octave);
                weightSum += weight;
                weight *= 0.5f;
                size = Mathf.Max(size * 0.5f, 1f);
            }
            return sum / weightSum;
        }

        float LatticeNoise(float fx, float fy, int octave)
        {
            int x0 = Mathf.FloorToInt(fx);
            int y0 = Mathf.FloorToInt(fy);
            float tx = Mathf.SmoothStep(0f, 1f, fx - x0);
            float ty = Mathf.SmoothStep(0f, 1f, fy - y0);
            float bottom = Mathf.Lerp(Hash(x0, y0, octave), Hash(x0 + 1, y0, octave), tx);
            float top = Mathf.Lerp(Hash(x0, y0 + 1, octave), Hash(x0 + 1, y0 + 1, octave), tx);
            return Mathf.Lerp(bottom, top, ty);
        }

        /// <summary>
        /// A fixed pseudo-random value in 0..1 for a lattice point.
        /// </summary>
        float Hash(int x, int y, int octave)
        {
            unchecked
            {
                uint h = (uint)seed;
                h ^= (uint)x * 374761393u;
                h ^= (uint)y * 668265263u;
                h ^= (uint)octave * 2246822519u;
                h = (h ^ (h >> 13)) * 1274126177u;
                h ^= h >> 16;
                return (h & 0xFFFFFF) / (float)0x1000000;
            }
        }
    }
}
