/// <summary>
/// A Payable carrying a gem amount and a description text.
/// </summary>
public class PayGems : Payable
{
	public int gems;
	public string desc;
}
