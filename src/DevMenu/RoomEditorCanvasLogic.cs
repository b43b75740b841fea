/*
 * Runs a dev-menu editor for one room sequence. The left list shows level files found on disk,
 * filtered by a substring, and clicking one adds it to an ordered list of entry panels.
 * levelSequenceEntries mirrors that panel's children, and currentSelectedIndex (-1 for none)
 * tracks the one selected entry, which sets where new levels go and which entry the move buttons
 * shift. Initialize supplies the RoomSequence, or a fresh one, and the finish callback. Save
 * relies on that state. It validates the form, rebuilds the sequence's per-level metadata by
 * loading each level file, writes the room as JSON under Assets/Resources/Rooms, and deletes the
 * old file when the room was renamed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Game;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using App;

namespace DevMenu
{
	public class RoomEditorCanvasLogic: MonoBehaviour
	{
		public Object levelAdderPanelPrefab;
		public Object levelSequenceEntryPanelPrefab;			
		public Object errorOverlayCanvasPrefab;
		
		public InputField levelFilterInputField;
		public InputField roomNameInputField;
		public GameObject levelListContentPanel;
		public GameObject levelSequenceContentPanel;
		public Button backButton;
		public Button saveButton;		
		public Button moveUpButton;
		public Button moveDownButton;

		public List<Button> menuTabs;
		public List<GameObject> panels;

		public CanvasGroup rewardListCanvasGroup;
		public GameObject rewardListContainer;
		public GameObject streakListContainer;

		public Object streakEntryPrefab;
		public Button addRewardButton;
		public Button addStreakButton;
		
		/// <summary>
		/// Kept in the same order as the sequence panel's children. Each entry's list index must
		/// equal its position here, because its remove and select callbacks pass that index back.
		/// </summary>
		private List<LevelSequenceEntryPanelLogic> levelSequenceEntries = new List<LevelSequenceEntryPanelLogic>();
		/// <summary>
		/// -1 means no entry is selected.
		/// </summary>
		private int currentSelectedIndex = -1;
		private RoomSequence roomSequence;
		/// <summary>
		/// Name the room had when it was loaded; stays null for a new room. ValidateForm skips the
		/// name clash check, and Save skips deleting an old file, when this matches the typed name.
		/// </summary>
		private string currentRoomSequenceName;
		private UnityAction onFinishCallback;
		
		private void Awake()
		{
			levelFilterInputField.onValueChanged.AddListener(UpdateFilter);
			backButton.onClick.AddListener(OnClickBackButton);
			saveButton.onClick.AddListener(OnClickSave);
			moveUpButton.onClick.AddListener(OnClickMoveUp);
			moveDownButton.onClick.AddListener(OnClickMoveDown);
			addStreakButton.onClick.AddListener(OnClickAddStreak);

			for (int i = 0; i < menuTabs.Count; i++)
			{
				// The helper gives each tab its own closure over the current value of i, so each
				// button reports its own index.
				menuTabs[i].onClick.AddListener(GetOnClickTabCallback(i));
			}

			// Shows the first panel and greys the other tabs; assumes panels has at least as many
			// items as menuTabs.
			OnClickTab(0);
		}
		
		private void Start()
		{
			// Fills the level list once with whatever text the filter field already holds; later
			// edits arrive through the onValueChanged listener.
			UpdateFilter(levelFilterInputField.text);
		}

		private void Update()
		{
		}
		
		
		// ---------------------------------- Public Methods ----------------------------------------
		
		public void Initialize(RoomSequence roomSequence, UnityAction onFinishCallback)
		{
			this.onFinishCallback = onFinishCallback;
			// A null sequence means a new room: currentRoomSequenceName stays null and the name
			// field starts from the new object's name.
			if(roomSequence != null)
			{
				this.roomSequence = roomSequence;
				this.currentRoomSequenceName = roomSequence.name;
			}
			else
			{
				this.roomSequence = new RoomSequence();
			}
			this.roomNameInputField.text = this.roomSequence.name;
			// Stored levels go through the same path as clicks; with nothing selected yet they are
			// appended in order.
			foreach(string sceneName in this.roomSequence.levels)
			{
				AddLevelToSequence(sceneName);
			}
			foreach(WinningStreak streak in this.roomSequence.streaks)
            {
                AddStreakEntry(streak);
            }
		}

		private UnityAction GetAddLevelToSequenceCallback(string sceneName)
		{
			// Captures the file name, so each adder panel adds its own level.
			return delegate
			{
				AddLevelToSequence(sceneName);
			};
		}

		private void AddLevelToSequence(string sceneName)
		{
			GameObject entry = levelSequenceContentPanel.AddPrefabAsChild(levelSequenceEntryPanelPrefab);
			LevelSequenceEntryPanelLogic panelLogic = entry.GetComponent<LevelSequenceEntryPanelLogic>();
			// With a selection, the new entry goes right after the selected one, later entries are
			// renumbered, and the new entry becomes selected, so repeated adds build a run in
			// order. Example: with B selected in [A,B,C], adding D gives [A,B,D,C] with D selected
			// at index 2.
			if (currentSelectedIndex != -1)
			{
				// Read currentSelectedIndex before DeselectCurrent resets it to -1.
				int newIndex = currentSelectedIndex + 1;
				DeselectCurrent();
				panelLogic.Initialize(newIndex, sceneName, RemoveLevelFromSequence, SelectLevelInSequence);
				// Keeps the panel's child order matched to the list order.
				entry.transform.SetSiblingIndex(newIndex);
				levelSequenceEntries.Insert(newIndex, panelLogic);
				for (int i = newIndex; i < levelSequenceEntries.Count; i++)
				{
					levelSequenceEntries[i].SetListIndex(i);
				}
				currentSelectedIndex = newIndex;
				levelSequenceEntries[newIndex].SetSelected(true);
				UpdateMoveButtons();
			}
			else
			{
				// With no selection the entry is appended, and its index is the list count before
				// the add.
				panelLogic.Initialize(levelSequenceEntries.Count, sceneName, RemoveLevelFromSequence, SelectLevelInSequence);
				levelSequenceEntries.Add(panelLogic);
			}
		}

		/// <summary>
		/// Later entries are renumbered so their callbacks report correct positions. Removing the
		/// selected entry clears the selection; removing one above it shifts the selection up.
		/// Example: selected 3, remove 1, selection becomes 2.
		/// </summary>
		private void RemoveLevelFromSequence(int index)
		{
			GameObject entryGO = levelSequenceEntries[index].gameObject;
			Destroy (entryGO);
			levelSequenceEntries.RemoveAt(index);
			for (int i = index; i < levelSequenceEntries.Count; i++)
			{
				levelSequenceEntries[i].SetListIndex(i);
			}
			if (currentSelectedIndex == index)
			{
				currentSelectedIndex = -1;
			}
			else if (currentSelectedIndex > index)
			{
				currentSelectedIndex--;
			}
		}

		private void DeselectCurrent()
		{
			if (currentSelectedIndex != -1)
			{
				levelSequenceEntries[currentSelectedIndex].SetSelected(false);
				currentSelectedIndex = -1;
			}
		}

		private void SelectLevelInSequence(int index)
		{
			// Clicking the selected entry again toggles it off; clicking another entry moves the
			// selection.
			if (index != currentSelectedIndex)
			{
				DeselectCurrent();
				levelSequenceEntries [index].SetSelected (true);
				currentSelectedIndex = index;
				UpdateMoveButtons();
			}
			else
			{
				DeselectCurrent();
			}
		}

		private void UpdateMoveButtons()
		{
			bool activated = (currentSelectedIndex != -1);
			moveUpButton.interactable = activated;
			moveDownButton.interactable = activated;
		}

		private void UpdateFilter(string value)
		{
			// The list is rebuilt from scratch on each change. Names are kept when they contain
			// the trimmed text (case-sensitive), and a blank filter shows every .txt file.
			levelListContentPanel.transform.DestroyAllChildren();
			string filterText = value.Trim();
			// The relative path resolves against the process working directory.
			IEnumerable<string> levelList = Directory.GetFiles("Assets/Resources/LevelFiles", "*.txt").Select(Path.GetFileName);
			if (filterText.Length > 0)
			{
				levelList = levelList.Where(t => t.Contains(filterText));
			}

			// Add the found levels to the list
			foreach (string levelName in levelList)
			{
				GameObject levelEntry = levelListContentPanel.AddPrefabAsChild(levelAdderPanelPrefab);
				LevelAdderPanelLogic panelLogic = levelEntry.GetComponent<LevelAdderPanelLogic>();
				panelLogic.Initialize(levelName, GetAddLevelToSequenceCallback(levelName));
			}
		}

		/// <summary>
		/// Swaps two list slots and renumbers both. Callers always pass adjacent indices with
		/// index0 the lower, so moving one child into index0 pushes the other child into index1.
		/// </summary>
		private void SwapSequenceEntries(int index0, int index1)
		{
			LevelSequenceEntryPanelLogic temp = levelSequenceEntries[index0];
			levelSequenceEntries[index0] = levelSequenceEntries[index1];
			levelSequenceEntries[index1] = temp;
			levelSequenceEntries[index0].SetListIndex(index0);
			levelSequenceEntries[index1].SetListIndex(index1);
			levelSequenceEntries[index0].transform.SetSiblingIndex(index0);
		}
		
		public void OnClickMoveUp()
		{
			if (currentSelectedIndex != -1)
			{
				// At the top, or at the bottom for move down, nothing happens; otherwise the
				// selection follows the moved entry.
				if (currentSelectedIndex > 0)
				{
					int newIndex = currentSelectedIndex - 1;
					int index0 = newIndex;
					int index1 = currentSelectedIndex;
					SwapSequenceEntries(index0, index1);
					currentSelectedIndex = newIndex;
				}
			}
		}

		public void OnClickMoveDown()
		{
			if (currentSelectedIndex != -1)
			{
				if (currentSelectedIndex < levelSequenceEntries.Count - 1)
				{
					int index0 = currentSelectedIndex;
					int newIndex = currentSelectedIndex + 1;
					int index1 = newIndex;
					SwapSequenceEntries(index0, index1);
					currentSelectedIndex = newIndex;
				}
			}
		}

		public void OnClickSave()
		{
			string result = ValidateForm();
			if(result == null)
			{
				// The four lists are rebuilt in sequence order. levels gets one name per entry,
				// but the other three only grow for level files that load and parse, and
				// levelSectionMetaPrefs also skips levels with null sections. So they can end up
				// shorter than levels.
				roomSequence.levels.Clear();
				roomSequence.levelSceneNames.Clear();
				roomSequence.levelPrefsMeta.Clear();
				roomSequence.levelSectionMetaPrefs.Clear();

				foreach (LevelSequenceEntryPanelLogic panelLogic in levelSequenceEntries)
				{
					roomSequence.levels.Add(panelLogic.levelNameText.text);

					// Resources paths omit the extension, so "Foo.txt" is loaded as
					// "LevelFiles/Foo".
					string levelPath = ("LevelFiles/" + Path.GetFileNameWithoutExtension(panelLogic.levelNameText.text));
					
					TextAsset levelFile = ResourcesUtility.Load<TextAsset>(levelPath);
					
					if(levelFile != null && !levelFile.text.NullOrEmpty())
					{
						LevelLoaderLogic.LevelPrefData data = LevelLoaderLogic.GetLevelPrefData(levelFile.text);
						
						if(data != null)
						{
							roomSequence.levelPrefsMeta.Add(new GlobalPerLevelMetaData(data.levelPrefs));
							roomSequence.levelSceneNames.Add(data.levelSceneName);

							if(data.sections != null)
							{
								roomSequence.levelSectionMetaPrefs.Add(new List<SectionMetaPrefs>());

								// Takes the list just added for this level.
								int index = roomSequence.levelSectionMetaPrefs.Count - 1;
								foreach(LevelLoaderLogic.Section section in data.sections)
								{
									roomSequence.levelSectionMetaPrefs[index].Add(new SectionMetaPrefs(section.sectionPrefs));
								}
							}
						}
						else
						{
							Debug.LogError("Failed to save level: " + panelLogic.levelNameText.text);
						}
					}
					else
					{
						Debug.LogError("Failed to save level: " + panelLogic.levelNameText.text);
					}
				}

				roomSequence.streaks.Clear();

				// Populate Win Streaks
				foreach (Transform child in streakListContainer.transform)
				{
					roomSequence.streaks.Add(child.GetComponent<WinningStreakEntryLogic>().GetRoomStreak());
				}

				
				// Trimmed the same way ValidateForm checked it, so the file name matches the
				// validated name.
				roomSequence.name = roomNameInputField.text.Trim();
				
				string filename = ("Assets/Resources/Rooms/" + roomSequence.name + ".json");
				// An existing file is checked out through EditorTools before it is overwritten.
				if(File.Exists(filename))
				{
					EditorTools.CheckoutAsset(filename);
				}
				
				string writeError = null;
				try
				{
					StreamWriter writer = File.CreateText(filename);
					writer.Write(roomSequence.Serialize());
					writer.Close();
					StaticGameData.LoadRoomsFromUniverse(null);
				}
				catch(IOException e)
				{
					writeError = e.Message;
				}
				
				if(writeError == null)
				{
					// If we renamed the room, delete the old file in the repository					
					if ( (currentRoomSequenceName != null)&&(currentRoomSequenceName != roomSequence.name) )
					{
						string oldFilename = ("Assets/Resources/Rooms/" + currentRoomSequenceName + ".json");
						
						if (File.Exists(oldFilename))
						{
							EditorTools.CheckoutAsset(oldFilename);
							File.Delete(oldFilename);
						}
						
						EditorTools.RefreshAssets();
						EditorTools.RebuildSceneListAll();
					}
					onFinishCallback();
				}
				else
				{
					PopupError(writeError);
				}
				// The asset refresh and scene list rebuild run after both success and failure.
				EditorTools.RefreshAssets();
				EditorTools.RebuildSceneListAll();
			}
			else
			{
				PopupError(result);
			}
		}

		/// <summary>
		/// Returns null when the form is valid, otherwise the message to show. It checks, in order:
		/// a non-blank name, no other room file with that name unless it is the room being edited,
		/// and at least one level.
		/// </summary>
		private string ValidateForm()
		{
			string roomName = roomNameInputField.text.Trim();
			if (roomName.Length == 0)
			{
				return "Error: No room name specified.";
			}

			// Make sure we aren't accidently overwriting another room
			if (roomName != this.currentRoomSequenceName)
			{
				HashSet<string> rooms = new HashSet<string>(Directory.GetFiles("Assets/Resources/Rooms", "*.json").Select(Path.GetFileNameWithoutExtension));
				if (rooms.Contains(roomName))
				{
					return "Error: There is already a room called \"" + roomName + "\"\nChoose a different name and try again.";
				}
			}

			// Make sure we have atleast 1 level in the sequence
			if (levelSequenceEntries.Count == 0)
			{
				return "Error: Level sequence needs at least one level.";
			}

			return null;
		}

		public void PopupError(string message)
		{
			// Each call instantiates a new overlay; the prefab must carry ErrorOverlayLogic.
			GameObject ovarlayPanel = (GameObject)Instantiate(errorOverlayCanvasPrefab);
			ovarlayPanel.GetComponent<ErrorOverlayLogic>().ShowMessage(message);
		}

		public void OnClickBackButton()
		{
			if (onFinishCallback != null)
			{
				onFinishCallback();
			}
		}

		private UnityAction GetOnClickTabCallback(int id)
		{
			return delegate {
				OnClickTab(id);
			};
		}

		public void OnClickTab(int id)
		{
			// Activates the panel at id and whitens its tab while greying the rest; an id outside
			// the range hides every panel.
			for (int i = 0; i < menuTabs.Count; i++)
			{
				if (i == id)
				{
					panels[i].SetActive(true);
					menuTabs[i].GetComponent<Image>().color = Color.white;
				}
				else
				{
					panels[i].SetActive(false);
					menuTabs[i].GetComponent<Image>().color = Color.grey;
				}
			}
		}


		private void AddStreakEntry(WinningStreak streak)
		{
			GameObject entry = streakListContainer.AddPrefabAsChild(streakEntryPrefab);
			WinningStreakEntryLogic panelLogic = entry.GetComponent<WinningStreakEntryLogic>();
			// Saved streaks rebuild their entries from the WinningStreak; OnClickAddStreak starts
			// new ones at 1, 1. Numbers are refreshed after each add.
			panelLogic.Initialize(null, GetOnClickDeleteCallback(panelLogic), streak);
			UpdateStreakNumbers();
		}

		public void OnClickAddStreak()
		{
			GameObject entry = streakListContainer.AddPrefabAsChild(streakEntryPrefab);
			WinningStreakEntryLogic panelLogic = entry.GetComponent<WinningStreakEntryLogic>();
			panelLogic.Initialize(null, GetOnClickDeleteCallback(panelLogic), 1, 1);
			UpdateStreakNumbers();
		}

		private UnityAction GetOnClickDeleteCallback(WinningStreakEntryLogic wsel)
		{
			return delegate {
				// DestroyImmediate removes the child at once, so the renumbering loop no longer
				// sees it; a deferred Destroy would leave it in that loop.
				DestroyImmediate(wsel.gameObject);
				UpdateStreakNumbers();
			};
		}

		public void UpdateStreakNumbers()
		{
			foreach (Transform t in streakListContainer.transform)
			{
				GameObject o  = t.gameObject;
				WinningStreakEntryLogic wsel = o.GetComponent<WinningStreakEntryLogic>();
				wsel.UpdateNumber();
			}
		}
	}
}
