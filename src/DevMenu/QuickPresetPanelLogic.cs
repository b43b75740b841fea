/*
 * Manages named quick presets, each stored as a .json file in one folder. Initialize must run
 * first: it stores the folder and the dialog to hide, adds a selector and fills it with the file
 * names after a blank first entry that means none is chosen. Load and Save pass the selected name
 * to callbacks set by the owner, which does the actual reading and writing. Save As and Delete go
 * through modal prompts that hide the parent dialog while one is open, and they rebuild the list
 * once files change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace DevMenu
{
	public class QuickPresetPanelLogic : MonoBehaviour
	{
		public GameObject selectorRow;
		public UnityEngine.Object selectorPrefab;

		public UnityEngine.Object simpleTextPromptCanvasPrefab;
		public UnityEngine.Object simpleYesNoPromptCanvasPrefab;
		public UnityEngine.Object errorOverlayPrefab;

		public Button loadButton;
		public Button saveButton;
		public Button saveAsButton;
		public Button deleteButton;

		/// <summary>
		/// Both callbacks receive a bare preset name, without folder or extension.
		/// </summary>
		public UnityAction<string> onClickLoadCallback;
		public UnityAction<string> onClickSaveCallback;

		string quickPresetPath;
		GameObject parentDialog;
		/// <summary>
		/// At most one modal exists at a time; OpenModalDialog closes any previous one.
		/// </summary>
		GameObject modalDialog;
		GameObject selector;

		// Use this for initialization
		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{
		}

		public void Initialize(string quickPresetPath, GameObject parentDialog)
		{
			this.quickPresetPath = quickPresetPath;
			this.parentDialog = parentDialog;

			selector = selectorRow.AddPrefabAsChild(selectorPrefab);

			RebuildSelectorList();
		}

		void RebuildSelectorList()
		{
			SelectorPanelLogic logic = selector.GetComponent<SelectorPanelLogic>();

            string[] quickPresetFiles = Directory.GetFiles(quickPresetPath, "*.json");
            List<string> quickPresetNames = new List<string>(quickPresetFiles.Length + 1);
            // The blank entry at index 0 stands for no preset; files a.json and b.json give the
            // items " ", "a" and "b".
            quickPresetNames.Add(" ");
            foreach (string f in quickPresetFiles)
            {
                // We remove the path and the extension, because these are just used for the quick preset names.
                quickPresetNames.Add(Path.GetFileNameWithoutExtension(f));
            }
            logic.SetItemsFromList(quickPresetNames, 0);

            logic.SetOnValueChangeCallback(OnSelectorValueChange);
			// Each rebuild puts the selection back on the blank entry.
			logic.SelectedIndex = 0;
			logic.UpdateSelectedIndex();
		}

		void OnSelectorValueChange(int index)
		{
			SelectorPanelLogic logic = selector.GetComponent<SelectorPanelLogic>();
			// Load, Save and Delete need a real preset selected, while Save As stays available
			// with the blank entry.
			bool isAQuickPresetSelected = logic.GetItem() != " ";
			loadButton.interactable = isAQuickPresetSelected;
			saveButton.interactable = isAQuickPresetSelected;
			deleteButton.interactable = isAQuickPresetSelected;
		}

		public void OnClickLoad()
		{
			if (onClickLoadCallback != null)
			{
				// The current selected quick preset is a string. We get its name and pass it along.
				SelectorPanelLogic logic = selector.GetComponent<SelectorPanelLogic>();
				string quickPresetName = logic.GetItem();
				if (quickPresetName != " ")
				{
					onClickLoadCallback(quickPresetName);
				}
			}
		}

		public void OnClickSave()
		{
			if (onClickSaveCallback != null)
			{
				// The current selected quick preset is a string. We get its name and pass it along.
				SelectorPanelLogic logic = selector.GetComponent<SelectorPanelLogic>();
				string quickPresetName = logic.GetItem();
				if (quickPresetName != " ")
				{
					onClickSaveCallback(quickPresetName);
				}
			}
		}

		public void OnClickSaveAs()
		{
			parentDialog.SetActive(false);

			SimpleTextPromptCanvasLogic dialog = OpenModalDialog<SimpleTextPromptCanvasLogic>(simpleTextPromptCanvasPrefab);

			dialog.Initialize(
				"Enter a unique name for this quick preset",
				null,
				new UnityAction<string>(OnSaveAsDialogValidated),
				new UnityAction(CloseModalDialog));
		}

		public void OnClickDelete()
		{
			SelectorPanelLogic logic = selector.GetComponent<SelectorPanelLogic>();
			string quickPresetName = logic.GetItem();

			OpenYesNoModal(
				string.Format("Are you sure you want to delete \"{0}\"?", quickPresetName),
				() =>
				{
					DeleteFile(quickPresetName);
					CloseModalDialog();
				},
				() =>
				{
					CloseModalDialog();
				});
		}

		void DeleteFile(string quickPresetName)
		{
			// The path rebuilds what RebuildSelectorList stripped, so name "a" maps to the folder
			// plus "/a.json".
			string pathToQuickPresetFile = quickPresetPath + "/" + quickPresetName + ".json";

			if (File.Exists(pathToQuickPresetFile))
			{
				// The file is checked out before deletion and the assets refreshed afterwards. If
				// the file is already gone, nothing happens and the list is not rebuilt.
				App.EditorTools.CheckoutAsset(pathToQuickPresetFile);
				File.Delete(pathToQuickPresetFile);
				App.EditorTools.RefreshAssets();
				RebuildSelectorList();
			}
		}

		void OnSaveAsDialogValidated(string userInput)
		{
			// Surrounding spaces are dropped, so input made only of spaces counts as empty.
			string trimmed = userInput.Trim();

			if (trimmed.Length > 0)
			{
				string pathToQuickPresetFile = quickPresetPath + "/" + trimmed + ".json";
				if (File.Exists(pathToQuickPresetFile))
				{
					// The text prompt is closed before the confirmation opens. The parent dialog
					// briefly reactivates and is hidden again by OpenModalDialog.
					CloseModalDialog();

					OpenYesNoModal(
						string.Format("{0}\nQuick preset already exists. Overwrite?", pathToQuickPresetFile),
						() =>
						{
							onClickSaveCallback(trimmed);
							CloseModalDialog();
							// Rebuilding afterwards lets a newly written file show up in the
							// selector.
							RebuildSelectorList();
						},
						() =>
						{
							CloseModalDialog();
						});
				}
				else
				{
					onClickSaveCallback(trimmed);
					CloseModalDialog();
					RebuildSelectorList();
				}
			}
			else
			{
				// The text prompt stays open behind the error overlay, so another name can be
				// entered.
				GameObject overlay = (GameObject)Instantiate(errorOverlayPrefab);
				overlay.GetComponent<ErrorOverlayLogic>().ShowMessage("Quick preset name cannot be empty.");
			}
		}

		T OpenModalDialog<T>(UnityEngine.Object prefab) where T : Component
		{
			// Closing first keeps a second modal from being stacked over an existing one.
			if (modalDialog != null)
			{
				CloseModalDialog();
			}
			parentDialog.SetActive(false);

			modalDialog = (GameObject)Instantiate(prefab);
			return modalDialog.GetComponent<T>();
		}

		void CloseModalDialog()
		{
			// Repeated calls are harmless, since the parent dialog is only reactivated when a
			// modal was actually open.
			if (modalDialog != null)
			{
				Destroy(modalDialog);
				modalDialog = null;
				parentDialog.SetActive(true);
			}
		}

		void OpenYesNoModal(string promptText, UnityAction onClickYes, UnityAction onClickNo)
		{
			SimpleYesNoPromptCanvasLogic dialog = OpenModalDialog<SimpleYesNoPromptCanvasLogic>(simpleYesNoPromptCanvasPrefab);

			// The yes and no actions are responsible for closing the modal; this method only wires
			// them up.
			dialog.onClickYesCallback = onClickYes;
			dialog.onClickNoCallback = onClickNo;
			dialog.promptText.text = promptText;
		}
	}
}
