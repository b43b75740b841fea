/*
 * A debug tool that drives the game through scene changes again and again, in one of four
 * transition patterns chosen from an IMGUI menu. Get creates a single instance that is kept across
 * scene loads, so crawl state survives each transition. Scenes report their arrival through
 * OnLevelSceneEntered, OnLevelSelectSceneEntered and OnSreetSceneEntered. While a crawl runs,
 * these start a coroutine that counts the step, waits delayBetweenScenes seconds and tells the
 * passed scene object to load the next scene, so the cycle continues as long as each new scene
 * reports its entry. The keys that toggle the menu and stop the crawl are read only while
 * crawlerEnabled is set.
 */
using System;
using System.Collections;
using Game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Util
{
	
	/// <summary>
	/// The scene crawler tests whether the engine is robust enough for a random monkey to break it.
	/// Ideally you should be able to switch at random between scenes without anything breaking.
	/// </summary>
	public class SceneCrawler : MonoBehaviour
	{
		/// <summary>
		/// Each mode names the two scene kinds the crawl alternates between, and the scene-entered
		/// handlers use it to pick the next hop.
		/// </summary>
		public enum Mode
		{
			LevelLevel,
			LevelSelectLevel,
			LevelSelectStreet,
			StreetLevel
		}
		
		private static SceneCrawler instance;
		
		public float delayBetweenScenes = 2.0f;
		
		private bool showMenu;
		
		private bool crawl;
		private Mode crawlMode;
		private int crawlCount;
		
		// GUI
		private GUIStyle fontStyleMain;
		private GUIStyle fontStyleShadow;
		
		bool crawlerEnabled;
		
		public static SceneCrawler Get ()
		{
			if (instance == null)
			{
				GameObject g = new GameObject ("SceneCrawler");
				instance = g.AddComponent<SceneCrawler> ();
				DontDestroyOnLoad (g);
			}

			return instance;
		}
		
        public void ShowMenu (bool show)
        {
          showMenu = show;
        }
        
		string GetCrawlStatus ()
		{
			// Integer division truncates, so 157,286,400 bytes shows as 150 MB and anything under
			// 1 MB shows as 0; false skips forcing a collection first.
			return "CrawlCount : " + crawlCount + " GCMem: " + (GC.GetTotalMemory (false) / 1024 / 1024) + "MB Mode: " + crawlMode;
		}
        

		public void OnGUI ()
		{
			if (showMenu)
			{
				// Styles are built lazily here because GUI.skin can only be read inside OnGUI;
				// they are then kept for later frames.
				if (fontStyleMain == null)
				{
					fontStyleMain = new GUIStyle (GUI.skin.label);
					fontStyleMain.fontSize = 20;
					fontStyleMain.fontStyle = FontStyle.Bold;
						
					fontStyleShadow = new GUIStyle (GUI.skin.label);
					fontStyleShadow.fontSize = 20;
					fontStyleShadow.fontStyle = FontStyle.Bold;
					fontStyleShadow.normal.textColor = Color.black;
				}
				
				GUILayout.BeginVertical(GUI.skin.box);
				
				GUILayout.TextField (GetCrawlStatus (), fontStyleMain);
				
				GUILayout.Space(60);
		
				if (GUILayout.Button("LEVEL -> LEVEL", GUILayout.Width(300f), GUILayout.Height(40.0f)))
				{
					crawlMode = Mode.LevelLevel;
					StartCrawl ();
				}
						
				GUILayout.Space(60);

				if (GUILayout.Button("LEVEL SELECT -> LEVEL", GUILayout.Width(300f), GUILayout.Height(40.0f)))
				{
					crawlMode = Mode.LevelSelectLevel;
					StartCrawl ();
				}
				
				GUILayout.Space(60);
				
				if (GUILayout.Button("LEVEL SELECT -> STREET", GUILayout.Width(300f), GUILayout.Height(40.0f)))
				{
					crawlMode = Mode.LevelSelectStreet;
					StartCrawl ();
				}
				
				GUILayout.Space(60);
				
				if (GUILayout.Button("STREET -> LEVEL", GUILayout.Width(300f), GUILayout.Height(40.0f)))
				{
					crawlMode = Mode.StreetLevel;
					StartCrawl ();
				}
				
				GUILayout.Space(60);
				
				if (GUILayout.Button("HIDE", GUILayout.Width(300f), GUILayout.Height(40.0f)))
				{
					showMenu = false;
				}
						
				GUILayout.Space(20);
				
				GUILayout.EndVertical();
			}
		}

		/// <summary>
		/// Only arms the flags; nothing moves until the next scene-entered call arrives.
		/// </summary>
		private void StartCrawl ()
		{
			Debug.Log("Begin crawl! " + crawlMode);
			crawl = true;
			crawlCount = 0;
		}
		
		/// <summary>
		/// Clearing crawl blocks further hops, but a coroutine that is already waiting still
		/// performs its scene change.
		/// </summary>
		private void StopCrawl ()
		{
			Debug.Log("End crawl! " + crawlMode);
			crawl = false;
			crawlCount = 0;
		}

		public void Update ()
		{
			if (!crawlerEnabled) return;
				
			if (Input.GetKeyUp (KeyCode.Escape))
			{
				StopCrawl ();
			}
			
			if (Input.GetKeyUp (KeyCode.Menu) || Input.GetKeyUp (KeyCode.F1))
			{
				ShowMenu (!showMenu);
			}
		}

		public void OnLevelSceneEntered (MatchLogic matchLogic)
		{
			if (crawl)
			{
				// In LevelLevel a level hops to another level; in LevelSelectLevel and StreetLevel
				// it leaves for that mode's other scene kind; LevelSelectStreet never passes
				// through a level, so it does nothing here.
				if (crawlMode == Mode.LevelLevel)
				{
					StartCoroutine ("FromLevelToLevel", matchLogic);
				}
				else if (crawlMode == Mode.LevelSelectLevel)
				{
					StartCoroutine ("FromLevelToLevelSelect", matchLogic);
				}
				else if (crawlMode == Mode.StreetLevel)
				{
					StartCoroutine ("FromLevelToStreet", matchLogic);
				}
			}
		}
		
		IEnumerator FromLevelToLevel (MatchLogic matchLogic)
		{
			Debug.Log ("From Level -> Level");
			Debug.Log (GetCrawlStatus ());
			
			// The count rises before the wait, so it counts hops started, not scenes loaded.
			crawlCount++;
			yield return new WaitForSeconds (delayBetweenScenes);
			
			// Alternates between level indices 2 and 3: from 2 it jumps to 3, and from any other
			// level it jumps to 2.
			if (matchLogic.globalLevelIdx == 2)
			{
				matchLogic.OnJumpToLevel (3);
			}
			else
			{
				matchLogic.OnJumpToLevel (2);
			}
		}

		IEnumerator FromLevelToLevelSelect (MatchLogic matchLogic)
		{
			Debug.Log ("From Level -> LevelSelect");
			Debug.Log (GetCrawlStatus ());
			
			crawlCount++;
			yield return new WaitForSeconds (delayBetweenScenes);
			
			// Passes an empty callback, so QuitGame runs with no follow-up action here.
			matchLogic.QuitGame (delegate() {});
		
		}

		IEnumerator FromLevelToStreet (MatchLogic matchLogic)
		{
			Debug.Log ("From Level -> Street");
			Debug.Log (GetCrawlStatus ());
			
			crawlCount++;
			yield return new WaitForSeconds (delayBetweenScenes);
			
			matchLogic.QuitGameToStreet (delegate() {});
		}
		
		public void OnLevelSelectSceneEntered (LevelSelect.LevelSelectLogic levelSelectLogic)
		{
			if (crawl)
			{
				// Level select leads to a level in LevelSelectLevel and to the street in
				// LevelSelectStreet; other modes ignore this scene.
				if (crawlMode == Mode.LevelSelectLevel)
				{
					StartCoroutine ("FromLevelSelectToLevel", levelSelectLogic);
				}
				else if (crawlMode == Mode.LevelSelectStreet)
				{
					StartCoroutine ("FromLevelSelectToStreet", levelSelectLogic);
				}
			}
		}
		
		IEnumerator FromLevelSelectToLevel (LevelSelect.LevelSelectLogic levelSelectLogic)
		{
			Debug.Log ("From LevelSelect -> Level");
			Debug.Log (GetCrawlStatus ());
			
			crawlCount++;
			yield return new WaitForSeconds (delayBetweenScenes);
			
			// Always launches the same level through LaunchLevel3, never a chosen index.
			levelSelectLogic.LaunchLevel3 ();
		}

		IEnumerator FromLevelSelectToStreet (LevelSelect.LevelSelectLogic levelSelectLogic)
		{
			Debug.Log ("From LevelSelect -> Street");
			Debug.Log (GetCrawlStatus ());
			
			crawlCount++;
			yield return new WaitForSeconds (delayBetweenScenes);
			
			levelSelectLogic.OnGoBack ();
		}
		
		public void OnSreetSceneEntered (Street.StreetCameraLogic streetCameraLogic)
		{
			if (crawl)
			{
				// The street goes back to level select in LevelSelectStreet and starts
				// FromStreetToLevel in StreetLevel; other modes ignore it.
				if (crawlMode == Mode.LevelSelectStreet)
				{
					StartCoroutine ("FromStreetToLevelSelect", streetCameraLogic);
				}
				else if (crawlMode == Mode.StreetLevel)
				{
					StartCoroutine ("FromStreetToLevel", streetCameraLogic);
				}
			}
		}
		
		IEnumerator FromStreetToLevelSelect (Street.StreetCameraLogic streetCameraLogic)
		{
			Debug.Log ("From Street -> Level Select");
			Debug.Log (GetCrawlStatus ());
			
			crawlCount++;
			yield return new WaitForSeconds (delayBetweenScenes);
			
			streetCameraLogic.LaunchLevelSelect ();
		}
		
	}
}
