// Stands in for the store billing behind PayKit (items on sale: Payable, PayGems, PayPack): every purchase answers unpaid.
using System;

public class Payable
{
    public int id;
    public string name;
    public float price;
}

public class PayGems : Payable
{
    public int gems;
    public string desc;
}

public class PayPack : Payable { }

public static class PayKit
{
    // The store is never reached: onFailed (when given) hears that nothing was paid; onPaid is never called.
    public static void PayForIt(Payable item, Action<string> onPaid, Action onFailed, bool showLoading)
    {
        if (onFailed != null) onFailed();
    }
}
