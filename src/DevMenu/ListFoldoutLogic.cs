/*
 * Edits a list of int or float values through a foldout of input rows. SetList checks the element
 * type, copies the values into numberList and builds one row per element under the "Container"
 * child, which Awake must already have found. Editing a row reports its index and text back here,
 * where the text is parsed and written both to the copy and, by reflection, to the source list.
 * The expand button shows or hides the container and swaps its arrow glyph.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace DevMenu
{
	public class ListFoldoutLogic : MonoBehaviour
	{
		public Button expandButton;
		public Text listLabel;

		public GameObject elementEditFieldPrefab;

		/// <summary>
		/// Parent of every element row; this is what expanding and collapsing switches on and off.
		/// </summary>
		Transform elementContainer;

		bool expanded = false;

		/// <summary>
		/// Boxed copy of the values, kept in the same index order as elementInputFields.
		/// </summary>
		List<object> numberList;
		object listContainerObject;
		object listObject;
		List<ListFoldoutInputField> elementInputFields;

		// Use this for initialization
		void Awake ()
		{

			expandButton.onClick.AddListener(OnToggleExpand);
			elementContainer = transform.Find("Container");

			// Applies the starting collapsed state, so the rows are hidden and the arrow points
			// down.
			OnExpandChange();
		}

		// Use this for initialization
		void Start ()
		{
		}

		public void SetList(string listLabel, object listContainerObject, object listObject)
		{
			if (listObject == null)
			{
				Debug.Log("List object is null!");
				return;
			}

			// Takes the first generic argument of the list's type, so a List<float> yields float.
			Type t = listObject.GetType().GetGenericArguments()[0];
			if (t != typeof(int) && t != typeof(float))
			{
				Debug.LogError("Number ListFoldout only supports these types: int, float");
				return;
			}

			this.listContainerObject = listContainerObject;
			this.listObject = listObject;

			// Going through IList lets the values be read without knowing the element type.
			IList numberList = listObject as IList;

			this.listLabel.text = listLabel;
			this.numberList = new List<object>();

			foreach (object n in numberList)
			{
				this.numberList.Add(n);
			}

			ShowListElementFields();
		}

		/// <summary>
		/// Row ids are positions in numberList, so the id a row reports back indexes both lists
		/// directly.
		/// </summary>
		void ShowListElementFields()
		{
			elementInputFields = new List<ListFoldoutInputField>();

			int i = 0;
			foreach (object n in numberList)
			{
				ListFoldoutInputField infld = new ListFoldoutInputField();
				infld.Create(i, elementContainer.gameObject, elementEditFieldPrefab, n.ToString());
				infld.onValueChanged = new UnityAction<int, string>(OnListElementValueChange);
				elementInputFields.Add(infld);
				i++;
			}
		}

		public void SetTitleForElement(int id, string title)
		{
			// Ids at or past the element count are ignored; with three elements, id 3 does
			// nothing.
			if (elementInputFields != null && elementInputFields.Count > id)
			{
				elementInputFields[id].SetTitle(title);
			}
		}

		public int GetElementCount()
		{
			if (numberList != null)
			{
				return numberList.Count;
			}
			return 0;
		}

		// Update is called once per frame
		void Update ()
		{
		}

		public void OnToggleExpand()
		{
			expanded = !expanded;
			OnExpandChange();
		}

		void OnExpandChange()
		{
			elementContainer.gameObject.SetActive(expanded);
			if (expanded)
			{
				expandButton.GetComponentInChildren<Text>().text = "▲";
			}
			else
			{
				expandButton.GetComponentInChildren<Text>().text = "▼";
			}
		}

		void OnListElementValueChange(int elementId, string value)
		{
			Type t = listObject.GetType().GetGenericArguments()[0];
			// Text that does not parse as the element type, such as "1.5" for an int list or an
			// empty field, makes Parse throw before anything is stored.
			object numberValue = (t == typeof(int)) ? int.Parse(value) : float.Parse(value);

			numberList[elementId] = numberValue;
			elementInputFields[elementId].SetValue(value);

			if (t == typeof(int))
			{
				// Now pass this value upstream to the model. We use reflection to call set_Item on our generic list.
				listObject.GetType().GetMethod("set_Item").Invoke(listObject, new object[]{elementId, int.Parse(value)});
			}
			else
			{
				listObject.GetType().GetMethod("set_Item").Invoke(listObject, new object[]{elementId, float.Parse(value)});
			}
			
		}

		/// <summary>
		/// Wraps one instantiated row prefab, remembering its index so that edits can be reported
		/// with it.
		/// </summary>
		public class ListFoldoutInputField
		{
			InputField inputField;
			int id;

			public UnityAction<int, string> onValueChanged;

			public void Create(int id, GameObject parent, GameObject inputFieldPrefab, string initialValue)
			{
				this.id = id;
				GameObject go = parent.AddPrefabAsChild(inputFieldPrefab);
				// The prefab must have a child named "InputField" that carries an InputField
				// component.
				inputField = go.transform.Find("InputField").GetComponent<InputField>();
				inputField.onValueChanged.AddListener(OnValueChanged);
				// Setting the text here fires the listener before onValueChanged has been
				// assigned, so the null check in OnValueChanged keeps the initial value from being
				// written back.
				inputField.text = initialValue;
				inputField.textComponent.alignment = TextAnchor.MiddleRight;

				inputField.GetComponent<LayoutElement>().preferredWidth = 75;
			}

			public void SetTitle(string title)
			{
				// The title is taken from a "FieldName" sibling of the input field under the row
				// root.
				Text text = inputField.transform.parent.Find("FieldName").GetComponent<Text>();
				text.text = title;
			}

			public void SetValue(string value)
			{
				inputField.text = value;
			}

			void OnValueChanged(string value)
			{
				if (onValueChanged != null)
				{
					onValueChanged.Invoke(id, value);
				}
			}
		}
	}
}
