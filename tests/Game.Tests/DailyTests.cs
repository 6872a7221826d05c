/*
 * Parses a sign-in record from JSON, checks that its count stays the string "4", and checks
 * canSign at times around the recorded update day.
 */
using System;
using SimpleJSON;
using Xunit;

namespace Game.Tests
{
    public class DailyTests
    {
        [Fact]
        public void SignInIsOpenOnceEachNewDay()
        {
            SignInRecord record = new SignInRecord(JSON.Parse("{\"setting_id\":\"3\",\"count\":\"4\",\"update_time\":\"2026-12-09 08:30:00\",\"finished\":\"0\"}"));
            Assert.Equal("4", record.count);
            Assert.False(record.canSign(new DateTime(2026, 12, 9, 23, 59, 0)));
            Assert.True(record.canSign(new DateTime(2026, 12, 10, 0, 1, 0)));
            // A time on the day before the update is refused as well.
            Assert.False(record.canSign(new DateTime(2026, 12, 8, 12, 0, 0)));
        }
    }
}
