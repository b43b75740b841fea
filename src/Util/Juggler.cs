using System.Collections.Generic;
using Util.Tweens;

namespace Util
{
    /// <summary>
    /// Runs a set of independent tweens: each Update steps all of them and drops the finished ones.
    /// </summary>
    public class Juggler
    {
        List<Tweener> tweens = new List<Tweener>();

        public void AddTween(Tweener tween)
        {
            tweens.Add(tween);
        }

        /// <summary>
        /// Tweens added by a finishing tween's callback are run from the next Update on.
        /// </summary>
        public void Update()
        {
            List<Tweener> running = new List<Tweener>(tweens);
            foreach (Tweener tween in running)
            {
                tween.Update();
                if (tween.IsDone)
                {
                    tweens.Remove(tween);
                }
            }
        }

        /// <summary>
        /// Drops all tweens without finishing them.
        /// </summary>
        public void Clear()
        {
            tweens.Clear();
        }
    }
}
