/*
 * Builds and runs a developer menu over the live game, offering different buttons for a match, the
 * street camera scene or the level select scene. Show detects which of these scenes is loaded,
 * activates the canvas and rebuilds its buttons through CreateButtonsForContext. Each button
 * handler changes game state (progress, currency, lives, time scale, purchasing mode, level
 * loading) and then usually rebuilds the buttons so their labels show the new values. Two pages
 * split the buttons, and the unlock counters are static, so every instance of the menu shares
 * them.
 */
using System.IO;
using System.Linq;
using App;
using App.Purchases;
using App.UI;
using Game;
using Game.Boosters;
using Game.Rewards;
using UnityEngine;
using UnityEngine.UI;

namespace DevMenu
{
	public class InGameDevMenuCanvasLogic : DevMainMenuCanvasLogic
	{

		/// <summary>
		/// Transform rotated by UpdateOrientation each time the menu is shown, so the buttons stay
		/// upright for the device orientation.
		/// </summary>
		public GameObject orientator;

		private bool inLevel;
		private bool inStreet;
		private bool inLevelSelect;

		/// <summary>
		/// Zero-based page index, kept between 0 and maxPages - 1 by the page buttons; page 0 holds
		/// the progress and currency buttons, page 1 the tools and text inputs.
		/// </summary>
		private int activePage;
		private int maxPages = 2;

		/// <summary>
		/// Static and shared by all instances; -1 means "All" in the button label, and the minus
		/// buttons never take it below -1.
		/// </summary>
		public static int keysToUnlock = -1;
		public static int lvlsToUnlock = -1;

		/// <summary>
		/// Overrides the base Awake with an empty body, so none of the base class setup runs for
		/// this menu.
		/// </summary>
		public override void Awake()
		{
		}

		public void Show( bool show )
		{
			UpdateOrientation();

			// Each flag is true when an object of that scene type exists; they are read again on
			// every call, so they follow scene changes.
			inLevel = FindObjectOfType<MatchLogic>() == null ? false : true;
			inStreet = FindObjectOfType<TMP_Street_CameraController>() == null ? false : true;
			inLevelSelect = FindObjectOfType<LevelSelect.LevelSelectSceneRootLogic>() == null ? false : true;

			var validContext = inLevel || inStreet || inLevelSelect;
			// Outside the three known scenes a request to show is ignored, but a request to hide
			// is still honoured by the else branch.
			if ( validContext )
			{
				this.gameObject.SetActive( show );
				if ( show )
				{
					CreateButtonsForContext();
				}
			}
			else if ( !show )
			{
				// No matter what, allow the player to shut off the menu
				this.gameObject.SetActive( show );
			}
		}

		public void ClearButtons()
		{
			// Destroy all existing buttons
			foreach ( var container in buttonListContainers )
			{
				// Destroy only takes effect at the end of the frame, so childCount and GetChild
				// stay stable while this loop runs.
				for ( var i = 0; i < container.transform.childCount; i++ )
				{
					Destroy( container.transform.GetChild( i ).gameObject );
				}
			}
		}

