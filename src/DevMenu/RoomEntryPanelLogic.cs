/*
 * Shows one room as "<name>.json" on a button. A click passes the bare room name, without the
 * extension, to the callback that Initialize stored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DevMenu
{
	public class RoomEntryPanelLogic : MonoBehaviour
	{
		public Button button;
		public Button editButton;
		public Text roomNameText;

		private string roomName;
		private UnityAction<string> onClickCallback;
		
		private void Awake()
		{
			button.onClick.AddListener(OnClick);
		}

		private void Start()
		{
		

		}

		private void Update()
		{
		}
		
		
		// ---------------------------------- Public Methods ----------------------------------------
		
		public void Initialize(string roomName, UnityAction<string> onClickCallback)
		{
			this.roomName = roomName;
			this.onClickCallback = onClickCallback;
			roomNameText.text = roomName + ".json";
		}

		public void OnClick()
		{
			onClickCallback(roomName);
		}
	}
}
