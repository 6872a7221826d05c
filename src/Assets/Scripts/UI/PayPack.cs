/// <summary>
/// A purchasable package; adds nothing to Payable.
/// </summary>
public class PayPack : Payable
{
}