		private void CreateButtonsForContext()
		{
			ClearButtons();

			// Level specific buttons
			if ( inLevel )
			{
				// -----------------------------------------------------
				// Create "next level" and "Previous level" buttons
				// -----------------------------------------------------
				var matchLogic = FindObjectOfType<MatchLogic>();
				// Negative indices mark levels outside the story sequence, and those get no next
				// or previous buttons.
				var myLevelIdx = matchLogic.globalLevelIdx;
				// Only create these buttons for story levels
				if ( myLevelIdx > -1 && activePage == 0 )
				{
					// Labels are 1-based: with globalLevelIdx 4 the next label reads "(6)" for
					// index 5, and the previous label reads "(4)" for index 3, floored at index 0.
					var b = myLevelIdx + 1;
					AddButton( 1, "Go to Next Level (" + ( b + 1 ) + ")", OnGoToNextLevel );
					b = Mathf.Max( 0, myLevelIdx - 1 );
					AddButton( 1, "Go to Prev Level (" + ( b + 1 ) + ")", OnGoToPrevLevel );
				}
			}

			if ( inLevel || inStreet || inLevelSelect )
			{
				// -----------------------------------------------------
				// Create buttons that are valid for either level context or outside of level context
				// -----------------------------------------------------

				var progData = StaticGameData.CurrentProgressData;

				if ( activePage == 0 )
				{
					AddButton( 2, "+", OnIncLevelsToUnlock );
					AddButton( 0, "-", OnDecLevelsToUnlock );
					AddButton( 2, "+", OnIncKeysToUnlock );
					AddButton( 0, "-", OnDecKeysToUnlock );
				}
				// The page arrows are added on every page; the other buttons depend on activePage.
				AddButton( 0, "<", OnPrevPage );
				AddButton( 2, ">", OnNextPage );

				if ( activePage == 0 )
				{
					// Labels read the shared static counters, so each plus or minus press triggers
					// a rebuild to show the new count.
					AddButton( 1, "Unlock Levels" + ( lvlsToUnlock == -1 ? " All" : " (" + lvlsToUnlock + ")" ), OnClickUnlockAllLevelsInGame );
					AddButton( 1, "Unlock Keys" + ( keysToUnlock == -1 ? " All" : " (" + keysToUnlock + ")" ), OnClickUnlockAllKeysInGame );

					AddButton( 1, "Erase Progression", OnClickEraseSaveDataInGame );

					// Values in the labels are read once per rebuild, which is why each add or
					// remove handler calls CreateButtonsForContext afterwards.
					var currentHealth = StaticGameData.EnergyTimeKeeper.CurrentLives;
					AddButton( 1, "Add life (Current:" + currentHealth + ")", OnAddLife );
					AddButton( 1, "Remove life (Current:" + currentHealth + ")", OnRemoveLife );

					var sc = progData.GetSCAmount();
					AddButton( 1, "+Coins (Total:" + sc + ")", OnAddSoftCurrency );
					AddButton( 1, "-Coins (Total:" + sc + ")", OnRemoveSoftCurrency );

					var hc = progData.GetHCAmount();
					AddButton( 1, "+Gems (Total:" + hc + ")", OnAddHardCurrency );
					AddButton( 1, "-Gems (Total:" + hc + ")", OnRemoveHardCurrency );

					AddButton( 1, "WIN", OnWin );

					AddButton( 1, "Exit dev menu", OnExistInGameDevMenu );
				}
				else if ( activePage == 1 )
				{
					AddButton( 1, "IAP Mode: " + IAPManager.purchasingMode, OnIAPModeToggle );
					AddButton( 1, "Toggle FPS", OnToggleFPS );

					AddButton( 1, "Speed: " + Time.timeScale + "x. Increase", IncreaseGameSpeed );
					AddButton( 1, "Speed: " + Time.timeScale + "x. Decrease", DecreaseGameSpeed );

					AddInputWithConfirm( 1, "Give Reward", OnConfirmRewardIssue );
					AddInputWithConfirm( 1, "Add Prop Value", OnConfirmPropertyValueAdd );
					AddInputWithConfirm( 1, "Set star count", OnConfirmStarCount );
					AddInputWithConfirm( 1, "Unlock Levels", OnConfirmUnlockLevelCount );

					AddButton( 1, "Exit dev menu", OnExistInGameDevMenu );
				}
			}
		}

		void OnClickUnlockAllLevelsInGame()
		{
			// "All" (-1) becomes 1000 and is written back into the static counter, so the label
			// shows "(1000)" on the next rebuild; a count of 5 passes 4 to UnlockLevelUpTo.
			lvlsToUnlock = lvlsToUnlock == -1 ? 1000 : lvlsToUnlock;
			UnlockLevelUpTo( lvlsToUnlock - 1 );
			RefreshLevelSelect();
		}

		void OnClickUnlockAllKeysInGame()
		{
			OnClickUnlockAllKeys();
			RefreshLevelSelect();
		}

		/// <summary>
		/// Only acts in the level select scene, where it calls OnConfirmUnlockAllLevels so that
		/// scene responds to the changed progress.
		/// </summary>
		void RefreshLevelSelect()
		{
			if ( inLevelSelect )
			{
				var ls = FindObjectOfType<LevelSelect.LevelSelectLogic>();
				ls.OnConfirmUnlockAllLevels();
			}
		}

		void OnClickEraseSaveDataInGame()
		{
			OnClickEraseSaveData();
			if ( inLevelSelect )
			{
				var ls = FindObjectOfType<LevelSelect.LevelSelectLogic>();
				ls.OnConfirmUnlockAllLevels();
			}
		}

