using UnityEngine;


namespace App.UI.Settings {
	public class TiltSwitchComponent : MonoBehaviour, SettingsComponent<bool> {
		public static readonly string TiltOnPlayerPrefsKey = "TiltOn";

		/// <summary>
		/// A stored 0 means off and any other stored value means on; without a stored value the
		/// game preferences default applies.
		/// </summary>
		public bool GetInitialValue() {
			bool tiltOn = true;

			if (PlayerPrefs.HasKey(TiltOnPlayerPrefsKey)) {
				tiltOn = PlayerPrefs.GetInt(TiltOnPlayerPrefsKey) == 0 ? false : true;
			} else {
				tiltOn = StaticGameData.baseGamePrefs.tiltOn;
			}

			return tiltOn;
		}

		public void OnChange(bool state) {
			// store settings to PlayerPrefs, in memory as well as on disk
			StaticGameData.baseGamePrefs.tiltOn = state;
			// Stored as 1 or 0 because player preferences hold no booleans.
			PlayerPrefs.SetInt(TiltOnPlayerPrefsKey, state ? 1 : 0);
			PlayerPrefs.Save();
		}

		// Use this for initialization
		void Start() {
		}

		// Update is called once per frame
		void Update() {
		}
	}
}
