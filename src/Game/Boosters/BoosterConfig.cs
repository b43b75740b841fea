/*
 * Holds the inspector-serialized booster setup: the ordered slot types used to seed the inventory
 * and map slots, and per-type level-progress unlock thresholds with an amount granted after
 * unlock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Game.Boosters;
using Game.Rewards;

namespace Game.Boosters {
	public class BoosterConfig : MonoBehaviour {
        [Serializable]
        public class BoosterLvlLockPair {
            public Booster.BoosterType boosterType;
            public int levelProgressLock;
            public int amountToGiveAfterUnlock;
        }

        public List<Booster.BoosterType> slots;

        public List<BoosterLvlLockPair> progressLocks;
    }
}
