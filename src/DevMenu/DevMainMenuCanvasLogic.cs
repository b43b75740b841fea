/*
 * Builds the developer main menu: on wake it puts the build number in the title and fills two
 * button columns with actions. Some buttons load a scene straight away. Others instantiate a
 * sub-menu canvas, store it in currentMenu, hide this menu and pass CloseMenu as the sub-menu's
 * finish callback, so closing destroys the sub-menu and shows this menu again. The three prefs
 * editors work on a clone of the static defaults and only write it to a JSON file under
 * Assets/Resources when their save callback runs. The remaining buttons erase or fake save
 * progress through App.StaticGameData.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.IO;
using System;

namespace DevMenu {

	public class DevMainMenuCanvasLogic : MonoBehaviour {

        public Text titleText;

        public UnityEngine.Object universeEditorCanvasPrefab;
        public UnityEngine.Object devRoomListCanvasPrefab;
		public UnityEngine.Object gamePrefsMenuCanvasPrefab;
        public UnityEngine.Object devMenuButtonPrefab;
        public UnityEngine.Object devMenuInputConfirmPrefab;

		public GameObject[] buttonListContainers;
        
        /// <summary>
        /// The open sub-menu canvas, or null. While it is set, the guarded click handlers return
        /// without doing anything, and only CloseMenu clears it.
        /// </summary>
        private GameObject currentMenu;

		#region MonoBehaviour
		/// <summary>
		/// The build number is updated and read before the title uses its days value. Columns 0 and
		/// 1 index buttonListContainers, so it needs at least two containers.
		/// </summary>
		public virtual void Awake () {
            App.BuildNumber.Update();
            App.BuildNumber.ReadCurrentVersion();
        
            titleText.text = "Ambitious Dirt Pre-Alpha (Build " + App.BuildNumber.days + ")";

            AddButton(0, "Level Designer", OnClickLevelDesignerButton);
            AddButton(0, "Universe Editor", OnClickUniverseEditorButton);
            AddButton(0, "Room Sequences", OnClickRoomSequenceEditorButton);
            AddButton(0, "Go to Game", OnClickGotoGameButton);
            AddButton(0, "Go to Level Select", OnClickGotoLevelSelect);

            AddButton(1, "Edit Game Prefs", OnClickEditGamePrefsButton);
            AddButton(1, "Edit Item Prefs", OnClickEditItemPrefsButton);
            AddButton(1, "Edit Scoring Prefs", OnClickEditScoringPrefsButton);

            AddButton(1, "Erase Save Data", OnClickEraseSaveData);
            AddButton(1, "Unlock All Levels", OnClickUnlockAllLevels);
            AddButton(1, "Unlock All Keys", OnClickUnlockAllKeys);
		}
		#endregion

        #region AddButtons

        /// <summary>
        /// The prefab root must carry a Button, and its first child a Text that receives the label.
        /// </summary>
        public static void AddButton(GameObject container, UnityEngine.Object buttonPrefab, string text, UnityAction onClickAction) {
            GameObject buttonGO = container.AddPrefabAsChild(buttonPrefab);
            buttonGO.GetComponent<Button>().onClick.AddListener(onClickAction);
            buttonGO.transform.GetChild(0).GetComponent<Text>().text = text;
        }

        protected void AddButton(int column, string text, UnityAction onClickAction) {
            AddButton(buttonListContainers[column], devMenuButtonPrefab, text, onClickAction);
        }

        protected void AddInputWithConfirm(int column, string text, UnityAction<string> onConfirm) {
            AddInputWithConfirm(buttonListContainers[column], devMenuInputConfirmPrefab, text, onConfirm);
        }

        /// <summary>
        /// The input text is read when the button is clicked, not when the row is built. The prefab
        /// needs a child named "ConfirmButton" whose Text shows the label.
        /// </summary>
        protected void AddInputWithConfirm(GameObject container, UnityEngine.Object inputFieldPrefab, string text, UnityAction<string> onConfirm) {
            GameObject fieldGO = container.AddPrefabAsChild(inputFieldPrefab);
            Button confirmButton = fieldGO.GetComponentInChildren<Button>();
            confirmButton.onClick.AddListener(() => {  
				onConfirm(fieldGO.gameObject.GetComponentInChildren<InputField>().text);
			});
            fieldGO.transform.Find("ConfirmButton").GetComponentInChildren<Text>().text = text;
        }

        #endregion

        #region OnClick

        /// <summary>
        /// Blocked while a sub-menu is open, like the other editor buttons.
        /// </summary>
        public void OnClickLevelDesignerButton() {
            if(currentMenu != null)
                return;

            SceneManager.LoadScene("LevelDesigner");
        }

        public void OnClickUniverseEditorButton() {
            if(currentMenu != null)
                return;

            // The sub-menu gets CloseMenu as its way back, and this menu stays inactive until
            // then.
            currentMenu = GameObject.Instantiate(universeEditorCanvasPrefab) as GameObject;
            currentMenu.GetComponent<UniverseListCanvasLogic>().Initialize(CloseMenu);
            this.gameObject.SetActive(false);
        }

        public void OnClickRoomSequenceEditorButton() {
            if(currentMenu != null)
                return;

            currentMenu = GameObject.Instantiate(devRoomListCanvasPrefab) as GameObject;
            currentMenu.GetComponent<DevRoomListCanvasLogic>().Initialize(CloseMenu);
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Not blocked by currentMenu. The flag is set before the scene load so the game scene can
        /// see how it was booted.
        /// </summary>
        public void OnClickGotoGameButton() {
            App.StaticGameData.gameBootedThroughDevMenu = true;
            SceneManager.LoadScene("AmbitiousStreet");
		}

        /// <summary>
        /// Clearing currentMenu is what lets the guarded handlers open a menu again. This menu is
        /// reactivated even when no sub-menu was open.
        /// </summary>
        private void CloseMenu() {
            if(currentMenu != null) {
                GameObject.Destroy(currentMenu);
                currentMenu = null;
            }
            this.gameObject.SetActive(true);
        }

		public void OnClickEditGamePrefsButton() {
			if(currentMenu != null)
				return;

			currentMenu = GameObject.Instantiate(gamePrefsMenuCanvasPrefab) as GameObject;
			GamePrefsMenuLogic gamePrefsMenuLogic = currentMenu.GetComponent<GamePrefsMenuLogic>();
            // The defaults are initialised if they have not been deserialized yet, so there is a
            // populated object to clone. Only the clone is edited, so the base prefs are untouched
            // unless the editor saves.
            if(!App.StaticGameData.baseGamePrefs.Deserialized)
				App.StaticGameData.InitDefaultPrefs();
			Game.GamePrefs prefsCopy = App.StaticGameData.baseGamePrefs.MakeClone<Game.GamePrefs>();
			prefsCopy.presetName = "Default Game Prefs";
			gamePrefsMenuLogic.InitializeGamePrefs(prefsCopy, SaveDefaultGamePrefs, CloseMenu, false);
			this.gameObject.SetActive (false);
		}

		/// <summary>
		/// The save callback for the game prefs editor. The path is relative to the working
		/// directory and points inside the project's Assets folder. An existing file is checked out
		/// before File.CreateText overwrites it, and the assets are then refreshed.
		/// InitDefaultPrefs runs after the write, so the static defaults are rebuilt from the new
		/// file.
		/// </summary>
		protected void SaveDefaultGamePrefs(object prefsObject) {
			Game.GamePrefs gamePrefs = prefsObject as Game.GamePrefs;
			string filePath = "Assets/Resources/DefaultPrefs/gameprefs.json";
			if(File.Exists(filePath))
				App.EditorTools.CheckoutAsset(filePath);
			StreamWriter writer = File.CreateText(filePath);
			writer.Write(gamePrefs.Serialize());
			writer.Close();
			App.EditorTools.RefreshAssets();

			CloseMenu();
			App.StaticGameData.InitDefaultPrefs();
		}
		
		public void OnClickEditItemPrefsButton() {
			if(currentMenu != null)
				return;

			currentMenu = GameObject.Instantiate(gamePrefsMenuCanvasPrefab) as GameObject;
			GamePrefsMenuLogic gamePrefsMenuLogic = currentMenu.GetComponent<GamePrefsMenuLogic>();
			// Unlike the game prefs button, this does not check Deserialized first; the preset
			// name is passed as an argument instead of being set on the clone.
			gamePrefsMenuLogic.InitializeItemPrefs(App.StaticGameData.baseItemPrefs.MakeClone<Game.ItemPrefs>(), SaveDefaultItemPrefs, CloseMenu, "Default Item Prefs");
			this.gameObject.SetActive (false);
		}
		
		/// <summary>
		/// Same write, refresh and reinitialise sequence as SaveDefaultGamePrefs, targeting
		/// itemprefs.json.
		/// </summary>
		protected void SaveDefaultItemPrefs(object prefsObject) {
			Game.ItemPrefs itemPrefs = prefsObject as Game.ItemPrefs;
			string filePath = "Assets/Resources/DefaultPrefs/itemprefs.json";
			if(File.Exists(filePath))
				App.EditorTools.CheckoutAsset(filePath);
			StreamWriter writer = File.CreateText(filePath);
			writer.Write(itemPrefs.Serialize());
			writer.Close();
			App.EditorTools.RefreshAssets();

			CloseMenu();
			App.StaticGameData.InitDefaultPrefs();
		}

		public void OnClickEditScoringPrefsButton() {
			if(currentMenu != null)
				return;

			currentMenu = GameObject.Instantiate(gamePrefsMenuCanvasPrefab) as GameObject;
			GamePrefsMenuLogic gamePrefsMenuLogic = currentMenu.GetComponent<GamePrefsMenuLogic>();
			gamePrefsMenuLogic.InitializeScoringPrefs(App.StaticGameData.baseScoringPrefs.MakeClone<Game.ScoringPrefs>(), SaveDefaultScoringPrefs, CloseMenu, "Default Scoring Prefs");
			this.gameObject.SetActive (false);
		}
		
		/// <summary>
		/// Same write, refresh and reinitialise sequence as SaveDefaultGamePrefs, targeting
		/// scoringprefs.json.
		/// </summary>
		protected void SaveDefaultScoringPrefs(object prefsObject) {
			Game.ScoringPrefs scoringPrefs = prefsObject as Game.ScoringPrefs;
			string filePath = "Assets/Resources/DefaultPrefs/scoringprefs.json";
			if(File.Exists(filePath))
				App.EditorTools.CheckoutAsset(filePath);
			StreamWriter writer = File.CreateText(filePath);
			writer.Write(scoringPrefs.Serialize());
			writer.Close();
			App.EditorTools.RefreshAssets();

			CloseMenu();
			App.StaticGameData.InitDefaultPrefs();
		}

        private void OnClickGotoLevelSelect() {
            SceneManager.LoadScene("LevelSelectMain");
        }

        /// <summary>
        /// Game data is initialised first so there is progress data to wipe. PlayerPrefs are
        /// cleared and saved before the current, now-empty progress is pushed to PlayFab.
        /// </summary>
        protected void OnClickEraseSaveData() {
            App.StaticGameData.InitializeGameDataOnce();
            App.StaticGameData.ObliterateProgressData();
            if(Facebook.Unity.FB.IsInitialized)
                Facebook.Unity.FB.LogOut();
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            App.StaticGameData.CurrentProgressData.SaveDataToPlayFab();
        }

        /// <summary>
        /// Unlocks the first levelsToUnlock levels in room order. Each pass subtracts the previous
        /// room's count, so the budget shrinks cumulatively. For example, with rooms of 3, 4 and 5
        /// levels and a budget of 5: room one unlocks 3; room two sees 5-3=2 and unlocks 2; room
        /// three sees 2-4=-2 and unlocks none. The default of 1000 covers every room in practice.
        /// </summary>
        protected void UnlockLevelUpTo(int levelsToUnlock = 1000) {
			App.StaticGameData.InitializeGameDataOnce();

            int levelsInPrevRooms = 0;
            foreach(App.RoomSequence room in App.StaticGameData.roomMetadata.rooms) {
                levelsToUnlock -= levelsInPrevRooms;
                for(int i = 0; i < Mathf.Min(levelsToUnlock, room.levels.Count); i++) {
                    string levelKey = App.StaticGameData.GetLevelProgressKey(room.name, i, Path.GetFileNameWithoutExtension(room.levels[i]));
                    Game.LevelProgressData progress = App.StaticGameData.GetLevelProgressData(levelKey);
                    // A level without a progress entry gets a new one, stored under its key.
                    if(progress == null) {
                        progress = new Game.LevelProgressData();
                        App.StaticGameData.CurrentProgressData.levelProgress[levelKey] = progress;
                    }
                    // Scores of 1 or below become 1, which marks the level as unlocked. Higher
                    // scores are kept.
                    if(progress.score <= 1)
                        progress.score = 1;
                }
                levelsInPrevRooms = room.levels.Count;
            }
            // Availabilities are recomputed from the new scores before the progress is written to
            // file.
            App.StaticGameData.roomMetadata.UpdateLevelAvailabilities();
            App.StaticGameData.SaveProgressDataToFile();
        }

        protected void OnClickUnlockAllLevels() {
            UnlockLevelUpTo();
        }

        /// <summary>
        /// Gives keys to levels in room order and also raises their scores to at least 1. A
        /// keysToUnlock of 1 means every level. Any other value stops once that many levels are
        /// keyed; a value of 3, for example, keys the first three levels and returns. Because
        /// numKeyed starts counting at 1, a value of 0, a negative value or one above the level
        /// total never matches, so every level is keyed.
        /// </summary>
        protected void OnClickUnlockAllKeys() {
			App.StaticGameData.InitializeGameDataOnce();
			bool unlockAllLevels = InGameDevMenuCanvasLogic.keysToUnlock == 1;

			int numKeyed = 0;
            foreach(App.RoomSequence room in App.StaticGameData.roomMetadata.rooms) {
                for(int i = 0; i < room.levels.Count; i++) {
                    string levelKey = App.StaticGameData.GetLevelProgressKey(room.name, i, Path.GetFileNameWithoutExtension(room.levels[i]));
                    Game.LevelProgressData progress = App.StaticGameData.GetLevelProgressData(levelKey);
					if(progress == null) {
						progress = new Game.LevelProgressData();
						App.StaticGameData.CurrentProgressData.levelProgress[levelKey] = progress;
					}
					if(progress.score <= 1)
						progress.score = 1;
					progress.key = true;
					numKeyed++;
					// The early return still runs UpdateLevelAvailabilities and SaveProgressDataToFile,
					// so a partial run is saved like a full one.
					if(!unlockAllLevels && numKeyed == InGameDevMenuCanvasLogic.keysToUnlock) {
						App.StaticGameData.roomMetadata.UpdateLevelAvailabilities();
						App.StaticGameData.SaveProgressDataToFile();
						return;
					}
                }
            }
            App.StaticGameData.roomMetadata.UpdateLevelAvailabilities();
            App.StaticGameData.SaveProgressDataToFile();
        }
        #endregion
	}

}
