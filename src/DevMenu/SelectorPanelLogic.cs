/*
 * A left/right cycling selector. It holds a map from index to display string, shows the selected
 * string on its label, and steps through the items with the plus and minus buttons or a horizontal
 * drag. Items come from an enum's values, a list or a ready dictionary. UpdateSelectedIndex
 * refreshes the label and reports the index to the optional callback. The Set methods change the
 * index without calling the callback, and SetItemsFromEnumField also leaves the label alone until
 * UpdateSelectedIndex runs, as Start does.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using App;

namespace DevMenu
{
	public class SelectorPanelLogic : MonoBehaviour
	{
		public GameObject minusButton;
		public GameObject plusButton;
		public GameObject textLabel;

		private UnityEngine.Events.UnityAction<int> onValueChangeCallback;
		private Text textLabelComponent;
		/// <summary>
		/// Keys are expected to run from 0 to Count-1, since wrapping and bounds checks compare
		/// indices against items.Count.
		/// </summary>
		private Dictionary<int, string> items;
		private int selectedIndex;

		Vector2 dragStart = new Vector2(0.0f, 0.0f);
		/// <summary>
		/// Starts true, so a drag with no recorded pointer-down does nothing; each press allows at
		/// most one step.
		/// </summary>
		bool dragEventFired = true;

		private void Awake()
		{
			textLabelComponent = textLabel.GetComponent<Text>();
		}

		private void Start()
		{
			UpdateSelectedIndex();
		}

		private void Update()
		{

		}
		
		
		// ---------------------------------- Public Methods ----------------------------------------

		public int SelectedIndex
		{
			get
			{
				return this.selectedIndex;
			}
			set
			{
				// Assigning the current index does nothing, so the callback fires only on a
				// change.
				if (this.selectedIndex != value)
				{
					this.selectedIndex = value;
					UpdateSelectedIndex();
				}
			}
		}

		public void SetItemsFromEnumField<T>(T enumValue)
		{
			this.items = new Dictionary<int, string>();
			int selectedIndex = 0;
			int curIndex = 0;
			// Indices follow the order Enum.GetValues returns, and the position of the value
			// matching enumValue becomes selected. That is the position, not the enum's numeric
			// value.
			foreach (T type in Enum.GetValues(enumValue.GetType()))
			{
				if (type.Equals(enumValue))
				{
					selectedIndex = curIndex;
				}
				this.items[curIndex++] = type.ToString().SpaceOutCamelCase();
			}
			this.selectedIndex = selectedIndex;
		}

		public void SetItems(Dictionary<int, string> items, int selectedIndex = 0)
		{
			this.items = items;
			this.selectedIndex = selectedIndex;
			// An index at or past the count leaves the label unchanged.
			if (selectedIndex < items.Count)
			{
				this.textLabelComponent.text = this.items[selectedIndex];
			}
		}

		public void SetItemsFromList(List<string> list, int selectedIndex = 0)
		{
			items = new Dictionary<int, string>(list.Count);
			this.selectedIndex = selectedIndex;
			for (int i = 0; i < list.Count; i++)
			{
				items[i] = list[i];
			}
			if (selectedIndex < items.Count)
			{
				this.textLabelComponent.text = items[selectedIndex];
			}
		}

		public void OnInitializePotentialDragEvent(BaseEventData eventData)
		{
			PointerEventData pEventData = eventData as PointerEventData;
			if(pEventData != null)
			{
				dragStart = pEventData.position;
				dragEventFired = false;
			}
		}

		public void OnDragPanel(BaseEventData eventData)
		{
			PointerEventData pEventData = eventData as PointerEventData;

			if (pEventData != null)
			{
				Vector2 dragDelta = pEventData.position - dragStart;

				// If drag is more left|right than up|down
				if (!dragEventFired && Mathf.Abs(dragDelta.x) > Mathf.Abs(dragDelta.y))
				{
					// Fire the event handler and refresh for the next cycle
					if(dragDelta.x > 0.0f)
					{
						OnClickPlus();
					}
					else
					{
						OnClickMinus();
					}
					dragEventFired = true;
				}
			}
		}

		public void OnClickPlus()
		{
			if (items != null && items.Count > 0)
			{
				// Wraps around: with 3 items, index 2 goes to 0.
				this.selectedIndex = (this.selectedIndex + 1) % items.Count;
				UpdateSelectedIndex();
			}
		}

		public void OnClickMinus()
		{
			if (items != null && items.Count > 0)
			{
				this.selectedIndex--;
				// Brings a negative index back into range: with 3 items, 0 becomes -1, then 2.
				while (this.selectedIndex < 0)
				{
					this.selectedIndex += items.Count;
				}
				UpdateSelectedIndex();
			}
		}

		public void SetOnValueChangeCallback(UnityEngine.Events.UnityAction<int> onValueChangeCallback)
		{
			this.onValueChangeCallback = onValueChangeCallback;
		}

		public void UpdateSelectedIndex()
		{
			// An index at or past the count leaves both the label and the callback untouched.
			if (items != null && selectedIndex < items.Count)
			{
				this.textLabelComponent.text = items[selectedIndex];
				if (onValueChangeCallback != null)
				{
					onValueChangeCallback(selectedIndex);
				}
			}
		}

		public string GetItem(int idx = -1)
		{
			// -1 means the current selection; a key not in the map returns null.
			if(idx == -1)
			{
				idx = this.selectedIndex;
			}

			string result = null;
			if(items.TryGetValue(idx, out result))
			{
				return result;
			}

			return null;
		}
	}
}
