/*
 * A list picker. Initialize fills a ListBoxLogic with one gear-icon entry per name, preselects
 * one, and keeps the names so the chosen index can be mapped back to a string. OK or a
 * double-click passes the selected name to the confirm callback; Cancel runs the cancel callback.
 * Start adds the OK and Cancel buttons.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DevMenu
{
	public class SelectListboxCanvasLogic : MonoBehaviour
	{
		public ListBoxLogic listBoxLogic;
		private UnityEngine.Events.UnityAction<string> onConfirmSelectionCallback;
		private UnityEngine.Events.UnityAction onCancelCallback;
		private List<string> listNames = new List<string>();
		
		private void Awake()
		{

		}

		private void Start()
		{
			listBoxLogic.AddBottomRowButton("OKButton", "OK", OnClickOK);
			listBoxLogic.AddBottomRowButton("CancelButton", "Cancel", OnClickCancel);
		}

		public void Initialize(string windowTitle, List<string> listNames, UnityEngine.Events.UnityAction<string> onConfirmSelectionCallback, UnityEngine.Events.UnityAction onCancelCallback, string selectedElementName = null)
		{        
			this.listNames = listNames;
			this.onConfirmSelectionCallback = onConfirmSelectionCallback;
			this.onCancelCallback = onCancelCallback;
			
			listBoxLogic.Initialize(OnSelectLevel, OnDoubleClickEntry);
			listBoxLogic.TitleText = windowTitle;
			
            // If selectedElementName is null or not in the list, index 0 is selected. With
            // duplicate names the last match wins: ["a","b","a"] with "a" selects 2.
            int selectedIndex = 0;
            int curIndex = 0;
			foreach (string levelName in listNames)
			{
				listBoxLogic.AddSelectableEntry(
					new ListBoxLogic.ListEntryProperties[]
                    {
						new ListBoxLogic.IconProperties(ResourcesUtility.Load<Sprite>("Textures/gear_small")),
						new ListBoxLogic.TextProperties(levelName),
					}
				);
                if (levelName == selectedElementName)
                {
                    selectedIndex = curIndex;
                }
                curIndex++;
			}

			listBoxLogic.SelectedEntryIndex = selectedIndex;
		}
		
		private void OnSelectLevel(int idx)
		{
		}

		private void OnDoubleClickEntry(int idx)
		{
			OnClickOK();
		}

		private void OnClickOK()
		{
			if (onConfirmSelectionCallback != null && listBoxLogic.SelectedEntryIndex != -1)
			{
				// Listbox indices line up with listNames because entries were added in list order.
				onConfirmSelectionCallback(listNames[listBoxLogic.SelectedEntryIndex]);
			}
		}

		private void OnClickCancel()
		{
			if (onCancelCallback != null)
			{
				onCancelCallback();
			}
		}
	}
}
