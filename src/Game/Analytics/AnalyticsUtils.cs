/*
 * Turns raw counts into fixed threshold values, so analytics events report a coarse band instead
 * of an exact number. Each public method pairs one ascending threshold table with the shared
 * private GetRange. GetRange returns the smallest threshold at or above the value, or the largest
 * threshold when the value is above them all. The event classes call these methods when they fill
 * their dictionaries and again when they build their ToString text, so the logged band comes from
 * the same helper as the sent one.
 */
using UnityEngine;
using Game.Analytics;

namespace Game.Analytics
{
    public static class AnalyticsUtils
    {
        public static int GetCoinRange(int amount)
        {
            // Examples: 250 maps to 500, 0 maps to 0, and 2,000,000 maps to the top entry,
            // 1,000,000. The table is allocated again on each call.
            int[] ranges = { 0, 10, 100, 500, 1000, 5000, 10000, 20000, 30000, 50000, 70000, 100000, 300000, 500000, 700000, 1000000 };
            return GetRange(amount, ranges);
        }

        public static int GetCoinRangeNarrow(int amount)
        {
            int[] ranges = { 0, 50, 100, 300, 500, 700, 1000, 1500, 2000, 3000, 5000, 10000, 15000};
            return GetRange(amount, ranges);
        }

        public static int GetGemRange(int amount)
        {
            int[] ranges = { 0, 2, 5, 7, 10, 15, 30, 50, 75, 100, 300, 500, 1000 };
            return GetRange(amount, ranges);
        }

        public static int GetGemRangeNarrow(int amount)
        {
            int[] ranges = {0,1,2,4,6,10,15,20,25,30,35,40,50};
            return GetRange(amount,ranges);
        }

        public static int GetSecondsRange(int amount)
        {
            // This table starts at 15, so any value up to 15 reports 15, including 0 and negative
            // values.
            int[] ranges = { 15, 30, 60, 90, 120, 180, 240, 300, 420, 600, 780, 1020, 1260, 1500, 1800 };
            return GetRange(amount, ranges);
        }

        public static int GetSecondsRangeNarrow(int amount)
        {
            int[] ranges = { 10, 30, 60, 90, 120, 150, 180, 240, 300, 360, 480, 600 };
            return GetRange(amount, ranges);
        }

        public static int GetLevelProgressRange(int amount)
        {
            // The last band here is 199, while the otherwise identical keys table ends at 198.
            int[] ranges = { 1, 5, 9, 15, 20, 30, 39, 50, 70, 99, 120, 150, 170, 199 };    
            return GetRange(amount, ranges);
        }
        public static int GetKeysRange(int amount)
        {
            int[] ranges = { 1,5, 9, 15, 20, 30, 39, 50, 70, 99, 120, 150, 170, 198 };
            return GetRange(amount, ranges);
        }
        public static int GetStarsRange(int amount)
        {
            int[] ranges = { 10 ,30,50,70,100,130,160,200,250,300,350,400,450,500,550,600};
            return GetRange(amount, ranges);
        }
        public static int GetLevelAttemptsRange(int amount)
        {
            int[] ranges = { 1, 2, 3, 5, 7, 10, 15, 20, 30 };
            return GetRange(amount, ranges);
        }

        public static int GetLevelScoreRange(int amount)
        {
            int[] ranges = { 1000,2000,5000,7000,10000,13000,16000,20000,25000,30000,50000 };
            return GetRange(amount, ranges);
        }

        public static int GetUsedCleanersRange(int amount)
        {
            int[] ranges = { 0 ,1, 2, 3, 4, 5, 7, 10, 13, 15, 20 };
            return GetRange(amount, ranges);
        }

        public static int GetOwnedCleanersRange(int amount)
        {
            int[] ranges = { 0, 1, 3, 5, 7, 10, 15, 20, 30, 40, 50 };
            return GetRange(amount, ranges);
        }

        /// <summary>
        /// A linear scan that depends on the table being ascending, because it returns the first
        /// entry at or above the value. The table must not be empty, since the fallback reads its
        /// last element.
        /// </summary>
        private static int GetRange(int value, int[] ranges)
        {
            for (int i = 0; i < ranges.Length; i++)
            {
                int rangeStart = ranges[i];
                // The check is inclusive: a coin amount of 100 reports 100, and 101 reports 500.
                if (value <= rangeStart)
                    return rangeStart;
            }

            // A value above the largest threshold is clamped to it, so the top band also covers
            // everything beyond it. For example, 40 level attempts reports 30.
            return ranges[ranges.Length-1];
        }
    }
}