		void OnIncLevelsToUnlock()
		{
			lvlsToUnlock++;
			CreateButtonsForContext();
		}

		void OnDecLevelsToUnlock()
		{
			// The guard stops the counter at -1 ("All"): from 0 one press gives -1, and later
			// presses leave it there.
			if ( lvlsToUnlock >= 0 )
			{
				lvlsToUnlock--;
			}
			CreateButtonsForContext();
		}

		void OnIncKeysToUnlock()
		{
			keysToUnlock++;
			CreateButtonsForContext();
		}

		void OnDecKeysToUnlock()
		{
			if ( keysToUnlock >= 0 )
			{
				keysToUnlock--;
			}
			CreateButtonsForContext();
		}

		void OnExistInGameDevMenu()
		{
			Show( false );
		}

		private void OnGoToNextLevel()
		{
			OnGoToNextLevel(true);
		}

		private void OnGoToPrevLevel()
		{
			OnGoToNextLevel( false );
		}

		/// <summary>
		/// Serves both the next and the previous level buttons. It clamps the target index at 0, so
		/// going back from level 0 reloads level 0, and it stops without any change when no room
		/// holds the target index.
		/// </summary>
		private void OnGoToNextLevel(bool forward)
		{
			var matchLogic = FindObjectOfType<MatchLogic>();

			// If we're NOT currently in a story level, then silently return
			if (matchLogic.globalLevelIdx < 0)
			{
				return;
			}

			// Get local/global level index this level
			var globalLevelIdx = matchLogic.globalLevelIdx;

			// Fetch the next level
			if ( forward )
			{
				globalLevelIdx++;
			}
			else
			{
				globalLevelIdx--;
			}
			globalLevelIdx = Mathf.Max( 0, globalLevelIdx );
			var room = StaticGameData.roomMetadata.GetRoomForGlobalLevelIdx(globalLevelIdx);

			// Only proceed if there's a next level
			if (room != null)
			{
				// Get that level-name
				var levelAtts = StaticGameData.roomMetadata.GetLevelAttributes( globalLevelIdx );
				var localIdx = levelAtts.localIdx;
				var levelFilename = room.levels[localIdx];
				// Builds the scene name from the level file name without its extension, placed
				// under "LevelFiles/".
				var sceneName = "LevelFiles/" + Path.GetFileNameWithoutExtension(levelFilename);

				// Clean-up
				UIManager.Instance.DestroyAllCanvases();
				GlobalProjectorManager.Get().ClearRendererMaterialCache();
				Resources.UnloadUnusedAssets();
				System.GC.Collect();
				StaticGameData.FMODManager.Cleanup();

				// Load next level
				matchLogic.ClearGame();
				StaticGameData.LaunchLevelWithLoaderNew( sceneName, room.name, localIdx );

				// If the new loader scene is already preloaded, the current game is finalised and
				// that loader is launched; otherwise the load started by LaunchLevelWithLoaderNew
				// carries on alone.
				LoaderSceneManager.Get().ForcePreloadedSceneIntegration();
				// Hot swap game scenes or do a normal level load/setup
				if ( LoaderSceneManager.Get().IsLoaderScenePreloaded( LoaderSceneType.LoaderSceneNew ) )
				{
					matchLogic.FinalizeGameQuit();
					LoaderSceneManager.Get().LaunchLoaderScene( LoaderSceneType.LoaderSceneNew, LoaderTrigger.Level );
				}
			}
		}

		void OnAddLife()
		{
			StaticGameData.EnergyTimeKeeper.AddLife( 1, Game.Statistics.EnergyGainSource.DevAdd );
			CreateButtonsForContext();
		}

		void OnRemoveLife()
		{
			// Removing a life is AddLife with -1, booked under the same DevAdd source as an added
			// life.
			StaticGameData.EnergyTimeKeeper.AddLife( -1, Game.Statistics.EnergyGainSource.DevAdd );
			CreateButtonsForContext();
		}

		void OnAddSoftCurrency()
		{
			PlayerProgressData progData = StaticGameData.CurrentProgressData;
			progData.AddSCAmount( 100, Game.Statistics.CoinGainSource.DevAdd );
			CreateButtonsForContext();
		}

