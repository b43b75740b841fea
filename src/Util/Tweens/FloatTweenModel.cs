namespace Util.Tweens
{
    /// <summary>
    /// Settings of a FloatTweener given as one object: onUpdate gets each value from fromValue to
    /// toValue over duration seconds.
    /// </summary>
    public class FloatTweenModel
    {
        public FloatTweener.FloatSetterCallback onUpdate;
        public float fromValue;
        public float toValue = 1f;
        public float duration = 1f;
    }
}
