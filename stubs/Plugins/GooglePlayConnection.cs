// Stand-in for the Play Games sign-in (Android Native plugin): connect signs a local player in.
using System;
using System.Collections.Generic;

public class GooglePlayConnection
{
	public static readonly GooglePlayConnection instance = new GooglePlayConnection();

	private readonly Dictionary<string, Action> m_listeners = new Dictionary<string, Action>();

	public void addEventListener(string _event, Action _listener)
	{
		m_listeners.TryGetValue(_event, out Action listeners);
		m_listeners[_event] = listeners + _listener;
	}

	public void connect()
	{
		Console.WriteLine("GooglePlay: local player signed in");
		m_listeners.TryGetValue("player_connected", out Action listeners);
		listeners?.Invoke();
	}
}
