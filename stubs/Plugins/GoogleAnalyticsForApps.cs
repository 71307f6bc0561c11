// Stand-in for the Google Analytics client for apps: keeps the customer id and version and prints
// each hit it would send, one a line.
using System;
using UnityEngine;

public class GoogleAnalyticsForApps
{
	private string m_version;
	private string m_customerId = string.Empty;

	public GoogleAnalyticsForApps(string _profileId, string _appName, string _appVersion, MonoBehaviour _mono)
	{
		m_version = _appVersion;
	}

	public void SetCustomerId(string _customerId)
	{
		m_customerId = _customerId;
	}

	public void SetVersion(string _version)
	{
		m_version = _version;
	}

	public void TrackAppview(string _screen)
	{
		Send("appview " + _screen);
	}

	public void TrackSession(bool _start)
	{
		Send("session " + (_start ? "start" : "end"));
	}

	public void TrackEvent(string _category, string _label, string _action, int _value)
	{
		Send("event " + _category + "/" + _action + "/" + _label + " = " + _value);
	}

	private void Send(string _hit)
	{
		Console.WriteLine("GA " + _hit + " (customer " + m_customerId + ", version " + m_version + ")");
	}
}
