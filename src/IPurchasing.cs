using System;

/// <summary>
/// An in-app purchase; IAPTesting is its test implementation.
/// </summary>
public interface IPurchasing
{
	event Action<bool, string> OnPurchaseDone;
	event Action<string> OnPurchaseFailed;
	void Purchase();
	bool HasPurchased();
}
