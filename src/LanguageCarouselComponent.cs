using System.Collections.Generic;
using UnityEngine;


public class LanguageCarouselComponent : MonoBehaviour, SettingsComponent<int> {
	public List<string> languages;

	/// <summary>
	/// A stored non-empty player choice wins over the system language; the forced language is only
	/// used if the name is empty. Returns -1 when the name is not in the list.
	/// </summary>
	public int GetInitialValue(){
		string currLanguage = Application.systemLanguage.ToString();
		var playerSelectedLanguage = string.Empty;
		var initialLanguage = App.StaticGameData.baseGamePrefs.forceLanguage;

		if (PlayerPrefs.HasKey(App.LanguageStringDatabase.PlayerSelectedLanguageKey))
		{
			playerSelectedLanguage = PlayerPrefs.GetString(App.LanguageStringDatabase.PlayerSelectedLanguageKey);
			if (playerSelectedLanguage != string.Empty)
			{
				currLanguage = playerSelectedLanguage;
			}
		}

		return (languages.IndexOf(currLanguage != string.Empty ? currLanguage: initialLanguage));
	}


	/// <summary>
	/// val indexes languages, so it must be within the list's range.
	/// </summary>
	public void OnChange (int val){
		// store settings to PlayerPrefs
		PlayerPrefs.SetString(App.LanguageStringDatabase.PlayerSelectedLanguageKey, languages[val]);
		PlayerPrefs.Save();

		// The new language is loaded before canvases are redrawn so they pick up its strings.
		App.StaticGameData.languageDatabase.LoadCurrentLanguage();
		ForceRedraw();
	}

	void ForceRedraw(){

		// force all UI logic to redraw, using current language strings
		Canvas.ForceUpdateCanvases ();
	}

	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {

	}
}
