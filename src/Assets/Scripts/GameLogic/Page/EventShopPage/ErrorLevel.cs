// Render orders for PopupAlert messages.
public static class ErrorLevel
{
	/// <summary>
	/// As a const, this value is compiled into every caller that uses it.
	/// </summary>
	public const int ShowIgnoreWhilePage = 10002;
}
