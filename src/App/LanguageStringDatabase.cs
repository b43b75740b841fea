/*
 * Loads translated strings from XML text assets into key-to-text dictionaries and looks keys up in
 * them. LoadCurrentLanguage parses the English file once as a fallback, resolves a language name,
 * stores that name in PlayerPrefs and parses that language's file. It then calls OnLanguageChange
 * on every non-null registered view. Translate looks in the current language first, then in
 * English, and finally returns the key itself.
 */
using UnityEngine;
using System.Collections.Generic;

namespace App
{
    using System.Xml;

    using Util;

    public class LanguageStringDatabase
    {
        /// <summary>
        /// Parsed English strings, loaded once and consulted when the current language lacks a key;
        /// null before the first load or when the asset is missing.
        /// </summary>
        Dictionary<string, string> fallbackDatabase;
        Dictionary<string, string> currentLanguageDatabase;

        /// <summary>
        /// Read by ResolveLanguageName only while no language is stored in PlayerPrefs; since
        /// LoadCurrentLanguage stores the resolved name, this has no effect after the first load.
        /// </summary>
        public string forcedLanguage = string.Empty;
        public static readonly string PlayerSelectedLanguageKey = "PlayerSelectedLanguage";

        /// <summary>
        /// Views told about language changes; duplicates are allowed and are notified once per
        /// entry, and Remove drops only the first matching entry.
        /// </summary>
        List<LocalizedView> registeredViews;

        public LanguageStringDatabase()
        {
            registeredViews = new List<LocalizedView>();
        }

        public void LoadCurrentLanguage()
        {
            if (fallbackDatabase == null)
            {
                fallbackDatabase = LoadLanguageFile("LanguageFiles/English");
            }

            var languageName = ResolveLanguageName();

            // Saving the resolved name means every later resolve reads it back from PlayerPrefs
            // before anything else.
            PlayerPrefs.SetString(PlayerSelectedLanguageKey, languageName);
            PlayerPrefs.Save();

            // Null if no asset exists for this name, in which case Translate falls through to the
            // English strings.
            currentLanguageDatabase = LoadLanguageFile("LanguageFiles/" + languageName);

            foreach (var view in registeredViews)
            {
                if (view != null)
                    view.OnLanguageChange();
            }
        }

        /// <summary>
        /// Loads the same two assets LoadCurrentLanguage would use, without parsing them or writing
        /// PlayerPrefs.
        /// </summary>
        public void PreloadLanguageResources()
        {
            if (fallbackDatabase == null)
            {
                ResourcesUtility.Load<TextAsset>("LanguageFiles/English", true);
            }

            var languageName = ResolveLanguageName();

            ResourcesUtility.Load<TextAsset>("LanguageFiles/" + languageName, true);
        }

        public Dictionary<string, string> LoadLanguageFile(string assetPath)
        {
            var textAsset = ResourcesUtility.Load<TextAsset>(assetPath, false);
            if (textAsset)
            {
                ScriptProfiler.Get().Measure("Parse lang " + assetPath);
                Dictionary<string, string> db = new Dictionary<string, string>();

                var xmlDoc = new XmlDocument();
                // Turns off resolution of external entities and DTDs while parsing.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(textAsset.text);

                XmlNodeList dbNodes = xmlDoc.SelectNodes("document/*");

                foreach (XmlNode node in dbNodes)
                {
                    switch (node.NodeType)
                    {
                        case XmlNodeType.Element:
                            db[node.Name] = node.InnerText;
                            break;
                        default:
                            Debug.Log("No handler for node of type: " + node.NodeType);
                            break;
                    }

                }

                ScriptProfiler.Get().StopMeasure("Parse lang " + assetPath);
                return db;
            }

            // A missing asset yields null, not an empty dictionary.
            return null;
        }

        public string Translate(string key)
        {
            string value;

            if (currentLanguageDatabase != null)
            {
                if (currentLanguageDatabase.TryGetValue(key, out value))
                {
                    return value;
                }
            }

            if (fallbackDatabase != null)
            {
                if (fallbackDatabase.TryGetValue(key, out value))
                {
                    return value;
                }
            }

            // An unknown key comes back unchanged, so a missing translation shows the key itself.
            return key;
        }

        public string Translate(string key, params object[] args)
        {
            var translated = Translate(key);

            // Translate returns null only when key is null and neither database is loaded.
            if (translated != null)
            {
                // e.g. a stored value "Level {0}" with args 3 gives "Level 3".
                return string.Format(translated, args);
            }

            return null;
        }

        public void RegisterView(LocalizedView view)
        {
            registeredViews.Add(view);
        }

        public void UnregisterView(LocalizedView view)
        {
            registeredViews.Remove(view);
        }

        /// <summary>
        /// Order of choice: the stored PlayerPrefs value, then forcedLanguage if non-empty, then
        /// the system language enum name, so SystemLanguage.French gives "French" and the asset
        /// path LanguageFiles/French.
        /// </summary>
        private string ResolveLanguageName()
        {
            string languageName = null;

            if (PlayerPrefs.HasKey(LanguageStringDatabase.PlayerSelectedLanguageKey))
            {
                languageName = PlayerPrefs.GetString(LanguageStringDatabase.PlayerSelectedLanguageKey);
            }

            string nameToUse = null;

            if(languageName != null)
            {
                nameToUse = languageName;
            }
            else if(!StringUtility.NullOrEmpty(forcedLanguage))
            {
                nameToUse = forcedLanguage;
            }
            else
            {
                nameToUse = Application.systemLanguage.ToString();
            }

            return nameToUse;
        }
    }
}
