/*
 * Holds the state of one open level in the designer: its ordered sections with a current index, a
 * dirty flag that raises onDirtyStateChange, the level info that places sections, per-level prefs
 * and an undo queue. Initialize must run first, because creating sections needs the designer's
 * prefab and the section root. Loading reads the file into InitFromString, which builds sections
 * from JSON and asks the level cache for the scene; GetSaveString writes the same three keys back.
 * Section positions come from the level info for as many sections as it describes, and from a
 * fixed spacing for the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Game.Tiles;
using Facebook.MiniJSON;
using App;
using Game;
using LevelDesigner.Undo;

namespace LevelDesigner
{
    public class Document
    {
        public string filePath = null;	/// Nullable -- will be null for new documents that haven't been saved yet.
        public string fileName = null; /// File name's always set for new documents, even if the user has never saved.

        public LevelDesignerRootLogic levelDesigner;
        public GameObject sectionRoot;

        public List<SectionViewLogic> sections = new List<SectionViewLogic>();
        /// <summary>
        /// -1 means no section is current; CurrentSection returns null for any index outside the
        /// list.
        /// </summary>
        public int currentSectionIdx = -1;
        public UnityEngine.Events.UnityAction onDirtyStateChange;
        public UnityEngine.Events.UnityAction onLevelInfoChanged;

        private string levelSceneName;
        public LevelCache.LevelInfo levelInfo;
        private bool dirty;

        public LevelDesigner.Undo.UndoQueue undoQueue;

        public GlobalPerLevelPrefs levelPrefs = new GlobalPerLevelPrefs();

        public Document() { }

        public void Initialize(LevelDesignerRootLogic levelDesigner, GameObject sectionRoot) {
            this.levelDesigner = levelDesigner;
            this.sectionRoot = sectionRoot;
            this.undoQueue = new LevelDesigner.Undo.UndoQueue(this);
        }

        /// <summary>
        /// A null filePath fails File.Exists and logs an error, so unsaved documents return false
        /// here.
        /// </summary>
        public bool LoadFromFile() {
            if (System.IO.File.Exists(filePath)) {
                // Read the json from the file into a string
                StreamReader reader = File.OpenText(filePath);
                string fileContents = reader.ReadToEnd();
                reader.Close();  /// Done with the file.

                return InitFromString(fileContents);
            }
            else {
                Debug.LogError("Couldn't read level file -- file doesn't exist");
            }
            return false;
        }

        /// <summary>
        /// Returns false and logs when the text is not a JSON object. Sections are appended to the
        /// existing list rather than replacing it.
        /// </summary>
        public bool InitFromString(string fileContents) {
            Dictionary<string, object> dict = Json.Deserialize(fileContents) as Dictionary<string, object>;
            if (dict != null) {
                object oSections;
                if (dict.TryGetValue("sections", out oSections)) {
                    foreach (object oSection in oSections as List<object>) {
                        SectionViewLogic section = CreateNewSection();
                        section.DeserializeFromJSONDict(oSection as Dictionary<string, object>);
                        // Each loaded section starts with its layers hidden.
                        section.HideLayers();
                    }
                }
                // With no sections in the file, currentSectionIdx keeps its previous value.
                if (sections.Count > 0) {
                    currentSectionIdx = 0;
                }

                object filepath;
                // The scene load completes through a callback, so Dirty is cleared again there
                // after OnLevelLoaded. A missing or null scene name skips the load.
                if (dict.TryGetValue("levelSceneName", out filepath) && filepath != null) {
                    levelDesigner.levelCache.LoadLevelScene(filepath as string, delegate (LevelCache.LevelInfo levelInfo) {
                        levelDesigner.OnLevelLoaded(levelInfo);
                        Dirty = false;
                    });
                }

                object oLevelPrefs;
                // The prefs keep their current values when the key is absent.
                if (dict.TryGetValue("levelPrefs", out oLevelPrefs)) {
                    levelPrefs = SerializablePrefs.FromDict<GlobalPerLevelPrefs>(oLevelPrefs as Dictionary<string, object>);
                }

                Dirty = false;
                return true;
            }
            else {
                Debug.LogError("Level file was empty, or had incorrect syntax.");
            }
            return false;
        }

        public string GetSaveString() {
            // Create a json heirarchy of data objects
            Dictionary<string, object> dict = new Dictionary<string, object>();
            // A document with no level info saves a null scene name, which InitFromString skips on
            // load.
            dict.Add("levelSceneName", levelSceneName);
            List<Dictionary<string, object>> sectionDicts = new List<Dictionary<string, object>>();
            foreach (SectionViewLogic section in sections) {
                sectionDicts.Add(section.SerializeToJSONDict());
            }
            dict.Add("sections", sectionDicts);
            dict.Add("levelPrefs", levelPrefs.ConvertToDict());


            // Stringify the json heirarchy, which turns the json objects into a big string.
            return Json.Serialize(dict);
        }

        public SectionViewLogic CurrentSection {
            get {
                if (currentSectionIdx >= 0 && currentSectionIdx < sections.Count) {
                    return sections[currentSectionIdx];
                }
                return null;
            }
        }

        /// <summary>
        /// Assigning the same value never fires onDirtyStateChange, and no change fires it while no
        /// handler is set.
        /// </summary>
        public bool Dirty {
            get {
                return dirty;
            }
            set {
                if (dirty != value && onDirtyStateChange != null) {	/// fire OnDirtyStateChange event if dirty state has changed
                    dirty = value;
                    onDirtyStateChange();
                }
                else {
                    dirty = value;
                }
            }
        }

        #region Section Management

        /// <summary>
        /// Without a section root this returns null and leaves Dirty and sections untouched;
        /// otherwise the document is marked dirty before the section is added. An idx of -1
        /// appends.
        /// </summary>
        public SectionViewLogic CreateSection(int idx = -1) {
            if (sectionRoot != null) {
                Dirty = true;
                GameObject sectionView;
                sectionView = sectionRoot.AddPrefabAsChild(levelDesigner.sectionViewPrefab);
                SectionViewLogic section = sectionView.GetComponent<SectionViewLogic>();
                section.Initialize(this);
                if (idx == -1) {
                    sections.Add(section);
                }
                else {
                    sections.Insert(idx, section);
                }
                // Only the new section is positioned when appending; inserting at an index shifts
                // later sections, so every section is placed again.
                if (idx == -1) {
                    // Passing -1 lets the helper resolve it to the last index.
                    AutoSetSingleSectionTransform(idx);
                }
                else {
                    UpdateSectionTransforms();
                }
                return section;
            }
            else {
                return null;
            }
        }

        public SectionViewLogic CreateNewSection(int idx = -1) {
            // CreateSection returns null when there is no section root, so this and
            // CreateSectionFromBuffer rely on sectionRoot being set.
            SectionViewLogic section = CreateSection(idx);
            section.CreateGrids();
            return section;
        }

        public SectionViewLogic CreateSectionFromBuffer(int idx, SelectionBuffer selectionBuffer) {
            SectionViewLogic section = CreateSection(idx);
            section.CreateGrids();
            section.RestoreSelectionBuffer(selectionBuffer);
            return section;
        }

        // If this section is a directly created level section, automatically position it using the level data
        private void AutoSetSingleSectionTransform(int idx) {
            // With three level sections, appending a fourth gives idx 3, which is not below 3, so
            // it is spaced from the grid origin instead.
            if (idx == -1) {
                idx = sections.Count - 1; // if there is no given index, assume the section was simply added to the end and figure that index out.
            }

            int numLevelSections = levelInfo != null ? levelInfo.sections.Count : 0;
            if (idx >= 0 && idx < numLevelSections) {
                AutoSetSectionTransformsFromLevelInfo(idx);
            }
            else {
                AutoSetSectionTransforms(idx);
            }
        }

        /// <summary>
        /// currentSectionIdx is not adjusted, so after removal it may point at a different section
        /// or past the end, where CurrentSection returns null.
        /// </summary>
        public void RemoveSection(int idx) {
            Dirty = true;
            SectionViewLogic section = sections[idx];
            UnityEngine.Object.Destroy(section.gameObject);
            sections.RemoveAt(idx);
            UpdateSectionTransforms();
        }
        #endregion

        #region Level管理

        public void SetLevelInfo(LevelCache.LevelInfo levelInfo) {
            // Only a different reference triggers repositioning and onLevelInfoChanged; null
            // clears the scene name that is saved.
            if (this.levelInfo != levelInfo) {
                this.levelInfo = levelInfo;
                levelSceneName = levelInfo != null ? levelInfo.levelSceneName : null;
                UpdateSectionTransforms();
                if (onLevelInfoChanged != null) {
                    onLevelInfoChanged();
                }
            }
        }

        /// <summary>
        /// Reads the name from levelInfo, not from the levelSceneName field written on save.
        /// </summary>
        public string GetLevelSceneName() {
            if (levelInfo == null) {
                return null;
            }
            else {
                return levelInfo.levelSceneName;
            }
        }

        /// <summary>
        /// Uses the portrait camera values. The base grid position is read from localPosition after
        /// the world position is set, so it is relative to the section's parent.
        /// </summary>
        private void AutoSetSectionTransformsFromLevelInfo(int i) {
            sections[i].transform.position = levelInfo.sections[i].transform.position;
            sections[i].transform.rotation = levelInfo.sections[i].transform.rotation;
            sections[i].cameraPosition = levelInfo.sections[i].camPositionPortrait;
            sections[i].cameraRotation = levelInfo.sections[i].camRotationPortrait;
            sections[i].SetBaseGridPosition(sections[i].transform.localPosition);
            sections[i].cameraFOV = levelInfo.sections[i].camFovPortrait;
        }

        private void AutoSetSectionTransforms(int i) {
            // Sections sit along the spacing vector turned by the root rotation: index 2 is at the
            // origin plus twice that vector, with the camera at the default offset from it.
            sections[i].transform.position = LevelCache.LevelInfo.nonLevelGridOrigin + sectionRoot.transform.rotation * (LevelCache.LevelInfo.nonLevelGridSpacing * (float)i);
            sections[i].transform.rotation = sectionRoot.transform.rotation;
            sections[i].cameraPosition = sections[i].transform.position + sectionRoot.transform.rotation * LevelCache.LevelInfo.defaultCameraOffset;
            sections[i].cameraRotation = sectionRoot.transform.rotation;
            sections[i].SetBaseGridPosition(sections[i].transform.localPosition);
        }

        /// <summary>
        /// With 5 sections against level info that has 3, indexes 0 to 2 copy the level transforms,
        /// and 3 and 4 take spacing slots 3 and 4, since spacing counts from the list index.
        /// </summary>
        private void UpdateSectionTransforms() {
            int numSections = sections.Count;
            int numLvlSections = levelInfo != null ? levelInfo.sections.Count : 0;

            // We can fully autoposition sections on a level with level data.
            int n = Mathf.Min(numSections, numLvlSections);
            for (int i = 0; i < n; i++) {
                AutoSetSectionTransformsFromLevelInfo(i);
            }

            // If there are sections that are not a part of the level data, we want to auto position them without a xform list 
            if (numSections > n) {
                for (int i = n; i < numSections; i++) {
                    AutoSetSectionTransforms(i);
                }
            }
        }

        #endregion
    }
}
