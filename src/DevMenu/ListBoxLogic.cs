using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DevMenu
{
    /// <summary>
    /// Scrollable list of selectable entries for the dev menu and level designer dialogs. Each
    /// entry is a row built from the entry prefab with one child element per properties object
    /// (icon, text or button), in the order given. Clicking a row selects it, a second click on
    /// the same row within doubleClickTime counts as a double click. Bottom-row buttons, a title
    /// and a quit button complete the box.
    /// </summary>
    public class ListBoxLogic : MonoBehaviour
    {
        /// <summary>
        /// Describes one element of an entry: the prefab it is built from and the values shown on
        /// it.
        /// </summary>
        public abstract class ListEntryProperties
        {
            public abstract Object GetPrefab(ListBoxLogic listBox);

            public abstract void Apply(GameObject element);
        }

        /// <summary>
        /// An icon; a null sprite leaves an empty slot.
        /// </summary>
        public class IconProperties : ListEntryProperties
        {
            public Sprite sprite;

            public IconProperties(Sprite sprite)
            {
                this.sprite = sprite;
            }

            public override Object GetPrefab(ListBoxLogic listBox)
            {
                return listBox.iconElementPrefab;
            }

            public override void Apply(GameObject element)
            {
                Image image = element.GetComponent<Image>();
                image.sprite = sprite;
                image.enabled = sprite != null;
            }
        }

        public class TextProperties : ListEntryProperties
        {
            public string text;
            public Color color = Color.black;

            public TextProperties(string text)
            {
                this.text = text;
            }

            public override Object GetPrefab(ListBoxLogic listBox)
            {
                return listBox.textElementPrefab;
            }

            public override void Apply(GameObject element)
            {
                Text label = element.GetComponent<Text>();
                label.text = text;
                label.color = color;
            }
        }

        /// <summary>
        /// A button inside the row. Its image is the element's first child; a null text leaves
        /// the label empty.
        /// </summary>
        public class ButtonProperties : ListEntryProperties
        {
            public string text;
            public Sprite buttonSprite;
            public UnityAction onClick;

            public ButtonProperties(string text, Sprite buttonSprite, UnityAction onClick)
            {
                this.text = text;
                this.buttonSprite = buttonSprite;
                this.onClick = onClick;
            }

            public override Object GetPrefab(ListBoxLogic listBox)
            {
                return listBox.buttonElementPrefab;
            }

            public override void Apply(GameObject element)
            {
                element.transform.GetChild(0).GetComponent<Image>().sprite = buttonSprite;
                Text label = element.GetComponentInChildren<Text>();
                if (label != null)
                {
                    label.text = text ?? string.Empty;
                }

                Button button = element.GetComponent<Button>();
                button.onClick.RemoveAllListeners();
                if (onClick != null)
                {
                    button.onClick.AddListener(onClick);
                }
            }
        }

        class Entry
        {
            public GameObject gameObject;
            public List<ListEntryProperties> properties;
        }

        public GameObject listboxContentPane;
        public ScrollRect listboxScrollRect;
        public Text titleText;
        public Button quitButton;
        public GameObject bottomRowPane;

        public Object entryPrefab;
        public Object iconElementPrefab;
        public Object textElementPrefab;
        public Object buttonElementPrefab;
        public Object bottomRowButtonPrefab;

        public Color selectedColor = new Color(0.6f, 0.8f, 1.0f);
        public Color unselectedColor = Color.white;
        public float doubleClickTime = 0.3f;

        List<Entry> entries = new List<Entry>();
        int selectedEntryIndex = -1;

        UnityAction<int> onSelectEntry;
        UnityAction<int> onDoubleClickEntry;

        Entry lastClickedEntry;
        float lastClickTime;

        public int NumEntries
        {
            get { return entries.Count; }
        }

        /// <summary>
        /// -1 when nothing is selected. Setting a different index selects that entry and reports
        /// it to the select callback.
        /// </summary>
        public int SelectedEntryIndex
        {
            get { return selectedEntryIndex; }
            set { SelectEntry(value, true); }
        }

        public string TitleText
        {
            get { return titleText.text; }
            set { titleText.text = value; }
        }

        public void Initialize(UnityAction<int> onSelectEntry, UnityAction<int> onDoubleClickEntry = null)
        {
            this.onSelectEntry = onSelectEntry;
            this.onDoubleClickEntry = onDoubleClickEntry;
        }

        public void AddSelectableEntry(params ListEntryProperties[] properties)
        {
            Entry entry = new Entry();
            entry.gameObject = listboxContentPane.AddPrefabAsChild(entryPrefab);
            entry.properties = new List<ListEntryProperties>(properties);

            foreach (ListEntryProperties elementProperties in properties)
            {
                GameObject element = entry.gameObject.AddPrefabAsChild(elementProperties.GetPrefab(this));
                elementProperties.Apply(element);
            }

            Button rowButton = entry.gameObject.GetComponent<Button>();
            if (rowButton != null)
            {
                rowButton.onClick.AddListener(() => OnClickEntry(entry));
            }

            entries.Add(entry);
            SetHighlight(entry, false);
        }

        public ListEntryProperties GetEntryElementProperties(int entryIdx, int elementIdx)
        {
            return entries[entryIdx].properties[elementIdx];
        }

        public GameObject GetEntryGameObject(int idx)
        {
            return entries[idx].gameObject;
        }

        /// <summary>
        /// Replaces one element's properties and shows them on the element at once.
        /// </summary>
        public void SetObjectProperties(int entryIdx, int elementIdx, ListEntryProperties properties)
        {
            Entry entry = entries[entryIdx];
            entry.properties[elementIdx] = properties;
            properties.Apply(entry.gameObject.transform.GetChild(elementIdx).gameObject);
        }

        /// <summary>
        /// The selection stays on the same entry; removing the selected entry leaves nothing
        /// selected. No callback fires.
        /// </summary>
        public void RemoveAt(int idx)
        {
            Destroy(entries[idx].gameObject);
            entries.RemoveAt(idx);

            if (selectedEntryIndex == idx)
            {
                selectedEntryIndex = -1;
            }
            else if (selectedEntryIndex > idx)
            {
                selectedEntryIndex--;
            }
        }

        public void Clear()
        {
            foreach (Entry entry in entries)
            {
                Destroy(entry.gameObject);
            }
            entries.Clear();
            selectedEntryIndex = -1;
            lastClickedEntry = null;
        }

        /// <summary>
        /// Selecting the index already selected does nothing. With notify false the select
        /// callback is not called.
        /// </summary>
        public void SelectEntry(int idx, bool notify)
        {
            if (idx == selectedEntryIndex)
            {
                return;
            }

            if (selectedEntryIndex >= 0 && selectedEntryIndex < entries.Count)
            {
                SetHighlight(entries[selectedEntryIndex], false);
            }
            selectedEntryIndex = idx;
            if (idx >= 0 && idx < entries.Count)
            {
                SetHighlight(entries[idx], true);
            }

            if (notify && onSelectEntry != null)
            {
                onSelectEntry(idx);
            }
        }

        public void AddBottomRowButton(string buttonName, string label, UnityAction onClick)
        {
            GameObject buttonObject = bottomRowPane.AddPrefabAsChild(bottomRowButtonPrefab);
            buttonObject.name = buttonName;
            buttonObject.GetComponentInChildren<Text>().text = label;
            buttonObject.GetComponent<Button>().onClick.AddListener(onClick);
        }

        public void EnableQuitButton(UnityAction onQuit)
        {
            quitButton.gameObject.SetActive(true);
            quitButton.onClick.RemoveAllListeners();
            quitButton.onClick.AddListener(onQuit);
        }

        void OnClickEntry(Entry entry)
        {
            int idx = entries.IndexOf(entry);
            if (idx == -1)
            {
                return;
            }

            float now = Time.realtimeSinceStartup;
            bool doubleClick = entry == lastClickedEntry && now - lastClickTime <= doubleClickTime;
            lastClickedEntry = doubleClick ? null : entry;
            lastClickTime = now;

            SelectEntry(idx, true);
            if (doubleClick && onDoubleClickEntry != null)
            {
                onDoubleClickEntry(idx);
            }
        }

        void SetHighlight(Entry entry, bool selected)
        {
            Image background = entry.gameObject.GetComponent<Image>();
            if (background != null)
            {
                background.color = selected ? selectedColor : unselectedColor;
            }
        }
    }
}
