/*
 * Flips a bool setting with one button and shows it by making one of two canvas groups fully
 * opaque and the other fully transparent. The state comes from a bool settings component on the
 * same object, or false without one, and is reloaded on wake and on every enable. Each flip is
 * reported back to that component.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Tweens;

public class SettingsSwitch: MonoBehaviour
{
	public CanvasGroup onState;
	public CanvasGroup offState;
	public Button switchButton;

	bool currentState;

	public SettingsSwitch()
	{
	}

	void Awake()
	{
		switchButton.onClick.AddListener(OnSwitch);

		Init();
	}

	void Init()
	{
		SettingsComponent<bool> component = GetComponent<SettingsComponent<bool>>();
		if(component != null)
		{
			currentState = component.GetInitialValue();
		}
		else
		{
			currentState = false;
		}

		CanvasGroupUtility.SetAlpha(onState, currentState ? 1.0f : 0.0f);
		CanvasGroupUtility.SetAlpha(offState, !currentState ? 1.0f : 0.0f);
	}

	void OnSwitch()
	{
		currentState = !currentState;

		CanvasGroupUtility.SetAlpha(onState, currentState ? 1.0f : 0.0f);
		CanvasGroupUtility.SetAlpha(offState, !currentState ? 1.0f : 0.0f);

		SettingsComponent<bool> component = GetComponent<SettingsComponent<bool>>();
		if(component != null)
		{
			component.OnChange(currentState);
		}
	}

	void Update()
	{
	}

	void OnEnable()
	{
		Init();
	}
}
