/*
 * Shows one slot in a level sequence list, with its position, scene name, a select button and a
 * delete button. Both buttons report the slot's current list index to the callbacks given to
 * Initialize, and SetListIndex keeps that index and the number label in step when the list
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace DevMenu
{
	public class LevelSequenceEntryPanelLogic : MonoBehaviour
	{

		public Text sequenceNumberText;
		public Text levelNameText;
		public Button button;
		public Image backgroundImage;
		public Button deleteButton;

		bool selected;

		UnityAction<int> onDelete;
		UnityAction<int> onSelect;

		int listIndex = -1;

		void Start()
		{
		}

		void Update()
		{
		}

		/// <summary>
		/// Each call adds another listener to both buttons, so calling it twice on one panel fires
		/// each callback twice.
		/// </summary>
		public void Initialize( int index,
								string sceneName,
								UnityAction<int> onDeleteCallback,
								UnityAction<int> onSelectCallback )
		{
			this.SetListIndex( index );
			this.levelNameText.text = sceneName;

			onDelete = onDeleteCallback;
			onSelect = onSelectCallback;

			deleteButton.onClick.AddListener( OnClickDelete );
			button.onClick.AddListener( OnSelect );
		}

		public void SetListIndex(int index)
		{
			listIndex = index;
			this.sequenceNumberText.text = index.ToString();
		}

		void OnClickDelete()
		{
			onDelete( listIndex );
		}

		void OnSelect()
		{
			onSelect( listIndex );
		}

		public void SetSelected(bool value)
		{
			if (value)
			{
				// Selected entries get a light blue background; unselected entries get white.
				this.backgroundImage.color = new Color(0.7411765f, 0.8666667f, 1f);
			}
			else
			{
				this.backgroundImage.color = Color.white;
			}
		}
	}
}
