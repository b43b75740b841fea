using System.Collections.Generic;
using System.Linq;
using App;
using Game;
using Game.UI;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BootTests
    {
        /// <summary>
        /// Runs frames until done holds or frameLimit frames have passed, then checks once more, so
        /// a condition met on the last frame still counts; with the default, at most 600 frames
        /// run.
        /// </summary>
        static bool RunUntil(System.Func<bool> done, int frameLimit = 600)
        {
            for (int frame = 0; frame < frameLimit && !done(); frame++)
            {
                PlayerLoop.RunFrame();
            }
            return done();
        }

        [Fact]
        public void WithTheShippedDataTheBootStopsAtTheMissingLoadingScreenAndTheLoopGoesOn()
        {
            TestWorld.Fresh();
            List<string> errors = BootWorld.Errors();
            new GameObject("GameBoot").AddComponent<GameBoot>();

            // With no boot prefabs registered, a second of frames must log exactly one error, from
            // SpawnInitialLoadingScreen, and never load the street scene.
            PlayerLoop.RunFor(1f);

            Assert.Single(errors);
            Assert.Contains("GameBoot.SpawnInitialLoadingScreen", errors[0]);
            Assert.False(SceneManager.GetSceneByName("AmbitiousStreet").isLoaded);
        }

        [Fact]
        public void WithTheEditorWiredPrefabsTheBootLoadsTheStreetAndSavesTheRunCount()
        {
            BootWorld.Fresh();
            BootWorld.RegisterBootPrefabs();
            List<string> errors = BootWorld.Errors();
            GameObject bootObject = new GameObject("GameBoot");
            // The object is inactive while GameBoot is added, so its prefab fields are set before
            // its Awake and OnEnable run on activation below.
            bootObject.SetActive(false);
            GameBoot boot = bootObject.AddComponent<GameBoot>();
            Object[] loadingScreens = BootWorld.LoadingScreenPrefabs();
            boot.initialLoadingScreenLandscapePrefab = loadingScreens[0];
            boot.initialLoadingScreenPortraitPrefab = loadingScreens[1];
            boot.prefabPreloadList = new List<string>();
            boot.logoSound = bootObject.AddComponent<FMODUnity.StudioEventEmitter>();
            bootObject.SetActive(true);

            // Waits for GameBooted, then checks every effect of a clean boot: no errors, the
            // street loaded, three levels, English saved, a formatted translation, and a missing
            // key returned as itself.
            Assert.True(RunUntil(() => Analytics.SentEvents.Exists(e => e.Key == "GameBooted")));

            Assert.Empty(errors);
            Assert.True(SceneManager.GetSceneByName("AmbitiousStreet").isLoaded);
            Assert.Equal(3, StaticGameData.roomMetadata.TotalLevels());
            Assert.Equal("English", PlayerPrefs.GetString(LanguageStringDatabase.PlayerSelectedLanguageKey));
            Assert.Equal("Quit the game?", StringUtility.Translate("ExitConfirmation"));
            Assert.Equal("Level 4", StringUtility.Translate("BoosterSelectLevelName", 4));
            Assert.Equal("NoSuchKey", StringUtility.Translate("NoSuchKey"));
            Assert.NotNull(StaticGameData.fmodManager);
            Assert.Same(FXManager.Get(), StaticGameData.fxManager);
            // A fresh world counts as the first launch.
            Assert.Equal(1, Analytics.SentEvents.Find(e => e.Key == "GameBooted").Value["first_launch"]);
            Assert.True(RunUntil(() => Object.FindObjectOfType<LoadingScreenCanvasLogic>() == null));
            // Once the loading screen is gone, a reset that reloads progress must read a run count
            // of 1, so the count was saved.
            StaticGameData.ResetStaticData();
            Assert.Equal(1, StaticGameData.CurrentProgressData.gameRunCount);
        }

        [Fact]
        public void MenuLoaderSceneTakesTheStreetToTheLevelSelectAndBack()
        {
            BootWorld.Fresh();
            BootWorld.RegisterBootPrefabs();
            List<string> errors = BootWorld.Errors();
            Object[] loadingScreens = BootWorld.LoadingScreenPrefabs();
            // The loader scene's objects, as the scene holds them: a root named after the scene
            // and, under it, the menu loader with its loading-screen prefabs.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == "LoaderMenuScene")
                {
                    // The child stays inactive until it is parented and its root moved into the
                    // loaded scene, so MenuLoaderLogic starts with its prefabs set and already in
                    // that scene.
                    GameObject root = new GameObject("LoaderMenuScene");
                    GameObject child = new GameObject("MenuLoader");
                    child.SetActive(false);
                    child.transform.SetParent(root.transform);
                    MenuLoaderLogic menuLoader = child.AddComponent<MenuLoaderLogic>();
                    menuLoader.loadingScreenLandscapePrefab = loadingScreens[0];
                    menuLoader.loadingScreenPortraitPrefab = loadingScreens[1];
                    SceneManager.MoveGameObjectToScene(root, scene);
                    child.SetActive(true);
                }
            };
            SceneManager.LoadScene("AmbitiousStreet");
            LoaderSceneManager loader = LoaderSceneManager.Get();

            // Goes to the level select and then back to the street; each pass preloads the loader
            // scene, launches it and waits until the target is loaded and no loading screen
            // remains.
            foreach (string target in new[] { "LevelSelectMain", "AmbitiousStreet" })
            {
                StaticGameData.menuLoaderSceneName = target;
                loader.StartLoaderScenePreload(LoaderSceneType.LoaderMenuScene);
                Assert.True(RunUntil(() => loader.IsLoaderScenePreloaded(LoaderSceneType.LoaderMenuScene)));
                loader.LaunchLoaderScene(LoaderSceneType.LoaderMenuScene, LoaderTrigger.Street);
                Assert.True(RunUntil(() => SceneManager.GetSceneByName(target).isLoaded && Object.FindObjectOfType<LoadingScreenCanvasLogic>() == null));
                // As the target scene's root does once it starts.
                loader.SetActiveScene();

                Assert.Equal(target, SceneManager.GetActiveScene().name);
                // Exactly the loader scene and the target stay loaded, in that order, so the scene
                // left behind has been unloaded.
                Assert.Equal(new[] { "LoaderMenuScene", target }, Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
            }
            Assert.Empty(errors);
        }
    }
}
