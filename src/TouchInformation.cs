/*
 * Tracks one touch or pointer from start to end: start and current positions, movement per update,
 * phase and timing. Update is fed each frame, either from a Unity Touch or from a position plus
 * release flag, and refreshes distances and the swipe flag. Distances are converted to inches
 * through the screen DPI to classify swipes and to produce joystick-like axes in the range -1 to
 * 1.
 */
using UnityEngine;

public class TouchInformation
{
	/// <summary>
	/// Half an inch of drag gives full axis deflection; it also scales the step in Extrapolate.
	/// </summary>
	private const float joystickSize = 0.5f;
	/// <summary>
	/// A swipe is an average speed above one inch per second since the touch began.
	/// </summary>
	private const float SWIPE_THRESHOLD = 1f;
	private const float DPI_DEFAULT = 300f;

	public enum ESwipeDirection
	{
		None,
		Left,
		Right,
		Up,
		Down,
	}

	#region members

	public Vector2 m_startPosition;
	public Vector2 m_endPosition;
	public TouchPhase m_phase;
	public int m_id;
	public int m_fingerId;

	public float m_distanceX;
	public float m_distanceY;
	public Vector2 m_speed;
	public float m_distance;

	public float m_birthTime;
	private float m_lastUpdateTime;
	private float m_currentUpdateDuration;
	
	private bool m_isSwipe;

	private Vector2 m_lastDirection;
	
	#endregion

	public TouchInformation(Vector2 _position, int _id, int _btnId)
	{
		m_id = _id;
		m_fingerId = _btnId;
		m_phase = TouchPhase.Began;
		m_endPosition = m_startPosition = _position;
		// Both times start now, so lifeTime begins at zero.
		m_lastUpdateTime = m_birthTime = Time.time;
	}
	
	public TouchInformation(Touch _t, int _id)
	{
		m_id = _id;
		m_fingerId = _t.fingerId;
		m_phase = TouchPhase.Began;
		m_endPosition = m_startPosition = _t.position;
		m_lastUpdateTime = m_birthTime = Time.time;
	}

	public float lifeTime
	{
		get { return Time.time - m_birthTime; }
	}

	public float currentUpdateDuration
	{
		get
		{
			return m_currentUpdateDuration;
		}
	}

	public void Update(Vector2 _position, bool _btnReleased)
	{
		// m_speed is the movement since the previous update in pixels, not per second.
		m_speed = _position - m_endPosition;
		if(_btnReleased)
		{
			m_phase = TouchPhase.Ended;
		}

		// When the position is unchanged, the distances keep their old values.
		if (_position != m_endPosition)
		{
			m_lastDirection = _position - m_endPosition;
			m_endPosition = _position;
			// A released touch stays Ended even if it moved in the same call.
			if(!IsDead)
			{
				m_phase = TouchPhase.Moved;
			}
			m_distanceX = m_endPosition.x - m_startPosition.x;
			m_distanceY = m_endPosition.y - m_startPosition.y;
			m_distance = Vector2.Distance(m_startPosition, m_endPosition);
		}
		else
		{
			if(!IsDead)
			{
				m_phase = TouchPhase.Stationary;
			}
		}
		UpdateTiming();
	}
	
	private void UpdateTiming()
	{
		m_currentUpdateDuration = Time.time - m_lastUpdateTime;
		m_lastUpdateTime = Time.time;
		
		// Example: 600 px at 300 dpi is 2 inches; over 1.5 s that is about 1.33 inches per second,
		// above the threshold. Once set, the swipe flag is never cleared.
		if (m_distance / DPI / lifeTime > SWIPE_THRESHOLD)
		{
			m_isSwipe = true;
		}
	}

	public void Update(Touch _t)
	{
		m_speed = _t.position - m_endPosition;
		// Unlike the position overload, the phase comes straight from the Touch, and distances are
		// recomputed on every call.
		m_phase = _t.phase;
		if (_t.position != m_endPosition)
		{
			m_lastDirection = _t.position - m_endPosition;
		}
		m_endPosition = _t.position;
		m_distanceX = m_endPosition.x - m_startPosition.x;
		m_distanceY = m_endPosition.y - m_startPosition.y;
		m_distance = Vector2.Distance(m_startPosition, m_endPosition);
		UpdateTiming();
	}

	public bool Handles(Touch _t)
	{
		return m_fingerId == _t.fingerId;
	}
	
	private static float DPI
	{
		get
		{
			// Screen.dpi reports 0 when the density is unknown, so 300 is used in that case.
			if(Screen.dpi < 1f)
			{
				return DPI_DEFAULT;
			}
			return Screen.dpi;
		}
	}
	
	public bool IsDead
	{
		get
		{
			return m_phase == TouchPhase.Canceled || m_phase == TouchPhase.Ended;
		}
	}
	
	public bool IsTap
	{
		get
		{
			// A tap is any finished touch that never reached swipe speed, however far it moved.
			return IsDead && !IsSwipe;
		}
	}
	
	public bool IsSwipe
	{
		get
		{
			return m_isSwipe;
		}
	}

	public Vector2 ScreenPosition
	{
		get
		{
			// Flips y so that 0 is at the top of the screen.
			return new Vector2(m_endPosition.x, Screen.height - m_endPosition.y);
		}
	}

	public Vector2 RelativeScreenPosition
	{
		get
		{
			Vector2 sc = ScreenPosition;
			sc.x = sc.x / Screen.width;
			sc.y = sc.y / Screen.height;
			return sc;
		}
	}

	public bool IsHorizontalSwipe
	{
		get
		{
			// Equal X and Y distances count as neither horizontal nor vertical, so
			// GetSwipeDirection returns None.
			return IsSwipe && Mathf.Abs(m_distanceX) > Mathf.Abs(m_distanceY);
		}
	}
	
	public bool IsVerticalSwipe
	{
		get
		{
			return IsSwipe && Mathf.Abs(m_distanceY) > Mathf.Abs(m_distanceX);
		}
	}

	public ESwipeDirection GetSwipeDirection()
	{
		if(IsHorizontalSwipe)
		{
			if(m_distanceX > 0)
			{
				return ESwipeDirection.Right;
			}
			return ESwipeDirection.Left;
		}
		else if(IsVerticalSwipe)
		{
			if(m_distanceY > 0)
			{
				return ESwipeDirection.Up;
			}
			return ESwipeDirection.Down;
		}
		return ESwipeDirection.None;
	}

	public float GetHorizontalAxis()
	{
		// Example: at 300 dpi, 75 px to the right gives 0.5, and 150 px or more gives 1.
		return Mathf.Clamp(m_distanceX / (DPI * joystickSize), -1f, +1f);
	}
	
	public float GetVerticalAxis()
	{
		return Mathf.Clamp(m_distanceY / (DPI * joystickSize), -1f, +1f);
	}

	public Vector2 Extrapolate(bool _screenPosition)
	{
		// Predicts the next position by adding half the last step, fading linearly to zero over
		// the half second after the last update.
		Vector2 extMovement = m_endPosition + m_lastDirection * joystickSize * Mathf.Clamp01(1f - 2f * (Time.time - m_lastUpdateTime));
		if(_screenPosition)
		{
			extMovement.y = Screen.height - extMovement.y;
		}
		return extMovement;
	}
}
