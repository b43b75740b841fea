/*
 * Stands in for the editor and the animation assets a level needs, then plays the level through
 * the game's own code. The constructor builds the global prefabs and configs, registers them under
 * Resources paths and hooks scene loading, so that OnSceneLoaded can fill the loader and level
 * scenes with their objects as the game loads them. Wire, Element, Prefab and the other builders
 * fill serialized fields by reflection, with a depth that bounds how far new child components are
 * wired in turn. Launch, RunUntil, Drag and Move then advance the player loop one frame at a time
 * and feed touches, so a rig must be constructed before Launch, and Launch must succeed before
 * Move, Section, Ended or Started read match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Game;
using LevelDesigner;
using LevelDesigner.SceneElements;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
    /// <summary>
    /// Does the editor's part for a level: the objects of the loader and level scenes, the MatchGrid
    /// prefab and the config objects, their Inspector fields set the way the editor sets them. The
    /// game's own flow then runs on the player loop.
    /// </summary>
    public class LevelRig
    {
        /// <summary>
        /// Exceptions the scripts threw (logged by the player loop, which goes on).
        /// </summary>
        public readonly List<string> errors = new List<string>();
        /// <summary>
        /// Null until Launch finds the level's MatchLogic; Section and Ended read through it
        /// without a null check, so they need a successful Launch first.
        /// </summary>
        public MatchLogic match;

        /// <summary>
        /// Static and only ever incremented, so every Prefab call across all rigs gets its own
        /// registration key, even for names built more than once, such as "Hud" (two HUD canvases)
        /// and "ObjectivesList" (built for the more-moves dialog and for each HUD).
        /// </summary>
        static int prefabCount;

        /// <summary>
        /// Fills the null Inspector fields of a component as the editor's wiring would: a child
        /// object with the field's component for each reference, a blank sprite, an empty list,
        /// and a prefab for each key of an enum-keyed prefab table.
        /// </summary>
        public static void Wire(Component c, int depth = 3)
        {
            // GetFields with DeclaredOnly returns one class level at a time, so the loop climbs
            // the base types to reach inherited private fields, and stops before MonoBehaviour so
            // the engine's own base-class fields are left alone.
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields the Inspector would show are filled: public ones and private
                    // ones marked SerializeField.
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object v = f.GetValue(c);
                    Type ft = f.FieldType;
                    // A Unity object counts as set only through its bool conversion, so a
                    // destroyed reference is treated as empty and refilled; any other value counts
                    // as set when it is not null.
                    if (v is UnityEngine.Object o ? o : v != null)
                    {
                        Type[] kv = TableTypes(ft);
                        // A dictionary that already exists but is empty still gets its enum
                        // entries; its count is read through ICollection of KeyValuePair so any
                        // custom dictionary type that implements IDictionary works. A non-empty
                        // table is kept as it is.
                        if (kv != null && (int)typeof(ICollection<>).MakeGenericType(typeof(KeyValuePair<,>).MakeGenericType(kv)).GetProperty("Count").GetValue(v) == 0) FillTable(v, ft);
                        continue;
                    }
                    // The branches run in order and the first match wins: plain GameObject
                    // references become a child named after the field, and component references
                    // become a new child carrying the concrete component, but only while depth is
                    // above zero.
                    if (ft == typeof(GameObject)) f.SetValue(c, Child(c, f.Name));
                    else if (ft == typeof(UnityEngine.Object) && f.Name.EndsWith("Prefab") && depth > 0) f.SetValue(c, Prefab(f.Name));
                    else if (typeof(Component).IsAssignableFrom(ft) && depth > 0 && Concrete(ft) != null) f.SetValue(c, Element(c, f.Name, ft, depth));
                    else if (ft == typeof(Sprite)) f.SetValue(c, BlankSprite());
                    else if (ft == typeof(AnimationCurve)) f.SetValue(c, AnimationCurve.Linear(0, 0, 1, 1));
                    else if (ft == typeof(Material)) f.SetValue(c, Resources.Load<Material>("TestMaterials/" + f.Name));
                    else if (ft.IsArray && (ft.GetElementType() == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft.GetElementType())))
                    {
                        // At depth zero the array is created empty, so the field is non-null but
                        // recursion stops; otherwise it gets three elements.
                        Array items = Array.CreateInstance(ft.GetElementType(), depth > 0 ? 3 : 0);
                        // Each element is a child named after the field plus its index, for
                        // example "buttons0", "buttons1", "buttons2"; an abstract element type
                        // that Concrete cannot map leaves its slot null.
                        for (int i = 0; i < items.Length; i++) items.SetValue(Element(c, f.Name + i, ft.GetElementType(), depth), i);
                        f.SetValue(c, items);
                    }
                    else if (ft == typeof(UnityEngine.Object[]) && depth > 0) f.SetValue(c, new UnityEngine.Object[] { Prefab(f.Name, typeof(RectTransform), typeof(UnityEngine.UI.Image)) });
                    else if (ft.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(ft.GetElementType()) && ft.GetElementType() != typeof(GameObject))
                    {
                        // Any other Unity asset array, such as sprites or materials, gets one slot
                        // loaded from TestArt by field name; a plain UnityEngine.Object array also
                        // lands here once depth reaches zero, because the prefab branch above
                        // needs depth above zero.
                        Array art = Array.CreateInstance(ft.GetElementType(), 1);
                        art.SetValue(Resources.Load("TestArt/" + f.Name, ft.GetElementType()), 0);
                        f.SetValue(c, art);
                    }
                    else if (ft.IsArray && ft.GetElementType().IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(ft.GetElementType())) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        // Lists are created even at depth zero; only GameObject and component
                        // element types produce items, so a list of plain data classes stays empty
                        // for the code to fill.
                        IList list = (IList)Activator.CreateInstance(ft);
                        Type e = ft.GetGenericArguments()[0];
                        for (int i = 0; i < 3 && depth > 0; i++)
                        {
                            object item = Element(c, f.Name + i, e, depth);
                            // Element returns null for element types it cannot build, and those
                            // are skipped rather than added as null entries.
                            if (item != null) list.Add(item);
                        }
                        f.SetValue(c, list);
                    }
                    else if (TableTypes(ft) != null && !ft.IsAbstract)
                    {
                        // Only a concrete dictionary type can be constructed, which is why the
                        // abstract check comes first.
                        object table = Activator.CreateInstance(ft);
                        FillTable(table, ft);
                        f.SetValue(c, table);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new child GameObject, a new child's Transform, or a new child carrying the
        /// concrete component; the result is null for types that cannot be added as components.
        /// </summary>
        static object Element(Component c, string name, Type t, int depth)
        {
            if (t == typeof(GameObject)) return Child(c, name);
            if (!typeof(Component).IsAssignableFrom(t) || Concrete(t) == null) return null;
            // Every GameObject already has a Transform and AddComponent cannot add another, so the
            // child's existing one is returned.
            if (t == typeof(Transform)) return Child(c, name).transform;
            Component added = Child(c, name).AddComponent(Concrete(t));
            // Depth drops by one per level: Wire at the default 3 wires a child at 2, its child at
            // 1 and that child's child at 0, whose component, array and list fields get no new
            // elements. Built-in components such as Animator or Camera are not wired.
            if (added is MonoBehaviour) Wire(added, depth - 1);
            return added;
        }

        /// <summary>
        /// Maps a field's type to one that AddComponent accepts: concrete types pass through,
        /// TMP_Text becomes TextMeshProUGUI, any abstract Graphic becomes Image, and anything else
        /// returns null, which makes Wire leave the field unfilled.
        /// </summary>
        static Type Concrete(Type t)
        {
            if (!t.IsAbstract) return t;
            if (t == typeof(TMPro.TMP_Text)) return typeof(TMPro.TextMeshProUGUI);
            if (typeof(UnityEngine.UI.Graphic).IsAssignableFrom(t)) return typeof(UnityEngine.UI.Image);
            return null;
        }

        /// <summary>
        /// Returns the key and value types of the first IDictionary interface the type implements,
        /// or null when it is not a dictionary.
        /// </summary>
        static Type[] TableTypes(Type ft)
        {
            foreach (Type i in ft.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)) return i.GetGenericArguments();
            return null;
        }

        static void FillTable(object table, Type ft)
        {
            Type[] args = TableTypes(ft);
            // Only tables keyed by an enum with Unity object values are filled; any other
            // dictionary is left as it is.
            if (args == null || !args[0].IsEnum || !typeof(UnityEngine.Object).IsAssignableFrom(args[1])) return;
            // The indexer is reached through the IDictionary interface, so the fill works whether
            // the concrete type exposes it publicly or not.
            PropertyInfo item = typeof(IDictionary<,>).MakeGenericType(args).GetProperty("Item");
            // Each enum value gets an entry, overwriting any existing one: GameObject values get a
            // prefab named after the key, other value types an asset loaded from TestArt by the
            // key's name.
            foreach (object key in Enum.GetValues(args[0]))
                item.SetValue(table, args[1] == typeof(GameObject) ? Prefab(key.ToString()) : Resources.Load("TestArt/" + key, args[1]), new[] { key });
        }

        static GameObject Child(Component c, string name)
        {
            GameObject go = new GameObject(name);
            // Under a UI parent the child gets a RectTransform, which replaces its plain
            // Transform, so UI code finds the transform type it expects.
            if (c.transform is RectTransform) go.AddComponent<RectTransform>();
            // Passing false keeps the child's local position, rotation and scale at their defaults
            // instead of preserving world placement.
            go.transform.SetParent(c.transform, false);
            return go;
        }

        /// <summary>
        /// A character model as the art has it: a body mesh with its material, and an animator.
        /// </summary>
        static GameObject Model(GameObject model)
        {
            // Only added when missing, since a prefab built with an Animator already has one.
            if (model.GetComponent<Animator>() == null) model.AddComponent<Animator>();
            model.AddComponent<MoveStateAnimator>();
            // The preset is reused when the object already has one, then wired so its serialized
            // fields are filled.
            Wire(model.GetComponent<CharacterAnimationPreset>() ?? model.AddComponent<CharacterAnimationPreset>());
            GameObject body = new GameObject("geo_body");
            body.transform.SetParent(model.transform, false);
            // The body child's SkinnedMeshRenderer gets the shared body material; a missing
            // material asset leaves it with whatever the load returns.
            body.AddComponent<SkinnedMeshRenderer>().material = Resources.Load<Material>("TestMaterials/body");
            GameObject eyes = new GameObject("eyes");
            eyes.transform.SetParent(model.transform, false);
            eyes.AddComponent<Animator>();
            return model;
        }

        public static Sprite BlankSprite()
        {
            // Each call creates a new 100 by 100 texture and a sprite covering all of it with a
            // centred pivot.
            return Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// A prefab asset with the given components, their fields wired.
        /// </summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            // Kept inactive while components are added and wired, so their Awake and OnEnable do
            // not run until every field is filled.
            go.SetActive(false);
            foreach (Type t in components)
            {
                // Ensures a RectTransform exists before a Canvas is added.
                if (t == typeof(Canvas) && go.GetComponent<RectTransform>() == null) go.AddComponent<RectTransform>();
                // An existing component of the type is reused, so a type already present is not
                // added a second time.
                Component added = go.GetComponent(t) ?? go.AddComponent(t);
                if (added is MonoBehaviour) Wire(added);
                // Any renderer gets the material named after the prefab, for example
                // "TestMaterials/PathDot" for the path dot.
                if (added is Renderer renderer) renderer.sharedMaterial = Resources.Load<Material>("TestMaterials/" + name);
                // The dim plane is the child GameObject that Wire created for the dialog's field;
                // it gets a renderer and the dim material.
                if (added is App.UI.PopUpDialogLogic popUp) popUp.dimPlane.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("TestMaterials/dim");
            }
            // The counter suffix keeps keys unique: two prefabs named "Hud" register as
            // "TestPrefabs/Hud_n" with different n.
            Resources.Register("TestPrefabs/" + name + "_" + (prefabCount++), go);
            // Activated only after registration and wiring, so component start-up sees filled
            // fields.
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// The coin and gem shop dialog with its list entry prefab.
        /// </summary>
        public static GameObject CurrencyShop()
        {
            GameObject shop = Prefab("CurrencyShop", typeof(Canvas), typeof(CanvasGroup), typeof(UnityEngine.UI.GraphicRaycaster), typeof(Game.UI.CurrencyShopCanvasLogic));
            // The shop's list entry prefab replaces the plain child Wire had made for that field.
            shop.GetComponent<Game.UI.CurrencyShopCanvasLogic>().iapListEntryPrefab = Prefab("IAPListEntry", typeof(RectTransform), typeof(Game.UI.IAPListEntryLogic));
            return shop;
        }

        public LevelRig()
        {
            // Subscribed first so exceptions thrown during the rest of setup are recorded too.
            Application.logMessageReceived += (text, stack, type) =>
            {
                // Only exceptions are recorded; logged errors and warnings are not, so the tests'
                // empty-errors checks cover exceptions alone.
                if (type == LogType.Exception) errors.Add(text + "\n" + stack);
            };
            // Must be hooked before any Launch, since the loader and level scenes get their
            // objects only from this handler.
            SceneManager.sceneLoaded += OnSceneLoaded;
            // Flags one scene hands the next, which the fresh world does not clear.
            App.StaticGameData.goBackToLevelDesigner = false;
            App.StaticGameData.sendToStreetForItemDisplay = false;
            // Registered at the Resources path the game loads it from, so a load of that path
            // returns this object.
            Resources.Register("Prefabs/Game/CatmullRomTrack", Prefab("CatmullRomTrack", typeof(MeshFilter), typeof(MeshRenderer), typeof(Util.CatmullRomTrackLogic)));
            GameObject fx = Prefab("FXManagerConfig", typeof(FXManagerConfig));
            FXManagerConfig fxConfig = fx.GetComponent<FXManagerConfig>();
            // The break and crack effects of blockers, barriers and mold shake the pieces they break.
            foreach (FXObjectKey key in Enum.GetValues(typeof(FXObjectKey)))
                fxConfig.fxObjectsSkins[key] = Prefab(key.ToString(), typeof(SpriteRenderer), key.ToString().EndsWith("Break") || key.ToString().EndsWith("Crack") ? typeof(FXSpawnBreaker) : typeof(SpawnableFX), typeof(MergeMoveController), typeof(ArcMoveController), typeof(FXFlyingParticleController), typeof(FXSpawnController));
            // Registered only after every skin is in the table.
            Resources.Register("Prefabs/Game/FXManagerConfig", fx);
            // Created after the config above is registered.
            App.StaticGameData.fxManager = new FXManager();

            // Only three dialog keys are filled; any other UIPrefabKey has no entry in this table.
            App.UI.UIManager.UIPrefabsDictionary dialogs = new App.UI.UIManager.UIPrefabsDictionary();
            dialogs[App.UI.UIPrefabKey.InfoDialog] = Prefab("InfoDialog", typeof(Canvas), typeof(CanvasGroup), typeof(UnityEngine.UI.GraphicRaycaster), typeof(Game.UI.OKMessageCanvasLogic));
            dialogs[App.UI.UIPrefabKey.CurrencyShop] = CurrencyShop();
            dialogs[App.UI.UIPrefabKey.StreakLose] = Prefab("StreakLose", typeof(Canvas), typeof(CanvasGroup), typeof(UnityEngine.UI.GraphicRaycaster), typeof(Game.UI.StreakLoseCanvasLogic));
            App.UI.UIManager.Instance.UIPrefabs = dialogs;
            GameObject fmod = Prefab("FMODManager", typeof(App.FMODManager));
            // The collection initializer calls the setup's Add, giving one event a pool of three
            // instances.
            fmod.GetComponent<App.FMODManager>().eventInstancePoolSetup = new App.FMODManager.EventInstancePoolSetup { { "event:/UI/Stars", 3 } };
            Resources.Register("Prefabs/Game/FMODManager", fmod);
            Resources.Register("Prefabs/Rewards/ADRewardCatalog", Prefab("ADRewardCatalog", typeof(Game.Rewards.ADRewardCatalog)));
            Resources.Register("Prefabs/Rewards/GiftingManager", Prefab("GiftingManager", typeof(Game.Social.GiftingManager)));
            Resources.Register("Prefabs/HUD/BoosterHighlighter", Prefab("BoosterHighlighter", typeof(SpriteRenderer)));
            // The boot's part: the language, as GameBoot preloads and loads it.
            App.StaticGameData.languageDatabase = new App.LanguageStringDatabase();
            // Preload comes before loading the current language, the order GameBoot uses.
            App.StaticGameData.languageDatabase.PreloadLanguageResources();
            App.StaticGameData.languageDatabase.LoadCurrentLanguage();

            GameObject configs = new GameObject("Configs");
            // Kept across scene loads so the colour and booster configs stay available in both the
            // loader and the level scenes.
            UnityEngine.Object.DontDestroyOnLoad(configs);
            CharacterColorPresetConfig colors = configs.AddComponent<CharacterColorPresetConfig>();
            // Matches the four colour presets added below.
            colors.globalPerLevelColorPresetCount = 4;
            colors.colorPresets = new List<CharacterColorPresetConfig.CharacterColorPresetEntry>();
            List<string> names = new List<string>();
            // Each colour gets a white tint, a character model prefab named "Model" plus the
            // colour, and a slime material of the same name.
            foreach (string name in new[] { "Red", "Blue", "Yellow", "Green" })
            {
                names.Add(name);
                colors.colorPresets.Add(new CharacterColorPresetConfig.CharacterColorPresetEntry
                {
                    colorName = name, color = Color.white, characterPrefab = Model(Prefab("Model" + name)),
                    slimeMaterial = Resources.Load<Material>("TestMaterials/" + name)
                });
            }
            Game.Boosters.BoosterConfig boosters = configs.AddComponent<Game.Boosters.BoosterConfig>();
            // Three booster slots in this order; no progress locks are set.
            boosters.slots = new List<Game.Boosters.Booster.BoosterType> { Game.Boosters.Booster.BoosterType.TrainChanger, Game.Boosters.Booster.BoosterType.Joker, Game.Boosters.Booster.BoosterType.Super };
            boosters.progressLocks = new List<Game.Boosters.BoosterConfig.BoosterLvlLockPair>();
            // The only colour scheme, filed under the default scheme tag and listing all four
            // preset names.
            colors.levelColorSchemes = new List<CharacterColorPresetConfig.LevelColorSchemeEntry>
            {
                new CharacterColorPresetConfig.LevelColorSchemeEntry { levelName = CharacterColorPresetConfig.defaultSchemeTag, colorPresetNames = names }
            };
        }

        /// <summary>
        /// Runs on every scene load and acts only on the loader scene and on scenes whose names
        /// contain "LevelScene".
        /// </summary>
        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "LoaderSceneNew")
            {
                GameObject root = new GameObject("LoaderSceneNew");
                GameObject loader = new GameObject("LevelLoader");
                // The loader stays inactive while its fields are set, so LevelLoaderLogic starts
                // with the cache and prefabs in place.
                loader.SetActive(false);
                loader.transform.SetParent(root.transform, false);
                LevelLoaderLogic logic = loader.AddComponent<LevelLoaderLogic>();
                logic.levelCache = loader.AddComponent<LevelCache>();
                logic.matchGridPrefab = MatchGridPrefab();
                logic.loadingScreenLandscapePrefab = Prefab("LoadingScreenLandscape", typeof(Canvas), typeof(Game.UI.LoadingScreenCanvasLogic));
                logic.loadingScreenPortraitPrefab = Prefab("LoadingScreenPortrait", typeof(Canvas), typeof(Game.UI.LoadingScreenCanvasLogic));
                // New GameObjects go to the active scene, so the root is moved into the scene just
                // loaded before the loader is activated.
                SceneManager.MoveGameObjectToScene(root, scene);
                loader.SetActive(true);
            }
            else if (scene.name.Contains("LevelScene"))
            {
                GameObject mainCamera = new GameObject("Main Camera");
                // The tag lets lookups of the main camera find this object.
                mainCamera.tag = "MainCamera";
                mainCamera.AddComponent<Camera>();
                GameObject root = new GameObject("LevelRoot");
                GameObject sections = new GameObject("Sections");
                sections.transform.SetParent(root.transform, false);
                GameObject section = new GameObject("Section0");
                section.transform.SetParent(sections.transform, false);
                GridGizmo gizmo = section.AddComponent<GridGizmo>();
                // One camera config with a grid zone size of 6 in both portrait and landscape.
                gizmo.cameraConfigs = new List<GridGizmo.CameraConfig> { new GridGizmo.CameraConfig { gridZoneSize = 6, gridZoneSizeLandscape = 6 } };
                GameObject cam = new GameObject("Camera0");
                cam.AddComponent<Camera>();
                cam.transform.SetParent(section.transform, false);
                GameObject tiles = new GameObject("CreateTilesByLevel");
                // Wired while inactive, then activated, the same order Prefab uses.
                tiles.SetActive(false);
                Wire(tiles.AddComponent<CreateTilesByLevel>());
                tiles.SetActive(true);
                SceneManager.MoveGameObjectToScene(tiles, scene);
                mainCamera.AddComponent<UnityEngine.EventSystems.EventSystem>();
                SceneManager.MoveGameObjectToScene(mainCamera, scene);
                // All three roots are moved into the loaded level scene so they belong to it
                // rather than to whichever scene is active.
                SceneManager.MoveGameObjectToScene(root, scene);
            }
        }

        /// <summary>
        /// Builds the MatchGrid prefab and sets the references that Wire's generic defaults would
        /// not provide, such as the character, tile skins, HUD, dialogs and tutorial pieces.
        /// </summary>
        GameObject MatchGridPrefab()
        {
            GameObject grid = Prefab("MatchGrid", typeof(MatchLogic));
            MatchLogic logic = grid.GetComponent<MatchLogic>();
            GameObject character = Prefab("Character", typeof(Animator), typeof(CharacterLogic));
            // characterModel is the child Wire created; Model adds the animator, preset and body
            // parts to it in place.
            character.GetComponent<CharacterLogic>().characterModel = Model(character.GetComponent<CharacterLogic>().characterModel);
            character.GetComponent<CharacterLogic>().trailFxPrefab = Prefab("Trail", typeof(FXTrailController));
            List<CharacterLogic.MaterialTypeMaterialPair> materials = new List<CharacterLogic.MaterialTypeMaterialPair>();
            // One material per MaterialType, loaded by the type's name.
            foreach (CharacterLogic.MaterialType type in Enum.GetValues(typeof(CharacterLogic.MaterialType)))
                materials.Add(new CharacterLogic.MaterialTypeMaterialPair { materialType = type, material = Resources.Load<Material>("TestMaterials/" + type) });
            character.GetComponent<CharacterLogic>().materials = materials.ToArray();
            logic.characterPrefab = character;
            // Every background block type gets a skin; types whose names start with "Mold" also
            // get MoldBehaviour.
            foreach (Game.Tiles.BgBlockType type in Enum.GetValues(typeof(Game.Tiles.BgBlockType)))
                logic.blockObjectsSkins[type] = type.ToString().StartsWith("Mold") ? Prefab(type.ToString(), typeof(SpriteRenderer), typeof(MoldBehaviour)) : Prefab(type.ToString(), typeof(SpriteRenderer));
            // Each orientation gets its own HUD instance, not one shared object.
            logic.hudLandscapeCanvasPrefab = Hud();
            logic.hudPortraitCanvasPrefab = Hud();
            GameObject results = Prefab("ResultsScreenLandscape", typeof(Canvas), typeof(CanvasGroup), typeof(UnityEngine.UI.GraphicRaycaster), typeof(Game.UI.ResultsScreenCanvasLogic));
            Game.UI.ResultsScreenCanvasLogic resultsLogic = results.GetComponent<Game.UI.ResultsScreenCanvasLogic>();
            // The retry button and heart widget are children Wire made; the extra components are
            // added to those children.
            resultsLogic.retryButton.gameObject.AddComponent<Util.Pulsation>();
            resultsLogic.heartWidget.gameObject.AddComponent<Animator>();
            resultsLogic.rankingListPrefab = Prefab("RankingsList", typeof(RectTransform), typeof(Game.UI.RankingsListLogic));
            logic.resultsScreenLandscapePrefab = results;
            logic.exclamationCanvasLandscapePrefab = Prefab("ExclamationLandscape", typeof(Canvas), typeof(Game.UI.ExclamationCanvasLogic));
            // Portrait reuses the landscape exclamation prefab.
            logic.exclamationCanvasPortraitPrefab = logic.exclamationCanvasLandscapePrefab;
            logic.winBonusLandscapePrefab = Prefab("WinBonusLandscape", typeof(Canvas), typeof(Game.UI.WinBonusCanvasLogic));
            GameObject moreMoves = Prefab("MoreMovesLandscape", typeof(Canvas), typeof(CanvasGroup), typeof(UnityEngine.UI.GraphicRaycaster), typeof(Game.UI.MoreMovesCanvasLogic));
            moreMoves.GetComponent<Game.UI.MoreMovesCanvasLogic>().objectivesListPrefab = Prefab("ObjectivesList", typeof(RectTransform), typeof(Game.UI.ObjectivesListLogic));
            logic.buyMoreMovesLandscapePrefab = moreMoves;
            GameObject slime = Prefab("JigglySlime", typeof(SlimeBehavior));
            slime.GetComponent<SlimeBehavior>().slimeMeshPrefab = Prefab("SlimeMesh", typeof(MeshFilter), typeof(MeshRenderer));
            logic.jigglySlimePrefab = slime;
            logic.scoreLabelPrefab = Prefab("ScoreLabel", typeof(TMPro.TextMeshPro));
            logic.pathDotPrefab = Prefab("PathDot", typeof(SpriteRenderer));
            GameObject winKey = Prefab("WinKey", typeof(Canvas), typeof(Game.UI.WinKeyCanvasLogic));
            Game.UI.WinKeyCanvasLogic winKeyLogic = winKey.GetComponent<Game.UI.WinKeyCanvasLogic>();
            winKeyLogic.keyMesh.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("TestMaterials/key");
            winKeyLogic.vignette.AddComponent<UnityEngine.UI.Image>();
            logic.fireworksPrefab = winKey;
            // The overlay is the plain child Wire made; the RectTransform goes on before the
            // Canvas.
            logic.textOverlayCanvas.AddComponent<RectTransform>();
            logic.textOverlayCanvas.AddComponent<Canvas>();
            logic.trainMatchPreviewCharacter = Prefab("TrainMatchPreviewCharacter", typeof(MeshRenderer), typeof(TMPCharacter));
            GameObject tutorialCanvas = Prefab("TutorialCanvasLandscape", typeof(Canvas), typeof(Game.UI.TutorialCanvasLogic));
            // The content comes from its own prefab when the canvas initializes.
            UnityEngine.Object.DestroyImmediate(tutorialCanvas.GetComponent<Game.UI.TutorialCanvasLogic>().contentCtrl.gameObject);
            // Set after the canvas's own content child is destroyed above.
            logic.tutorialCanvasLandscapePrefab = tutorialCanvas;
            logic.tutorial3DContentPrefab = TutorialContent();
            logic.tutorialVignettePrefab = TutorialVignette();
            logic.tutorialUITapHandPrefab = TapHand();
            logic.tutorialUITapZonePrefab = Prefab("TapZone", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
            return grid;
        }

        /// <summary>
        /// The tutorial's 3D content prefab: the narrator character and the info bubble.
        /// </summary>
        public static GameObject TutorialContent()
        {
            // Built inactive with plain constructors rather than Prefab, so it gets no
            // registration key and nothing starts before the controller's fields are set.
            GameObject content = new GameObject("Tutorial3DContent", typeof(Game.UI.TutorialUIAnimEventForwarder), typeof(BubbleAnimationEvents));
            content.SetActive(false);
            Game.Tutorial.Tutorial3DContentController contentCtrl = content.AddComponent<Game.Tutorial.Tutorial3DContentController>();
            GameObject tutorialCharacter = new GameObject("Character");
            // The character stays inactive while Model adds its components, then is activated.
            tutorialCharacter.SetActive(false);
            tutorialCharacter.transform.SetParent(content.transform, false);
            contentCtrl.charAnimationPreset = Model(tutorialCharacter).GetComponent<CharacterAnimationPreset>();
            tutorialCharacter.SetActive(true);
            // Wire runs after the preset is assigned; it skips fields already set, so
            // charAnimationPreset keeps the character's preset.
            Wire(contentCtrl);
            content.SetActive(true);
            return content;
        }

        /// <summary>
        /// The tutorial's dimming vignette, its masked image the first child.
        /// </summary>
        public static GameObject TutorialVignette()
        {
            GameObject vignette = Prefab("TutorialVignette", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
            // Added after Prefab, so the masked image is the vignette's first and only child.
            new GameObject("Masked", typeof(RectTransform), typeof(UnityEngine.UI.Image)).transform.SetParent(vignette.transform, false);
            return vignette;
        }

        /// <summary>
        /// The tap hand prefab: its hand sprite is its first child.
        /// </summary>
        public static GameObject TapHand()
        {
            GameObject hand = Prefab("TapHand", typeof(RectTransform), typeof(Game.Tutorial.TapZoneNodeHandController));
            // Added after Prefab, so the hand sprite is the first and only child.
            new GameObject("HandSprite", typeof(RectTransform), typeof(UnityEngine.UI.Image)).transform.SetParent(hand.transform, false);
            return hand;
        }

        GameObject Hud()
        {
            GameObject hud = Prefab("Hud", typeof(Canvas), typeof(Game.UI.HudLogic));
            Game.UI.HudLogic logic = hud.GetComponent<Game.UI.HudLogic>();
            logic.fadePanelPrefab = Prefab("FadePanel", typeof(CanvasGroup), typeof(UnityEngine.UI.Image));
            // One booster button prefab per BoosterType, each with an "Image" child.
            foreach (Game.Boosters.Booster.BoosterType type in Enum.GetValues(typeof(Game.Boosters.Booster.BoosterType)))
            {
                GameObject button = Prefab("Booster" + type, typeof(RectTransform), typeof(Game.UI.BoosterButtonLogic));
                GameObject image = new GameObject("Image", typeof(RectTransform));
                image.transform.SetParent(button.transform, false);
                // Wire leaves this list empty, since its element type is not a component, so the
                // list holds only the pairs added here.
                logic.boosterPrefabs.Add(new Game.UI.HudLogic.BoosterTypePrefabPair { boosterType = type, boosterPrefab = button });
            }
            logic.objectivesListPrefab = Prefab("ObjectivesList", typeof(RectTransform), typeof(Game.UI.ObjectivesListLogic));
            return hud;
        }

        /// <summary>
        /// The tutorial configs prefab with one sequence of the given steps, and the hand prefabs.
        /// </summary>
        public static void Tutorial(Game.Tutorial.TutorialType type, params Game.Tutorial.TutorialNode[] nodes)
        {
            // Registers the tutorial configs at their Resources path, with one sequence for the
            // given type; a second call registers a new object at the same path.
            GameObject configs = Prefab("TutorialConfigs", typeof(Game.Tutorial.TutorialConfig));
            Game.Tutorial.TutorialConfig config = configs.GetComponent<Game.Tutorial.TutorialConfig>();
            config.defaultCharacter = Model(Prefab("TutorialCharacter", typeof(FX.CharacterShadowController)));
            config.defaultPreset = Model(Prefab("TutorialPreset"));
            config.tutorialAnimator = Prefab("TutorialAnimator", typeof(Animator));
            config.tutorialEyesAnimator = Prefab("TutorialEyesAnimator", typeof(Animator));
            // The nodes are copied into a new list, and both generation restriction lists start
            // empty.
            Game.Tutorial.TutorialSequence sequence = new Game.Tutorial.TutorialSequence { tutorialNodes = new List<Game.Tutorial.TutorialNode>(nodes), trainGenRestrictions = new List<Game.Tutorial.TutotrialTrainGenOverrides>(), slimeGenRestrictions = new List<Game.Tutorial.TutorialSlimeGenRestriction>() };
            // Wire leaves this list empty, so this pair is its only entry.
            config.tutorialConfigs.Add(new Game.Tutorial.TutorialConfigPair { tutorialType = type, tutorialSequence = sequence });
            Resources.Register("Prefabs/Tutorial/TutorialConfigs", configs);
            GameObject hand = Prefab("TutorialHand", typeof(Animator), typeof(Game.Tutorial.TutorialHand));
            // The hand's MatchLogic is the level's, handed to it when the game spawns the hand.
            UnityEngine.Object.DestroyImmediate(hand.GetComponent<Game.Tutorial.TutorialHand>().matchLogic.gameObject);
            // After DestroyImmediate the C# reference still points at the destroyed object, so it
            // is set to a real null.
            hand.GetComponent<Game.Tutorial.TutorialHand>().matchLogic = null;
            Resources.Register("Prefabs/Tutorial/TutorialHand", hand);
            Resources.Register("Prefabs/Tutorial/TutorialHandBooster", Prefab("TutorialHandBooster", typeof(Game.Tutorial.TutorialHandBooster)));
        }

        /// <summary>
        /// Launches a level the way the map does (a designer test play is launched by the game's
        /// own call), and runs frames until the game is started.
        /// </summary>
        public void Launch(string levelPath, string room = "Room1", int localIdx = 0, int maxFrames = 600)
        {
            // Paths ending in ".txt" are used as given; anything else is looked up under
            // LevelFiles, so "level1" becomes "LevelFiles/level1".
            App.StaticGameData.LaunchLevelWithLoaderNew(levelPath.EndsWith(".txt") ? levelPath : "LevelFiles/" + levelPath, room, localIdx);
            LoaderSceneManager loaders = LoaderSceneManager.Get();
            // Runs frames until the loader scene is preloaded or maxFrames have passed; a time-out
            // continues without error.
            for (int i = 0; i < maxFrames && !loaders.IsLoaderScenePreloaded(LoaderSceneType.LoaderSceneNew); i++) PlayerLoop.RunFrame();
            // Launches the loader scene unless the launch call set the flag to return to the level
            // designer; the constructor clears that flag first.
            if (!App.StaticGameData.goBackToLevelDesigner) loaders.LaunchLoaderScene(LoaderSceneType.LoaderSceneNew, LoaderTrigger.Level);
            // Stops once a MatchLogic exists and Started reports it initialized, or after
            // maxFrames; if none was found, match stays null and Section, Ended and Move will
            // throw.
            for (int i = 0; i < maxFrames && (match == null || !Started); i++)
            {
                PlayerLoop.RunFrame();
                // Searches each frame until the level's MatchLogic appears, then keeps that one.
                if (match == null) match = UnityEngine.Object.FindObjectOfType<MatchLogic>();
            }
        }

        /// <summary>
        /// Read live, so after a section change it returns the new current section.
        /// </summary>
        public LevelSection Section { get { return match.sectionController.currentSection; } }

        public bool RunUntil(Func<bool> done, int maxFrames = 1200)
        {
            // The condition is tested before each frame, so no frame runs when it already holds.
            for (int i = 0; i < maxFrames && !done(); i++) PlayerLoop.RunFrame();
            // The final check is returned, so false means maxFrames passed without the condition
            // becoming true.
            return done();
        }

        /// <summary>
        /// Screen position of a tile's centre, through the game's own camera.
        /// </summary>
        public Vector2 Screen(int x, int y)
        {
            // Projects the tile's world position through the match camera; the third argument
            // passed to WorldPositionForTile is true here, and the depth component is dropped.
            return match.cameraController.camera.WorldToScreenPoint(Section.WorldPositionForTile(x, y, true));
        }

        /// <summary>
        /// A finger put on the first tile, moved over the others and lifted, a few frames a step.
        /// </summary>
        public void Drag(params int[][] path)
        {
            Drag(true, path);
        }

        /// <summary>
        /// Each cell is held for three frames: the first frame is Began on the first cell or Moved
        /// on the others, the next two Stationary; a five-cell path takes fifteen frames before
        /// release.
        /// </summary>
        public void Drag(bool release, params int[][] path)
        {
            for (int i = 0; i < path.Length; i++)
            {
                Touch touch = new Touch { fingerId = 0, position = Screen(path[i][0], path[i][1]), phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved };
                for (int f = 0; f < 3; f++)
                {
                    Input.SetTouches(touch);
                    PlayerLoop.RunFrame();
                    touch.phase = TouchPhase.Stationary;
                }
            }
            // Without release no Ended touch is sent.
            if (!release) return;
            int[] last = path[path.Length - 1];
            // Lifted at the last cell's position.
            Input.SetTouches(new Touch { fingerId = 0, position = Screen(last[0], last[1]), phase = TouchPhase.Ended });
            PlayerLoop.RunFrame();
            // Clearing the touches gives the game one frame with no finger.
            Input.SetTouches();
            PlayerLoop.RunFrame();
        }

        /// <summary>
        /// Plays one move: waits for the train control, drags, and runs the turn to its end (the
        /// control back, or the game's end signalled).
        /// </summary>
        public void Move(params int[][] path)
        {
            // A move needs both the control enabled and a train ready in the first lane.
            RunUntil(() => Section.TrainControlEnabled && Section.laneController.TrainLanes[0].draggableTrain != null);
            Drag(path);
            // Up to 120 frames for the turn to start, shown by control being turned off, or for
            // the game to end; if the drag started nothing this times out.
            RunUntil(() => !Section.TrainControlEnabled || Ended, 120);
            // Then waits for control to return or the game to end; when no turn started, it holds
            // at once.
            RunUntil(() => Section.TrainControlEnabled || Ended);
        }

        /// <summary>
        /// The game counts as ended once the score controller has an endgame message.
        /// </summary>
        public bool Ended { get { return match.scoreController.endgameMessage != null; } }

        /// <summary>
        /// Straight path from the lane start (1, 2) to the right along row 2 of the board.
        /// </summary>
        public static int[][] Across(int cells)
        {
            // cells plus one points, from (1, 2) to (1 + cells, 2): Across(4) is (1,2), (2,2),
            // (3,2), (4,2), (5,2).
            int[][] path = new int[cells + 1][];
            for (int i = 0; i <= cells; i++) path[i] = new[] { 1 + i, 2 };
            return path;
        }

        public bool Started
        {
            // Reads the private gameInitialized field by reflection; false while no MatchLogic has
            // been found.
            get { return match != null && (bool)typeof(MatchLogic).GetField("gameInitialized", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(match); }
        }
    }

    /// <summary>
    /// Does the part of the characters' animator controller asset that the moves wait on: the
    /// "finishLoop" trigger ends the running loop and the animator goes to the state of the
    /// "action" the game set.
    /// </summary>
    public class MoveStateAnimator : MonoBehaviour
    {
        void LateUpdate()
        {
            // GetBool reads the trigger's current state without consuming it.
            Animator animator = GetComponent<Animator>();
            if (!animator.GetBool("finishLoop")) return;
            // The trigger is reset first, so the state change below happens once per trigger.
            animator.ResetTrigger("finishLoop");
            // The "action" integer is cast to ActionType and the member's name is played as the
            // state name on layer 0.
            animator.Play(((CharacterLogic.ActionType)animator.GetInteger("action")).ToString(), 0);
        }
    }

    /// <summary>
    /// Does the part of the tutorial bubble's animation clips: their events report the bubble's
    /// appear and disappear animations finished, once each time the state is entered.
    /// </summary>
    public class BubbleAnimationEvents : MonoBehaviour
    {
        /// <summary>
        /// Short name hash of the last animator state seen; it starts at 0.
        /// </summary>
        int state;

        void LateUpdate()
        {
            AnimatorStateInfo info = GetComponent<Game.Tutorial.Tutorial3DContentController>().animator.GetCurrentAnimatorStateInfo(0);
            // Acts only when the state changes, so each event fires once per entry into its state.
            if (info.shortNameHash == state) return;
            state = info.shortNameHash;
            Game.UI.TutorialUIAnimEventForwarder events = GetComponent<Game.UI.TutorialUIAnimEventForwarder>();
            // The two names are checked separately; states with other names fire nothing.
            if (info.IsName("Tutorial_Incomming")) events.OnAnimEvent("OnTutorialIncommingFinished");
            if (info.IsName("Tutorial_Outgoing")) events.OnAnimEvent("OnTutorialOutgoingFinished");
        }
    }
}
