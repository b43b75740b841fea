/*
 * Keeps a saved list of timed local notifications and handles PlayFab login and Firebase push
 * registration for a Unity scene object. On Awake it logs in to PlayFab with the device identifier
 * and, only when GoogleProjectId is set, subscribes to the Firebase token and message events;
 * OnDestroy unsubscribes both. When the app pauses or quits, ScheduleLocalNotifications prunes
 * pending entries in StaticGameData.CurrentProgressData, may add a hearts-full reminder and saves
 * to file. When focus returns after a pause, ResolveLocalNotifications calls the handler
 * registered for each due entry and drops it from the list, so Initialize must have filled the
 * handlers before any due entry is resolved.
 */
using System;
using System.Collections.Generic;
using Firebase.Messaging;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Events;

namespace App
{
	public class NotificationsScheduler : MonoBehaviour
	{
		/// <summary>
		/// Set by both the pause and focus callbacks; a focus gain resolves notifications only when
		/// the previous state was paused or unfocused.
		/// </summary>
		private bool isPaused;

		public class LocalNotificationInfo
		{
			public DateTime timestamp;

			public NotificationsScheduler.LocalNotificationType notificationType;

			public string message;

			public string id;

			/// <summary>
			/// notificationType is stored as its int value (Reengagement 0, FixedDate 1, from the
			/// enum order), while timestamp stays a DateTime.
			/// </summary>
			public Dictionary<string, object> ToDict()
			{
				return new Dictionary<string, object>
				{
					{
						"timestamp",
						timestamp
					},
					{
						"notificationType",
						(int)notificationType
					},
					{
						"message",
						message
					},
					{
						"id",
						id
					}
				};
			}
		}

		public enum LocalNotificationType
		{
			Reengagement,
			FixedDate
		}

		/// <summary>
		/// Maps each notification type to the handler called with its message when it falls due; it
		/// stays empty until Initialize fills it.
		/// </summary>
		private Dictionary<NotificationsScheduler.LocalNotificationType, UnityAction<string>> actions = new Dictionary<NotificationsScheduler.LocalNotificationType, UnityAction<string>>();
		/// <summary>
		/// An empty value leaves the Firebase event handlers unsubscribed.
		/// </summary>
		public string GoogleProjectId = string.Empty;

		private static string playFabTitleId = "YOUR_PLAYFAB_TITLE_ID";

		/// <summary>
		/// Static, so it is shared by every instance; OnTokenReceived writes it and
		/// RegisterForPushNotification reads it.
		/// </summary>
		public static string pushToken = string.Empty;

		private void OnLoginCallback(LoginResult result)
		{
			string message = string.Format("## NOTIFICATION ## PlayFab Authentication Successful! -- Player ID:{0}", result.PlayFabId);
			Debug.Log(message);
		}

		private void OnLogicFailedCallback(PlayFabError err)
		{
		}

		private void Awake()
		{
			LoginWithCustomIDRequest request = new LoginWithCustomIDRequest
			{
				TitleId = NotificationsScheduler.playFabTitleId,
				CustomId = SystemInfo.deviceUniqueIdentifier,
				CreateAccount = new bool?(true)
			};
			Debug.Log("## NOTIFICATION ## Temporarary login to Playfab");
			// The login is asynchronous, so the push setup on the next line runs without waiting
			// for it.
			PlayFabClientAPI.LoginWithCustomID(request, this.OnLoginCallback, this.OnLogicFailedCallback, null, null);
			this.InitializePushNotifications();
		}

		public void Initialize()
		{
			// Calling Initialize a second time throws, because Dictionary.Add rejects a key that
			// is already present.
			this.actions.Add(NotificationsScheduler.LocalNotificationType.Reengagement, delegate(string message)
			{
			});
			this.actions.Add(NotificationsScheduler.LocalNotificationType.FixedDate, delegate(string message)
			{
			});
		}

