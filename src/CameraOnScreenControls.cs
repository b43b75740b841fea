/*
 * Relays the on-screen widgets to subscribers through four delegate fields: each handler reads the
 * widget's current value and invokes its delegate only when one is assigned. UpdateFOVSlider and
 * SetMouseLook push values the other way, into the widgets.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraOnScreenControls : MonoBehaviour {
	
	public delegate void ScreenControlsPosChangeCallback(Vector3 posChange);
	public delegate void ScreenControlsFovChangeCallback(float fov);
    public delegate void ScreenControlsToggleCallback(bool on);

	public ScreenControlsPosChangeCallback OnChangePos;
	public ScreenControlsFovChangeCallback OnChangeFOV;
    public ScreenControlsToggleCallback OnChangeMouseLook;
    public ScreenControlsToggleCallback OnChangeGamePause;

	[SerializeField] Slider FOVSlider;
	[SerializeField] Text FOVLabel;

    [SerializeField] Toggle mouseLookToggle;
    [SerializeField] Toggle gamePauseToggle;

    void ChangeCameraPosition(Vector3 changeDir) {
		if (OnChangePos != null) {
			OnChangePos(changeDir);
		}
	}

	public void OnFOVSliderChanged() {
		// The label truncates the value while the delegate gets it unrounded; for example, 60.7
		// shows "FOV (60)" but sets 60.7.
		FOVLabel.text = "FOV (" + (int)FOVSlider.value + ")";
		if (OnChangeFOV != null) {
			OnChangeFOV(FOVSlider.value);
		}
	}

	public void UpdateFOVSlider( float value) {
		FOVSlider.value = value;
	}

    public void OnMouseLookToggleChange() {
        if (OnChangeMouseLook != null) {
            OnChangeMouseLook(mouseLookToggle.isOn);
        }
    }

    public void OnGamePauseToggleChange() {
        if (OnChangeGamePause != null) {
            OnChangeGamePause(gamePauseToggle.isOn);
        }
    }

    public void SetMouseLook(bool value) {
        mouseLookToggle.isOn = value;
    }
}
