/*
 * Links a settings slider to the FMOD manager's sound-effects volume, which it reads and writes
 * directly.
 */
using UnityEngine;

public class SfxVolumeBarComponent : MonoBehaviour, SettingsComponent<float> {

	public float GetInitialValue(){
			return App.StaticGameData.FMODManager.GetSFXVolume();
	}

    public void OnChange (float val){
		App.StaticGameData.FMODManager.SetSFXVolume(val);
	}
}
