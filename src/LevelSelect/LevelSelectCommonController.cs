/*
 * Keeps one LevelSelectCommonController, loaded on demand as the additive LevelSelectCommon scene,
 * and shows or hides its child objects depending on whether LevelSelectMain is loaded. Get starts
 * the async load on its first call and returns null until Awake in the loaded scene sets the
 * instance. After that, scene load and unload events toggle the children.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace LevelSelect
{
	public class LevelSelectCommonController : MonoBehaviour {
	
	public static LevelSelectCommonController Get() 
	{
		// Callers must poll, since Get returns null while the load runs, and a later call does not
		// start a second load while loadInProgress stays true.
		if (instance == null && !loadInProgress)
		{
			Util.SceneLoadTimeDebugger.Get().OnSceneLoadStart("LevelSelectCommon");
			levelSelectCommonAsyncLoad = SceneManager.LoadSceneAsync("LevelSelectCommon", LoadSceneMode.Additive);
			loadInProgress = true;
		}

		return instance; 
	}
	
	public List<GameObject> pathNodesRoots;
	
	public List<Util.CatmullRomTrackLogic> cameraPaths;

	private static LevelSelectCommonController instance = null;

	public static bool loadInProgress = false;
	public static AsyncOperation levelSelectCommonAsyncLoad = null;

	private void Awake() 
	{
		instance = gameObject.GetComponent<LevelSelectCommonController>();
		SceneManager.sceneLoaded += instance.OnSceneLoaded;
		SceneManager.sceneUnloaded += instance.OnSceneUnloaded;
	}

	private void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
		SceneManager.sceneUnloaded -= OnSceneUnloaded;
	}
	/// <summary>
	/// LevelSelectMain may have loaded before Awake subscribed to sceneLoaded, so that event would
	/// not fire for it; this scan sets the children's state for that case.
	/// </summary>
	private void Start() 
	{
		bool levelSelectMainLoaded = false;
		for(int i = 0; i < SceneManager.sceneCount; ++i)
		{
			if(SceneManager.GetSceneAt(i).name == "LevelSelectMain")
			{
				levelSelectMainLoaded = true;
			}
		}
		
		if(levelSelectMainLoaded)
		{
			EnableChildren(true);
		}
		else
		{
			EnableChildren(false);
		}
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
	{
		if(scene.name == "LevelSelectMain")
		{
			EnableChildren(true);
		}
	}

	private void OnSceneUnloaded(Scene scene)
	{
		if(scene.name == "LevelSelectMain")
		{
			EnableChildren(false);
		}
	}

	public void ActivateCommons(bool activate)
	{
		EnableChildren(activate);
	}

	public void EnableChildren(bool enable)
	{
		for(int i = 0; i < transform.childCount; ++i)
		{
			transform.GetChild(i).gameObject.SetActive(enable);
		}
	}

}
}
