/*
 * Base class for helpers bound to one MatchLogic instance; subclasses override Update and Cleanup,
 * which do nothing by default.
 */
using UnityEngine;
using Util;

namespace Game
{
    public class MatchLogicComponent
    {
        // Main Parent Class
        public MatchLogic matchLogic;

        // Constructor
        public MatchLogicComponent(MatchLogic matchLogic) { this.matchLogic = matchLogic; }

        // Virtual Methods
        public virtual void Update() { }
        public virtual void Cleanup() { }
    }
}
