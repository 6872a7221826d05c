/// <summary>
/// Pairs an API error code with its message text.
/// </summary>
public struct APIError
{
	public APIErrorCode code;
	public string message;
}
