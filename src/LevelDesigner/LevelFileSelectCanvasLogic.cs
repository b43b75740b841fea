/*
 * Lets the user pick a level name from a JSON list resource and reports the choice through
 * callbacks, with an extra "None" row shown first. Start adds the OK and Cancel buttons.
 * Initialize stores the callbacks, fills the list box and preselects the row matching the given
 * scene name. OK or a double click maps the selected row back to a name, shifted by one for
 * "None", and Cancel only forwards to its callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Facebook.MiniJSON;

namespace LevelDesigner
{
	public class LevelFileSelectCanvasLogic : MonoBehaviour {

		public DevMenu.ListBoxLogic listBoxLogic;

		private UnityAction<string> onConfirmLevelCallback;
		private UnityAction onCancelCallback;

		/// <summary>
		/// Names in list order; list row r (r &gt;= 1) shows levelListNames[r - 1].
		/// </summary>
		private List<string> levelListNames = new List<string>();

		void Awake () {

		}

		void Start () {
			listBoxLogic.AddBottomRowButton("OKButton", "OK", OnClickOK);
			listBoxLogic.AddBottomRowButton("CancelButton", "Cancel", OnClickCancel);
		}
		
		public void Initialize(string selectedSceneName, UnityAction<string> onConfirmLevelCallback, UnityAction onCancelCallback) {

			this.onConfirmLevelCallback = onConfirmLevelCallback;
			this.onCancelCallback = onCancelCallback;

			listBoxLogic.Initialize(OnSelectLevel, OnDoubleClickEntry);

			// Build the level list.
			listBoxLogic.AddSelectableEntry(new DevMenu.ListBoxLogic.IconProperties(null),
											new DevMenu.ListBoxLogic.TextProperties("None"));
			// The resource is read as a JSON array; any non-string element is added as null by the
			// as-cast.
			var levelListAsset = ResourcesUtility.Load<TextAsset>("LevelFileList", false);
			if (levelListAsset != null) {
				var deserJson = Json.Deserialize(levelListAsset.text);
				if (deserJson != null) {
					foreach (var levelName in deserJson as List<object>) {
						levelListNames.Add(levelName as string);
					}
					// Stays 0 ("None") when no name matches; e.g. names ["A","B"] with "B"
					// selected give listIndex 1 and row 2.
					int selectedIndex = 0;
					int listIndex = 0;
					foreach (var levelName in levelListNames) {
						listBoxLogic.AddSelectableEntry(new DevMenu.ListBoxLogic.IconProperties(ResourcesUtility.Load<Sprite>("Textures/gear_small", false)),
													new DevMenu.ListBoxLogic.TextProperties(levelName));
						if (levelName == selectedSceneName) {
							// + 1 because we add "None" as the first option.
							selectedIndex = listIndex + 1;
						}
						++listIndex;
					}
					listBoxLogic.SelectedEntryIndex = selectedIndex;
				}
				else {
					Debug.LogError("Could not read level file list.");
				}
			}
			else {
				// Without the resource only the "None" row exists.
				listBoxLogic.SelectedEntryIndex = 0;
			}
		}

		void OnSelectLevel(int idx) {

		}

		void OnDoubleClickEntry(int idx) {
			OnClickOK();
		}

		void OnClickOK() {
			// An index of -1 means no row is selected, so nothing is reported.
			if (onConfirmLevelCallback != null && listBoxLogic.SelectedEntryIndex != -1) {
				// -1 because we add "None" as the first option.
				if (listBoxLogic.SelectedEntryIndex == 0) {
					onConfirmLevelCallback(null);
				}
				else {
					string levelName = levelListNames[listBoxLogic.SelectedEntryIndex - 1];
					onConfirmLevelCallback(levelName);
				}
			}
		}

		void OnClickCancel() {
			if (onCancelCallback != null) {
				onCancelCallback();
			}
		}
	}
}
