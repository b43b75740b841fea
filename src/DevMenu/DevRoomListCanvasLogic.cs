/*
 * Lists the room JSON files in Assets/Resources/Rooms as entry panels and opens a room editor
 * canvas for a chosen room or a new one. roomEditor allows only one editor at a time, and this
 * canvas stays hidden while it is open. When the editor returns, it is destroyed, this canvas is
 * shown again and the list is rebuilt so new files appear. The back button is shown only after
 * Initialize receives a non-null callback.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace DevMenu {

	public class DevRoomListCanvasLogic : MonoBehaviour {
	
		public GameObject roomListContentPanel;
		public Button backButton;
		public Button newRoomButton;

		public UnityEngine.Object roomEntryPanelPrefab;
		public UnityEngine.Object roomEditorCanvasPrefab;
		private List<RoomEntryPanelLogic> roomEntries = new List<RoomEntryPanelLogic>();

		private GameObject roomEditor;
		private UnityAction onFinishCallback;

		#region MonoBehaviour
		private void Awake () {
			backButton.onClick.AddListener(OnClickBackButton);
			newRoomButton.onClick.AddListener(OnClickNewRoom);

			// The back button stays hidden until Initialize supplies a callback for it.
			backButton.gameObject.SetActive(false);
		}

		private void Start () {
			RepopulateRoomList();
		}

		private void Update () {
		}
		#endregion

		public void Initialize(UnityAction onFinishCallback) {
			this.onFinishCallback = onFinishCallback;
            if(onFinishCallback != null)
			    backButton.gameObject.SetActive(true);
		}

		/// <summary>
		/// The name comes from an entry panel, so the extension is added back to rebuild the path.
		/// An empty file gives a null sequence, the same input a new room gets. The file is checked
		/// out before editing. If the file is missing, an error is logged and the list stays open.
		/// </summary>
		private void OnClickRoomEntry(string roomName) {
			if(roomEditor != null)
				return;

			string fullPath = "Assets/Resources/Rooms/" + roomName + ".json";
			if(File.Exists(fullPath)) {
				StreamReader reader = File.OpenText(fullPath);
				string data = reader.ReadToEnd();
				reader.Close();
				App.RoomSequence roomSequence = null;
				if(data.Length > 0) {
					roomSequence = App.RoomSequence.Deserialize(data);
				}
				App.EditorTools.CheckoutAsset(fullPath);
				roomEditor = GameObject.Instantiate(roomEditorCanvasPrefab) as GameObject;
				RoomEditorCanvasLogic roomEditorLogic = roomEditor.GetComponent<RoomEditorCanvasLogic>();
				roomEditorLogic.Initialize(roomSequence, OnRoomEditorReturn);
				this.gameObject.SetActive(false);
			} else 
				Debug.LogError("Could not find file: " + fullPath);
		}
		private void OnRoomEditorReturn() {
			if(roomEditor != null) {
				GameObject.Destroy(roomEditor);
				roomEditor = null;
			}

			this.gameObject.SetActive(true);
			RepopulateRoomList();
		}

		private void RepopulateRoomList() {
			roomEntries.Clear();
			// Children are destroyed from the last index down, and roomEntries is cleared
			// alongside so no stale panels are kept.
			for(int i = roomListContentPanel.transform.childCount-1; i >= 0; i--) {
				GameObject.Destroy(roomListContentPanel.transform.GetChild(i).gameObject);
			}

            IEnumerable<string> roomPaths = Directory.GetFiles("Assets/Resources/Rooms", "*.json").Select((x) => Path.GetFileNameWithoutExtension(x));

			string[] fileNames = roomPaths.ToArray();
			foreach(string fileName in fileNames) {
				GameObject entryGO = roomListContentPanel.AddPrefabAsChild(roomEntryPanelPrefab);
				RoomEntryPanelLogic roomEntryLogic = entryGO.GetComponent<RoomEntryPanelLogic>();
				roomEntryLogic.Initialize(fileName, OnClickRoomEntry);
				roomEntries.Add(roomEntryLogic);
			}
		}

		private void OnClickNewRoom() {
			if(roomEditor != null)
				return;

			roomEditor = GameObject.Instantiate(roomEditorCanvasPrefab) as GameObject;
			RoomEditorCanvasLogic roomEditorLogic = roomEditor.GetComponent<RoomEditorCanvasLogic>();
			roomEditorLogic.Initialize(null, OnRoomEditorReturn);
			this.gameObject.SetActive(false);
		}

		private void OnClickBackButton() {
			if(onFinishCallback != null)
				onFinishCallback();
		}
	}
}
