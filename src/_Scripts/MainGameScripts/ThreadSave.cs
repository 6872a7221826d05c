using System;
using System.Text;

// Wraps the battle payload field "e" sent to and read from the server.
public static class ThreadSave
{
	public static string SetValue(string plain) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(plain)); }
	public static string GetValue(string coded) { return Encoding.UTF8.GetString(Convert.FromBase64String(coded)); }
}