		void OnRemoveSoftCurrency()
		{
			PlayerProgressData progData = StaticGameData.CurrentProgressData;
			// Coins change by 100 and gems by 10 per press; removal passes a negative amount to
			// the same add method.
			progData.AddSCAmount( -100, Game.Statistics.CoinGainSource.DevAdd );
			CreateButtonsForContext();
		}

		void OnAddHardCurrency()
		{
			PlayerProgressData progData = StaticGameData.CurrentProgressData;
			progData.AddHCAmount( 10, Game.Statistics.GemGainSource.DevAdd );
			CreateButtonsForContext();
		}

		void OnRemoveHardCurrency()
		{
			PlayerProgressData progData = StaticGameData.CurrentProgressData;
			progData.AddHCAmount( -10, Game.Statistics.GemGainSource.DevAdd );
			CreateButtonsForContext();
		}

		void OnClearCleanerInventory()
		{
			// Keys are copied to an array first because writing to a dictionary while enumerating
			// its Keys throws in .NET.
			var dict = StaticGameData.CurrentProgressData.boosterInventory;
			var keys = dict.Keys.ToArray();
			foreach ( Booster.BoosterType key in keys )
			{
				dict[key] = 0;
			}
		}

		void OnToggleFPS()
		{
			StaticGameData.ShowFPSLabel( !StaticGameData.FPSLabelVisible() );
		}

		void OnToggleShadows()
		{
			GlobalProjectorManager.Get().ShadowsOn = !GlobalProjectorManager.Get().ShadowsOn;
		}

		void OnToggleChars()
		{
			// FindObjectsOfTypeAll also returns inactive objects, so presets that were switched
			// off can be switched back on.
			var animPresets =
				Resources.FindObjectsOfTypeAll<CharacterAnimationPreset>();
			foreach ( var cap in animPresets )
			{
				// Objects named with "_Opt_" or "_NonOpt_" are hidden, and every other preset
				// flips its active state.
				if ( cap.gameObject.name.Contains( "_Opt_" ) || cap.gameObject.name.Contains( "_NonOpt_" ) )
				{
					cap.gameObject.SetActive( false );
				}
				else
				{
					cap.gameObject.SetActive( !cap.gameObject.activeInHierarchy );
				}
			}
		}

		void OnToggleCharsOpt()
		{
			var animPresets =
				Resources.FindObjectsOfTypeAll<CharacterAnimationPreset>();
			foreach ( var cap in animPresets )
			{
				// Shows or hides only the "_Opt_" presets and hides every other preset; the method
				// below does the same for "_NonOpt_".
				if ( cap.gameObject.name.Contains( "_Opt_" ) )
				{
					cap.gameObject.SetActive( !cap.gameObject.activeInHierarchy );
				}
				else
				{
					cap.gameObject.SetActive( false );
				}
			}
		}

		void OnToggleCharsNonOpt()
		{
			var animPresets =
				Resources.FindObjectsOfTypeAll<CharacterAnimationPreset>();
			foreach ( var cap in animPresets )
			{
				if ( cap.gameObject.name.Contains( "_NonOpt_" ) )
				{
					cap.gameObject.SetActive( !cap.gameObject.activeInHierarchy );
				}
				else
				{
					cap.gameObject.SetActive( false );
				}
			}
		}

		void OnToggleHUD()
		{
			var uiManager = UIManager.Instance;
			if ( uiManager != null )
			{
				uiManager.gameObject.SetActive( !uiManager.gameObject.activeInHierarchy );
			}

		}

		/// <summary>
		/// Steps grow with speed: below 0.5 the step is 0.1, from 0.5 to under 1 it is 0.25, and
		/// from 1 upward it is 0.5 with no upper limit.
		/// </summary>
		void IncreaseGameSpeed()
		{
			if ( Time.timeScale >= 1f )
			{
				Time.timeScale += 0.5f;
			}
			else if ( Time.timeScale >= 0.5f )
			{
				Time.timeScale += 0.25f;
			}
			else
			{
				Time.timeScale += 0.1f;
			}
			CreateButtonsForContext();
		}

		/// <summary>
		/// From 1.0 the speed falls to 0.75, 0.5, 0.25, then 0.15, then 0.1, where the clamp holds
		/// it; above 1 each press subtracts 0.5.
		/// </summary>
		void DecreaseGameSpeed()
		{
			if ( Time.timeScale > 1f )
			{
				Time.timeScale -= 0.5f;
			}
			else if ( Time.timeScale < 0.5f )
			{
				Time.timeScale = Mathf.Clamp( Time.timeScale - 0.1f, 0.1f, 1f );
			}
			else
			{
				Time.timeScale -= 0.25f;
			}
			CreateButtonsForContext();
		}

