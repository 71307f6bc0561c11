// Stand-in for Unity's immediate-mode GUI: draws nothing, records every control with its absolute rect for the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		MiddleCenter,
		MiddleRight
	}

	public class GUIContent
	{
		/// <summary>
		/// The text is dropped here, while Unity's GUIContent keeps it.
		/// </summary>
		public GUIContent(string _text)
		{
		}
	}

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public string name;
		public GUIStyleState normal = new GUIStyleState();
		public TextAnchor alignment;
		public int fontSize;
		public float fixedWidth, fixedHeight;

		public static implicit operator GUIStyle(string _name) => GUI.skin.GetStyle(_name);

		/// <summary>
		/// Unity measures the content wrapped at the given width, but here both are ignored and the
		/// height comes from the font size alone. A size of 16 gives 22, a size of 0 is raised to
		/// 20 and a size of 30 is held to 25.
		/// </summary>
		public float CalcHeight(GUIContent _content, float _width) => Mathf.Clamp(fontSize + 6, 20f, 25f);
	}

	public class GUISkin : Object
	{
		readonly Dictionary<string, GUIStyle> m_styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

		public GUIStyle label => GetStyle("label");
		public GUIStyle button => GetStyle("button");
		public GUIStyle box => GetStyle("box");
		public GUIStyle toggle => GetStyle("toggle");
		public GUIStyle verticalScrollbar => GetStyle("verticalscrollbar");
		public GUIStyle verticalScrollbarThumb => GetStyle("verticalscrollbarthumb");

		public GUIStyle GetStyle(string _name)
		{
			GUIStyle style;
			// A name missing from the skin gets a new blank style. That style is kept for later
			// calls, whatever their letter case. Unity does not add styles on lookup.
			if (!m_styles.TryGetValue(_name, out style))
				m_styles[_name] = style = new GUIStyle { name = _name };
			return style;
		}
	}

	public static class GUI
	{
		static GUISkin s_skin;
		static readonly List<Vector2> s_offsets = new List<Vector2>();
		static Dictionary<int, string> s_typed = new Dictionary<int, string>();
		static int s_field;
		static Rect? s_hot;
		internal static Dictionary<int, string> s_pendingTyped = new Dictionary<int, string>();
		internal static List<GuiControl> s_record = new List<GuiControl>();

		public static GUISkin skin { get => s_skin ?? (s_skin = new GUISkin()); set => s_skin = value; }
		/// <summary>
		/// Nothing here reads depth, so it does not change the drawing order as it does in Unity.
		/// </summary>
		public static int depth { get; set; }

		public static bool Button(Rect _position, string _text) => Button(_position, _text, skin.button);
		public static bool Button(Rect _position, string _text, GUIStyle _style) => Click("button", _text, Abs(_position), _style);
		public static bool Button(Rect _position, Texture _image) => Button(_position, _image, skin.button);
		public static bool Button(Rect _position, Texture _image, GUIStyle _style) => Click("button", _image?.name, Abs(_position), _style);
		public static bool Toggle(Rect _position, bool _value, string _text) => Click("toggle", _text, Abs(_position), skin.toggle) ? !_value : _value;
		public static void Label(Rect _position, string _text) => Label(_position, _text, skin.label);
		public static void Label(Rect _position, string _text, GUIStyle _style) => Record("label", _text, Abs(_position), _style);
		public static void Box(Rect _position, string _text) => Record("box", _text, Abs(_position), skin.box);
		public static void DrawTexture(Rect _position, Texture _image) => Record("texture", _image?.name, Abs(_position), null);

		public static string TextField(Rect _position, string _text, int _maxLength, GUIStyle _style)
		{
			string text = Typed(_text);
			if (text.Length > _maxLength)
				text = text.Substring(0, _maxLength);
			Record("textfield", text, Abs(_position), _style);
			return text;
		}

		public static string PasswordField(Rect _position, string _password, char _maskChar, GUIStyle _style)
		{
			string password = Typed(_password);
			Record("textfield", new string(_maskChar, password.Length), Abs(_position), _style);
			return password;
		}

		public static void BeginGroup(Rect _position) => PushOffset(Abs(_position));
		public static void EndGroup() => PopOffset();

		static string Typed(string _text)
		{
			string typed;
			// Text comes from the host, not the keyboard. Fields are numbered in call order each
			// frame, and text queued for a number replaces that field's value once.
			return s_typed.Remove(s_field++, out typed) ? typed : _text;
		}

		internal static Rect Abs(Rect _rect) => new Rect(_rect.x + s_offsets[^1].x, _rect.y + s_offsets[^1].y, _rect.width, _rect.height);
		internal static void PushOffset(Rect _absolute) => s_offsets.Add(new Vector2(_absolute.x, _absolute.y));
		internal static void PopOffset() => s_offsets.RemoveAt(s_offsets.Count - 1);

		internal static void Record(string _kind, string _text, Rect _absolute, GUIStyle _style)
		{
			s_record.Add(new GuiControl { kind = _kind, text = _text, rect = _absolute, style = _style?.name });
		}

		// as Unity's hot control: true when the button was pressed over the control and is released over it in this frame
		static bool Click(string _kind, string _text, Rect _absolute, GUIStyle _style)
		{
			Record(_kind, _text, _absolute, _style);
			if (!_absolute.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
				return false;
			if (Input.GetMouseButtonDown(0) && s_hot == null)
				s_hot = _absolute;
			return Input.GetMouseButtonUp(0) && s_hot.Equals(_absolute);
		}

		internal static void NextFrame()
		{
			s_record = new List<GuiControl>();
			s_typed = s_pendingTyped;
			s_pendingTyped = new Dictionary<int, string>();
			s_field = 0;
			if (Input.GetMouseButtonDown(0))
				s_hot = null;
		}

		internal static void BeginOnGui()
		{
			s_offsets.Clear();
			s_offsets.Add(new Vector2());
			GUILayout.Begin();
		}

		internal static void Reset()
		{
			s_skin = null;
			s_hot = null;
			depth = 0;
			s_pendingTyped.Clear();
			s_typed.Clear();
			s_record = new List<GuiControl>();
		}
	}

	public sealed class GUILayoutOption
	{
		internal bool m_width;
		internal float m_value;
	}

	public static class GUILayout
	{
		const float LINE_HEIGHT = 25f, DEFAULT_WIDTH = 100f;

		sealed class Group
		{
			public float left, x, y, width, rowHeight;
			public bool horizontal;
		}

		static readonly List<Group> s_groups = new List<Group>();

		public static GUILayoutOption Width(float _width) => new GUILayoutOption { m_width = true, m_value = _width };
		public static GUILayoutOption Height(float _height) => new GUILayoutOption { m_value = _height };

		public static void Label(string _text, GUIStyle _style, params GUILayoutOption[] _options) => GUI.Record("label", _text, Next(_options), _style);
		public static void Box(string _text, GUIStyle _style, params GUILayoutOption[] _options) => GUI.Record("box", _text, Next(_options), _style);

		public static void Space(float _pixels)
		{
			Group group = s_groups[^1];
			if (group.horizontal)
				group.x += _pixels;
			else
				group.y += _pixels;
		}

		public static void BeginHorizontal(params GUILayoutOption[] _options)
		{
			Group parent = s_groups[^1];
			s_groups.Add(new Group { left = parent.x, x = parent.x, y = parent.y, width = Option(_options, true, parent.width), horizontal = true });
		}

		public static void EndHorizontal()
		{
			Group row = Pop();
			Advance(s_groups[^1], row.x - row.left, row.rowHeight);
		}

		public static void BeginArea(Rect _screenRect)
		{
			Rect area = GUI.Abs(_screenRect);
			GUI.PushOffset(area);
			s_groups.Add(new Group { left = area.x, x = area.x, y = area.y, width = area.width });
		}

		public static void EndArea()
		{
			Pop();
			GUI.PopOffset();
		}

		// the view takes its place in the layout; what it holds is shifted by the scroll position
		public static Vector2 BeginScrollView(Vector2 _scrollPosition, bool _alwaysShowHorizontal, bool _alwaysShowVertical, params GUILayoutOption[] _options)
		{
			// The view takes a fixed slot in the layout and reads no scroll input. Unless given a
			// Height option, the slot is 25 high. Both show flags are ignored, the scroll position
			// comes back unchanged and nothing is clipped. In Unity, the user can scroll the view.
			Rect view = Next(_options);
			Rect content = new Rect(view.x - _scrollPosition.x, view.y - _scrollPosition.y, view.width, view.height);
			GUI.PushOffset(content);
			s_groups.Add(new Group { left = content.x, x = content.x, y = content.y, width = content.width });
			return _scrollPosition;
		}

		public static void EndScrollView()
		{
			Pop();
			GUI.PopOffset();
		}

		internal static void Begin()
		{
			s_groups.Clear();
			s_groups.Add(new Group { width = Screen.width });
		}

		static Group Pop()
		{
			Group group = s_groups[^1];
			s_groups.RemoveAt(s_groups.Count - 1);
			return group;
		}

		static Rect Next(GUILayoutOption[] _options)
		{
			Group group = s_groups[^1];
			Rect next = new Rect(group.x, group.y, Option(_options, true, group.horizontal ? DEFAULT_WIDTH : group.width), Option(_options, false, LINE_HEIGHT));
			Advance(group, next.width, next.height);
			return next;
		}

		static void Advance(Group _group, float _width, float _height)
		{
			if (_group.horizontal)
			{
				_group.x += _width;
				_group.rowHeight = Math.Max(_group.rowHeight, _height);
			}
			else
				_group.y += _height;
		}

		static float Option(GUILayoutOption[] _options, bool _width, float _default)
		{
			foreach (GUILayoutOption option in _options)
			{
				if (option.m_width == _width)
					return option.m_value;
			}
			return _default;
		}
	}
}
