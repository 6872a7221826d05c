using System;

// The server's clock: each API answer's server_time sets the offset from the device clock.
public class GameTime
{
	public static readonly GameTime Instance = new GameTime();
	public static int Timezone = 8;
	static long offset, lastDay;

	// Set when the server's day (in its time zone) changes: MainSceneController then logs in again.
	public bool nextDayLogin;

	public static long ServerUnix
	{
		get { return UnixTime(); }
		set
		{
			offset = value - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			long day = (value + Timezone * 3600L) / 86400L;
			if (lastDay != 0 && day != lastDay) Instance.nextDayLogin = true;
			lastDay = day;
		}
	}

	public static long UnixTime(bool utc = false, bool offsetFromServer = true)
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + (offsetFromServer ? offset : 0);
	}
}
