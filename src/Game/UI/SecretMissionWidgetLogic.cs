/*
 * Drives a secret-mission panel. Initialize stores the mission state, picks one of the state icons
 * and sets the speech text, and Enable and IsObtained later read that stored state. Level indices
 * 1 to 8 have translated hints, built in Awake, that replace any goal string passed to Initialize.
 * OnKeyObtained plays the key reveal: it clears the icons at once and shows icon 2 a third of a
 * second later.
 */
using UnityEngine;
using FMODUnity;
using TMPro;
using System.Collections.Generic;
using Game.UI;

namespace Game.UI
{
	public class SecretMissionWidgetLogic : MonoBehaviour
	{
		public TextMeshProUGUI speechText;
		public string textMessage;

		/// <summary>
		/// Set only by Initialize; Enable and IsObtained read it.
		/// </summary>
		private GoalController.SecretMissionState secretMissionState;

		public ParticleSystem particleSystem;

		public GameObject[] stateIcons;
		public GameObject iconContainer;

		/// <summary>
		/// Keyed by global level index and filled in Awake, so an Initialize call before Awake
		/// finds it null and applies no override.
		/// </summary>
		private Dictionary<int, string> smGoalOverrides;

		private void Awake()
		{
			this.smGoalOverrides = new Dictionary<int, string>();
	        this.smGoalOverrides.Add(1, StringUtility.Translate("Level02Hint"));
	        this.smGoalOverrides.Add(2, StringUtility.Translate("Level03Hint"));
	        this.smGoalOverrides.Add(3, StringUtility.Translate("Level04Hint"));
	        this.smGoalOverrides.Add(4, StringUtility.Translate("Level05Hint"));
	        this.smGoalOverrides.Add(5, StringUtility.Translate("Level06Hint"));
	        this.smGoalOverrides.Add(6, StringUtility.Translate("Level07Hint"));
	        this.smGoalOverrides.Add(7, StringUtility.Translate("Level08Hint"));
	        this.smGoalOverrides.Add(8, StringUtility.Translate("Level09Hint"));
		}

		/// <summary>
		/// Stores textMessage even when no speech text component is assigned.
		/// </summary>
		private void SetText(string text)
		{
			this.textMessage = text;
			if (this.speechText != null) {
				this.speechText.text = text;
			}
		}

		public void Enable()
		{
			// The panel is never shown for Disabled or Locked, while Disable hides it whatever the
			// state.
			if (this.secretMissionState != GoalController.SecretMissionState.Disabled && this.secretMissionState != GoalController.SecretMissionState.Locked) {
				base.gameObject.SetActive(true);
			}
		}

		public bool IsObtained()
		{
			return this.secretMissionState == GoalController.SecretMissionState.KeyObtained ||
				this.secretMissionState == GoalController.SecretMissionState.KeyObtainedTentative;
		}

		public void Disable()
		{
			base.gameObject.SetActive(false);
		}

		public void OnKeyObtained()
		{
			this.UpdateIcon(-1, true); // Hide all icons
			// Invoked by method name, so renaming DisplayKey silently stops the delayed icon.
			base.Invoke("DisplayKey", 0.33f);

			// The sound and particles play only when a particle system is assigned.
			if (this.particleSystem != null) {
				App.StaticGameData.FMODManager.TriggerEvent("event:/UI/Small_Bubble_Explosion", false);

				this.particleSystem.Play();
			}
		}

		private void DisplayKey()
		{
			this.UpdateIcon(2, true);
		}

		/// <summary>
		/// Turns off every icon first, so at most one is visible. With -1 the container follows
		/// active; for any other index it is shown whatever active is, and the index must lie
		/// within stateIcons.
		/// </summary>
		private void UpdateIcon(int index, bool active = false)
		{
			foreach (GameObject obj in this.stateIcons) {
				obj.SetActive(false);
			}

			if (index == -1) { // Hide all
				this.iconContainer.SetActive(active);
			} else {
				this.stateIcons[index].SetActive(true);
				this.iconContainer.SetActive(true);
			}
		}

		public void Initialize(int globalLevelIdx, GoalController.SecretMissionState secretMissionState, bool inGame = true, string secretMissionGoalString = "?", bool updateNow = true)
		{
			string strOverride = CheckForSMGoalStringOverride(globalLevelIdx);
			if (strOverride != null) {
				secretMissionGoalString = strOverride;
			}

			this.secretMissionState = secretMissionState;
			switch (secretMissionState) {
				// Any unlisted state value falls back to the locked icon and message.
				case GoalController.SecretMissionState.Disabled: default:
					this.UpdateIcon(0, updateNow);
					this.SetText(StringUtility.Translate("HintMissionLockedMessage"));
					break;
				case GoalController.SecretMissionState.Locked:
					this.UpdateIcon(0, updateNow);
					this.SetText(StringUtility.Translate("HintMissionLockedMessage"));
					break;
				case GoalController.SecretMissionState.UnlockedTentative:
					this.UpdateIcon(1, updateNow);
					this.SetText(secretMissionGoalString);
					break;
				case GoalController.SecretMissionState.KeyObtainedTentative:
					this.UpdateIcon(2, updateNow);
					this.SetText(StringUtility.Translate("HintMissionClearedReminder"));
					break;
				case GoalController.SecretMissionState.Unlocked:
					this.UpdateIcon(1, updateNow);
					this.SetText(secretMissionGoalString);
					break;
				case GoalController.SecretMissionState.KeyObtained:
					this.UpdateIcon(2, updateNow);
					// Adds the cleared message on a second line in yellow, using a TextMeshPro
					// rich-text color tag.
					this.SetText(secretMissionGoalString + "\n<color=yellow>" + StringUtility.Translate("HintMissionClearedMessage") + "</color>");
					break;
			}
		}

		private string CheckForSMGoalStringOverride(int globalLevelIdx)
		{
			string nameTranslation = string.Empty;
			// Returns null rather than an empty string when the index has no entry, and Initialize
			// relies on that to keep the caller's string.
			if (this.smGoalOverrides != null && this.smGoalOverrides.TryGetValue(globalLevelIdx, out nameTranslation)) {
				return nameTranslation;
			}

			return null;
		}
	}
}
