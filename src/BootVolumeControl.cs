/*
 * Starts a master volume snapshot at boot and applies the saved SFX and music levels to it, or
 * FMODManager's default when none are saved. It stays across scenes and exposes itself through
 * Instance; while it exists, FMODManager sends volume changes here instead of to its own snapshot.
 * Its setters only change snapshot parameters and leave saving to FMODManager.
 */
using UnityEngine;

public class BootVolumeControl : MonoBehaviour
{
	[FMODUnity.EventRef]
	public string masterSnapshotEvent = null;
	FMOD.Studio.EventInstance masterSnapshot;

	static BootVolumeControl instance = null;
    void Awake()
    {
        // The snapshot path comes from the inspector field, and the instance is created directly
        // rather than drawn from FMODManager's pool.
        masterSnapshot = FMODUnity.RuntimeManager.CreateInstance(masterSnapshotEvent);
		masterSnapshot.start();

		if (PlayerPrefs.HasKey(App.FMODManager.SfxVolumePlayerPrefsKey))
        {
			// Saved volumes are applied at boot; FMODManager.defaultSoundLevel is used when
			// nothing has been saved yet.
			masterSnapshot.setParameterValue("SFX Volume", PlayerPrefs.GetFloat(App.FMODManager.SfxVolumePlayerPrefsKey));
        }
        else
        {
            masterSnapshot.setParameterValue("SFX Volume", App.FMODManager.defaultSoundLevel);
        }

		if (PlayerPrefs.HasKey(App.FMODManager.BgmVolumePlayerPrefsKey))
        {
			masterSnapshot.setParameterValue("Music Volume", PlayerPrefs.GetFloat(App.FMODManager.BgmVolumePlayerPrefsKey));
        }
        else
        {
			masterSnapshot.setParameterValue("Music Volume", App.FMODManager.defaultSoundLevel);
        }

        // There is no check for multiply instances for now
        // because we added script for a single time
        instance = this;
        DontDestroyOnLoad(this);
    }

    public static BootVolumeControl Instance
    {
        get
        {
            return instance;
        }
    }

    void OnDisable()
    {
    }

    void OnDestroy()
    {
    }

    void Discard()
    {
		masterSnapshot.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

	public void SetSFXVolume(float volume)
    {
        masterSnapshot.setParameterValue("SFX Volume", volume);
    }

    public void SetMusicVolume(float volume)
    {
		masterSnapshot.setParameterValue("Music Volume", volume);
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
