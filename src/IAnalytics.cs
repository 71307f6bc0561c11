/// <summary>
/// Sends one usage event with its name/value pairs.
/// </summary>
public interface IAnalytics
{
	void Track(string _eventName, params object[] _pairs);
}
