using System;
using System.Collections.Generic;
using System.IO;
using App;
using Firebase.Messaging;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Local reminders kept in the progress file, and the push token registered on PlayFab.</summary>
    public class SocialNotificationsTests : SocialWorld
    {
        [Fact]
        public void PauseSchedulesTheHeartsReminderAndFocusResolvesTheDueOnes()
        {
            StreetRig.Boot(new Dictionary<App.UI.UIPrefabKey, GameObject>());
            StaticGameData.InitDefaultPrefs();
            // One life means hearts are not full, so pausing has a refill reminder to schedule.
            PlayerPrefs.SetInt("currentLives", 1);
            EnergyTimeKeeperLogic energy = StaticGameData.EnergyTimeKeeper;
            NotificationsScheduler notifications = StaticGameData.Notifications;
            PlayerLoop.RunFrame();

            PlayerLoop.SendApplicationPause(true);

            List<NotificationsScheduler.LocalNotificationInfo> reminders = StaticGameData.CurrentProgressData.localNotifications;
            NotificationsScheduler.LocalNotificationInfo hearts = Assert.Single(reminders);
            Assert.Equal("NotificationHeartsFullMessage", hearts.message);
            // The timestamp is taken at pause, so the remaining time can only have shrunk since
            // then. The 5-second window allows for that delay.
            Assert.InRange((hearts.timestamp - DateTime.Now).TotalSeconds, energy.SecondsToMaxLives - 5, energy.SecondsToMaxLives);
            string file = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerProgress.json"));
            // The reminder is already written to the progress file when the pause happens.
            Assert.Single(PlayerProgressData.Deserialize(file).localNotifications);

            // A fixed-date reminder a minute in the past is due. Focus removes it and leaves the
            // same hearts instance in the list.
            notifications.ScheduleLocalNotification(new NotificationsScheduler.LocalNotificationInfo { id = "2", message = "Due", timestamp = DateTime.Now.AddMinutes(-1), notificationType = NotificationsScheduler.LocalNotificationType.FixedDate });
            PlayerLoop.SendApplicationFocus(true);

            Assert.Same(hearts, Assert.Single(reminders));
        }

        [Fact]
        public void TheFirebaseTokenRegistersForPushThroughPlayFab()
        {
            var log = new List<string>();
            Application.logMessageReceived += (message, stack, type) => log.Add(message);
            GameObject host = new GameObject("Notifications");
            // Unity delays a component's Awake until its object is active, so the project id is
            // set before activation.
            host.SetActive(false);
            host.AddComponent<NotificationsScheduler>().GoogleProjectId = "project-1";
            host.SetActive(true);

            FirebaseMessagingStandIn.RaiseTokenReceived("push-token-1");
            // Registration completes within one frame after the token arrives.
            PlayerLoop.RunFrame();

            Assert.Equal("push-token-1", NotificationsScheduler.pushToken);
            Assert.Contains("## NOTIFICATION ## Registration success!", log);
        }
    }
}
