/*
 * Loads an integer from the text resource "version" into a static field, once.
 */
using UnityEngine;
using Util;

namespace App
{
    public static class BuildNumber
    {
        /// <summary>
        /// Stays -1 until it has been read, and also when the resource is missing.
        /// </summary>
        public static int days = -1;

        public static void ReadCurrentVersion()
        {
            if (days == -1)
            {
                TextAsset txt = ResourcesUtility.Load<TextAsset>("version", false);
                if (txt != null)
                {
                    days = int.Parse(txt.text);
                }
            }
        }

        public static void Update()
        {
        }
    }
}
