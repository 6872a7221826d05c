/// <summary>
/// Empty class with only a parameterless constructor and no fields or other members.
/// </summary>
public class EAPIError
{
	public EAPIError ()
	{
	}
}
