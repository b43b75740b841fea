/*
 * Serializable rule pairing one grid world cell with one allowed slime colour.
 */
using System;
namespace Game.Tutorial
{
    [Serializable]
    public class TutorialSlimeGenRestriction
    {
        public int gridWorldX;
        public int gridWorldY;
        public int allowedSlimeColor;
    }
}
