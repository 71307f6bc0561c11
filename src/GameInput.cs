/*
 * Raises one event sequence per press, from either the touches or mouse button 0. A record is kept
 * for each active press, and the events receive it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the mouse (button 0) and the touches, when there are any, into TouchInformation events:
/// OnTouchStart when a press begins, OnTouchUpdate each frame it is held, OnTouchEnd on release.
/// </summary>
public class GameInput : MonoBehaviour
{
	public event InputDelegates.OnTouchEventDelegate OnTouchStart;
	public event InputDelegates.OnTouchEventDelegate OnTouchUpdate;
	public event InputDelegates.OnTouchEventDelegate OnTouchEnd;

	private readonly List<TouchInformation> m_touches = new List<TouchInformation>();
	private TouchInformation m_mouse;
	private int m_nextId;

	public void Update()
	{
		// In any frame with at least one touch, only the touches are read and the mouse is
		// ignored.
		if (Input.touchCount > 0)
			UpdateTouches();
		else
			UpdateMouse();
	}

	private void UpdateMouse()
	{
		Vector2 position = Input.mousePosition;
		if (Input.GetMouseButtonDown(0))
		{
			// Mouse presses and touches take ids from the same counter, so no two records share an
			// id.
			m_mouse = new TouchInformation(position, m_nextId++, 0);
			Raise(OnTouchStart, m_mouse);
		}
		else if (m_mouse != null)
		{
			TouchInformation ti = m_mouse;
			bool released = Input.GetMouseButtonUp(0);
			// The record is updated before either event is raised, so handlers see this frame's
			// position.
			ti.Update(position, released);
			if (released)
			{
				m_mouse = null;
				Raise(OnTouchEnd, ti);
			}
			else
			{
				Raise(OnTouchUpdate, ti);
			}
		}
	}

	private void UpdateTouches()
	{
		for (int i = 0; i < Input.touchCount; ++i)
		{
			Touch touch = Input.GetTouch(i);
			// Handles matches the record of a known touch. A touch with no record gets a new one
			// and raises only OnTouchStart in that frame.
			TouchInformation ti = m_touches.Find(_ti => _ti.Handles(touch));
			if (ti == null)
			{
				ti = new TouchInformation(touch, m_nextId++);
				m_touches.Add(ti);
				Raise(OnTouchStart, ti);
			}
			else
			{
				ti.Update(touch);
				if (ti.IsDead)
				{
					// A dead touch is dropped from the list before OnTouchEnd is raised.
					m_touches.Remove(ti);
					Raise(OnTouchEnd, ti);
				}
				else
				{
					Raise(OnTouchUpdate, ti);
				}
			}
		}
	}

	private static void Raise(InputDelegates.OnTouchEventDelegate _event, TouchInformation _ti)
	{
		// An event with no subscribers is null, so it is checked before it is invoked.
		if (_event != null)
			_event(_ti);
	}
}
