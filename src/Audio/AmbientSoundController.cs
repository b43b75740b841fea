/*
 * Keeps one persistent ambient-sound prefab instance and one location event alive across scenes.
 * Get creates the controller on first use and subscribes it to scene loads. Each load calls
 * CreateAmbientSoundInstance, which builds the prefab and starts the event the first time, then
 * sets the Location parameter for two named scenes. SetLocation instead derives Location from a
 * room's position in the room list.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Audio
{
    public class AmbientSoundController : MonoBehaviour
    {
        static AmbientSoundController instance = null;

        GameObject ambientSoundPfab;
        GameObject ambientSoundInstance;

        App.FMODManager.ParamEventInstance locationEvent;

        public static AmbientSoundController Get()
        {
            if (instance == null)
            {
                GameObject go = new GameObject("AmbientSoundController");
                instance = go.AddComponent<AmbientSoundController>();
                SceneManager.sceneLoaded += instance.OnSceneWasLoaded;
                DontDestroyOnLoad(instance);
            }
            return instance;
        }

        public void Init()
        {
            CreateAmbientSoundInstance();
        }

        void OnDestroy()
        {
            SceneManager.sceneLoaded -= instance.OnSceneWasLoaded;
        }

        void LoadAmbientSoundPrefab()
        {
            if (ambientSoundPfab == null)
            {
                ambientSoundPfab = (GameObject)ResourcesUtility.Load("Prefabs/AmbientSoundEmitter/AmbientSounds");

                if (ambientSoundPfab == null)
                {
                    Debug.LogError("Error - failed to load ambient sounds prefab.");
                    return;
                }
            }
        }

        void CreateAmbientSoundInstance(string sceneName = "")
        {
            if (ambientSoundInstance == null)
            {
                LoadAmbientSoundPrefab();

                ambientSoundInstance = Instantiate(ambientSoundPfab);
                DontDestroyOnLoad(ambientSoundInstance);

                locationEvent = App.StaticGameData.FMODManager.GetEvent("event:/Street_Level/Location");
                locationEvent.Start();
            }

            // Only these two scene names change Location; any other scene keeps the last value.
            switch (sceneName)
            {
                case "AmbitiousStreet":
                    locationEvent.SetParameter("Location", 1);
                    break;
                case "LoaderMenuScene":
                    locationEvent.SetParameter("Location", 2);
                    break;
                default:
                    break;
            }
        }

        public void SetLocation(App.RoomSequence roomSeq)
        {
            int thisInd = App.StaticGameData.roomMetadata.rooms.IndexOf(roomSeq);
            int total = App.StaticGameData.roomMetadata.rooms.Count;

            // Creates the event here as well, since SetLocation may run before Init or any scene
            // load.
            if (locationEvent == null)
            {
                locationEvent = App.StaticGameData.FMODManager.GetEvent("event:/Street_Level/Location");
                locationEvent.Start();
            }

            // Places each room at the centre of its own slice of 0 to 1: with 4 rooms, index 1
            // gives 1/4 + 0.5/4 = 0.375. A room not in the list has IndexOf -1, which gives
            // -0.5/total.
            locationEvent.SetParameter("Location", ((float)thisInd / total) + (0.5f / total));
        }

        void DestroyAmbientSoundInstance()
        {
            if (ambientSoundInstance != null)
            {
                Destroy(ambientSoundInstance);
            }
        }

        void OnSceneWasLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            CreateAmbientSoundInstance(scene.name);
        }
    }

}
