/*
 * Checks single helpers without a host: day and date conversion, time-left and clock strings,
 * SHA-1 hashing, time by the server clock, the secret number, and which systems open at a given
 * level and set of cleared battles. Tests that set static state, GameTime.ServerUnix or
 * DataContainer.FindShark, put it back afterwards because other tests in the same process share
 * it.
 */
using System;
using System.Reflection;
using Xunit;

namespace Game.Tests
{
    public class MiscRulesTests : TestWorld
    {
        [Fact]
        public void MailDaysAndDatesComeFromUnixSeconds()
        {
            // 2 * 86400 + 3599 seconds is 2 whole days and less than an hour, so the count of
            // whole days is 2.
            Assert.Equal(2, Converter.SecondsToDay(2 * 86400 + 3599));
            // 1970 has 365 days, so second 366 * 86400 falls on 2 January 1971, written day first.
            Assert.Equal("02/01/1971", Converter.UnixtimeToDateString(366 * 86400));
        }

        [Fact]
        public void TimeLeftShowsDaysAloneOverADayElseTheTwoLargestUnits()
        {
            string d = Utility.StringDay, h = Utility.StringHrs, m = Utility.StringMin;
            Assert.Equal(" 3 " + d, Utility.TimeLeftString(3 * 86400 + 5));
            // 86400 + 7260 is one day, two hours and one minute, and only the days and hours are
            // shown.
            Assert.Equal(" 1 " + d + " 2 " + h, Utility.TimeLeftString(86400 + 7260));
            // 3723 is 1 hour, 2 minutes and 3 seconds, and the seconds are dropped.
            Assert.Equal(" 1 " + h + " 2 " + m, Utility.TimeLeftString(3723));
            Assert.Equal(" 0 " + m, Utility.TimeLeftString(59));
            Assert.Equal(Utility.StringEnd, Utility.TimeLeftString(0));
        }

        [Fact]
        public void TimeStringIsAClockUnderADayElseDaysAndHours()
        {
            // 3725 is 1:02:05; passing true drops the hours, and 93600, which is 26 hours,
            // switches the string to days and hours.
            Assert.Equal("01:02:05", Utility.TimeString(3725, 0));
            Assert.Equal("02:05", Utility.TimeString(3725, 0, true));
            Assert.Equal("1" + Localization.Get("day") + "2" + Localization.Get("hour"), Utility.TimeString(93600, 0));
            Assert.Equal(string.Empty, Utility.TimeString(0, 5));
        }

        [Fact]
        public void Sha1IsLowerCaseHex()
        {
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Utility.sha1Hashed("abc"));
        }

        [Fact]
        public void UnixTimeFollowsTheServersClock()
        {
            long device = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            GameTime.ServerUnix = device + 3600;
            try
            {
                // Each call reads the clock separately, so one second of slack on either side of
                // 3600 allows for a tick between them.
                Assert.InRange(Utility.CurrentUnixTime() - Utility.CurrentUnixTime(false, false), 3599, 3601);
                Assert.Equal(TimeSpan.Zero, Utility.GetServerToday().TimeOfDay);
                Assert.InRange((Utility.GetServerNow() - Utility.GetServerToday()).TotalHours, 0, 24);
                Assert.Equal(new DateTime(1970, 1, 2), Utility.UnixtimeToDateTime(86400, false));
            }
            finally { GameTime.ServerUnix = device; }
        }

        [Fact]
        public void ASecretNumberUndoesAMemoryEditAndFlagsItWhenTheCopyIsChanged()
        {
            SecretInt gems = 100;
            FieldInfo display = typeof(DataContainer).GetField("display", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo secret = typeof(DataContainer).GetField("secret", BindingFlags.NonPublic | BindingFlags.Instance);
            DataContainer.FindShark = false;
            // An edit to the display copy alone is undone without raising FindShark; an edit to
            // the secret copy also reads back as 100 but sets FindShark.
            display.SetValue(gems, "999");
            Assert.Equal(100, (int)gems);
            Assert.False(DataContainer.FindShark);
            secret.SetValue(gems, "999");
            Assert.Equal(100, (int)gems);
            Assert.True(DataContainer.FindShark);
            DataContainer.FindShark = false;
            // Incrementing through the operator keeps both copies in step, so Value reads 101.
            gems++;
            Assert.Equal(101, gems.Value);
        }

        [Fact]
        public void SystemsOpenWithTheBattlesClearedAndTheRank()
        {
            PlayerData player = new PlayerData { Level = 19, completeBattleID = new System.Collections.Generic.List<string> { "14", "21" } };
            // At level 19 with battles 14 and 21 cleared, Mail and Explore stay blocked while
            // Summon and CoopBattle are open; raising the level to 20 opens Explore.
            var blocked = GameSystemBlocker.checkSystemIsBlock(player);
            Assert.Contains(GameSystemBlocker.BlockedSystemType.Mail, blocked.Keys);
            Assert.Contains(GameSystemBlocker.BlockedSystemType.Explore, blocked.Keys);
            Assert.DoesNotContain(GameSystemBlocker.BlockedSystemType.Summon, blocked.Keys);
            Assert.DoesNotContain(GameSystemBlocker.BlockedSystemType.CoopBattle, blocked.Keys);
            player.Level = 20;
            Assert.DoesNotContain(GameSystemBlocker.BlockedSystemType.Explore, GameSystemBlocker.checkSystemIsBlock(player).Keys);
        }
    }
}
