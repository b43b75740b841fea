using System.Collections.Generic;
using App;
using App.UI;
using Game;
using Game.UI;
using Street;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J25: the street scene, its title screen and the door into the levels.
    /// </summary>
    public class StreetTitleTests
    {
        /// <summary>
        /// The street scene's camera rig, title screen and street logic, their Inspector fields
        /// set as in the editor, around the neighbourhood and decorator of StreetRig.Street.
        /// </summary>
        static StreetCameraLogic StreetScene(int levelsCompleted)
        {
            TestWorld.Fresh();
            PopulateNeighborhood.myHouseData = null;
            TitleScreen.initialTitleScreenAccess = true;
            StaticGameData.levelLoaderData = null;
            PlayerPrefs.SetInt(StreetCameraLogic.StreetFirstExpTutoKey, 1);
            GameObject connect = StreetRig.Asset("FacebookConnectUILandscape", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(UnityEngine.UI.GraphicRaycaster));
            StreetRig.Deep(connect, 1, typeof(FacebookConnectCanvasLogic));
            connect.GetComponent<FacebookConnectCanvasLogic>().vignette.AddComponent<UnityEngine.UI.Image>();
            StaticGameData.CurrentProgressData.totalLevelsCompleted = levelsCompleted;
            DecoratorLogic decorator = StreetRig.Street(new Dictionary<UIPrefabKey, GameObject> { { UIPrefabKey.FacebookConnect, connect } });
            Resources.Register("Prefabs/AmbientSoundEmitter/AmbientSounds", StreetRig.Asset("AmbientSounds"));
            GameObject scene = decorator.transform.root.gameObject;
            StreetRig.Part(scene, "EventSystem", typeof(EventSystem));

            Camera camera = StreetRig.Part(scene, "Main Camera", typeof(Camera)).GetComponent<Camera>();
            camera.tag = "MainCamera";
            TMP_Street_CameraController cameraCtrl = StreetRig.Part(scene, "StreetCamera", typeof(TMP_Street_CameraController)).GetComponent<TMP_Street_CameraController>();
            cameraCtrl.mainCamera = camera;
            cameraCtrl.decorator = decorator.gameObject;

            GameObject levelSelectUI = StreetRig.Asset("LevelSelectUILandscape", typeof(RectTransform), typeof(Canvas));
            StreetRig.Deep(levelSelectUI, 2, typeof(LevelSelectCanvasLogic));
            levelSelectUI.GetComponent<LevelSelectCanvasLogic>().dimPanelPrefab = StreetRig.Asset("DimPanel", typeof(UnityEngine.UI.Image));
            HeartWidgetsBar hearts = levelSelectUI.GetComponent<LevelSelectCanvasLogic>().energyIndicator.heartWidgetBar;
            for (int i = 0; i < 6; i++) hearts.heartWidgets.Add(Heart(hearts.gameObject));
            GameObject tutorialUI = StreetRig.Asset("TutorialUILandscape", typeof(RectTransform), typeof(Canvas));
            StreetRig.Deep(tutorialUI, 2, typeof(TutorialCanvasLogic));

            TitleScreen title = StreetRig.Part(scene, "TitleScreen", typeof(TitleScreen)).GetComponent<TitleScreen>();
            title.streetCameraCtrl = cameraCtrl;
            title.uiButtonFeedback = StreetRig.Part(scene, "Play", typeof(UIButtonFeedback)).GetComponent<UIButtonFeedback>();
            title.logoElements.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            title.skyRenderer.material = new Material(Shader.Find("Standard"));
            StreetCameraLogic street = StreetRig.Part(scene, "StreetLogic", typeof(StreetCameraLogic)).GetComponent<StreetCameraLogic>();
            title.streetCameraLogic = street;
            street.mainCamera = camera;
            street.streetCameraCtrl = cameraCtrl;
            street.titleScreen = title;
            street.levelSelectCanvasLandscapePrefab = levelSelectUI;
            street.tutorialCanvasPrefab = tutorialUI;
            street.tutorialUITapHandPrefab = StreetRig.Asset("TapHand");
            street.tutorialUITapZonePrefab = StreetRig.Asset("TapZone", typeof(UnityEngine.UI.Button));
            street.tutorial3DContentPrefab = StreetRig.Asset("Tutorial3DContent");
            StreetRig.Add((GameObject)street.tutorial3DContentPrefab, typeof(Game.UI.TutorialUIAnimEventForwarder), typeof(Game.Tutorial.Tutorial3DContentController));
            street.tutorialVignettePrefab = StreetRig.Asset("TutorialVignette", typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
            StreetRig.Part((GameObject)street.tutorialVignettePrefab, "Masked", typeof(UnityEngine.UI.Image));
            street.vendingMachineCollider.transform.position = new Vector3(5, 0, 0);
            street.optionsCollider.transform.position = new Vector3(-5, 0, 0);

            scene.SetActive(true);
            PlayerLoop.RunFrame();
            return street;
        }

        static HeartWidget Heart(GameObject bar)
        {
            GameObject heart = StreetRig.Part(bar, "Heart");
            StreetRig.Deep(heart, 1, typeof(HeartWidget));
            return heart.GetComponent<HeartWidget>();
        }

        static void Tap(Vector2 position)
        {
            Input.SetTouches(new Touch { fingerId = 0, position = position, phase = TouchPhase.Began });
            PlayerLoop.RunFrame();
            Input.SetTouches(new Touch { fingerId = 0, position = position, phase = TouchPhase.Ended });
            PlayerLoop.RunFrame();
            Input.SetTouches();
        }

        [Theory]
        [InlineData(0, LoaderSceneType.LoaderSceneNew)]
        [InlineData(1, LoaderSceneType.LoaderMenuScene)]
        public void PlayLeadsIntoTheStreetAndTheDoorLaunchesFirstLevelOrMap(int levelsCompleted, LoaderSceneType loader)
        {
            StreetCameraLogic street = StreetScene(levelsCompleted);
            Assert.NotNull(Object.FindObjectOfType<NetworkManagerLogic>());
            Assert.NotNull(PopulateNeighborhood.myHouseData.houseObject);
            Assert.Equal(10, PopulateNeighborhood.Instance.unorderedNeighbourList.Count);

            street.titleScreen.OnPlayButtonClicked();
            PlayerLoop.RunFor(8, 0.1f);
            Assert.False(TitleScreen.initialTitleScreenAccess);

            Tap(new Vector2(Screen.width / 2, Screen.height / 2));
            PlayerLoop.RunFor(2, 0.1f);
            Assert.Equal(loader, LoaderSceneManager.Get().currentLoaderScene);
            Assert.Equal(levelsCompleted == 0 ? "Room1" : null, StaticGameData.levelLoaderData?.roomName);
        }
    }
}
