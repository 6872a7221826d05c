/// <summary>
/// A store item; PayKit sends its id as text as the billing product id.
/// </summary>
public class Payable
{
	public int id;
	public string name;
	public float price;
}
