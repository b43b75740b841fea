/*
 * Links a settings slider to the FMOD manager's music volume, which it reads and writes directly.
 */
using UnityEngine;

public class MusicVolumeBarComponent : MonoBehaviour, SettingsComponent<float> {

	public float GetInitialValue(){
			return App.StaticGameData.FMODManager.GetMusicVolume();
	}

    public void OnChange (float val){
		App.StaticGameData.FMODManager.SetMusicVolume(val);
	}
}
