using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Extensions for lists.
    /// </summary>
    public static class ListUtility
    {
        /// <summary>
        /// Shuffles the list in place (Fisher-Yates), drawing from UnityEngine.Random.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }
}
