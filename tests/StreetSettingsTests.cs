using System.Collections.Generic;
using System.Linq;
using App;
using App.UI;
using App.UI.Settings;
using Game;
using Game.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The settings screen, opened from the street, and its controls.
    /// </summary>
    public class StreetSettingsTests
    {
        const string FrenchXml = "<document><SettingsConnectFacebook>Connecter Facebook</SettingsConnectFacebook></document>";

        static GameObject SettingsPrefab()
        {
            GameObject screen = StreetRig.Asset("SettingsLandscape", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster), typeof(SettingsCanvasLogic));
            StreetRig.Dim(screen.GetComponent<SettingsCanvasLogic>());
            StreetRig.Part(screen, "Sfx", typeof(SettingsControlBar), typeof(SfxVolumeBarComponent));
            StreetRig.Part(screen, "Music", typeof(SettingsControlBar), typeof(MusicVolumeBarComponent));
            GameObject language = StreetRig.Part(screen, "Language", typeof(SettingsCarousel), typeof(LanguageCarouselComponent));
            language.GetComponent<SettingsCarousel>().iconList.AddRange(new[] { StreetRig.Sprite(), StreetRig.Sprite() });
            language.GetComponent<LanguageCarouselComponent>().languages.AddRange(new[] { "English", "French" });
            StreetRig.Part(screen, "Tilt", typeof(SettingsSwitch), typeof(TiltSwitchComponent));
            StreetRig.Part(screen, "MatchPreview", typeof(SettingsSwitch), typeof(MatchPreviewSwitchComponent));
            StreetRig.Part(screen, "Facebook", typeof(SettingsFBLoginButton), typeof(Util.Pulsation));
            screen.GetComponentInChildren<SettingsFBLoginButton>(true).animation = screen.GetComponentInChildren<Util.Pulsation>(true);
            return screen;
        }

        /// <summary>
        /// The settings screen opened from the street's settings button.
        /// </summary>
        static SettingsCanvasLogic OpenSettings(out Street.StreetCameraLogic street)
        {
            TestWorld.Fresh();
            Resources.Register("LanguageFiles/French", new TextAsset(FrenchXml));
            GameObject credits = StreetRig.Asset("CreditsLandscape", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster), typeof(CreditsCanvasLogic));
            StreetRig.Dim(credits.GetComponent<CreditsCanvasLogic>());
            StreetRig.Add(credits.GetComponent<CreditsCanvasLogic>().contentRect.gameObject, typeof(CanvasGroup), typeof(VerticalLayoutGroup));
            street = StreetRig.StreetScene(1, new Dictionary<UIPrefabKey, GameObject> { { UIPrefabKey.CreditsScreen, credits } });
            street.settingsCanvasPrefab = SettingsPrefab();
            Object.FindObjectOfType<LevelSelectCanvasLogic>().OnSettingsIconPressed();
            PlayerLoop.RunFor(1);
            return Object.FindObjectOfType<SettingsCanvasLogic>();
        }

        [Fact]
        public void SettingsScreenSetsSoundLanguageSwitchesAndShowsCredits()
        {
            Street.StreetCameraLogic street;
            SettingsCanvasLogic settings = OpenSettings(out street);
            Assert.True(street.inputDisabled);
            FMODManager fmod = StaticGameData.FMODManager;

            StreetRig.Tap(StreetRig.Find<SettingsControlBar>(settings, "Sfx").decButton);
            StreetRig.Tap(StreetRig.Find<SettingsControlBar>(settings, "Music").decButton);
            StreetRig.Tap(StreetRig.Find<SettingsControlBar>(settings, "Music").decButton);
            Assert.Equal(0.6f, fmod.masterSnapshot.GetParameter("SFX Volume"), 3);
            Assert.Equal(0.4f, fmod.masterSnapshot.GetParameter("Music Volume"), 3);

            StreetRig.Tap(StreetRig.Find<SettingsSwitch>(settings, "Tilt").switchButton);
            StreetRig.Tap(StreetRig.Find<SettingsSwitch>(settings, "MatchPreview").switchButton);
            Assert.True(TrainMatchPreviewer.PreviewerEnabled());
            Assert.Equal(0, PlayerPrefs.GetInt(TiltSwitchComponent.TiltOnPlayerPrefsKey));

            settings.OnCreditsClicked();
            PlayerLoop.RunFor(1);
            Assert.NotNull(UIManager.Instance.FindCanvas("Credits"));

            StreetRig.Tap(settings.exitButton);
            PlayerLoop.RunFor(2);
            Assert.Null(Object.FindObjectOfType<SettingsCanvasLogic>());
            Assert.False(street.inputDisabled);
            var sent = UnityEngine.Analytics.Analytics.SentEvents.Last(e => e.Key == "SettingsExited").Value;
            Assert.Equal(new object[] { 40, 60, true, false, true }, new[] { "music_volume", "sfx_volume", "credits_triggered", "tilt_on", "match_preview_on" }.Select(k => sent[k]));
        }

        [Fact]
        public void LanguageCarouselChangesTheTranslatedFacebookLabelLive()
        {
            Street.StreetCameraLogic street;
            SettingsCanvasLogic settings = OpenSettings(out street);
            TMP_Text label = StreetRig.Find<SettingsFBLoginButton>(settings, "Facebook").loginText;
            string english = label.text;

            StreetRig.Tap(StreetRig.Find<SettingsCarousel>(settings, "Language").incButton);
            PlayerLoop.RunFrame();

            Assert.Equal("French", PlayerPrefs.GetString(LanguageStringDatabase.PlayerSelectedLanguageKey));
            Assert.Equal("Connecter Facebook", label.text);
            Assert.NotEqual(english, label.text);
            // A text the language lacks is shown in English.
            Assert.Equal("Quit the game?", StringUtility.Translate("ExitConfirmation"));
        }
    }
}
