using System.Text;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// String helpers: translation through the game's language database, and text checks.
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// The text for key in the current language, through the database the boot made or, on a
        /// start that skips the boot's language step, one made and loaded on first use.
        /// </summary>
        public static string Translate(this string key)
        {
            return App.StaticGameData.LanguageDatabase.Translate(key);
        }

        /// <summary>
        /// The translated text used as a format string for args, e.g. "Level {0}" with 3 gives
        /// "Level 3".
        /// </summary>
        public static string Translate(this string key, params object[] args)
        {
            return string.Format(Translate(key), args);
        }

        public static bool NullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Puts a space before each capital that follows a lower-case letter or a digit, e.g.
        /// "RandomTileOrder" gives "Random Tile Order".
        /// </summary>
        public static string SpaceOutCamelCase(this string text)
        {
            StringBuilder builder = new StringBuilder(text.Length + 8);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (i > 0 && char.IsUpper(c) && (char.IsLower(text[i - 1]) || char.IsDigit(text[i - 1])))
                {
                    builder.Append(' ');
                }
                builder.Append(c);
            }
            return builder.ToString();
        }
    }
}
