// Stands in for the app store's in-app billing: nothing is charged; a purchase answers unpaid unless a test has called PayNext.
using System;

public static class StoreBilling
{
	static string paidTransaction;

	public static void PayNext(string transactionId)
	{
		paidTransaction = transactionId;
	}

	public static void Purchase(string productId, float price, Action<bool, string> done)
	{
		string transaction = paidTransaction;
		paidTransaction = null;
		done(transaction != null, transaction);
	}
}
