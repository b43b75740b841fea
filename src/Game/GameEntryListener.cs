/*
 * Persistent MonoBehaviour that forwards app lifecycle events to the player stats tracker. Awake
 * keeps the object alive across scene loads and fetches the tracker. Start and resuming from pause
 * report entry, while pausing and quitting report exit.
 */
using UnityEngine;
using Util;
using App;
using Game;
using Game.Tiles;
using Game.Boosters;
using Game.Statistics;
using Facebook.Unity;
using Firebase.Messaging;

namespace Game
{
	public class GameEntryListener : MonoBehaviour
	{

        private PlayerStatsController playerTracker;
		/// <summary>
		/// Set to false after the exit has been recorded, so the quit requested again is not
		/// cancelled.
		/// </summary>
		private bool allowAnalyticsFinalEvent = true;

		public GameEntryListener()
		{
		}


		// ------------------------------------------------------------------------
        void Awake()
        {
            Debug.Log("Game entry Awake @" + Time.realtimeSinceStartup+"s.");

			DontDestroyOnLoad( this.gameObject );
            // Fetched in Awake so that Start and the pause handler already have the tracker.
            playerTracker = PlayerStatsController.Get();

            Debug.Log("Game entry Awake end @" + Time.realtimeSinceStartup+ "s.");
        }

        void Start()
        {
            Debug.Log("Game entry Start @" + Time.realtimeSinceStartup + "s.");

            playerTracker.OnGameEntered();
            Debug.Log("Game entry Start end @" + Time.realtimeSinceStartup + "s.");
        }

        void OnApplicationPause(bool pause)
        {
            // pause is false when the app resumes, so each resume counts as a new entry.
            if (!pause)
                playerTracker.OnGameEntered();
            else
                playerTracker.OnGameExited();
        }

        void OnApplicationQuit()
		{
			// The first quit is cancelled so the exit event can be recorded. The flag is then
			// cleared and quit requested again, which takes the path that does nothing.
			if (allowAnalyticsFinalEvent) 
			{
                Application.CancelQuit ();
                playerTracker.OnGameExited();
                allowAnalyticsFinalEvent = false;
                Application.Quit ();
			}
		} 

	}
}
