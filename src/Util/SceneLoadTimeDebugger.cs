/*
 * Measures how long scene loads take in real time. Callers mark the start with OnSceneLoadStart,
 * which stores realtimeSinceStartup under the scene name. Unity's sceneLoaded event then subtracts
 * it, passes the duration to OnSceneLoadEstimationComplete, optionally logs it and drops the
 * entry. Nothing is recorded unless activated is true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;


namespace Util
{
	public class SceneLoadTimeDebugger : MonoBehaviour
	{
		private static SceneLoadTimeDebugger instance;
		private Dictionary<string, float> sceneLoadTimestamps;
		
		public UnityAction <string, LoadSceneMode, float> OnSceneLoadEstimationComplete;
		
		public bool activated = false;
		public bool outputToConsole;
		
		public static SceneLoadTimeDebugger Get ()
		{
			if (instance == null)
			{
				GameObject g = new GameObject ("SceneLoadTimeDebugger");
				instance = g.AddComponent<SceneLoadTimeDebugger> ();
				DontDestroyOnLoad (g);
			}

			return instance;
		}
		
		public void Init ()
		{
		}
		
		private void Awake ()
		{
			// Awake runs immediately in Get's AddComponent, so if activated is set afterwards the
			// dictionary and handlers are set up on the first OnSceneLoadStart instead.
			if (!activated)
			{
				return;
			}
			
			sceneLoadTimestamps = new Dictionary<string, float> ();
			SceneManager.sceneLoaded += OnSceneWasLoaded;
			SceneManager.sceneUnloaded += OnSceneWasUnloaded;
		}

		public void OnSceneLoadStart (string sceneName)
		{
			if (!activated)
			{
				return;
			}
			
			// The null check keeps the handlers from being subscribed a second time when Awake has
			// already done it.
			if (sceneLoadTimestamps == null)
			{
				sceneLoadTimestamps = new Dictionary<string, float> ();
				SceneManager.sceneLoaded += OnSceneWasLoaded;
				SceneManager.sceneUnloaded += OnSceneWasUnloaded;
			}
			
			// A repeated start for the same name overwrites the timestamp, so only the latest
			// start is measured.
			if (sceneLoadTimestamps.ContainsKey (sceneName))
			{
				sceneLoadTimestamps[sceneName] = Time.realtimeSinceStartup;
			}
			else
			{
				sceneLoadTimestamps.Add (sceneName, Time.realtimeSinceStartup);
			}
			
			if (outputToConsole)
			{
				Debug.Log("Load start for scene: " + sceneName + ". Load started at: " + sceneLoadTimestamps[sceneName] + " s.");
			}
		}
		
		private void OnSceneWasLoaded (Scene scene, LoadSceneMode sceneLoadMode)
		{
			if (!activated)
			{
				return;
			}
			
			if (sceneLoadTimestamps.ContainsKey (scene.name))
			{
				// A load started at 10.0 s and finished at 12.5 s gives 2.5 s; scenes loaded
				// without a recorded start are ignored.
				float timeSpentLoading = Time.realtimeSinceStartup - sceneLoadTimestamps[scene.name];
				
				if (OnSceneLoadEstimationComplete != null)
				{
					OnSceneLoadEstimationComplete (scene.name, sceneLoadMode, timeSpentLoading);
				}
				
				if (sceneLoadTimestamps.ContainsKey (scene.name))
				{
					sceneLoadTimestamps.Remove (scene.name);
				}
				
				if (outputToConsole)
				{
					Debug.Log("Scene " + scene.name + " took " + timeSpentLoading + " s. to load. Load mode: " + sceneLoadMode + ". Load ended at: " + Time.realtimeSinceStartup + " s.");
				}
			}
		}
		
		private void OnSceneWasUnloaded(Scene scene)
		{
			// Logs every unload, whether or not activated or outputToConsole is set.
			Debug.Log("UnloadTest: Scene unloaded " + scene.name);
		}
	}
}
