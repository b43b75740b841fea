using System.Linq;
using App;
using Audio;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BootAudioTests
    {
        /// <summary>
        /// Takes the index-th instance whose description path matches, in the order
        /// CreatedInstances lists them; ElementAt throws when fewer exist, which fails the test.
        /// </summary>
        static EventInstance Instance(string path, int index = 0)
        {
            return StudioStandIn.CreatedInstances.Where(i => { EventDescription d; string p; i.getDescription(out d); d.getPath(out p); return p == path; }).ElementAt(index);
        }

        static PLAYBACK_STATE State(EventInstance instance)
        {
            PLAYBACK_STATE state;
            instance.getPlaybackState(out state);
            return state;
        }

        /// <summary>
        /// value starts at 0 and is passed by ref, so 0 comes back if getValue leaves it unchanged.
        /// </summary>
        static float Parameter(EventInstance instance, string name)
        {
            ParameterInstance parameter;
            float value = 0;
            instance.getParameter(name, out parameter);
            parameter.getValue(ref value);
            return value;
        }

        [Fact]
        public void FMODManagerPlaysEventsFromItsPoolsAndKeepsVolumes()
        {
            BootWorld.Fresh();
            BootWorld.RegisterFMODManager("snapshot:/VolumeControl", "event:/UI/Door");

            // As GameBoot.InitFMOD does.
            GameObject fmodObject = (GameObject)Object.Instantiate(ResourcesUtility.Load("Prefabs/Game/FMODManager", false));
            FMODManager manager = fmodObject.GetComponent<FMODManager>();
            StaticGameData.fmodManager = manager;
            manager.Initialize();

            EventInstance snapshot = Instance("snapshot:/VolumeControl");
            Assert.Equal(PLAYBACK_STATE.PLAYING, State(snapshot));
            // The snapshot must already be playing after Initialize, with its starting SFX Volume
            // set.
            Assert.Equal(0.8f, Parameter(snapshot, "SFX Volume"));
            // One call must reach both the snapshot's Music Volume parameter and PlayerPrefs, so
            // the volume is kept across runs.
            manager.SetMusicVolume(0.25f);
            Assert.Equal(0.25f, Parameter(snapshot, "Music Volume"));
            Assert.Equal(0.25f, PlayerPrefs.GetFloat(FMODManager.BgmVolumePlayerPrefsKey));

            // Three triggers on one path: the second instance created for it must be playing.
            manager.TriggerEvent("event:/UI/Door");
            manager.TriggerEvent("event:/UI/Door");
            manager.TriggerEvent("event:/UI/Door");
            Assert.Equal(PLAYBACK_STATE.PLAYING, State(Instance("event:/UI/Door", 1)));
            // Once the first instance finishes, the pool must hand exactly that instance back, and
            // a second request right after must give none.
            StudioStandIn.FinishPlaying(Instance("event:/UI/Door"));
            Assert.Same(Instance("event:/UI/Door"), manager.GetEvent("event:/UI/Door").eventInstance);
            Assert.Null(manager.GetEvent("event:/UI/Door").eventInstance);
            // A path with no pool gives no instance, and triggering it must not throw.
            Assert.Null(manager.GetEvent("event:/UI/NoPool").eventInstance);
            manager.TriggerEvent("event:/UI/NoPool");
        }

        [Fact]
        public void MusicSwitchesTracksAndAmbienceFollowsTheSceneAndRoom()
        {
            BootWorld.Fresh();
            // The music controller is a plain singleton: it outlives the world's reset.
            typeof(MusicController).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            BootWorld.RegisterFMODManager("event:/Game_Music_Root", "event:/Map_Music", "event:/Street_Music", "event:/Game_Music_Fast", "event:/Street_Level/Location");
            Resources.Register("Prefabs/AmbientSoundEmitter/AmbientSounds", new GameObject("AmbientSounds"));

            MusicController music = MusicController.Get();
            // Fast then Map: Fast keeps playing and Map stays stopped until a frame has run.
            music.Play(MusicController.MusicType.Fast);
            music.Play(MusicController.MusicType.Map);
            Assert.Equal(PLAYBACK_STATE.PLAYING, State(Instance("event:/Game_Music_Fast")));
            Assert.Equal(PLAYBACK_STATE.STOPPED, State(Instance("event:/Map_Music")));
            // With no infinite hearts running the fast track ends and the queued music starts.
            PlayerLoop.RunFrame();
            Assert.Equal(PLAYBACK_STATE.PLAYING, State(Instance("event:/Map_Music")));
            music.Play(MusicController.MusicType.Game);
            // The Game track is checked only after 0.2 seconds of frames, so the switch is not
            // expected to be immediate.
            PlayerLoop.RunFor(0.2f);
            Assert.Equal(PLAYBACK_STATE.PLAYING, State(Instance("event:/Game_Music_Root")));

            AmbientSoundController.Get().Init();
            EventInstance location = Instance("event:/Street_Level/Location");
            Assert.Equal(PLAYBACK_STATE.PLAYING, State(location));
            // Loading the street scene additively and running a frame must move Location to 1, and
            // SetLocation with the first room must then set it to 0.5.
            SceneManager.LoadScene("AmbitiousStreet", LoadSceneMode.Additive);
            PlayerLoop.RunFrame();
            Assert.Equal(1f, Parameter(location, "Location"));
            AmbientSoundController.Get().SetLocation(StaticGameData.roomMetadata.rooms[0]);
            Assert.Equal(0.5f, Parameter(location, "Location"));
        }
    }
}
