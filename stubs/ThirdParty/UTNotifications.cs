// Stands in for the UTNotifications asset: nothing reaches a device; scheduled notifications are kept by id, and Initialize hands back a stand-in registration id.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
    public class Manager
    {
        public static Manager Instance { get; } = new Manager();
        public event Action<string, string> OnSendRegistrationId;
        public bool NotificationsEnabled;
        public readonly Dictionary<int, (DateTime time, string title, string text)> Scheduled = new Dictionary<int, (DateTime, string, string)>();

        public bool Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId)
        {
            OnSendRegistrationId?.Invoke("StandIn", "stand-in-device");
            return true;
        }

        public void SetNotificationsEnabled(bool enabled) { NotificationsEnabled = enabled; }
        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id) { ScheduleNotification(DateTime.Now.AddSeconds(triggerInSeconds), title, text, id); }
        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id) { Scheduled[id] = (triggerDateTime, title, text); }
        public void CancelNotification(int id) { Scheduled.Remove(id); }
    }
}
