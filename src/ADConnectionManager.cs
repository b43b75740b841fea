/*
 * Signs the player into the backend, through a Facebook token or by falling back to a custom-ID
 * login, and shows a connection dialog while a login is in flight. PendingConnection is the shared
 * state. Setting it true spawns the dialog and raises the start event. Setting it false closes the
 * dialog and raises the stop event. TryAutoLogin initializes the Facebook SDK if needed, then
 * PF_LoadInfo picks the path. Connect starts an interactive Facebook link that runs friends
 * initialization before the caller's callback.
 */
using App;
using App.UI;
using Backend;
using Facebook.Unity;
using Game.Social;
using Game.Statistics;
using Game.UI;
using UnityEngine;
using UnityEngine.Events;

public static class ADConnectionManager
{
	public static UnityAction OnPendingConnectionStart;

	public static UnityAction OnPendingConnectionStop;

	private static bool pendingConnection;
	private static bool reloadSceneOnConnectionEstablished = false;
	private static UnityAction onFacebookConnectionEstablished;

	/// <summary>
	/// Only a change of value acts, so assigning the current value again neither respawns the
	/// dialog nor re-raises an event.
	/// </summary>
	public static bool PendingConnection
	{
		get { return pendingConnection; }
		set
		{
			if (value != pendingConnection)
			{
				pendingConnection = value;

				if (pendingConnection)
				{
					SpawnConnectionDialog();
					if (OnPendingConnectionStart != null)
					{
						OnPendingConnectionStart();
					}
				}
				else
				{
					DespawnConnectionDialog();
					if (OnPendingConnectionStop != null)
					{
						OnPendingConnectionStop();
					}
				}
			}
		}
	}

	public static void TryAutoLogin()
	{
		// Returns at once when a login is pending or already done, so repeated calls start no
		// parallel logins.
		if (PendingConnection || BackEndController.LoggedIn)
		{
			return;
		}
		PendingConnection = true;
		if (!FB.IsInitialized)
		{
			FB.Init(PF_LoadInfo);
		}
		else
		{
			PF_LoadInfo();
		}
	}
	
	public static void PF_LoadInfo()
	{
		if (FB.IsLoggedIn)
		{
			// The user info fetch has an empty callback and is not awaited before the backend
			// login.
			FacebookController.FetchUserInfo(() => { });

			// If the token login fails, the flag is cleared without an error dialog and a
			// custom-ID login is tried instead.
			BackEndController.LoginUsingFB(AccessToken.CurrentAccessToken.TokenString, OnLinkAccountSuccess, () =>
			{
				OnLinkAccountSilentError();
				ForceInitWithCustomID();
			});
		}
		else
		{
			ForceInitWithCustomID();
		}
	}
		
	static void ForceInitWithCustomID()
	{
		PendingConnection = true;
		BackEndController.OnLoggedIn += OnPlayfabLoggedIn;
	
		BackEndController.LoginUsingCustomID(()=> {
			PendingConnection = false;
		},()=> {
			PendingConnection = false;
		});
	}
	
	static void OnPlayfabLoggedIn()
	{
		PendingConnection = false;
		// The handler removes itself, so it runs once per subscription.
		BackEndController.OnLoggedIn -= OnPlayfabLoggedIn;
	}
	
	/// <summary>
	/// The callback is stored after the attempt starts and is invoked from OnInitialized, whether
	/// friends initialization succeeded or not.
	/// </summary>
	public static void Connect(UnityAction onSuccess)
	{
		ConnectToFacebookOnLoggedIn();
		onFacebookConnectionEstablished = onSuccess;
	}

	static void ConnectToFacebookOnLoggedIn()
	{
		PendingConnection = true;
		if (FB.IsLoggedIn)
		{
			BackEndController.LoginUsingFB(AccessToken.CurrentAccessToken.TokenString, OnLinkAccountSuccess, () =>
			{
				OnLinkAccountError();
			});
		}
		else
		{
			FacebookController.Login(() =>
			{
				BackEndController.LoginUsingFB(AccessToken.CurrentAccessToken.TokenString, OnLinkAccountSuccess, () => 
				{
					OnLinkAccountError();
				});
			},
			() => 
			{
				OnLinkAccountError();
			});
		}
		// Unsubscribes this method from the logged-in event so a deferred connect runs only once.
		BackEndController.OnLoggedIn -= ConnectToFacebookOnLoggedIn;
	}
		
	/// <summary>
	/// Used as the connection dialog's timeout, and when it expires the dialog's callback clears
	/// PendingConnection.
	/// </summary>
	public const float CONNECTION_TIMEOUT = 10;
	
