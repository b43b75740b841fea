/*
 * Represents one row of the universe editor. It holds a section's scene name, room name and
 * selected flag, and each property setter repaints the matching widget. Initialize sets all three
 * values and attaches the four button actions that the owning list supplies.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace DevMenu
{
    public class UniverseSectionEntryLogic : MonoBehaviour
    {
        [SerializeField]
        public Button bgButton;
        [SerializeField]
        public Image bgImage;
        [SerializeField]
        public Color bgSelectedColor;
		[SerializeField]
		public Text sectionNumberText;
		[SerializeField]
		public Text levelSceneText;
		[SerializeField]
		public Button levelSceneButton;
		[SerializeField]
		public Text roomSequenceText;
		[SerializeField]
		public Button roomSequenceButton;
		[SerializeField]
		public Button deleteButton;

		/// <summary>
		/// Starts as false, so Initialize with false leaves bgImage at its editor colour until the
		/// row is later selected.
		/// </summary>
		private bool isSelected;
		private string levelSelectSceneName;
		private string roomSequenceFileName;
		
		public bool IsSelected
		{
			get { return isSelected; }
			set { SetSelected(value); }
		}

		public string LevelSelectSceneName
		{
			get { return levelSelectSceneName; }
			set { SetLevelSelectSceneName(value); }
		}

		public string RoomSequenceFileName
		{
			get { return roomSequenceFileName; }
			set { SetRoomSequenceFileName(value); }
		}

		public void Initialize(
			bool isSelected,
			string levelSelectSceneName,
			string roomSequenceFileName,
			UnityAction onClickBrowseLevel,
			UnityAction onClickBrowseRoom,
            UnityAction onClickBackground,
			UnityAction onClickDelete)
		{
			IsSelected = isSelected;
			LevelSelectSceneName = levelSelectSceneName;
			RoomSequenceFileName = roomSequenceFileName;
			levelSceneButton.onClick.AddListener(onClickBrowseLevel);
			roomSequenceButton.onClick.AddListener(onClickBrowseRoom);
            bgButton.onClick.AddListener(onClickBackground);
			deleteButton.onClick.AddListener(onClickDelete);
		}

		/// <summary>
		/// Uses the same 'Section N' format that the list's UpdateSectionNumberTitles writes
		/// straight into sectionNumberText.
		/// </summary>
		public void SetSectionNumber(int number)
		{
			sectionNumberText.text = "Section " + number;
		}

        void Start()
        {
        }

        void Update()
        {
        }

		/// <summary>
		/// Repaints only on an actual change. Selected uses bgSelectedColor, and unselected is
		/// always plain white.
		/// </summary>
		void SetSelected(bool isSelected)
		{
			if(this.isSelected != isSelected)
			{
				this.isSelected = isSelected;
				if(isSelected)
				{
					bgImage.color = bgSelectedColor;
				}
				else
				{
					bgImage.color = Color.white;
				}
			}
		}
		
		/// <summary>
		/// A null or empty name is still stored, but the row shows a red '(None)'. Any other name
		/// is shown as is, in black.
		/// </summary>
		void SetLevelSelectSceneName(string levelSelectSceneName)
		{
			this.levelSelectSceneName = levelSelectSceneName;
			if(!StringUtility.NullOrEmpty(levelSelectSceneName))
			{
				levelSceneText.color = Color.black;
				levelSceneText.text = levelSelectSceneName;
			}
			else
			{
				levelSceneText.color = Color.red;
				levelSceneText.text = "(None)";
			}
		}

		/// <summary>
		/// Follows the same rule as the scene name: an empty name shows a red '(None)'.
		/// </summary>
		void SetRoomSequenceFileName(string roomSequenceFileName)
		{
			this.roomSequenceFileName = roomSequenceFileName;
			if(!StringUtility.NullOrEmpty(roomSequenceFileName))
			{
				roomSequenceText.color = Color.black;
				roomSequenceText.text = roomSequenceFileName;
			}
			else
			{
				roomSequenceText.color = Color.red;
				roomSequenceText.text = "(None)";
			}
		}
    }
}
