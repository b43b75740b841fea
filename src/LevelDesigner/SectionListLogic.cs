/*
 * Drives the level designer's section list panel. Initialize wires the list box, the browse
 * button, two point-five toggles and two sliders to callbacks supplied by the owner. After that
 * the panel mirrors a Document on request. OnDocumentSwitch updates the level name label and the
 * browse button, then rebuilds one numbered entry per section and reselects the document's current
 * section. Toggles and sliders report an axis index, 0 for X and 1 for Y, and
 * UpdatePointFiveToggles pushes the current section's offset state back into those controls.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LevelDesigner
{
    public class SectionListLogic : MonoBehaviour
    {
        public DevMenu.ListBoxLogic listBoxLogic;
        public string sectionEntryPrefix = "Section ";
        public Text levelFileNameText;
        public Button browseLevelButton;
        public Toggle[] pointFiveOffsetToggles;
        public Slider pointFiveOffsetXSlider;
        public Slider pointFiveOffsetYSlider;

        /// <summary>
        /// Kept for the slider handlers, which forward changes through it; only Initialize sets it.
        /// </summary>
        private UnityAction<int, int> onPointFiveAmountChange;

        /// <summary>
        /// Must run before the other methods. The toggle loop expects pointFiveOffsetToggles to
        /// hold at least two entries, index 0 for X and 1 for Y. The three bottom-row buttons are
        /// added in the order New, Delete, Properties.
        /// </summary>
        public void Initialize(UnityAction<int> onSelectSection,
            UnityAction<int, bool> onPointFiveToggleChange,
            UnityAction<int, int> onPointFiveAmountChange,
            UnityAction onClickNewSection, 
            UnityAction onClickDeleteSection,
            UnityAction onClickBrowseLevelButtonCallback,
            UnityAction onClickSectionProperties)
        {
            listBoxLogic.Initialize(onSelectSection);
            browseLevelButton.onClick.AddListener(onClickBrowseLevelButtonCallback);
            for (int i = 0; i < 2; i++)
            {
                // The index goes through a helper so each delegate captures its own copy of it. A
                // lambda written here would capture the shared loop variable i, and both toggles
                // would report 2.
                pointFiveOffsetToggles[i].onValueChanged.AddListener(GetPointFiveToggleCallback(onPointFiveToggleChange, i));
            }

            pointFiveOffsetXSlider.onValueChanged.AddListener(OnPointFiveOffsetXSliderChange);
            pointFiveOffsetYSlider.onValueChanged.AddListener(OnPointFiveOffsetYSliderChange);
            
            listBoxLogic.AddBottomRowButton("NewSectionButton", "New", onClickNewSection);

            listBoxLogic.AddBottomRowButton("DeleteSectionButton", "Delete", onClickDeleteSection);

            listBoxLogic.AddBottomRowButton("PropertiesButton", "Properties", onClickSectionProperties);

            this.onPointFiveAmountChange = onPointFiveAmountChange;
        }

        public void OnDocumentSwitch(Document doc)
        {
            // With no document the label reads None and browsing is disabled. A document without
            // levelInfo also shows None but keeps browsing enabled.
            if (doc != null)
            {
                if (doc.levelInfo != null)
                {
                    levelFileNameText.text = doc.levelInfo.levelSceneName;
                }
                else
                {
                    levelFileNameText.text = "None";
                }

                browseLevelButton.interactable = true;
            }
            else
            {
                levelFileNameText.text = "None";
                browseLevelButton.interactable = false;
            }

            // Also runs for a null document, which just clears the list.
            RebuildEntriesForDocument(doc);
        }

        public void AddSection(string name)
        {
            listBoxLogic.AddSelectableEntry(
                    new DevMenu.ListBoxLogic.IconProperties(ResourcesUtility.Load<Sprite>("Textures/gear_small")),
                    new DevMenu.ListBoxLogic.TextProperties(name)
                );
        }
        
        public void SelectSection(int idx, bool force)
        {
            if (force)
            {
                // Resetting to -1 first means the next assignment always comes from a different
                // value, even when idx is already the selected entry, for example when reselecting
                // 0 after a rebuild.
                listBoxLogic.SelectedEntryIndex = -1;
            }
            
            listBoxLogic.SelectedEntryIndex = idx;
        }

        public void RebuildEntriesForDocument(Document doc)
        {
            listBoxLogic.Clear();

            // No document, or a document with no sections, leaves the list box cleared with
            // nothing selected.
            if (doc != null && doc.sections.Count > 0)
            {
                int numberInList = 1;
                foreach (SectionViewLogic section in doc.sections)
                {
                    // Entries are named by position, not by anything in the section: three
                    // sections give Section 1, Section 2 and Section 3.
                    listBoxLogic.AddSelectableEntry(
                        new DevMenu.ListBoxLogic.IconProperties(ResourcesUtility.Load<Sprite>("Textures/gear_small")),
                        new DevMenu.ListBoxLogic.TextProperties(sectionEntryPrefix + numberInList++)
                    );
                }

                // Forced, so the current section is selected again after the entries are rebuilt
                // even if its index is unchanged.
                SelectSection(doc.currentSectionIdx, true);
            }
        }

        /// <summary>
        /// Renumbers entries from startidx to the end so labels stay contiguous. Object 1 of each
        /// entry is its text, added after the icon at 0. With 4 entries and startidx 1, entries 1
        /// to 3 become Section 2 to Section 4.
        /// </summary>
        public void UpdateSectionNames(int startidx)
        {
            for (int i = startidx; i < listBoxLogic.NumEntries; i++)
            {
                listBoxLogic.SetObjectProperties(i, 1, new DevMenu.ListBoxLogic.TextProperties(sectionEntryPrefix + (i + 1)));
            }
        }

        private UnityAction<bool> GetPointFiveToggleCallback(UnityAction<int, bool> callback, int i)
        {
            return delegate(bool value) { callback(i, value); };
        }

        public void OnPointFiveOffsetXSliderChange(float value)
        {
            // The cast truncates toward zero, so 2.7 becomes 2; whole-number slider values pass
            // through exactly.
            onPointFiveAmountChange(0, (int) value);
        }
        
        public void OnPointFiveOffsetYSliderChange(float value)
        {
            onPointFiveAmountChange(1, (int) value);
        }

        public void UpdatePointFiveToggles(Document document)
        {
            // The document must be non-null and have a current section. Setting isOn and value
            // through these Unity UI properties fires the onValueChanged listeners added in
            // Initialize, so the owner's callbacks receive the loaded values.
            for (int i = 0; i < 2; i++)
            {
                pointFiveOffsetToggles[i].isOn = document.CurrentSection.pointFiveOffset[i];
            }

            pointFiveOffsetXSlider.value = (float)document.CurrentSection.pointFiveOffsetXAmount;
            pointFiveOffsetYSlider.value = (float)document.CurrentSection.pointFiveOffsetYAmount;
        }
    }
}