		void OnPrevPage()
		{
			// With maxPages 2 the page is clamped to 0 or 1, so pressing "<" on page 0 or ">" on
			// page 1 only rebuilds the same page.
			this.activePage = Mathf.Clamp(activePage - 1, 0, maxPages - 1);
			CreateButtonsForContext();
		}

		void OnNextPage()
		{
			this.activePage = Mathf.Clamp( activePage + 1, 0, maxPages - 1 );
			CreateButtonsForContext();
		}

		void OnIAPModeToggle()
		{
			// Switching back to Normal also calls Initialize on the StoreController; switching to
			// AlwaysPass does not.
			if ( IAPManager.purchasingMode == IAPPurchasingMode.AlwaysPass )
			{
				IAPManager.purchasingMode = IAPPurchasingMode.Normal;
				StoreController.Get().Initialize();
			}
			else
			{
				IAPManager.purchasingMode = IAPPurchasingMode.AlwaysPass;
			}
			CreateButtonsForContext();
		}

		void OnWin()
		{
			var matchLogic = FindObjectOfType<MatchLogic>();
			// Needs a MatchLogic in the scene and asks the current section of its section
			// controller for a debug win.
			matchLogic.sectionController.currentSection.DEBUGFakeWin();
		}

		void OnConfirmRewardIssue(string rewardInput)
		{
			var rewardId = -1;
			// Text that does not parse as an int is ignored; a number is passed on as the reward
			// id.
			var isNumeric = int.TryParse( rewardInput, out rewardId );
			if ( isNumeric )
			{
				ADRewardManager.Get().DEVSpawnRewardScreen( rewardId );
			}
		}

		void OnConfirmPropertyValueAdd(string pvInput)
		{
			var amount = -1;
			var isNumeric = int.TryParse(pvInput, out amount);
			if (isNumeric)
			{
				StaticGameData.CurrentProgressData.UpdatePropertyValue(amount);
			}
		}

		void OnConfirmStarCount(string starCountInput)
		{
			var amount = -1;
			var isNumeric = int.TryParse(starCountInput, out amount);
			if (isNumeric)
			{
				StaticGameData.CurrentProgressData.DEBUGSetStarCount(amount);
			}
		}

		/// <summary>
		/// A numeric count n unlocks through index n - 1 and refreshes level select. The key
		/// counter is then set to the same parsed value, and all keys are unlocked through the base
		/// class handler.
		/// </summary>
		void OnConfirmUnlockLevelCount(string levelCountInput)
		{
			var amount = -1;
			var isNumeric = int.TryParse(levelCountInput, out amount);
			if (isNumeric)
			{
				UnlockLevelUpTo(amount - 1);
				RefreshLevelSelect();
			}
			keysToUnlock = amount;
			OnClickUnlockAllKeys();
		}

		void UpdateOrientation()
		{
			// Desktop builds are treated as Portrait. Portrait and LandscapeRight use 0 degrees
			// about Z, PortraitUpsideDown and LandscapeLeft use 180, and any other orientation
			// resets the rotation.
			DeviceOrientation currentOrientation = Application.isMobilePlatform ? UIManager.Instance.CurrentOrientation : DeviceOrientation.Portrait;
			switch (currentOrientation)
			{
				case DeviceOrientation.Portrait:
					orientator.transform.localRotation = Quaternion.AngleAxis(0, new Vector3(0, 0, 1));
					break;
				case DeviceOrientation.PortraitUpsideDown:
					orientator.transform.localRotation = Quaternion.AngleAxis(180, new Vector3(0, 0, 1));
					break;
				case DeviceOrientation.LandscapeLeft:
					orientator.transform.localRotation = Quaternion.AngleAxis(180, new Vector3(0, 0, 1));
					break;
				case DeviceOrientation.LandscapeRight:
					orientator.transform.localRotation = Quaternion.AngleAxis(0, new Vector3(0, 0, 1));
					break;
				default:
					orientator.transform.localRotation = Quaternion.identity;
					break;
			}
		}
	}
}
