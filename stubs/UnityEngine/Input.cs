// Stand-in for Unity's Input: the mouse, keys and axes that the host injects frame by frame; no touches, no joysticks.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A key pressed through the host counts as down for one frame and as up the next; only mouse
	/// button 0 is tracked, and an axis that was never set reads 0.
	/// </summary>
	public enum KeyCode
	{
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		JoystickButton0 = 330
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public class Gyroscope
	{
		public bool enabled;
	}

	public static class Input
	{
		internal static List<KeyCode> s_pendingKeys = new List<KeyCode>();
		internal static Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static List<KeyCode> s_keysDown = new List<KeyCode>(), s_keysUp = new List<KeyCode>();
		static bool s_button, s_buttonDown, s_buttonUp;

		public static Vector3 mousePosition { get; private set; }
		public static bool anyKeyDown => s_keysDown.Count > 0 || s_buttonDown;
		public static int touchCount => 0;
		public static Touch[] touches => new Touch[0];
		public static Gyroscope gyro { get; } = new Gyroscope();

		public static bool GetMouseButtonDown(int _button) => _button == 0 && s_buttonDown;
		public static bool GetMouseButtonUp(int _button) => _button == 0 && s_buttonUp;
		public static bool GetKeyDown(KeyCode _key) => s_keysDown.Contains(_key);
		public static bool GetKeyUp(KeyCode _key) => s_keysUp.Contains(_key);
		public static Touch GetTouch(int _index) => touches[_index];
		public static string[] GetJoystickNames() => new string[0];

		public static float GetAxis(string _name)
		{
			float value;
			s_axes.TryGetValue(_name, out value);
			return value;
		}

		internal static void NextFrame()
		{
			mousePosition = Host.MousePosition;
			s_buttonDown = Host.MouseButton && !s_button;
			s_buttonUp = !Host.MouseButton && s_button;
			s_button = Host.MouseButton;
			s_keysUp = s_keysDown;
			s_keysDown = s_pendingKeys;
			s_pendingKeys = new List<KeyCode>();
		}

		internal static void Reset()
		{
			s_pendingKeys.Clear();
			s_keysDown.Clear();
			s_keysUp.Clear();
			s_axes.Clear();
			s_button = s_buttonDown = s_buttonUp = false;
			mousePosition = Vector3.zero;
		}
	}
}
