/*
 * A settings slider stub that starts at 0.5 and ignores changes.
 */
using UnityEngine;

public class BrightnessBarComponent : MonoBehaviour, SettingsComponent<float> {

	public float GetInitialValue(){
		return 0.5f;
	}

    public void OnChange (float val){

	}
}
