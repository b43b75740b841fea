using System.Collections.Generic;
using App;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BootLanguageTests
    {
        [Fact]
        public void BootLoadsEnglishAndTheSettingsCarouselSwitchesLanguageWithEnglishAsFallback()
        {
            BootWorld.Fresh();
            Resources.Register("LanguageFiles/French", new TextAsset("<document><ShopOk>D'accord</ShopOk><BoosterSelectLevelName>Niveau {0}</BoosterSelectLevelName></document>"));

            // As GameBoot.PreloadLanguageDB and the first step of its DoWorkOnMainThread.
            LanguageStringDatabase database = new LanguageStringDatabase();
            database.PreloadLanguageResources();
            StaticGameData.languageDatabase = database;
            StaticGameData.languageDatabase.LoadCurrentLanguage();

            Assert.Equal("English", PlayerPrefs.GetString(LanguageStringDatabase.PlayerSelectedLanguageKey));
            Assert.Equal("OK", StringUtility.Translate("ShopOk"));
            Assert.Equal("Level 4", StringUtility.Translate("BoosterSelectLevelName", 4));

            LanguageCarouselComponent carousel = new GameObject("LanguageCarousel").AddComponent<LanguageCarouselComponent>();
            carousel.languages = new List<string> { "English", "French" };
            carousel.OnChange(1);

            Assert.Equal(1, carousel.GetInitialValue());
            Assert.Equal("D'accord", "ShopOk".Translate());
            Assert.Equal("Niveau 4", StringUtility.Translate("BoosterSelectLevelName", 4));
            Assert.Equal("Quit the game?", StringUtility.Translate("ExitConfirmation"));
            Assert.Equal("NoSuchKey", StringUtility.Translate("NoSuchKey"));
        }
    }
}
