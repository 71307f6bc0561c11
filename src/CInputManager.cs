/*
 * Declares a serializable mapping from a key or touch gesture to a named action, with key mode,
 * swipe direction, tap flag and a relative screen rect, plus delegate types for mapping and touch
 * events.
 */
using System;
using UnityEngine;

[Serializable]
public class KeyMapping
{
	public enum EKeyMode
	{
		Any,
		Up,
		Down,
		None,
	}
	
	public EKeyMode m_keyMode;
	public KeyCode m_keyCode;
	/// <summary>
	/// Stays -1 until SetTouchId assigns a touch.
	/// </summary>
	private int m_touchId = -1;
	public string m_name;
	public bool m_isTap;
	public TouchInformation.ESwipeDirection m_swipDirection;
	public Rect m_relativeScreenRect;
	
	public int GetTouchId()
	{
		return m_touchId;
	}
	
	public void SetTouchId(int _value)
	{
		m_touchId = _value;
	}
}

public class InputDelegates
{
	public delegate void OnKeyMappingDelegate(string _keyMappingName);
	public delegate void OnTouchEventDelegate(TouchInformation _ti);
}
