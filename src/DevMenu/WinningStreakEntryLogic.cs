/*
 * Represents one editable winning-streak row: a start level and an end level, each an input field
 * with minus and plus buttons, plus a reward type selector that shows the matching settings panel.
 * Typed values are clamped to 1..maxLevelNumber, and the buttons step by one within that range.
 * Every edit or press then calls onLevelNumberChangeCallback. The delete button only forwards to
 * onClickDeleteCallback, and GetRoomStreak reads the two fields back into an App.WinningStreak.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

namespace DevMenu
{
    public class WinningStreakEntryLogic : MonoBehaviour
    {
		[SerializeField]
		public Text titleText;
		[SerializeField]
		public InputField startLevelField;
		[SerializeField]
		public Button startLevelMinusButton;
		[SerializeField]
		public Button startLevelPlusButton;
		[SerializeField]
		public InputField endLevelField;
		[SerializeField]
		public Button endLevelMinusButton;
		[SerializeField]
		public Button endLevelPlusButton;
		[SerializeField]
		public Button deleteButton;
		[SerializeField]
		public SelectorPanelLogic rewardTypeSelector;
		[SerializeField]
		public GameObject rewardSettingsPanel;
		[SerializeField]
		public InputField hcAmountInputField;
		
		public int maxLevelNumber = 100;
		public UnityAction onLevelNumberChangeCallback = null;
		public UnityAction onClickDeleteCallback = null;
		/// <summary>
		/// Holds the children of rewardSettingsPanel in hierarchy order. The selector's index picks
		/// from this list, so the selector's options must line up with the panel's children.
		/// </summary>
		private List<GameObject> rewardSettingsContainers = new List<GameObject>();

		void Awake()
		{
			startLevelField.onEndEdit.AddListener(GetOnEditLevelNumberCallback(startLevelField));
			endLevelField.onEndEdit.AddListener(GetOnEditLevelNumberCallback(endLevelField));
			startLevelMinusButton.onClick.AddListener(GetOnClickMinusCallback(startLevelField));
			startLevelPlusButton.onClick.AddListener(GetOnClickPlusCallback(startLevelField));
			endLevelMinusButton.onClick.AddListener(GetOnClickMinusCallback(endLevelField));
			endLevelPlusButton.onClick.AddListener(GetOnClickPlusCallback(endLevelField));
			deleteButton.onClick.AddListener(OnClickDelete);
			// Hides every reward panel here. Initialize then shows the one for the selector's
			// current index.
			foreach(Transform child in rewardSettingsPanel.transform)
			{
				rewardSettingsContainers.Add(child.gameObject);
				child.gameObject.SetActive(false);
			}
		}

		public void Initialize(UnityAction onLevelNumberChangeCallback, UnityAction onClickDeleteCallback, int levelStart = 1, int levelEnd = 1)
		{
			InitializeBase(onLevelNumberChangeCallback, onClickDeleteCallback);
			startLevelField.text = levelStart.ToString();
			endLevelField.text = levelEnd.ToString();
			rewardSettingsContainers[rewardTypeSelector.SelectedIndex].SetActive(true);
		}

		public void Initialize(UnityAction onLevelNumberChangeCallback, UnityAction onClickDeleteCallback, App.WinningStreak streak)
		{
			InitializeBase(onLevelNumberChangeCallback, onClickDeleteCallback);
			startLevelField.text = streak.streakStart.ToString();
			endLevelField.text = streak.streakEnd.ToString();
			rewardSettingsContainers[rewardTypeSelector.SelectedIndex].SetActive(true);
		}

		void InitializeBase(UnityAction onLevelNumberChangeCallback, UnityAction onClickDeleteCallback)
		{
			this.onLevelNumberChangeCallback = onLevelNumberChangeCallback;
			this.onClickDeleteCallback = onClickDeleteCallback;
			rewardTypeSelector.SetOnValueChangeCallback(OnRewardTypeChange);
		}

		/// <summary>
		/// The title follows the row's sibling position, so index 0 reads 'Streak 1'.
		/// </summary>
		public void UpdateNumber()
		{
			int count = transform.GetSiblingIndex();
			titleText.text = "Streak " + (count + 1);
		}

		/// <summary>
		/// Returns 0 for null, non-numeric or out-of-range text such as 'abc' or '99999999999'. The
		/// callers treat that 0 as below the minimum.
		/// </summary>
		private int ParseInt(string input)
		{
			int retVal = 0;
			try
			{
				retVal = int.Parse(input);
			}
			catch(ArgumentNullException)
			{
			}
			catch(FormatException)
			{
			}
			catch(OverflowException)
			{
			}
			return retVal;
		}

		/// <summary>
		/// Clamps once typing ends: '0' or 'abc' becomes '1', and '250' with maxLevelNumber 100
		/// becomes '100'. In-range text is left exactly as typed. The change callback runs even
		/// when nothing changed.
		/// </summary>
		UnityAction<string> GetOnEditLevelNumberCallback(InputField inputField)
		{
			return delegate(string input)
			{
				int parsed = ParseInt(input);
				if(parsed < 1)
				{
					inputField.text = "1";
				}
				else if(parsed > maxLevelNumber)
				{
					inputField.text = maxLevelNumber.ToString();
				}
				if(onLevelNumberChangeCallback != null)
				{
					onLevelNumberChangeCallback();
				}
			};
		}

		/// <summary>
		/// Steps down only while the value is above 1. Unparseable text reads as 0 and is left
		/// unchanged.
		/// </summary>
		UnityAction GetOnClickMinusCallback(InputField inputField)
		{
			return delegate
			{
				int parsed = ParseInt(inputField.text);
				if(parsed > 1)
				{
					inputField.text = (parsed - 1).ToString();
				}
				if(onLevelNumberChangeCallback != null)
				{
					onLevelNumberChangeCallback();
				}
			};
		}

		/// <summary>
		/// Steps up only while the value is below maxLevelNumber. Unparseable text reads as 0 and
		/// becomes '1'.
		/// </summary>
		UnityAction GetOnClickPlusCallback(InputField inputField)
		{
			return delegate
			{
				int parsed = ParseInt(inputField.text);
				if(parsed < maxLevelNumber)
				{
					inputField.text = (parsed + 1).ToString();
				}
				if(onLevelNumberChangeCallback != null)
				{
					onLevelNumberChangeCallback();
				}
			};
		}

		void OnClickDelete()
		{
			if(onClickDeleteCallback != null)
			{
				onClickDeleteCallback();
			}
		}

		void OnRewardTypeChange(int id)
		{
			foreach(Transform child in rewardSettingsPanel.transform)
			{
				child.gameObject.SetActive(false);
			}
			rewardSettingsContainers[id].SetActive(true);
		}

		/// <summary>
		/// Fields that do not parse come back as 0.
		/// </summary>
		public App.WinningStreak GetRoomStreak()
		{
			return new App.WinningStreak()
			{
				streakStart = ParseInt(startLevelField.text),
				streakEnd = ParseInt(endLevelField.text)
			};
		}
    }
}
