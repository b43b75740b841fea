/*
 * Holds named color presets and per-level lists of preset names, and resolves which presets apply
 * to a level scene. Initialize must run before any lookup, because it builds the map from level
 * name to matching preset entries. When an override material is set, Initialize also gives each
 * matched preset a new material copy tinted with its HSV-adjusted color. The static accessors
 * reach the instance through App.StaticGameData and fall back to the scheme stored under
 * defaultSchemeTag. The "active" variants take the level name from the level designer's open
 * document, or otherwise from the first loaded scene that has a scheme.
 */
using System.Collections.Generic;
using LevelDesigner;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game {
    [System.Serializable]
    public class CharacterColorPresetConfig : MonoBehaviour {
        public int globalPerLevelColorPresetCount;
        public UnityEngine.Material slimeOverrideMaterial; 
        /// <summary>
        /// Multiplies hue, saturation and value in AdjustHSV; the default of one leaves the color
        /// unchanged.
        /// </summary>
        public Vector3 slimeHSVcorrection = Vector3.one;

        /// <summary>
        /// A levelColorSchemes entry with this levelName is the fallback for scenes without their
        /// own scheme.
        /// </summary>
        public static readonly string defaultSchemeTag = "_The_Default_Scheme_";

        [System.Serializable]
        public class CharacterColorPresetEntry {
            public string colorName;
            public Color color;
            public UnityEngine.Object characterPrefab;
            /// <summary>
            /// Replaced by Initialize whenever slimeOverrideMaterial is set.
            /// </summary>
            public Material slimeMaterial;
        }
        [SerializeField]
        public List<CharacterColorPresetEntry> colorPresets;

        [System.Serializable]
        public class LevelColorSchemeEntry {
            public string levelName;
            /// <summary>
            /// Matched against colorName with case-sensitive equality; names with no preset are
            /// dropped, order is kept, and a repeated name adds the same entry twice.
            /// </summary>
            public List<string> colorPresetNames;
        }
        [SerializeField]
        public List<LevelColorSchemeEntry> levelColorSchemes;

        /// <summary>
        /// The factors scale the HSV components directly, e.g. factor (1, 0.5, 1) turns saturation
        /// 0.8 into 0.4 and leaves hue and value as they were.
        /// </summary>
        public static Color AdjustHSV(Color color, Vector3 factor) {
            float H, S, V;
            Color.RGBToHSV(color, out H, out S, out V);
            return Color.HSVToRGB(H * factor.x, S * factor.y, V * factor.z);
        }

        Dictionary<string, List<CharacterColorPresetEntry>> levelNameToColorList;

        public void Initialize() {
            // A fresh map each call, so calling Initialize again drops the previous result.
            levelNameToColorList = new Dictionary<string, List<CharacterColorPresetEntry>>();
            foreach (LevelColorSchemeEntry scheme in levelColorSchemes) {
                List<CharacterColorPresetEntry> characterPresetListForSceneString = new List<CharacterColorPresetEntry>();
                foreach (string colorName in scheme.colorPresetNames) {
                    // The break means only the first preset with a matching name is used.
                    foreach (CharacterColorPresetEntry preset in colorPresets) {
                        if (colorName.Equals(preset.colorName)) {
                            if (slimeOverrideMaterial != null) {
                                // A preset listed in several schemes is tinted again for each one,
                                // and the material from the last match stays on the shared entry.
                                Material materialToSet = new Material(slimeOverrideMaterial);
                                materialToSet.SetColor("_Color", AdjustHSV(preset.color, slimeHSVcorrection));
                                preset.slimeMaterial = materialToSet;
                            }
                            characterPresetListForSceneString.Add(preset);
                            break;
                        }
                    }
                }

                // Dictionary.Add throws on a repeated levelName, which stops Initialize part way
                // through.
                levelNameToColorList.Add(scheme.levelName, characterPresetListForSceneString);
            }
        }

        List<CharacterColorPresetEntry> FindCharacterColorsForLevelScene (string levelSceneName) {
            List<CharacterColorPresetEntry> result = new List<CharacterColorPresetEntry>();
            // Lookup order is the exact scene name, then the default scheme, then an empty list
            // with an error logged.
            if (levelNameToColorList.ContainsKey(levelSceneName)) {
                // The list held in the map is returned itself, so callers that change it change
                // the stored scheme.
                result = levelNameToColorList[levelSceneName];
            } else {
                if (levelNameToColorList.ContainsKey(defaultSchemeTag)) {
                    result = levelNameToColorList[defaultSchemeTag];
                } else {
                    Debug.LogError("CharacterColorPresetConfig has no entry for " + defaultSchemeTag + ". The objects state is corrupt.");
                }
            }
            return result;
        }

        public bool LevelSceneHasColorScheme (string levelSceneName) {
            // Exact name only; unlike the lookup, this does not fall back to the default scheme.
            return levelNameToColorList.ContainsKey(levelSceneName);
        }

        public static List<CharacterColorPresetEntry> GetCharacterColorPresetsForLevelScene(string levelSceneName) {
            CharacterColorPresetConfig config = App.StaticGameData.CharacterColorPresetCfg;
            return config.FindCharacterColorsForLevelScene(levelSceneName);
        }

        /// Helper function to extract the colors
        public static List<Color> GetCharacterColorsForLevelScene(string levelSceneName) {
            CharacterColorPresetConfig config = App.StaticGameData.CharacterColorPresetCfg;
            List<CharacterColorPresetEntry> exchangePresetList = GetCharacterColorPresetsForLevelScene(levelSceneName);
            List<Color> result = new List<Color>();
            foreach (CharacterColorPresetEntry preset in exchangePresetList) {
                result.Add(preset.color);
            }
            return result;
        }

        public static List<CharacterColorPresetEntry> GetCharacterColorPresetsForActiveLevelScene() {
            // Starting from the default tag means the fallback scheme is used when no scene or
            // document supplies a name.
            string key = defaultSchemeTag;

            // check for leveldesigner first
            const string levelDesignerName = "LevelDesigner";
            CharacterColorPresetConfig config = App.StaticGameData.CharacterColorPresetCfg;

            bool isLevelDesigner = SceneManager.GetActiveScene().name == levelDesignerName;
            if (isLevelDesigner) {
                LevelDesignerRootLogic designer = FindObjectOfType<LevelDesignerRootLogic>();
                // If no designer, document or level info exists, the key stays the default tag.
                if (designer != null && designer.CurrentDocument != null && designer.CurrentDocument.levelInfo != null) {
                    key = designer.CurrentDocument.levelInfo.levelSceneName;
                }
            } else {
                List<string> loadedSceneNames = new List<string>();
                // Scenes are checked in SceneManager order, and the first one that has its own
                // scheme wins.
                for (int i = 0; i < SceneManager.sceneCount; i++) {
                    loadedSceneNames.Add(SceneManager.GetSceneAt(i).name);
                }

                foreach (string sceneName in loadedSceneNames) {
                    if (config.LevelSceneHasColorScheme(sceneName)) {
                        key = sceneName;
                        break;
                    }
                }
            }

            return GetCharacterColorPresetsForLevelScene(key);
        }

        /// Helper function to extract the colors
        public static List<Color> GetCharacterColorsForActiveLevelScene() {
            List<CharacterColorPresetEntry> exchangePresetList = GetCharacterColorPresetsForActiveLevelScene();
            List<Color> result = new List<Color>();
            foreach (CharacterColorPresetEntry preset in exchangePresetList) {
                result.Add(preset.color);
            }
            return result;
        }
    }
}
