/*
 * Shows per-level prefs in a prefs menu built from a prefab inside a list box, pushes each edit to
 * the level designer and records user edits as undo steps. The flag undoIgnoreInitFieldChanges is
 * set by Initialize, OnDisable and undo refreshes, and cleared in the next LateUpdate. Field
 * changes raised while the menu is built or rebuilt are therefore applied but not recorded.
 * Closing destroys the menu, hides the dialog and drops all ChangePref states from the undo queue.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

using LevelDesigner.Undo;

namespace LevelDesigner
{
	public class LevelPrefsDialogBoxLogic : MonoBehaviour {

		[HideInInspector]
		public LevelDesignerRootLogic levelDesigner;
		public DevMenu.ListBoxLogic listBoxLogic;
		public UnityEngine.Object prefsMenuPrefab;
		private DevMenu.GamePrefsMenuLogic prefsMenuLogic;
		private bool undoIgnoreInitFieldChanges = true;

		public void Initialize(LevelDesignerRootLogic levelDesigner, int sectionIdx, Game.GlobalPerLevelPrefs levelPrefs) {
			this.levelDesigner = levelDesigner;

			// Remove existing contents.
			listBoxLogic.listboxContentPane.transform.DestroyAllChildren();

			// Add perfs menu and init.
			var prefsMenu = (GameObject)listBoxLogic.listboxContentPane.AddPrefabAsChild(prefsMenuPrefab);
			prefsMenuLogic = prefsMenu.GetComponent<DevMenu.GamePrefsMenuLogic>();
			prefsMenuLogic.scrollRectComponent = listBoxLogic.listboxScrollRect;
			prefsMenuLogic.onFieldChangedCallback = OnFieldChanged;
			prefsMenuLogic.InitializePerLevelPrefsExternal(levelPrefs);

			// Add escape button handling.
			listBoxLogic.EnableQuitButton(OnClose);

			// Reset.
			undoIgnoreInitFieldChanges = true;
		}

		void OnFieldChanged(object obj, string fieldName, object newVal, object oldVal) {
			if (prefsMenuLogic != null) {
				// Applied before the undo check, so suppressed changes still reach the designer.
				levelDesigner.UpdateCurrentLevelPrefs(prefsMenuLogic.GetEditableObject<Game.GlobalPerLevelPrefs>());

				if (!undoIgnoreInitFieldChanges) {
					var undo = new ChangePref(levelDesigner.CurrentDocument.undoQueue, obj, fieldName, newVal, oldVal,
						RefreshLevelPrefs
					)
						.SetFriendlyName("Change level pref")
					;
					levelDesigner.CurrentDocument.undoQueue.PushUndoState(undo);
				}
			}
		}

		void RefreshLevelPrefs() {
			levelDesigner.UpdateCurrentLevelPrefs(prefsMenuLogic.GetEditableObject<Game.GlobalPerLevelPrefs>());
			// Set before the rebuild so the field changes it raises are not pushed as new undo
			// states.
			undoIgnoreInitFieldChanges = true;
			prefsMenuLogic.RebuildPerLevelPrefsColumn();
		}

		void OnDisable() {
			undoIgnoreInitFieldChanges = true;
		}

		void LateUpdate() {
			undoIgnoreInitFieldChanges = false;
		}

		void OnClose() {
			listBoxLogic.listboxContentPane.transform.DestroyAllChildren();
			prefsMenuLogic = null;
			gameObject.SetActive(false);
			levelDesigner.CurrentDocument.undoQueue.RemoveUndoStatesOfType<ChangePref>();
		}
	}
}
