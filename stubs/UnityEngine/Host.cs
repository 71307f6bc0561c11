// Stand-in for Unity's player loop: runs the frames and sends the messages; the start and the tests drive it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Runs the stubbed player loop: Run plays 30 frames per requested second, sleeping to keep
	/// pace, and stops early once a quit is requested. Each Frame advances Time from a real clock,
	/// rolls input and GUI state, sends Start once, FixedUpdate and Update, steps ready coroutines,
	/// sends OnGUI, records GUIText labels, and last destroys objects whose delayed time has
	/// passed. Messages are found by reflection and cached per type. Tests inject keys, axes, text
	/// and mouse state before a frame and read Controls after it, and Reset clears all of it
	/// between runs.
	/// </summary>
	public class GuiControl
	{
		public string kind;
		public string text;
		public Rect rect;
		public string style;
	}

	public static class Host
	{
		internal const int START = 0, FIXED = 1, UPDATE = 2, GUI_ = 3, ENABLE = 4, DISABLE = 5, DESTROY = 6, PAUSE = 7, QUIT = 8;
		static readonly string[] s_messages = { "Start", "FixedUpdate", "Update", "OnGUI", "OnEnable", "OnDisable", "OnDestroy", "OnApplicationPause", "OnApplicationQuit" };
		static readonly Dictionary<Type, MethodInfo[]> s_methods = new Dictionary<Type, MethodInfo[]>();
		static readonly Stopwatch s_clock = Stopwatch.StartNew();
		static bool s_quitSent;

		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
		internal static int s_frame;

		public static bool QuitRequested { get; internal set; }
		public static string PersistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "data");
		public static Vector3 MousePosition { get; set; }
		public static bool MouseButton { get; set; }
		public static List<GuiControl> Controls { get; private set; } = new List<GuiControl>();

		public static void PressKey(KeyCode _key) => Input.s_pendingKeys.Add(_key);
		public static void SetAxis(string _name, float _value) => Input.s_axes[_name] = _value;
		public static void TypeText(int _fieldIndex, string _text) => GUI.s_pendingTyped[_fieldIndex] = _text;

		public static void Reset()
		{
			foreach (GameObject go in s_objects.ToArray())
				DestroyNow(go);
			s_objects.Clear();
			s_coroutines.Clear();
			s_destroys.Clear();
			Input.Reset();
			GUI.Reset();
			Controls = new List<GuiControl>();
			MousePosition = Vector3.zero;
			MouseButton = false;
			Application.s_logCallback = null;
			QuitRequested = s_quitSent = false;
			s_clock.Restart();
			Time.time = 0f;
		}

		public static void Run(float _seconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			int frames = Math.Max(1, (int)Math.Round(_seconds * 30f));
			for (int i = 1; i <= frames && !QuitRequested; ++i)
			{
				Frame();
				int wait = (int)(i * 1000 / 30 - watch.ElapsedMilliseconds);
				if (wait > 0)
					Thread.Sleep(wait);
			}
		}

		public static void Frame()
		{
			float last = Time.time;
			Time.time = Math.Max((float)s_clock.Elapsed.TotalSeconds, last + 0.001f);
			Time.deltaTime = Time.time - last;
			++s_frame;
			Input.NextFrame();
			GUI.NextFrame();

			List<Behaviour> behaviours = new List<Behaviour>();
			foreach (GameObject go in s_objects)
			{
				if (!go.m_template)
					behaviours.AddRange(go.m_components.FindAll(_c => _c is Behaviour).ConvertAll(_c => (Behaviour)_c));
			}
			foreach (Behaviour behaviour in behaviours)
			{
				if (!behaviour.m_started && Live(behaviour))
				{
					behaviour.m_started = true;
					Send(behaviour, START);
				}
			}
			// FixedUpdate goes out once per frame here, unlike Unity, which calls it on a fixed
			// timestep and so may call it zero or several times in one frame.
			Each(behaviours, FIXED);
			Each(behaviours, UPDATE);
			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				if (coroutine.m_owner.m_destroyed || !coroutine.m_owner.m_gameObject.activeInHierarchy)
					s_coroutines.Remove(coroutine);
				else if (s_coroutines.Contains(coroutine) && coroutine.Ready)
				{
					coroutine.Step();
					if (coroutine.m_done)
						s_coroutines.Remove(coroutine);
				}
			}
			Each(behaviours, GUI_);
			foreach (Behaviour behaviour in behaviours)
			{
				GUIText text = behaviour as GUIText;
				if ((object)text != null && Live(text))
				{
					Vector3 at = text.transform.position;
					GUI.Record("guitext", text.text, new Rect(at.x * Screen.width, (1f - at.y) * Screen.height, 0f, 0f), null);
				}
			}
			Controls = GUI.s_record;

			List<KeyValuePair<Object, float>> due = s_destroys.FindAll(_d => _d.Value <= Time.time);
			s_destroys.RemoveAll(_d => _d.Value <= Time.time);
			foreach (KeyValuePair<Object, float> destroy in due)
				DestroyNow(destroy.Key);
		}

		static bool Live(Behaviour _behaviour) => !_behaviour.m_destroyed && _behaviour.m_enabled && _behaviour.m_gameObject.Live;

		static void Each(List<Behaviour> _behaviours, int _message)
		{
			foreach (Behaviour behaviour in _behaviours)
			{
				if (behaviour.m_started && Live(behaviour))
				{
					if (_message == GUI_)
						GUI.BeginOnGui();
					Send(behaviour, _message);
				}
			}
		}

		public static void Quit()
		{
			QuitRequested = true;
			if (!s_quitSent)
			{
				s_quitSent = true;
				Broadcast(QUIT, null);
			}
		}

		public static void Pause(bool _paused) => Broadcast(PAUSE, _paused);

		static void Broadcast(int _message, object _argument)
		{
			foreach (GameObject go in s_objects.ToArray())
			{
				foreach (Component component in go.m_components.ToArray())
				{
					if (component is Behaviour && go.Live)
						Send((Behaviour)component, _message, _argument);
				}
			}
		}

		public static void MakeTemplate(GameObject _go)
		{
			_go.m_template = true;
			s_coroutines.RemoveAll(_c => _c.m_owner.m_gameObject == _go);
			foreach (Transform child in _go.transform.m_children)
				MakeTemplate(child.gameObject);
		}

		// OnEnable or OnDisable for the enabled behaviours of an object and its active children
		internal static void Activate(GameObject _go, bool _on)
		{
			if (!_on)
				s_coroutines.RemoveAll(_c => _c.m_owner.m_gameObject == _go);
			foreach (Component component in _go.m_components.ToArray())
			{
				if (component is Behaviour && ((Behaviour)component).m_enabled)
					Send((Behaviour)component, _on ? ENABLE : DISABLE);
			}
			foreach (Transform child in _go.transform.m_children.ToArray())
			{
				if (child.gameObject.m_active)
					Activate(child.gameObject, _on);
			}
		}

		internal static void DestroyNow(Object _obj)
		{
			if (_obj.m_destroyed)
				return;
			GameObject go = _obj as GameObject;
			if ((object)go != null)
			{
				foreach (Transform child in go.transform.m_children.ToArray())
					DestroyNow(child.gameObject);
				foreach (Component component in go.m_components.ToArray())
					Kill(component);
				go.m_destroyed = true;
				s_objects.Remove(go);
				go.transform.m_parent?.m_children.Remove(go.transform);
			}
			else if (_obj is Component)
			{
				Kill((Component)_obj);
				((Component)_obj).m_gameObject.m_components.Remove((Component)_obj);
			}
			else
				_obj.m_destroyed = true;
		}

		static void Kill(Component _component)
		{
			Behaviour behaviour = _component as Behaviour;
			if ((object)behaviour != null)
			{
				if (behaviour.m_enabled && behaviour.m_gameObject.Live)
					Send(behaviour, DISABLE);
				Send(behaviour, DESTROY);
			}
			_component.m_destroyed = true;
		}

		// a message found by reflection (cached per type); an exception is logged and the loop goes on
		internal static void Send(Behaviour _target, int _message, object _argument = null)
		{
			MethodInfo[] methods;
			if (!s_methods.TryGetValue(_target.GetType(), out methods))
			{
				methods = new MethodInfo[s_messages.Length];
				for (int i = 0; i < methods.Length; ++i)
				{
					for (Type type = _target.GetType(); methods[i] == null && type != typeof(Behaviour); type = type.BaseType)
						methods[i] = type.GetMethod(s_messages[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, i == PAUSE ? new[] { typeof(bool) } : Type.EmptyTypes, null);
				}
				s_methods[_target.GetType()] = methods;
			}
			if (methods[_message] == null)
				return;
			try
			{
				methods[_message].Invoke(_target, BindingFlags.DoNotWrapExceptions, null, _message == PAUSE ? new[] { _argument } : null, null);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}
	}
}
