/*
 * Pairs a level name with an integer amount, both supplied to the constructor.
 */
using Game;
using Game.Tiles;
using UnityEngine;

namespace Tools
{
    public class LevelAmountPair
    {
        public string level;
        public int amount;

        public LevelAmountPair(string level, int amount)
        {
            this.level  = level;
            this.amount = amount;
        }
    }
}