		private void InitializePushNotifications()
		{
			if (!string.IsNullOrEmpty(this.GoogleProjectId))
			{
				FirebaseMessaging.TokenReceived += NotificationsScheduler.OnTokenReceived;
				FirebaseMessaging.MessageReceived += this.OnMessageReceived;
			}
			else
			{
				string message = "No Google Project Id found.";
				Debug.Log("## NOTIFICATION ## " + message);
			}
		}

		private void OnDestroy()
		{
			// Removing a handler that was never added does nothing for a C# event, so this also
			// runs safely when GoogleProjectId was empty.
			FirebaseMessaging.TokenReceived -= NotificationsScheduler.OnTokenReceived;
			FirebaseMessaging.MessageReceived -= this.OnMessageReceived;
		}

		public void ScheduleLocalNotification(NotificationsScheduler.LocalNotificationInfo localNotificationInfo)
		{
			// Only adds the entry to the progress data and saves the file.
			this.StoreNotificationInfo(localNotificationInfo);
		}
		private static void OnPlayFabError(PlayFabError error)
		{
			Debug.Log("## NOTIFICATION ## Playfab Error: " + error.ToString());
		}

		public void ClearNotifications()
		{
		}

		public void ScheduleLocalNotifications()
		{
			Debug.Log("## NOTIFICATION ## Scheduling notifications");
			this.ClearNotifications();
			List<NotificationsScheduler.LocalNotificationInfo> list = new List<NotificationsScheduler.LocalNotificationInfo>();
			foreach (NotificationsScheduler.LocalNotificationInfo localNotificationInfo in StaticGameData.CurrentProgressData.localNotifications)
			{
				// Entries at or before now are left here for ResolveLocalNotifications.
				if (localNotificationInfo.timestamp > DateTime.Now)
				{
					NotificationsScheduler.LocalNotificationType notificationType = localNotificationInfo.notificationType;
					// Future Reengagement entries are removed after the loop, so the hearts-full
					// reminder from the last pause is dropped and rebuilt below with a fresh time.
					if (notificationType != NotificationsScheduler.LocalNotificationType.FixedDate)
					{
						if (notificationType == NotificationsScheduler.LocalNotificationType.Reengagement)
						{
							list.Add(localNotificationInfo);
						}
					}
					else
					{
						this.ScheduleLocalNotification(localNotificationInfo);
					}
				}
			}
			foreach (NotificationsScheduler.LocalNotificationInfo localNotificationInfo2 in list)
			{
				StaticGameData.CurrentProgressData.RemoveLocalNotification(localNotificationInfo2);
			}
			// Example: with SecondsToMaxLives at 900, the reminder is due 15 minutes from now; at
			// full lives no reminder is added.
			if (StaticGameData.EnergyTimeKeeper.CurrentLives < StaticGameData.EnergyTimeKeeper.MaxLives)
			{
				StaticGameData.Notifications.ScheduleLocalNotification(new NotificationsScheduler.LocalNotificationInfo
				{
					id = "1",
					message = "NotificationHeartsFullMessage",
					timestamp = DateTime.Now.AddSeconds((double)StaticGameData.EnergyTimeKeeper.SecondsToMaxLives),
					notificationType = NotificationsScheduler.LocalNotificationType.Reengagement
				});
			}
			// Saves again so the removals above reach the file; each add already saved through
			// StoreNotificationInfo.
			StaticGameData.SaveProgressDataToFile();
		}

		public void ResolveLocalNotifications()
		{
			this.ClearNotifications();
			List<NotificationsScheduler.LocalNotificationInfo> list = new List<NotificationsScheduler.LocalNotificationInfo>();
			foreach (NotificationsScheduler.LocalNotificationInfo localNotificationInfo in StaticGameData.CurrentProgressData.localNotifications)
			{
				// An entry is due when its timestamp is at or before now, the complement of the
				// future test in ScheduleLocalNotifications.
				if (localNotificationInfo.timestamp <= DateTime.Now)
				{
					// The indexer throws KeyNotFoundException if Initialize has not registered a
					// handler for this type.
					this.actions[localNotificationInfo.notificationType](localNotificationInfo.message);
					list.Add(localNotificationInfo);
				}
			}
			// Nothing is saved here; the shortened list reaches the file on the next save from
			// scheduling or storing.
			foreach (NotificationsScheduler.LocalNotificationInfo localNotificationInfo2 in list)
			{
				StaticGameData.CurrentProgressData.RemoveLocalNotification(localNotificationInfo2);
			}
		}

