// Stand-in for UnityEngine (Gradient, GradientColorKey, GradientAlphaKey): colour and alpha keys evaluated by blending (or stepping) between keys.
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }
        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = Sorted(value, k => k.time); }
        }
        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = Sorted(value, k => k.time); }
        }

        static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            T[] copy = keys != null ? (T[])keys.Clone() : new T[0];
            Array.Sort(copy, (a, b) => time(a).CompareTo(time(b)));
            return copy;
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        float Sample<T>(T[] keys, Func<T, float> time, Func<T, float> value, float t)
        {
            if (keys.Length == 0) return 1f;
            if (t <= time(keys[0])) return value(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                if (t <= time(keys[i]))
                {
                    if (mode == GradientMode.Fixed) return value(keys[i]);
                    float span = time(keys[i]) - time(keys[i - 1]);
                    float f = span > 0f ? (t - time(keys[i - 1])) / span : 1f;
                    return Mathf.LerpUnclamped(value(keys[i - 1]), value(keys[i]), f);
                }
            }
            return value(keys[keys.Length - 1]);
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            return new Color(
                Sample(m_ColorKeys, k => k.time, k => k.color.r, time),
                Sample(m_ColorKeys, k => k.time, k => k.color.g, time),
                Sample(m_ColorKeys, k => k.time, k => k.color.b, time),
                Sample(m_AlphaKeys, k => k.time, k => k.alpha, time));
        }
    }
}
