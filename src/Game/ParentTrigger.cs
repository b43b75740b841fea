/*
 * Holds integer x and y with optional depth and delay, which stay zero when not passed.
 */
using UnityEngine;

namespace Game
{
    public class ParentTrigger
    {
        public ParentTrigger(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        
        public ParentTrigger(int x, int y, int depth) : this(x, y)
        {
            this.depth = depth;
        }
        
        /// <summary>
        /// Chains through both shorter constructors, so x, y and depth are set before delay.
        /// </summary>
        public ParentTrigger(int x, int y, int depth, int delay) : this(x, y, depth)
        {
            this.delay = delay;
        }
        
        public int x;
        public int y;
        public int depth;
        public int delay;
    }
}