		private void StoreNotificationInfo(NotificationsScheduler.LocalNotificationInfo localNotificationInfo)
		{
			StaticGameData.CurrentProgressData.AddLocalNotification(localNotificationInfo);
			StaticGameData.SaveProgressDataToFile();
		}

		public void SendPushNotification(string subject, string msg, string recipient)
		{
			Debug.Log("## NOTIFICATION ## Sending push notification from the client");
			// Calls a PlayFab CloudScript function by name with an anonymous object as its
			// parameter; on success the result is serialized and logged, and errors go to
			// OnPlayFabError.
			ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
			{
				FunctionName = "SendPushNote",
				FunctionParameter = new
				{
					message = msg,
					subject = subject,
					recpient = recipient
				}
			};
			PlayFabClientAPI.ExecuteCloudScript(request, delegate(ExecuteCloudScriptResult result)
			{
				Debug.Log("## NOTIFICATION ## Sending push notification success:");
				Debug.Log(PlayFab.Json.JsonWrapper.SerializeObject(result));
			}, new Action<PlayFabError>(NotificationsScheduler.OnPlayFabError), null, null);
		}

		private void OnApplicationFocus(bool hasFocus)
		{
			// Example: a pause sets isPaused to true; the next focus gain then resolves due
			// notifications and the line below sets isPaused back to false.
			if (hasFocus && this.isPaused)
			{
				this.ResolveLocalNotifications();
			}
			this.isPaused = !hasFocus;
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			this.isPaused = pauseStatus;
			if (pauseStatus)
			{
				this.ScheduleLocalNotifications();
			}
		}

		private void OnApplicationQuit()
		{
			// Quitting schedules and saves too, so the list is written even when no pause event
			// comes first.
			this.ScheduleLocalNotifications();
		}

		public static void OnTokenReceived(object sender, TokenReceivedEventArgs token)
		{
			// Stores the new token in the shared static field, then registers it with PlayFab as
			// an Android device.
			if (token != null)
			{
				Debug.Log(string.Format("## NOTIFICATION ## GCM Token Received: {0}", token));
				NotificationsScheduler.pushToken = token.Token;
				NotificationsScheduler.RegisterForPushNotification(delegate
				{
					Debug.Log("## NOTIFICATION ## Registration success!");
				});
			}
		}

		public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Message.RawData))
			{
				Debug.Log(string.Format("## NOTIFICATION ## GCM Message: {0}", e.Message.RawData));
			}
		}

		public static void RegisterForPushNotification(UnityAction callback = null)
		{
			// With an empty token the method only logs, and the callback is never called.
			if (!string.IsNullOrEmpty(NotificationsScheduler.pushToken))
			{
				Debug.Log("## NOTIFICATION ## GCM Init Success");
				AndroidDevicePushNotificationRegistrationRequest request = new AndroidDevicePushNotificationRegistrationRequest
				{
					DeviceToken = NotificationsScheduler.pushToken,
					SendPushNotificationConfirmation = new bool?(false),
					ConfirmationMessage = "Push notification system is working, Thanks for registering..."
				};
				// The optional callback runs only on success; failures are logged through
				// OnPlayFabError.
				PlayFabClientAPI.AndroidDevicePushNotificationRegistration(request, delegate(AndroidDevicePushNotificationRegistrationResult result)
				{
					if (callback != null)
					{
						callback();
					}
				}, new Action<PlayFabError>(NotificationsScheduler.OnPlayFabError), null, null);
			}
			else
			{
				Debug.Log("## NOTIFICATION ## Push Token was null or empty: ");
			}
		}
	}
}
