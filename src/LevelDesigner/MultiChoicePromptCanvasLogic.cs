/*
 * Fills a prompt with a title, a message and one button per ButtonInfo, each created from
 * buttonPrefab under buttonsPanel in argument order. Each button shows its label in the prefab's
 * first child Text and runs its callback on click.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace LevelDesigner
{
	public class MultiChoicePromptCanvasLogic : MonoBehaviour {

		public Text titleText;
		public Text promptText;
		public GameObject buttonsPanel;
		public UnityEngine.Object buttonPrefab;

		public class ButtonInfo {
			public string label;
			public UnityEngine.Events.UnityAction onClickCallback;
		}

		public void Initialize(string title, string message, params ButtonInfo[] buttons) {
			this.titleText.text = title;
			this.promptText.text = message;

			bool firstButton = true;
			foreach (var button in buttons) {
				var buttonObj = (GameObject)this.buttonsPanel.AddPrefabAsChild(this.buttonPrefab);
				buttonObj.transform.GetChild(0).GetComponent<Text>().text = button.label;
				var btn = buttonObj.GetComponent<Button>();
				btn.onClick.AddListener(button.onClickCallback);

				// Only the first button is selected, making it the event system's current
				// selection; with no buttons nothing is selected.
				if (firstButton) {
					firstButton = false;
					btn.Select();
				}
			}
		}

		void Start () {
		}
		
		void Update () {
		
		}
	}

}
