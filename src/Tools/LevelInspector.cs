/*
 * Scans the level files listed in the first four rooms and reports, for each block kind, which
 * level has the most and the fewest of it. OnGUI offers one button to load room metadata and one
 * to scan. A scan loads each level from Resources and parses its JSON through InitFromString and
 * ReadLevelData into per-section grid layers. GatherBlockInfo then counts blocker, cover, hider
 * and barrier cells. Results build up in two dictionaries that persist across scans and are drawn
 * as labels on every GUI pass.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;
using LevelDesigner;
using Game.Tiles;

namespace Tools
{
    public class LevelInspector : MonoBehaviour
    {
        /// <summary>
        /// Keyed by block kind name. Each pair holds the level file name and the count of the level
        /// with the lowest count among levels that contain that kind at all.
        /// </summary>
        private Dictionary<string, LevelAmountPair> minBlockAmounts;
        /// <summary>
        /// Same keys, holding the level with the highest count.
        /// </summary>
        private Dictionary<string, LevelAmountPair> maxBlockAmounts;

        private void Start()
        {
            minBlockAmounts = new Dictionary<string, LevelAmountPair>();
            maxBlockAmounts = new Dictionary<string, LevelAmountPair>();
        }

        private void Update() {}

        private void OnGUI()
        {
            // GUILayout.Button returns true only on the GUI pass in which it is clicked, so each
            // load or scan runs once per click.
            if (GUILayout.Button("Load room data")) App.StaticGameData.LoadRoomsFromUniverse();
            if (GUILayout.Button("Scan rooms")) {
                // Only rooms 0 to 3 are scanned, so roomMetadata.rooms must hold at least four
                // entries.
                for (int roomNum = 0; roomNum < 4; roomNum++)
                {
                    var roomSeq = App.StaticGameData.roomMetadata.rooms[roomNum];

                    for (int index = 0; index < roomSeq.levels.Count; index++)
                    {
                        var fileName = System.IO.Path.GetFileNameWithoutExtension(roomSeq.levels[index]);
                        string path = "LevelFiles/" + fileName;

                        TextAsset levelAsset = ResourcesUtility.Load<TextAsset>(path);
                        // Missing or empty assets are only logged.
                        if (levelAsset != null && levelAsset.text != null && levelAsset.text.Length > 0)
                        {
                            GameLevelInfo inputLevel = InitFromString(levelAsset.text);

                            GatherBlockInfo(fileName, inputLevel);
                        }
                        else
                        {
                            Debug.Log("Load failed!");
                        }
                    }
                }
            }
            
            // Drawn on every OnGUI pass from the accumulated results. A repeated scan of the same
            // files recomputes the same counts, so the labels stay the same.
            foreach (KeyValuePair<string, LevelAmountPair> kvp in maxBlockAmounts) {
                GUILayout.Label("Max " + kvp.Key + " amount: " + kvp.Value.amount + " (" + kvp.Value.level + ")");
            }
            foreach (KeyValuePair<string, LevelAmountPair> kvp in minBlockAmounts) {
                GUILayout.Label("Min " + kvp.Key + " amount: " + kvp.Value.amount + " (" + kvp.Value.level + ")");
            }
        }

        /// <summary>
        /// Counts each tracked block kind in one level, then merges those counts into the running
        /// min and max tables. Blockers, covers and hiders come from the slime, cover and hider
        /// layers, walked by the bg layer's cell count; barriers come from the Barrier edge layer.
        /// Kinds absent from a level get no entry, so a level with zero of a kind never becomes its
        /// minimum. For example, if levels A, B and C hold 3, 0 and 5 covers, min Cover is 3 in A
        /// and max Cover is 5 in C.
        /// </summary>
        private void GatherBlockInfo(string fileName, GameLevelInfo gameInfo)
        {
            Dictionary<string, LevelAmountPair> thisLevelAmounts = new Dictionary<string, LevelAmountPair>();
            for (int sectionIdx = 0; sectionIdx < gameInfo.levelLoaderSections.Count; sectionIdx++)
            {
                LevelLoaderLogic.Section section = gameInfo.levelLoaderSections[sectionIdx];

                for (int i = 0; i < section.bg.data.Count; ++i)
                {                    
                    // Every blocker variant is tallied under the single Blocker1 name.
                    if (BlockerBlock.IsBlockerBlock(section.slime.data[i]))
                    {
                        Game.Tiles.SpecialBlock.SpecialBlockIDs type = (Game.Tiles.SpecialBlock.SpecialBlockIDs) section.slime.data[i];

                        if (!thisLevelAmounts.ContainsKey(Game.Tiles.SpecialBlock.SpecialBlockIDs.Blocker1.ToString()))
                            thisLevelAmounts.Add(Game.Tiles.SpecialBlock.SpecialBlockIDs.Blocker1.ToString(), new LevelAmountPair(fileName, 0));
                        thisLevelAmounts[Game.Tiles.SpecialBlock.SpecialBlockIDs.Blocker1.ToString()].amount++;
                    }

                    if (CoverBlock.IsCoverBlock((BgBlockType)section.cover.data[i]))
                    {
                        Game.Tiles.BgBlockType type = (Game.Tiles.BgBlockType)section.cover.data[i];
                        
                        if (!thisLevelAmounts.ContainsKey(Game.Tiles.BgBlockType.Cover.ToString())) {
                            Debug.Log("Cover found!");
                            thisLevelAmounts.Add(Game.Tiles.BgBlockType.Cover.ToString(), new LevelAmountPair(fileName, 0));
                        }
                        thisLevelAmounts[Game.Tiles.BgBlockType.Cover.ToString()].amount++;
                    }

                    if (HiderBlock.IsHiderBlock((BgBlockType)section.hider.data[i]))
                    {
                        Game.Tiles.BgBlockType type = (Game.Tiles.BgBlockType)section.hider.data[i];
                        
                        if (!thisLevelAmounts.ContainsKey(Game.Tiles.BgBlockType.Hider.ToString())) {
                            Debug.Log("Hider found!");
                            thisLevelAmounts.Add(Game.Tiles.BgBlockType.Hider.ToString(), new LevelAmountPair(fileName, 0));
                        }
                        thisLevelAmounts[Game.Tiles.BgBlockType.Hider.ToString()].amount++;
                    }
                }

                foreach (KeyValuePair<EdgeBlockLayerType, LevelLoaderLogic.Layer> entry in section.edgeBlockLayers)
                {
                    LevelLoaderLogic.Layer layerData = entry.Value;
                    EdgeBlockLayerType type = entry.Key;

                    // Only the Barrier edge layer holds barriers; other edge layers are ignored. A
                    // section with no edge grids leaves edgeBlockLayers unset.
                    if (type != EdgeBlockLayerType.Barrier)
                        continue;

                    for (int i = 0; i < layerData.data.Count; ++i)
                    {
                        // Zero cells hold no barrier and are skipped.
                        if (layerData.data[i] == 0)
                            continue;

                        BarrierType block = (BarrierType)layerData.data[i];
                        string blockName;

                        // Barriers are grouped under four names. The two unbreakable kinds keep
                        // their own names. Values from HeavyBarrier1 through LightBarrier3 in enum
                        // order count as LightBarrier1, and every other value counts as
                        // HeavyBarrier1.
                        switch (block)
                        {
                            case BarrierType.LightUnbreakable:
                                blockName = BarrierType.LightUnbreakable.ToString();
                                break;
                            case BarrierType.HeavyUnbreakable:
                                blockName = BarrierType.HeavyUnbreakable.ToString();
                                break;
                            default:
                                if (block >= BarrierType.HeavyBarrier1 && block <= BarrierType.LightBarrier3)
                                {
                                    blockName = BarrierType.LightBarrier1.ToString();
                                }
                                else
                                {
                                    blockName = BarrierType.HeavyBarrier1.ToString();
                                }
                                break;
                        }
                        
                        // New keys start at zero and are incremented right after, so the first
                        // cell found gives a count of 1.
                        if (!thisLevelAmounts.ContainsKey(blockName))
                        {
                            thisLevelAmounts.Add(blockName, new LevelAmountPair(fileName, 0));
                        }

                        thisLevelAmounts[blockName].amount++;
                    }
                }
            }

            foreach (KeyValuePair<string, LevelAmountPair> kvp in thisLevelAmounts) {
                if (!minBlockAmounts.ContainsKey(kvp.Key)) {
                    // The min table gets its own LevelAmountPair because the max table stores this
                    // same object below. Sharing one instance would let a later max update change
                    // the min entry too.
                    minBlockAmounts.Add(kvp.Key, new LevelAmountPair(kvp.Value.level, kvp.Value.amount));
                }
                else if (minBlockAmounts[kvp.Key].amount > kvp.Value.amount) {
                    minBlockAmounts[kvp.Key].amount = kvp.Value.amount;
                    minBlockAmounts[kvp.Key].level = kvp.Value.level;
                }

                if (!maxBlockAmounts.ContainsKey(kvp.Key)) {
                    maxBlockAmounts.Add(kvp.Key, kvp.Value);
                }
                else if (maxBlockAmounts[kvp.Key].amount < kvp.Value.amount) {
                    maxBlockAmounts[kvp.Key].amount = kvp.Value.amount;
                    maxBlockAmounts[kvp.Key].level = kvp.Value.level;
                }
            }
        }
        
        /// <summary>
        /// Returns null for empty input, for JSON whose top level isn't an object, and when
        /// ReadLevelData fails. Otherwise the result holds the parsed sections, plus game prefs
        /// built from the base prefs with this level's per-level prefs applied.
        /// </summary>
        public GameLevelInfo InitFromString(string fileContents)
        {
            if (StringUtility.NullOrEmpty(fileContents))
                return null;

            var dict = Facebook.MiniJSON.Json.Deserialize(fileContents) as Dictionary<string, object>;
            if (dict != null)
            {
                LevelLoaderLogic.LevelPrefData prefData;
                if (ReadLevelData(dict, true, out prefData))
                {
                    GameLevelInfo newInfo = new GameLevelInfo();
                    newInfo.levelLoaderSections = prefData.sections;
                    // ApplyPerLevelPrefs is called on the result of MakeClone, not directly on
                    // App.StaticGameData.baseGamePrefs.
                    newInfo.gamePrefs = App.StaticGameData.baseGamePrefs.MakeClone<GamePrefs>();
                    newInfo.gamePrefs.ApplyPerLevelPrefs(prefData.levelPrefs);

                    return newInfo;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                Debug.LogError("Level file was empty, or had incorrect syntax.");
                return null;
            }
        }

        /// <summary>
        /// Builds LevelPrefData from a parsed level JSON object: one Section per entry of the
        /// sections array, plus the level prefs and the level scene name. With readGrids false, the
        /// grid layers stay as constructed and only prefs and offsets are read. Missing keys fall
        /// back to defaults rather than failing, and every path that reaches the end returns true.
        /// </summary>
        public static bool ReadLevelData(Dictionary<string, object> jsonDict, bool readGrids, out LevelLoaderLogic.LevelPrefData prefData)
        {
            LevelLoaderLogic.LevelPrefData newData = new LevelLoaderLogic.LevelPrefData();
            //---------------------SECTION INFO---------------------
            object sectionsObj;
            // A missing sections key, or one whose value isn't a list, yields no sections.
            var sectionList = jsonDict.TryGetValue("sections", out sectionsObj) ? sectionsObj as List<object> : null;
            if (sectionList != null)
            {
                foreach (var entry in sectionList)
                {
                    var sectionDict = entry as Dictionary<string, object>;
                    LevelLoaderLogic.Section newSection = new LevelLoaderLogic.Section();

                    object gridsDict;
                    // Grid keys are optional. Each key that is present fills its matching layer,
                    // and absent ones leave the layer as the Section constructor made it.
                    var gridsJsonDict = readGrids && sectionDict.TryGetValue("grids", out gridsDict) ? gridsDict as Dictionary<string, object> : null;
                    if (gridsJsonDict != null)
                    {
                        if (gridsJsonDict.ContainsKey("bgGrid"))
                            newSection.bg.DeserializeFromJSONDict(gridsJsonDict["bgGrid"] as Dictionary<string, object>);

                        if (gridsJsonDict.ContainsKey("slimeGrid"))
                            newSection.slime.DeserializeFromJSONDict(gridsJsonDict["slimeGrid"] as Dictionary<string, object>);

                        if (gridsJsonDict.ContainsKey("itemGrid"))
                            newSection.item.DeserializeFromJSONDict(gridsJsonDict["itemGrid"] as Dictionary<string, object>);

                        if (gridsJsonDict.ContainsKey("modifierGrid"))
                            newSection.modifier.DeserializeFromJSONDict(gridsJsonDict["modifierGrid"] as Dictionary<string, object>);

                        if (gridsJsonDict.ContainsKey("hiderGrid"))
                            newSection.hider.DeserializeFromJSONDict(gridsJsonDict["hiderGrid"] as Dictionary<string, object>);

                        if (gridsJsonDict.ContainsKey("treasureGrid"))
                            newSection.treasure.DeserializeFromJSONDict(gridsJsonDict["treasureGrid"] as Dictionary<string, object>);

                        if (gridsJsonDict.ContainsKey("cageGrid"))
                            newSection.cage.DeserializeFromJSONDict(gridsJsonDict["cageGrid"] as Dictionary<string, object>);

                        if (gridsJsonDict.ContainsKey("coverGrid"))
                            newSection.cover.DeserializeFromJSONDict(gridsJsonDict["coverGrid"] as Dictionary<string, object>);

                        if (gridsJsonDict.ContainsKey("ftSpawnerGrid"))
                            newSection.ftSpawners.DeserializeFromJSONDict(gridsJsonDict["ftSpawnerGrid"] as Dictionary<string, object>);

                        if (gridsJsonDict.ContainsKey("obscurityGrid"))
                            newSection.obscurity.DeserializeFromJSONDict(gridsJsonDict["obscurityGrid"] as Dictionary<string, object>);

                        // Four tutorial stages map to the keys tutorialGrid1 to tutorialGrid4.
                        // Each stage gets a fresh Layer even when its key is absent, so indices 0
                        // to 3 are non-null whenever a grids object was read.
                        for (int stageIdx = 0; stageIdx < 4; stageIdx++)
                        {
                            newSection.tutorial[stageIdx] = new LevelLoaderLogic.Layer();
                            string gridKey = "tutorialGrid" + (stageIdx + 1);
                            if (gridsJsonDict.ContainsKey(gridKey))
                                newSection.tutorial[stageIdx].DeserializeFromJSONDict(gridsJsonDict[gridKey] as Dictionary<string, object>);
                        }

                        // Same scheme for the focus layers, keyed tutorialFocus1 to
                        // tutorialFocus4.
                        for (int stageIdx = 0; stageIdx < 4; stageIdx++)
                        {
                            newSection.tutorialFocus[stageIdx] = new LevelLoaderLogic.Layer();
                            string gridKey = "tutorialFocus" + (stageIdx + 1);
                            if (gridsJsonDict.ContainsKey(gridKey))
                                newSection.tutorialFocus[stageIdx].DeserializeFromJSONDict(gridsJsonDict[gridKey] as Dictionary<string, object>);
                        }

                        // Each edge layer type is looked up by its grid name. The dictionary and
                        // its entries are created only for names that appear.
                        foreach (EdgeBlockLayerType value in System.Enum.GetValues(typeof(EdgeBlockLayerType)))
                        {
                            string gridName = EdgeBlockLayer.EdgeBlockLayerTypeToGridName(value);
                            if (gridsJsonDict.ContainsKey(gridName))
                            {
                                if (newSection.edgeBlockLayers == null)
                                {
                                    newSection.edgeBlockLayers = new Dictionary<EdgeBlockLayerType, LevelLoaderLogic.Layer>();
                                }

                                if (!newSection.edgeBlockLayers.ContainsKey(value))
                                {
                                    newSection.edgeBlockLayers.Add(value, new LevelLoaderLogic.Layer());
                                }

                                newSection.edgeBlockLayers[value].DeserializeFromJSONDict(gridsJsonDict[gridName] as Dictionary<string, object>);
                            }
                        }
                    }

                    object sectionPrefsDict;
                    // Section prefs stay as constructed when the key is missing.
                    if (sectionDict.TryGetValue("sectionPrefs", out sectionPrefsDict))
                    {
                        newSection.sectionPrefs = App.SerializablePrefs.FromDict<SectionPrefs>(sectionPrefsDict as Dictionary<string, object>);
                    }

                    // Offset flags are on only when stored as exactly 1 and default to off, so a
                    // stored pointFiveOffsetX of 2 reads as off. The offset amounts default to 1
                    // when missing.
                    newSection.pointFiveOffsets[0] = SerializerUtility.IntFromDict(sectionDict, "pointFiveOffsetX", 0) == 1;
                    newSection.pointFiveOffsets[1] = SerializerUtility.IntFromDict(sectionDict, "pointFiveOffsetY", 0) == 1;
                    newSection.pointFiveOffsetXAmount = SerializerUtility.IntFromDict(sectionDict, "pointFiveOffsetXAmount", 1);
                    newSection.pointFiveOffsetYAmount = SerializerUtility.IntFromDict(sectionDict, "pointFiveOffsetYAmount", 1);

                    newData.sections.Add(newSection);
                }
            }

            GlobalPerLevelPrefs levelPrefs;
            object levelPrefEntry;
            // Missing level prefs give a default GlobalPerLevelPrefs, so levelPrefs is set on
            // every path.
            if (jsonDict.TryGetValue("levelPrefs", out levelPrefEntry))
            {
                levelPrefs = App.SerializablePrefs.FromDict<GlobalPerLevelPrefs>(levelPrefEntry as Dictionary<string, object>);
            }
            else
            {
                levelPrefs = new GlobalPerLevelPrefs();
            }
            newData.levelPrefs = levelPrefs;

            object levelSceneNameEntry;
            if (jsonDict.TryGetValue("levelSceneName", out levelSceneNameEntry))
            {
                // A value that isn't a string becomes null; a missing key leaves levelSceneName at
                // its default.
                newData.levelSceneName = levelSceneNameEntry as string;
            }

            prefData = newData;
            return true;
        }
    }
}
