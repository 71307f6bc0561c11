/// <summary>
/// An in-app purchase; IAPTesting is its test implementation.
/// </summary>
public interface IPurchasing
{
}
