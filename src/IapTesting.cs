/*
 * Implements IPurchasing without any store: Purchase raises OnPurchaseDone with false and "test",
 * or OnPurchaseFailed when no completion handler is subscribed, and HasPurchased is always false.
 */
using System;

class IAPTesting : IPurchasing
{
	#region implemented abstract members of Purchasing

	public IAPTesting ()
	{
	}

	public event Action<bool, string> OnPurchaseDone;
	public event Action<string> OnPurchaseFailed;

	public void Purchase ()
	{
		if(OnPurchaseDone != null)
		{
			OnPurchaseDone(false, "test");
		}
		else if(OnPurchaseFailed != null)
		{
			OnPurchaseFailed("test");
		}
	}

	public bool HasPurchased ()
	{
		return false;
	}
	#endregion
}
