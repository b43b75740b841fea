/*
 * Keeps one tab button per open document, labelled with the file name plus a trailing asterisk
 * while the document is dirty. selectedTab stores the sibling index of the highlighted tab, or -1
 * for none. Tabs are recoloured when the selection moves, and the index shifts when an earlier tab
 * closes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace LevelDesigner
{
public class FileTabsLogic : MonoBehaviour
{
	public ScrollRect tabsScrollRect;
	public GameObject tabsContentPane;
	public UnityEngine.Object fileTabButtonPrefab;
	
	public Color tabColor = Color.white;
	public Color selectedTabColor = Color.black;
	public Color tabTextColor = Color.black;
	public Color selectedTabTextColor = Color.white;
	
	public Dictionary<LevelDesigner.Document, GameObject> documentTabs = new Dictionary<LevelDesigner.Document, GameObject>();
	
	int selectedTab = -1;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	/// <summary>
	/// The prefab must hold the label Text as child 0 and the close Button as child 1.
	/// Dictionary.Add throws if the document already has a tab.
	/// </summary>
	public void AddTab(LevelDesigner.Document doc, UnityEngine.Events.UnityAction onClickCallback, UnityEngine.Events.UnityAction onClickCloseCallback, int atIndex=-1)
	{
		GameObject newTab = tabsContentPane.AddPrefabAsChild(fileTabButtonPrefab, false);
		var btn = newTab.GetComponent<Button>();
		var textField = newTab.transform.GetChild(0).GetComponent<Text>();
		var closeButton = newTab.transform.GetChild(1).GetComponent<Button>();
		
		btn.onClick.AddListener(onClickCallback);
		closeButton.onClick.AddListener(onClickCloseCallback);
		
		textField.text = doc.fileName + (doc.Dirty?"*":string.Empty);
		if (atIndex != -1)
			newTab.transform.SetSiblingIndex(atIndex);
		
		documentTabs.Add(doc, newTab);
	}

	public void UpdateTabText(LevelDesigner.Document doc)
	{
		GameObject tab;
		if (documentTabs.TryGetValue(doc, out tab))
		{
			var textField = tab.transform.GetChild(0).GetComponent<Text>();
			textField.text = doc.fileName;
			if (doc.Dirty)
				textField.text += "*";
		}
	}
	
	public void CloseTab(LevelDesigner.Document doc)
	{
		GameObject tab;
		if (documentTabs.TryGetValue(doc, out tab))
		{
			// Closing a tab before the selected one shifts the index down: with tabs 0 to 3 and
			// tab 2 selected, closing tab 0 keeps the same tab selected, now at index 1.
			var tabIdx = tab.transform.GetSiblingIndex();
			if (selectedTab == tabIdx)
			{
				selectedTab = -1;
			}
			else if (tabIdx < selectedTab)
			{
				selectedTab--;
			}
			documentTabs.Remove(doc);
			// Destroy takes effect later in the frame, so unparenting first makes sibling indices
			// and childCount reflect the removal at once.
			tab.transform.SetParent(null);
			Destroy(tab);
		}
		else
		{
			Debug.LogError("CloseTab - Could not find the tab for that document.");
		}
	}
	
	public void SetSelectedTab(LevelDesigner.Document doc)
	{
		GameObject tab;
		if (documentTabs.TryGetValue(doc, out tab))
		{
			var tabIdx = tab.transform.GetSiblingIndex();
			if (tabIdx != selectedTab)
			{
				if (selectedTab != -1)
				{
					var childCount = tabsContentPane.transform.childCount;
					if (selectedTab >= childCount)
						Debug.LogError("Invalid selected tab");
					
					// The previous tab is found by its stored index, so that index must still
					// match its sibling position.
					SetTabColor(tabsContentPane.transform.GetChild(selectedTab).gameObject, tabColor, tabTextColor);
				}
				
				SetTabColor(tab, selectedTabColor, selectedTabTextColor);
				
				selectedTab = tabIdx;
			}
		}
		else
		{
			Debug.LogError("SetSelectedTab - Could not find the tab for that document.");
		}
	}
	
	void SetTabColor(GameObject tabObject, Color bgColor, Color textColor)
	{
		tabObject.GetComponent<Image>().color = bgColor;
		tabObject.transform.GetChild(0).GetComponent<Text>().color = textColor;
	}
	
	public void OnUpdateDirtyFlag(LevelDesigner.Document doc, bool flag)
	{
		GameObject tabObject;
		if (documentTabs.TryGetValue(doc, out tabObject))
		{
			// The label is found by the child name TabText here. The asterisk is added or removed
			// only once, so repeating a call with the same flag changes nothing.
			var tabText = tabObject.transform.Find("TabText").GetComponent<Text>();
			if (flag)
			{
				if (!tabText.text.EndsWith("*"))
				{
					tabText.text += "*";
				}
			}
			else
			{
				if (tabText.text.EndsWith("*"))
				{
					tabText.text = tabText.text.Substring(0, tabText.text.Length - 1);
				}
			}
		}
	}
}
}