	public static void OnLinkAccountSuccess()
	{
	FriendsManager.Instance.Initialize((success) =>
		{
			OnInitialized(success);
		});
	// The backend id is saved to disk as the last login id without waiting for friends
	// initialization.
	StaticGameData.CurrentProgressData.lastLoginId = BackEndController.playFabId;
	StaticGameData.SaveProgressDataToFile();
	BackEndController.NotifyFriends();
	}
	
	public static void OnLinkAccountSilentError()
	{
		PendingConnection = false;
	}
	static CanvasLogic loadingCanvas = null;

	/// <summary>
	/// Unlike the silent variant, this shows an info dialog before clearing the pending flag.
	/// </summary>
	public static void OnLinkAccountError()
	{
		var errorCanvasPrefab = App.UI.UIManager.Instance.UIPrefabs[App.UI.UIPrefabKey.InfoDialog];
		OKMessageCanvasLogic.ShowMessage(errorCanvasPrefab, "FacebookError", "FacebookNotAvailable", "FacebookOk", null, "event:/UI/Prompt_Error", () => 
		{ 
			// do nothing
		});
		
		PendingConnection = false;
	}
	
	public static void LogoutFromFacebook(UnityAction onSuccess)
	{
		FriendsManager.Instance.ResetData();
		FriendsManager.Instance.playerFbInfo.Init(true);
		FriendsManager.Instance.initialized = false;
		BackEndController.IsFacebookLinked = false;
		FacebookController.Logout();
		if (onSuccess != null)
		{
			onSuccess();
		}
		// After Facebook state is cleared, a custom-ID login keeps the player signed in to the
		// backend.
		ForceInitWithCustomID();
		
		GiftingManager.Instance.ForceZeroOutGifts();
	}
	
	public static void OnInitialized(bool success)
	{
		// On failure it logs out of Facebook and marks the account unlinked, but the stored
		// callback still runs.
		if (!success)
		{
			FacebookController.Logout();
			BackEndController.isFacebookLinked = false;
		}

		if (onFacebookConnectionEstablished != null)
		{
			onFacebookConnectionEstablished();
		}

		PendingConnection = false;
	}

	static void SpawnConnectionDialog()
	{
		// Only one dialog exists at a time, and loadingCanvas returns to null only in the
		// post-transition callback.
		if (loadingCanvas != null)
		{
			return;
		}

		App.UI.UIManager uiManager = App.UI.UIManager.Instance;
		// With no UI manager or prefab table, no dialog is shown, but the flag still changes.
		if (uiManager == null || uiManager.UIPrefabs == null)
		{
			return;
		}

		GameObject connectScreenPrefab = uiManager.UIPrefabs[App.UI.UIPrefabKey.FacebookConnect];

		loadingCanvas = uiManager.SpawnCanvasLogic(connectScreenPrefab, null);

		var connectionInfo = new FacebookConnectCanvasLogic.FacebookConnectModel();
		connectionInfo.title = "Facebook"; //we are not going to localize this.
		connectionInfo.message = "Connected";
		connectionInfo.OKButtonTitle = "OK";
		connectionInfo.timeout = CONNECTION_TIMEOUT;
		connectionInfo.postTransitionCallback = () =>
		{
			uiManager.DestroyCanvas(loadingCanvas);
			loadingCanvas = null;
		};
		connectionInfo.postTimeoutCallback = () =>
		{
			PendingConnection = false;
		};

		loadingCanvas.SetModelAndInitialize(connectionInfo);
	}

	static void DespawnConnectionDialog()
	{
		if (loadingCanvas != null)
		{
			// The canvas is not destroyed here; ForceClose leads to the post-transition callback,
			// which destroys it.
			FacebookConnectCanvasLogic countDownCanvasLogic = loadingCanvas.GetComponentInChildren<FacebookConnectCanvasLogic>();
			if (countDownCanvasLogic != null)
			{
				countDownCanvasLogic.ForceClose();
			}
		}
	}

	public static void LoadTitleScreen()
	{
		Game.LoaderSceneManager.Get().ForcePreloadedSceneIntegration();
		GlobalProjectorManager.Get().ClearRendererMaterialCache();
		Game.Statistics.PlayerStatsController.Get().OnLevelSelectExited();

		StaticGameData.menuLoaderSceneName = "AmbitiousStreet";

		Game.LoaderSceneManager.Get().StartLoaderScenePreload(Game.LoaderSceneType.LoaderMenuScene);
		TryLaunchStreet();
	}

	static void TryLaunchStreet()
	{
		// Launches only if the preload has already finished, and otherwise nothing is launched by
		// this call.
		if (Game.LoaderSceneManager.Get().IsLoaderScenePreloaded(Game.LoaderSceneType.LoaderMenuScene))
		{
			Game.LoaderSceneManager.Get().LaunchLoaderScene(Game.LoaderSceneType.LoaderMenuScene, Game.LoaderTrigger.LevelSelect);
			StaticGameData.FMODManager.Cleanup();
		}
	}
}
