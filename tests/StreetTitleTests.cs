/*
 * These tests build the street through StreetRig on a freshly reset world and then drive it the
 * way a player would: the title screen's Play handler, screen taps, key presses and tutorial
 * buttons, with frames advanced by PlayerLoop between steps. Each test takes the error list from
 * BootWorld.Errors before building the scene and checks at the end that nothing was added to it.
 * The numeric argument to StreetScene decides the path taken: with 1 no tutorial follows Play, and
 * with 0 the first-visit street tutorial runs and ends by launching a level.
 */
using System.Collections.Generic;
using App;
using App.UI;
using Game;
using Game.Tutorial;
using Game.UI;
using Street;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The street scene, its title screen and the door into the levels; the street's
    /// first-visit tutorial.
    /// </summary>
    public class StreetTitleTests
    {
        /// <summary>
        /// Simulates one finger tap at a screen point. A Began touch is held for one frame and an
        /// Ended touch for the next, so code checking either phase sees it. The touch list is then
        /// emptied so the finger is not reported on later frames.
        /// </summary>
        static void Tap(Vector2 position)
        {
            Input.SetTouches(new Touch { fingerId = 0, position = position, phase = TouchPhase.Began });
            PlayerLoop.RunFrame();
            Input.SetTouches(new Touch { fingerId = 0, position = position, phase = TouchPhase.Ended });
            PlayerLoop.RunFrame();
            Input.SetTouches();
        }

        [Fact]
        public void PlayLeadsIntoTheStreetAndTheDoorOpensTheMap()
        {
            TestWorld.Fresh();
            List<string> errors = BootWorld.Errors();
            // The checks that follow show what the scene has set up before any input: a network
            // manager, the player's house object, and ten neighbours in the unordered list.
            StreetCameraLogic street = StreetRig.StreetScene(1, new Dictionary<UIPrefabKey, GameObject>());
            Assert.NotNull(Object.FindObjectOfType<NetworkManagerLogic>());
            Assert.NotNull(PopulateNeighborhood.myHouseData.houseObject);
            Assert.Equal(10, PopulateNeighborhood.Instance.unorderedNeighbourList.Count);

            street.titleScreen.OnPlayButtonClicked();
            // Gives the title screen's transition time to play out before its flags and the
            // tutorial state are read.
            PlayerLoop.RunFor(8, 0.1f);
            // Pressing Play clears the first-access flag, and with a first argument of 1 no
            // tutorial is started.
            Assert.False(TitleScreen.initialTitleScreenAccess);
            Assert.Equal(TutorialType.None, street.GetActiveTutorialType());

            // A tap at the screen centre is what reaches the door here.
            Tap(new Vector2(Screen.width / 2, Screen.height / 2));
            PlayerLoop.RunFor(2, 0.1f);
            Assert.Equal(LoaderSceneType.LoaderMenuScene, LoaderSceneManager.Get().currentLoaderScene);
            // With no level loader data, the tap opened the menu loader scene without choosing a
            // level. The first-visit test below instead ends with Room1 set.
            Assert.Null(StaticGameData.levelLoaderData);
            Assert.Empty(errors);
        }

        /// <summary>On a later visit the title screen is skipped, and its debug skip key still works.</summary>
        [Fact]
        public void ALaterVisitSkipsTheTitleScreenAndItsSkipKeyStillWorks()
        {
            TestWorld.Fresh();
            List<string> errors = BootWorld.Errors();
            // The extra true argument makes the scene start with the title logo already hidden.
            StreetCameraLogic street = StreetRig.StreetScene(1, new Dictionary<UIPrefabKey, GameObject>(), true);
            Assert.False(street.titleScreen.logoElements.gameObject.activeSelf);

            // S is held for one frame and released on the next. A LevelSelectUI canvas at unit
            // scale is taken as the sign that level select came up.
            Input.SetKey(KeyCode.S, true);
            PlayerLoop.RunFrame();
            Input.SetKey(KeyCode.S, false);
            PlayerLoop.RunFrame();
            Assert.Equal(Vector3.one, UIManager.Instance.FindCanvas("LevelSelectUI").transform.localScale);
            Assert.Empty(errors);
        }

        [Fact]
        public void AFirstVisitRunsTheStreetTutorialWhoseTapZoneLaunchesTheFirstLevel()
        {
            TestWorld.Fresh();
            List<string> errors = BootWorld.Errors();
            // A first argument of 0 gives the first-visit path: after Play, the FirstTimeStreet
            // tutorial is active.
            StreetCameraLogic street = StreetRig.StreetScene(0, new Dictionary<UIPrefabKey, GameObject>());

            street.titleScreen.OnPlayButtonClicked();
            PlayerLoop.RunFor(8, 0.1f);
            Assert.Equal(TutorialType.FirstTimeStreet, street.GetActiveTutorialType());
            TutorialCanvasLogic canvas = Object.FindObjectOfType<TutorialCanvasLogic>();
            Assert.Equal("Earn stars in levels to open new rooms.", canvas.contentCtrl.infoText.text);

            // A tap on the dimmed street goes on to the tap zone over the door, whose tap launches
            // the first level.
            canvas.vignetteImage.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            PlayerLoop.RunFor(2, 0.1f);
            // The tap zone is read from the canvas model only after the vignette tap and two
            // frames, once the tutorial has reached that step.
            canvas.Model.tapZone.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            PlayerLoop.RunFor(3, 0.1f);
            // The tutorial path loads the new loader scene with Room1 and stores 1 under the
            // street's first-experience key.
            Assert.Equal(LoaderSceneType.LoaderSceneNew, LoaderSceneManager.Get().currentLoaderScene);
            Assert.Equal("Room1", StaticGameData.levelLoaderData.roomName);
            Assert.Equal(1, PlayerPrefs.GetInt(StreetCameraLogic.StreetFirstExpTutoKey));
            Assert.Empty(errors);
        }
    }
}
