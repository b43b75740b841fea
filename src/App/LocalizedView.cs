using UnityEngine;

namespace App
{
    /// <summary>
    /// A view with translated text. Registered with the LanguageStringDatabase, it is told to
    /// refresh its text when the language changes.
    /// </summary>
    public abstract class LocalizedView : MonoBehaviour
    {
        public abstract void OnLanguageChange();
    }
}
