/*
 * One grid tile showing a room name and progress text. Its button runs the parameterless callback
 * from Initialize, so which room a click means depends on what that callback captures.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DevMenu
{
	public class RoomGridElementPanelLogic : MonoBehaviour
	{
		public Text roomNameText;
		public Text levelProgressText;
		public Button button;
		private UnityAction onClickCallback;

		private void Awake()
		{
			button.onClick.AddListener(OnClickButton);
		}

		private void Start()
		{

		}

		private void Update()
		{

		}

		
		// ---------------------------------- Public Methods ----------------------------------------
		
		public void Initialize(string roomName, string progressText, UnityAction onClickCallback)
		{
			roomNameText.text = roomName;
			levelProgressText.text = progressText;
			this.onClickCallback = onClickCallback;
		}

		private void OnClickButton()
		{
			onClickCallback();
		}
	}
}
