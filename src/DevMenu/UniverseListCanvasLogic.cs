/*
 * Edits a universe, an ordered list of sections that each pair a level-select scene with a room
 * sequence file, shown as rows under mainListContentPanel. Awake loads the default universe's JSON
 * from Assets/Resources/Universes, and Repopulate turns each section into a row. Saving walks the
 * rows in sibling order back into a new App.Universe and writes it to the same file. Popups for
 * picking a universe, scene or room, or for naming a new file, come from prefabs and are tracked
 * in currentMenu, so only one can be open at a time. At most one row is selected, and it sets
 * where new sections are inserted and which row the move buttons act on.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;

namespace DevMenu
{
    public class UniverseListCanvasLogic : MonoBehaviour
    {
		[SerializeField]
		public GameObject mainListContentPanel;
		[SerializeField]
		public Button mainListBackgroundButton;
		[SerializeField]
		public Button backButton;
		[SerializeField]
		public Button saveButton;
		[SerializeField]
		public Text universeNameText;
		[SerializeField]
		public Button universeSelectButton;
		[SerializeField]
		public Button newUniverseButton;
		[SerializeField]
		public Text defaultUniverseText;
		[SerializeField]
		public Button defaultUniverseButton;
		[SerializeField]
		public Button moveUpButton;
		[SerializeField]
		public Button moveDownButton;
		[SerializeField]
		public Button addSectionButton;
		[SerializeField]
		public UnityEngine.Object selectListboxCanvasPrefab;
		[SerializeField]
		public UnityEngine.Object simpleTextPromptCanvasPrefab;
		[SerializeField]
        public UnityEngine.Object errorOverlayPrefab;
        [SerializeField]
		public UnityEngine.Object sectionEntryPrefab;

		/// <summary>
		/// Run by the back button. While it is null the back button stays hidden, because Awake
		/// hides the button and only Initialize with a non-null callback shows it.
		/// </summary>
		private UnityAction onFinishCallback;
		/// <summary>
		/// The one open popup, or null. Every opener checks for null first, and the callback from
		/// GetDestroyCurrentMenuCallback destroys the popup and clears this field, which lets the
		/// next popup open.
		/// </summary>
		private GameObject currentMenu;
		/// <summary>
		/// A bare file name with no folder or .json extension. It is set only after a file loads
		/// successfully, and Save and Make Default do nothing while it is null or empty.
		/// </summary>
		private string currentUniverseName;
		/// <summary>
		/// The single selected row, or null. Every selection change goes through this field so that
		/// the previous row can be repainted as unselected.
		/// </summary>
		private UniverseSectionEntryLogic selectedEntryLogic;

        void Awake()
        {
			mainListBackgroundButton.onClick.AddListener(OnClickMainListBackground);
			saveButton.onClick.AddListener(OnClickSaveButton);
			backButton.onClick.AddListener(OnClickBackButton);
			universeSelectButton.onClick.AddListener(OnClickSelectUniverse);
			newUniverseButton.onClick.AddListener(OnClickNewUniverse);
            moveUpButton.onClick.AddListener(OnClickUp);
            moveDownButton.onClick.AddListener(OnClickDown);
            addSectionButton.onClick.AddListener(OnClickAddSection);
            defaultUniverseButton.onClick.AddListener(OnClickMakeUniverseDefault);
			backButton.gameObject.SetActive(false);
			// Loads the default universe at startup. A missing or unreadable file shows an error
			// overlay and leaves the list empty.
			OnConfirmSelectUniverse(App.StaticGameData.UniverseSettings.defaultUniverseName);
        }

        void Start()
        {
        }

        void Update()
        {
        }

		public void Initialize(UnityAction onFinishCallback)
		{
			this.onFinishCallback = onFinishCallback;
			if(onFinishCallback != null)
			{
				backButton.gameObject.SetActive(true);
			}
		}

		void Repopulate(App.Universe universe)
		{
			// A null universe or an empty current name leaves the existing rows untouched.
			// Otherwise every row is destroyed and rebuilt unselected, one per section, in file
			// order.
			if(universe != null && !StringUtility.NullOrEmpty(currentUniverseName))
			{
				universeNameText.text = currentUniverseName;
				UpdateDefaultUniverseIndicator();
				mainListContentPanel.transform.DestroyAllChildren();
				foreach(App.UniverseSection section in universe.sections)
				{
                    AddSection(false, section.levelSceneName, section.roomName);
				}
				UpdateSectionNumberTitles();
			}
		}

        /// <summary>
        /// Acts as a toggle. Clicking an unselected row selects it and unselects the previous one,
        /// and clicking the selected row again clears the selection. Either way the move buttons
        /// are refreshed.
        /// </summary>
        UnityAction GetOnClickSectionBackground(UniverseSectionEntryLogic usel)
        {
            return delegate
            {
                if (selectedEntryLogic != usel)
                {
                    if (selectedEntryLogic != null)
                    {
                        selectedEntryLogic.IsSelected = false;
                    }
                    usel.IsSelected = true;
                    selectedEntryLogic = usel;
                }
                else
                {
                    DeselectAll();
                }
                UpdateBottomButtonState();
            };
        }

        void UpdateBottomButtonState()
        {
            bool selected = selectedEntryLogic != null;
            moveUpButton.interactable = selected;
            moveDownButton.interactable = selected;
        }

		/// <summary>
		/// Lists the .unity files in Assets/Scenes/LevelSelectScenes by name without extension and
		/// preselects the row's current scene. Confirming writes the chosen name into that row.
		/// </summary>
		UnityAction GetOnClickBrowseLevelForSection(UniverseSectionEntryLogic usel)
		{
			return delegate
			{
				if(currentMenu == null)
				{
					GameObject obj = Instantiate(selectListboxCanvasPrefab) as GameObject;
					SelectListboxCanvasLogic uscl = obj.GetComponent<SelectListboxCanvasLogic>();
					List<string> fileNames = Directory
						.GetFiles("Assets/Scenes/LevelSelectScenes", "*.unity")
						.Select(Path.GetFileNameWithoutExtension)
						.ToList();
					uscl.Initialize("Select Scene", fileNames, GetOnConfirmBrowseLevel(usel), GetDestroyCurrentMenuCallback(obj), usel.LevelSelectSceneName);
					currentMenu = obj;
				}
			};
		}

		/// <summary>
		/// Closes whatever currentMenu holds at confirm time. That is this row's listbox, because
		/// no other popup can open while it is up.
		/// </summary>
		UnityAction<string> GetOnConfirmBrowseLevel(UniverseSectionEntryLogic usel)
		{
			return delegate(string fn)
			{
				usel.LevelSelectSceneName = fn;
				GetDestroyCurrentMenuCallback(currentMenu)();
			};
		}

		/// <summary>
		/// Works like the level browser, but over the .json files in Assets/Resources/Rooms and the
		/// row's room sequence.
		/// </summary>
		UnityAction GetOnClickBrowseRoomForSection(UniverseSectionEntryLogic usel)
		{
			return delegate
			{
				if(currentMenu == null)
				{
					GameObject obj = Instantiate(selectListboxCanvasPrefab) as GameObject;
					SelectListboxCanvasLogic uscl = obj.GetComponent<SelectListboxCanvasLogic>();
					List<string> fileNames = Directory
						.GetFiles("Assets/Resources/Rooms", "*.json")
						.Select(Path.GetFileNameWithoutExtension)
						.ToList();
					uscl.Initialize("Select Room Sequence", fileNames, GetOnConfirmBrowseRoom(usel), GetDestroyCurrentMenuCallback(obj), usel.RoomSequenceFileName);
					currentMenu = obj;
				}
			};
		}

		UnityAction<string> GetOnConfirmBrowseRoom(UniverseSectionEntryLogic usel)
		{
			return delegate(string fn)
			{
				usel.RoomSequenceFileName = fn;
				GetDestroyCurrentMenuCallback(currentMenu)();
			};
		}

		/// <summary>
		/// Clears the selection first so that selectedEntryLogic never points at the destroyed row,
		/// then renumbers the rows and disables the move buttons.
		/// </summary>
		UnityAction GetOnDeleteSection(UniverseSectionEntryLogic usel)
		{
			return delegate
			{
				DeselectAll();
                GameObject.Destroy(usel.gameObject);
				UpdateSectionNumberTitles();
                UpdateBottomButtonState();
			};
		}

		/// <summary>
		/// Exactly one of the two is active: the label when the loaded universe is the default, and
		/// the make-default button when it is not.
		/// </summary>
		void UpdateDefaultUniverseIndicator()
		{
			bool isDefaultUniverse = App.StaticGameData.UniverseSettings.defaultUniverseName == currentUniverseName;
			defaultUniverseText.gameObject.SetActive(isDefaultUniverse);
			defaultUniverseButton.gameObject.SetActive(!isDefaultUniverse);
		}

		/// <summary>
		/// The confirm handler loads the chosen file and closes this listbox only on success, so a
		/// failed load leaves the listbox open behind the error overlay.
		/// </summary>
		void OnClickSelectUniverse()
		{
			if(currentMenu == null)
			{
				GameObject obj = Instantiate(selectListboxCanvasPrefab) as GameObject;
				SelectListboxCanvasLogic uscl = obj.GetComponent<SelectListboxCanvasLogic>();
				List<string> fileNames = Directory
					.GetFiles("Assets/Resources/Universes", "*.json")
					.Select(Path.GetFileNameWithoutExtension)
					.ToList();
				uscl.Initialize("Select App.Universe", fileNames, OnConfirmSelectUniverse, GetDestroyCurrentMenuCallback(obj), currentUniverseName);
				currentMenu = obj;
			}
		}

		/// <summary>
		/// Takes a bare name: 'Main' reads Assets/Resources/Universes/Main.json.
		/// currentUniverseName changes only after the JSON deserializes to a non-null universe.
		/// </summary>
		void OnConfirmSelectUniverse(string elementName)
		{
            string path = "Assets/Resources/Universes/" + elementName + ".json";
            if (File.Exists(path))
            {
                StreamReader sr = File.OpenText(path);
                string json = sr.ReadToEnd();
                sr.Close();
                App.Universe u = App.Universe.Deserialize(json);
                if(u != null)
                {
                    currentUniverseName = elementName;
                    Repopulate(u);
                    GetDestroyCurrentMenuCallback(currentMenu)();
                }
                else
                {
                    PopupErrorOverlay("Failed to deserialize the universe file.");
                }
            }
            else
            {
                PopupErrorOverlay("Could not find the specified universe file.");
            }
		}

		/// <summary>
		/// Captures obj instead of reading currentMenu, so the callback handed to a popup closes
		/// that same popup.
		/// </summary>
		UnityAction GetDestroyCurrentMenuCallback(GameObject obj)
		{
			return delegate
			{
				Destroy(obj);
				currentMenu = null;
			};
		}

		void OnClickNewUniverse()
		{
			if(currentMenu == null)
			{
				GameObject obj = Instantiate(simpleTextPromptCanvasPrefab) as GameObject;
				SimpleTextPromptCanvasLogic stpc = obj.GetComponent<SimpleTextPromptCanvasLogic>();
				stpc.Initialize("Enter a name for the new Universe file", string.Empty, OnConfirmNewUniverse, GetDestroyCurrentMenuCallback(obj));
				currentMenu = obj;
			}
		}

		/// <summary>
		/// Trims the name and strips one trailing .json, so ' Forest.json ' becomes 'Forest' and
		/// creates Assets/Resources/Universes/Forest.json holding an empty serialized universe.
		/// Empty names and existing files are refused with an overlay, and the prompt stays open.
		/// The new file is not loaded, so the current universe stays on screen.
		/// </summary>
		void OnConfirmNewUniverse(string value)
		{
            value = value.Trim();
            if (!StringUtility.NullOrEmpty(value) && value.EndsWith(".json"))
            {
                value = value.Substring(0, value.Length - 5);
            }

			if(StringUtility.NullOrEmpty(value))
			{
				PopupErrorOverlay("Filename cannot be empty");
				return;
			}
			string path = "Assets/Resources/Universes/" + value + ".json";
			if(File.Exists(path))
			{
				PopupErrorOverlay("This universe file already exists");
				return;
			}
			try
			{
				FileInfo info = new FileInfo(path);
				StreamWriter sw = info.CreateText();
                sw.Write(new App.Universe().SerializeToJSON());
				sw.Close();
				App.EditorTools.RefreshAssets();
			}
			catch(Exception)
			{
				PopupErrorOverlay("There was an exception creating the file.");
				return;
			}
			
			GetDestroyCurrentMenuCallback(currentMenu)();
		}

		/// <summary>
		/// Each call instantiates a separate overlay. The overlay is not stored in currentMenu, so
		/// it does not block the other popups.
		/// </summary>
		void PopupErrorOverlay(string message)
		{
			GameObject go = Instantiate(errorOverlayPrefab) as GameObject;
			ErrorOverlayLogic overlayScript = go.GetComponent<ErrorOverlayLogic>();
			overlayScript.ShowMessage(message);
		}

        void OnClickBackButton()
        {
            if (onFinishCallback != null)
            {
                onFinishCallback();
            }
        }

        void OnClickMakeUniverseDefault()
        {
            if(!StringUtility.NullOrEmpty(currentUniverseName))
            {
                App.StaticGameData.UniverseSettings.defaultUniverseName = currentUniverseName;
                App.StaticGameData.WriteUniverseSettings(null);
                UpdateDefaultUniverseIndicator();
            }
        }

        /// <summary>
        /// Sibling order is section order, so moving a row's transform reorders the saved universe.
        /// The first row cannot move up.
        /// </summary>
        void OnClickUp()
        {
            if(selectedEntryLogic != null)
            {
                int index = selectedEntryLogic.transform.GetSiblingIndex();
                if(index > 0)
                {
                    selectedEntryLogic.transform.SetSiblingIndex(index - 1);
                    UpdateSectionNumberTitles();
                }
            }
        }

        void OnClickDown()
        {
            if(selectedEntryLogic != null)
            {
                int index = selectedEntryLogic.transform.GetSiblingIndex();
                if(index < mainListContentPanel.transform.childCount)
                {
                    selectedEntryLogic.transform.SetSiblingIndex(index + 1);
                    UpdateSectionNumberTitles();
                }
            }
        }

        /// <summary>
        /// Reads the insert position before calling AddSection, because AddSection makes the new
        /// row the selected one. With the row at sibling index 2 selected, the new row goes to
        /// index 3, directly below it. With nothing selected, the row stays where AddSection placed
        /// it.
        /// </summary>
        void OnClickAddSection()
        {
            int index = selectedEntryLogic != null ? selectedEntryLogic.transform.GetSiblingIndex() + 1 : -1;
            UniverseSectionEntryLogic uscl = AddSection(true, null, null);
            if(index != -1)
            {
                uscl.transform.SetSiblingIndex(index);
            }
            UpdateSectionNumberTitles();
        }

        /// <summary>
        /// Instantiates a row under the content panel and wires its four buttons to closures bound
        /// to that row. When isSelected is true, the previous selection is unselected first, which
        /// keeps at most one row selected.
        /// </summary>
        UniverseSectionEntryLogic AddSection(bool isSelected, string levelSceneName, string roomName)
        {
            GameObject newEntry = mainListContentPanel.AddPrefabAsChild(sectionEntryPrefab, false);
            UniverseSectionEntryLogic uscl = newEntry.GetComponent<UniverseSectionEntryLogic>();
            uscl.Initialize(isSelected, levelSceneName, roomName, GetOnClickBrowseLevelForSection(uscl), GetOnClickBrowseRoomForSection(uscl), GetOnClickSectionBackground(uscl), GetOnDeleteSection(uscl));
            if(isSelected)
            {
                if(selectedEntryLogic != null)
                {
                    selectedEntryLogic.IsSelected = false;
                }
                selectedEntryLogic = uscl;
                selectedEntryLogic.IsSelected = true;
            }
            return uscl;
        }

        /// <summary>
        /// Numbers the rows from 1 in sibling order, so the third child reads 'Section 3'. Every
        /// child of the content panel must carry a UniverseSectionEntryLogic.
        /// </summary>
        public void UpdateSectionNumberTitles()
        {
            int counter = 0;
            foreach(Transform child in mainListContentPanel.transform)
            {
                child.GetComponent<UniverseSectionEntryLogic>().sectionNumberText.text = "Section " + (++counter);
            }
        }

        void OnClickMainListBackground()
        {
            DeselectAll();
            UpdateBottomButtonState();
        }

        void DeselectAll()
        {
            if(selectedEntryLogic != null)
            {
                selectedEntryLogic.IsSelected = false;
                selectedEntryLogic = null;
            }
        }

        /// <summary>
        /// Builds a fresh universe from the rows top to bottom, so the saved order matches the
        /// on-screen order. An existing file is checked out through EditorTools before
        /// File.CreateText overwrites it, and the asset database is refreshed afterward.
        /// </summary>
        void OnClickSaveButton()
        {
            if(!StringUtility.NullOrEmpty(currentUniverseName))
            {
                App.Universe u = new App.Universe();
                foreach(Transform child in mainListContentPanel.transform)
                {
                    UniverseSectionEntryLogic sectionLogic = child.GetComponent<UniverseSectionEntryLogic>();
                    u.sections.Add(
                        new App.UniverseSection()
                        {
                            roomName = sectionLogic.RoomSequenceFileName,
                            levelSceneName = sectionLogic.LevelSelectSceneName
                        });
                }
                string path = "Assets/Resources/Universes/" + currentUniverseName + ".json";
                if(File.Exists(path))
                {
                    App.EditorTools.CheckoutAsset(path);
                }
                StreamWriter sw = File.CreateText(path);
                sw.Write(u.SerializeToJSON());
                sw.Close();
                App.EditorTools.RefreshAssets();
            }
        }
    }
}
