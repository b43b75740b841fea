using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using App;
using App.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Decorating the player's house from the decorator panels.
    /// </summary>
    public class StreetDecoratorTests
    {
        static DecoratorLogic OpenDecorator()
        {
            TestWorld.Fresh();
            PopulateNeighborhood.myHouseData = null;
            DecoratorLogic decorator = StreetRig.Street(new Dictionary<UIPrefabKey, GameObject>());
            StaticGameData.CurrentProgressData.InventoryAdd(7);
            StaticGameData.CurrentProgressData.InventoryAdd(8);
            decorator.transform.root.gameObject.SetActive(true);
            PlayerLoop.RunFrame();
            PlayerLoop.RunFrame();
            StreetRig.Press(decorator.DecoratorOptionsButton);
            return decorator;
        }

        /// <summary>
        /// Taps the tab of the button's panel, then the button.
        /// </summary>
        static void Tap(DecoratorLogic decorator, string tab, string name)
        {
            StreetRig.Press(StreetRig.Find<UIButton>(decorator, tab));
            PlayerLoop.RunFrame();
            StreetRig.Press(StreetRig.Find<UIButton>(decorator, name));
        }

        static bool Shown(string part)
        {
            return DecoratorLogic.FindTransform(PopulateNeighborhood.myHouseData.houseObject.transform, part).gameObject.activeSelf;
        }

        static int SavedDoor()
        {
            string text = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerProgress.json"));
            return JsonDocument.Parse(text).RootElement.GetProperty("houseData")[4].GetInt32();
        }

        [Fact]
        public void DecoratorAppliesOwnedPartAndColourAndReportsOpenAndClose()
        {
            DecoratorLogic decorator = OpenDecorator();
            Assert.True(decorator.bBuilderUp);

            Tap(decorator, "Tab_Doors", "Button_Door_1");
            Tap(decorator, "Tab_Colors", "Button_Color_1");
            PlayerLoop.RunFrame();

            Assert.Equal(1, PopulateNeighborhood.myHouseData.door);
            Assert.Equal(1, PopulateNeighborhood.myHouseData.color);
            Assert.True(Shown("Door1") && !Shown("Door0"));
            Assert.Equal(1, SavedDoor());
            Assert.Equal("$ 100 000", PopulateNeighborhood.myHouseData.houseObject.GetComponentInChildren<PropertyValueDisplayController>().propertyDisplay.text);

            StreetRig.Press(decorator.DecoratorOptionsButton);
            Assert.False(decorator.bBuilderUp);
            var events = UnityEngine.Analytics.Analytics.SentEvents;
            Assert.Contains(events, e => e.Key == "DecoratorOpened");
            Assert.Equal(1, events.Last(e => e.Key == "DecoratorClosed").Value["house_changed"]);
        }

        [Theory]
        [InlineData("BUY_Door_2", "Door2", 12)]
        [InlineData("LOCKED_Door_3", "Door3", 9)]
        public void UnownedItemIsPreviewedNotAppliedAndLosesItsNewRibbon(string button, string part, int item)
        {
            DecoratorLogic decorator = OpenDecorator();
            Assert.Contains(item, StaticGameData.CurrentProgressData.newItems);

            Tap(decorator, "Tab_Doors", button);
            Assert.True(Shown(part));
            Assert.Equal(0, PopulateNeighborhood.myHouseData.door);
            Assert.DoesNotContain(item, StaticGameData.CurrentProgressData.newItems);
            Assert.Contains(item, StaticGameData.CurrentProgressData.previewedItems);

            StreetRig.Press(decorator.DecoratorOptionsButton);
            Assert.True(Shown("Door0") && !Shown(part));
            Assert.Equal(0, UnityEngine.Analytics.Analytics.SentEvents.Last(e => e.Key == "DecoratorClosed").Value["house_changed"]);
        }

        [Fact]
        public void HouseIsSavedAtMostEveryThreeSeconds()
        {
            DecoratorLogic decorator = OpenDecorator();
            Tap(decorator, "Tab_Doors", "Button_Door_1");
            PlayerLoop.RunFrame();
            Assert.Equal(1, SavedDoor());

            Tap(decorator, "Tab_Doors", "Button_Door_0");
            PlayerLoop.RunFor(2.5f, 0.1f);
            Assert.Equal(1, SavedDoor());
            PlayerLoop.RunFor(1, 0.1f);
            Assert.Equal(0, SavedDoor());
        }
    }
}
