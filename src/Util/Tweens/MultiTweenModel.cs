namespace Util.Tweens
{
    /// <summary>
    /// Settings of a MultiTweener given as one object: the tweeners run together, the group plays
    /// loopCount times (null: without end) when stepped with UpdateForCoroutine, and autoStart
    /// starts it at once.
    /// </summary>
    public class MultiTweenModel
    {
        public Tweener[] tweeners;
        public int? loopCount = 1;
        public bool autoStart = true;
    }
}
