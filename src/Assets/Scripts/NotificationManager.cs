/*
 * Schedules local device notifications through UTNotifications and tracks in-game reminders. The
 * static NM methods first cancel their fixed notification ids and then reschedule them from config
 * flags and player data; ScheduleAP also queues an in-game entry. The manager is a lazily created,
 * persistent singleton that keeps those in-game entries sorted by Unix time. It turns the earliest
 * entry into a Time.time deadline, so Update only does work once that deadline passes, and then it
 * fires the AP event for every due entry. Start schedules the login, boss and free-draw
 * notifications. Because ScheduleFreeDraw reads player data, the running game's playerInfo must
 * already be set by then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UTNotifications;

public class NotificationManager: MonoBehaviour
{
    private static NotificationManager _Ptr = null;
    /// <summary>
    /// Reuses an object named "Notification" or creates one, and adds the component only when it is
    /// missing.
    /// </summary>
    public static NotificationManager Instance {
        get {
            if (_Ptr == null) {
                var go = GameObject.Find("Notification");
                if (go == null) {
                    go = new GameObject("Notification");
                }
                _Ptr = go.AddMissingComponent<NotificationManager>();
            }
            return _Ptr;
        }
    }
    public static Manager UINM {
        get {
            return Manager.Instance;
        }
    }

    public List<InGameNotification> notices = new List<InGameNotification>();
    /// <summary>
    /// A Time.time deadline for the earliest in-game entry. Infinity means nothing is pending, and
    /// Update skips its work.
    /// </summary>
    public float nextTime = float.PositiveInfinity;

    /// <summary>
    /// The values double as notification ids. FreeDraw takes 5 to 7, the login days take 11 to 17
    /// and the boss days take 21 to 27, so each group can be cancelled by a range.
    /// </summary>
    public enum NotifyType {
        AP = 1,
        FreeDraw = 5,
        FreeDrawNext1,
        FreeDrawNext2,
        CallLoginDay1 = 11,
        CallLoginDay2,
        CallLoginDay3,
        CallLoginDay4,
        CallLoginDay5,
        CallLoginDay6,
        CallLoginDay7,
        CallBossDay1 = 21,
        CallBossDay2,
        CallBossDay3,
        CallBossDay4,
        CallBossDay5,
        CallBossDay6,
        CallBossDay7,
    }

    public UnityEngine.Events.UnityEvent<InGameNotification> whenApFull = null;

    private void Start()
    {
        DontDestroyOnLoad(gameObject);
        this.name = "Notification";

        NM.ScheduleDailyLogin();
        NM.ScheduleDailyBoss();
        NM.ScheduleFreeDraw();
    }

    private void Update()
    {
        if (!float.IsInfinity(nextTime)) {
            if (Time.time.CompareTo(nextTime) >= 0) {
                // Every entry whose Unix time has passed is handled. Only AP entries have an
                // event; due entries of any other type are just dropped.
                notices.Sort((InGameNotification x, InGameNotification y) => {
                    return x.time.CompareTo(y.time);
                });
                var now = Utility.CurrentUnixTime(false);
                foreach (var it in notices) {
                    if (now.CompareTo(it.time) >= 0) {
                        UnityEngine.Events.UnityEvent<InGameNotification> ev = null;
                        switch (it.type) {
                            case NotifyType.AP:
                            ev = whenApFull;
                            break;
                        }
                        ev?.Invoke(it);
                    }
                }
                // Removes all entries handled above, then recomputes the deadline from whatever
                // remains.
                notices.RemoveAll(n => now.CompareTo(n.time) >= 0);
                FindNext();
            } 
        }
    }

    public void PushInGame(InGameNotification note)
    {
        // Entries with a time of zero or less are ignored.
        if (note != null && note.time > 0) {
            notices.Add(note);
            FindNext();
        }
    }

    public void RemoveInGame(NotifyType type)
    {
        // The index only advances when nothing is removed, because RemoveAt shifts the later items
        // down.
        for (int i = 0; i < notices.Count; ) {
            if (notices[i].type == type) {
                notices.RemoveAt(i);
            }
            else {
                ++i;
            }
        }
        FindNext();
    }

    private void FindNext()
    {
        if (notices.Count > 0) {
            notices.Sort((InGameNotification x, InGameNotification y) => {
                return x.time.CompareTo(y.time);
            });
            // Converts the earliest absolute Unix time into Unity's clock. For example, if the
            // entry is due 120 units after the current Unix time, nextTime is Time.time + 120.
            nextTime = Time.time + Convert.ToSingle(notices[0].time - Utility.CurrentUnixTime(false));
        }
        else {
            nextTime = float.PositiveInfinity;
        }
    }
}
public class InGameNotification
{
    public long time         = 0;
    public NotificationManager.NotifyType type = NotificationManager.NotifyType.AP;
}
public static class NM
{
    public static void ScheduleAP()
    {
        var ca = NotificationManager.Instance;
        var uinm = NotificationManager.UINM;
        var player = MainGameController.RunningGame.playerInfo;
        const int apid = (int) NotificationManager.NotifyType.AP;
        // Cancels the old device notification and the in-game entry before rescheduling, so a
        // single AP reminder exists at a time.
        uinm.CancelNotification(apid);
        ca.RemoveInGame(NotificationManager.NotifyType.AP);
        if (Config.Notification_FULL_AP && player.APAmount < player.APMaxLimit) {
            var now = Utility.CurrentUnixTime(false);
            var ap = player.APMaxLimit - player.APAmount;
            // Regen ticks needed times tick length, minus the time since the last regen. For
            // example, missing 7 AP with unit 1 and tick 300 gives 2100, and 120 elapsed leaves
            // 1980.
            var time = Mathf.CeilToInt((float)ap / ServerSettingManager.SharedManager.APRegenUnit) * ServerSettingManager.SharedManager.APRegenTime;
            var timeDif = Convert.ToInt32(now - player.APLastTime);
            time -= timeDif;
            var title = Localization.Get("apNotifyTitle");
            var body  = Localization.Get("apNotifybody");
            uinm.ScheduleNotification(time, title, body, apid);
            var i = new InGameNotification {
                time = now + time,
                type = NotificationManager.NotifyType.AP
            };
            ca.PushInGame(i);
        }
    }
    public static void ScheduleDailyLogin()
    {
        var ca = NotificationManager.Instance;
        var uinm = NotificationManager.UINM;
        var player = MainGameController.RunningGame.playerInfo;
        const int startId = (int) NotificationManager.NotifyType.CallLoginDay1;
        // A fixed 7 ids are cancelled whatever Config.noticeDays is.
        for (var i = 0; i < 7; ++i) {
            uinm.CancelNotification(startId + i);
        }
        if (Config.Notification_DAILY_LOGIN) {
            var noticeDaily = DateTime.Today;
            var now = DateTime.Now;
            var near = TimeSpan.FromMinutes(5);
            for (var i = 0; i < Config.noticeDays; ++i) {
                var title = Localization.Get("DailyNotificationTitle");
                var body  = Localization.Get("DailyNotificationBody");
                // Adding 0.5 days to midnight gives 12:00 local time on day i. Times less than 5
                // minutes away, or already past, are skipped.
                var d = noticeDaily.AddDays(i + 0.5);
                if (d.Subtract(now).CompareTo(near) >= 0) {
                    uinm.ScheduleNotification(d, title, body, startId + i);
                }
            }
        }
    }
    public static void ScheduleDailyBoss()
    {
        var ca = NotificationManager.Instance;
        var uinm = NotificationManager.UINM;
        var player = MainGameController.RunningGame.playerInfo;
        const int startId = (int) NotificationManager.NotifyType.CallBossDay1;
        for (var i = 0; i < 7; ++i) {
            uinm.CancelNotification(startId + i);
        }
        if (Config.Notification_GUILD_BOSS) {
            var noticeDaily = DateTime.Today;
            var now = DateTime.Now;
            var near = TimeSpan.FromMinutes(5);
            for (var i = 0; i < Config.noticeDays; ++i) {
                var title = Localization.Get("BossNotificationTitle");
                var body  = Localization.Get("BossNotificationBody");
                // Adding 0.875 days gives 21:00 local time on each day.
                var d = noticeDaily.AddDays(i + 0.875);
                if (d.Subtract(now).CompareTo(near) >= 0) {
                    uinm.ScheduleNotification(d, title, body, startId + i);
                }
            }
        }
    }
    public static void ScheduleFreeDraw()
    {
        var ca = NotificationManager.Instance;
        var uinm = NotificationManager.UINM;
        var player = MainGameController.RunningGame.playerInfo;
        const int startId = (int) NotificationManager.NotifyType.FreeDraw;
        for (var i = 0; i < 3; ++i) {
            uinm.CancelNotification(startId + i);
        }
        if (Config.Notification_FREE_GACHA) {
            // If a free draw is available now, the start is the server's current time; otherwise
            // it is the next free-draw time.
            var freetime = player.CanFreeDraw ? Utility.GetServerNow(false) : Utility.UnixtimeToDateTime(player.NextFreeDraw, true);
            var title = Localization.Get("FreeDrawNotificationTitle");
            var body  = Localization.Get("FreeDrawNotificationBody");

            // Truncates the ticks to midnight and takes 15:00 that day. If 15:00 is at most 6
            // hours after freetime, or before it, the next day is used. For example, 10:00 gives
            // the next day's 15:00, and 08:00 gives the same day's 15:00.
            Func<DateTime> GetNextTime = () => {
                var onlyDate = new DateTime(freetime.Ticks - (freetime.Ticks % TimeSpan.TicksPerDay));
                var dailyTime = onlyDate.AddHours(15);
                if (dailyTime.Subtract(freetime).CompareTo(TimeSpan.FromHours(6)) <= 0) {
                    dailyTime = dailyTime.AddDays(1);
                }
                return dailyTime;
            };
            // When a draw is available now, the first reminder moves to the next 15:00 slot rather
            // than firing immediately.
            if (player.CanFreeDraw) {
                freetime = GetNextTime();
            }

            // The lambda captures freetime, so each call works from the slot just scheduled and
            // yields three successive daily reminders on ids 5 to 7.
            for (var i = 0; i < 3; ++i) {
                uinm.ScheduleNotification(freetime, title, body, startId + i);
                freetime = GetNextTime();
            }
        }
    }
}
