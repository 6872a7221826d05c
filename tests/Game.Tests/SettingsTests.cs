/*
 * End-to-end tests for the settings page and reminders. Each one drives the running program
 * through Play and checks the screen text and the requests it made. The persistence tests change
 * settings, call Start for a new run and reach the lobby again. Anything seen afterwards must come
 * from what was stored, not from the previous run's memory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class SettingsTests : HostWorld
    {
        /// <summary>
        /// Command that opens the settings page, and the paths of the page and of its reminder
        /// switches.
        /// </summary>
        const string Open = "click UI Root/Camera/NavBar/TopBar/Settings", Page = "UI Root/Camera/Controllers/Main/Settings(Clone)";
        const string Switches = Page + "/Notifications(Clone)/Board";

        [Fact]
        public void SoundAndFrameRateAreSavedAndReadBackAtTheNextStart()
        {
            ToLobby();
            Assert.Contains("_soundManager/BGM: sound bgm_main.mp3 at 1", Screen());
            // Type sets a slider value. The final wait lets the page finish before the next run
            // begins.
            Play(Open, "wait 1", "type " + Page + "/Music 0.3", "type " + Page + "/Sound 0.6", "click " + Page + "/FPS60", "wait 1.5");
            Start();
            ToLobby();
            string screen = Play(Open, "wait 1", "screen");
            // The music volume of 0.3 is applied to the playing background track, not just shown
            // on the slider.
            Assert.Contains("_soundManager/BGM: sound bgm_main.mp3 at 0.3", screen);
            Assert.Contains(Page + "/Music: slider 0.3", screen);
            Assert.Contains(Page + "/Sound: slider 0.6", screen);
            Assert.Contains(Page + "/FPS60: Switch_R", screen);
        }

        [Fact]
        public void RemindersSwitchedOffAreNotScheduledAtTheNextStart()
        {
            ToLobby();
            // DailyBoss and DailyLogin are turned off, while FreeDraw is left on.
            Play(Open, "wait 1", "click " + Page + "/Notifications", "wait 1", "click " + Switches + "/DailyBoss", "click " + Switches + "/DailyLogin",
                 "click " + Switches + "/Close", "wait 1");
            Start();
            ToLobby();
            string screen = Play(Open, "wait 1", "click " + Page + "/Notifications", "wait 1", "screen");
            Assert.Contains(Switches + "/DailyBoss/Off: off", screen);
            Assert.Contains(Switches + "/FreeDraw/On: on", screen);
            // With the two switches off, their reminders (Guild raid and Daily reward) are not
            // scheduled, while Free summon still is.
            Assert.DoesNotContain("Guild raid", screen);
            Assert.DoesNotContain("Daily reward", screen);
            Assert.Contains("Free summon", screen);
        }

        [Fact]
        public void TheDeviceIsRegisteredForPush()
        {
            ToLobby();
            // Reaching the lobby is enough to send the device registration.
            Assert.Contains("api/push_notification/update_record device_token=stand-in-device&platform=StandIn", Requests());
        }

        [Fact]
        public void RemindersFallOnTheApTickThatFillsApAndAtFixedHours()
        {
            // before and after bracket the moment init was answered, because the expected reminder
            // time is measured from that moment.
            long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string init = Path.Combine(Data, "init.json");
            // Raises the AP restored per tick from 1 to 3, which sets the tick count in the
            // comment below.
            File.WriteAllText(init, File.ReadAllText(init).Replace("\"sys_ap_restore_unit\":1", "\"sys_ap_restore_unit\":3"));
            ToLobby();
            long after = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string screen = Screen();
            Assert.Contains("TopBar/AP: [00ff00]40[-]/60", screen);
            // 20 AP missing at 3 per 300 s: full at the 7th tick after the last use, 180 s before init was answered
            DateTime ap = DateTime.ParseExact(Regex.Match(screen, "notification 1: (.{19})").Groups[1].Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // 7 ticks of 300 s give 2100 s. The expected time is the answer time minus 180 s plus
            // 2100 s, with one second of slack on each side of the window.
            Assert.InRange(ap, DateTimeOffset.FromUnixTimeSeconds(before - 180 + 2100 - 1).LocalDateTime, DateTimeOffset.FromUnixTimeSeconds(after - 180 + 2100 + 1).LocalDateTime);
            // These are fixed-hour reminders. The pattern accepts any id from 11 to 17 for the
            // noon reminder and from 21 to 27 for the evening one.
            Assert.Matches("notification 1[1-7]: .{10} 12:00:00 Daily reward", screen);
            Assert.Matches("notification 2[1-7]: .{10} 21:00:00 Guild raid", screen);
            Assert.Matches("notification 5: .{10} 15:00:00 Free summon", screen);
        }
    }
}
