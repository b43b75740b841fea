/*
 * Drives a stepped level bar from two buttons. Each press moves the level by one step, clamps it
 * to the 0 to 1 range, redraws the bar fill and passes the new value to a float settings component
 * on the same object when there is one. The level is reloaded from that component, or from
 * defaultLevel without one, on wake and on every enable.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Tweens;

namespace App.UI
{
	public class SettingsControlBar: SettingsControlBase
	{
		public Button incButton;
		public Button decButton;
		public Image barImage;

		public float levelStep = 0.2f;
		public float defaultLevel = 0.8f;

		float currentLevel;

		public SettingsControlBar()
		{
		}

		void Awake()
		{
			incButton.onClick.AddListener(OnIncrease);
			decButton.onClick.AddListener(OnDecrease);

			Init();
		}

		void Init()
		{
			SettingsComponent<float> component = GetComponent<SettingsComponent<float>>();
			if(component == null)
			{
				currentLevel = defaultLevel;
			}
			else
			{
				currentLevel = component.GetInitialValue();
			}
			barImage.fillAmount = currentLevel;
		}

		void OnIncrease()
		{
			if((currentLevel + levelStep) < 1.0f)
			{
				currentLevel += levelStep;
			}
			else
			{
				currentLevel = 1.0f;
			}

			barImage.fillAmount = currentLevel;

			SettingsComponent<float> component = GetComponent<SettingsComponent<float>>();
			if(component != null)
			{
				component.OnChange(currentLevel);
			}
		}

		void OnDecrease()
		{
			// Any result at or below 0.001 is snapped to exactly 0, so float drift from repeated
			// 0.2 steps cannot leave a tiny sliver of fill.
			if((currentLevel - levelStep) > 0.001f)
			{
				currentLevel -= levelStep;
			}
			else
			{
				currentLevel = 0.0f;
			}

			barImage.fillAmount = currentLevel;

			SettingsComponent<float> component = GetComponent<SettingsComponent<float>>();
			if(component != null)
			{
				component.OnChange(currentLevel);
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
}
