using UnityEngine;
using Util.Tweens;
using Xunit;

namespace Tests
{
    public class TweenerTests
    {
        [Fact]
        public void FloatTweenerDrivenOverFramesReachesItsDestinationAndFinishesOnce()
        {
            TestWorld.Fresh();
            float value = -1f;
            int finished = 0;
            Tweener tweener = new FloatTweener(0f, 10f, v => value = v).SetDuration(0.5f);
            tweener.SetEasingCurve(Tweener.EasingCurve.LINEAR);
            tweener.onFinish = () => finished++;

            for (int i = 0; i < 15; i++)
            {
                PlayerLoop.RunFrame(0.02f);
                tweener.Update();
            }
            Assert.InRange(value, 5.9f, 6.1f);
            Assert.False(tweener.IsDone);

            for (int i = 0; i < 30; i++)
            {
                PlayerLoop.RunFrame(0.02f);
                tweener.Update();
            }
            Assert.Equal(10f, value, 3);
            Assert.True(tweener.IsDone);
            Assert.Equal(1, finished);
        }
    }
}
