// Stand-in for the iOS plugin's events (Stan's Assets): an event with its dispatcher and data, and
// the dispatcher that GameCenterManager and IOSRateUsPopUp use.
using System;
using System.Collections.Generic;

public class CEvent
{
	public object dispatcher;
	public object data;
}

public class EventDispatcher : UnityEngine.Object
{
	private readonly Dictionary<string, Action<CEvent>> m_listeners = new Dictionary<string, Action<CEvent>>();

	public void addEventListener(string _event, Action<CEvent> _listener)
	{
		m_listeners.TryGetValue(_event, out Action<CEvent> listeners);
		m_listeners[_event] = listeners + _listener;
	}

	public void removeEventListener(string _event, Action<CEvent> _listener)
	{
		m_listeners.TryGetValue(_event, out Action<CEvent> listeners);
		m_listeners[_event] = listeners - _listener;
	}

	public void dispatch(string _event, object _data = null)
	{
		m_listeners.TryGetValue(_event, out Action<CEvent> listeners);
		listeners?.Invoke(new CEvent { dispatcher = this, data = _data });
	}
}
