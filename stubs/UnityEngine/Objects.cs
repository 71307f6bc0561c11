// Stand-in for Unity's scene objects: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable 660, 661

namespace UnityEngine
{
	public class Object
	{
		static readonly Type[] s_engineTypes = { typeof(GameObject), typeof(Transform), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

		string m_name;
		internal bool m_destroyed;

		public virtual string name { get => m_name; set => m_name = value; }

		static bool IsNull(Object _obj) => (object)_obj == null || _obj.m_destroyed;

		public static implicit operator bool(Object _obj) => !IsNull(_obj);

		public static bool operator ==(Object _a, Object _b)
		{
			if ((object)_a != null && (object)_b != null)
				return ReferenceEquals(_a, _b);
			return IsNull(_a) && IsNull(_b);
		}

		public static bool operator !=(Object _a, Object _b) => !(_a == _b);

		public static Object Instantiate(Object _original)
		{
			Component component = _original as Component;
			GameObject source = (object)component != null ? component.m_gameObject : (GameObject)_original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = Clone(source, null, map);
			copy.name = source.name + "(Clone)";
			copy.transform.localPosition = source.transform.position;
			copy.transform.localRotation = source.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				// Walks from the clone's own type up to the first engine type and copies every
				// instance field declared on the way, private and unserialized ones included,
				// pointing references into the copied hierarchy at their copies; Unity copies only
				// serialized fields and leaves the others at their defaults.
				for (Type type = pair.Key.GetType(); Array.IndexOf(s_engineTypes, type) < 0; type = type.BaseType)
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						field.SetValue(pair.Value, Repoint(field.GetValue(pair.Key), map));
				}
			}
			if (copy.m_active)
				Host.Activate(copy, true);
			return map[_original];
		}

		static GameObject Clone(GameObject _source, Transform _parent, Dictionary<Object, Object> _map)
		{
			GameObject copy = new GameObject(_source.name) { tag = _source.tag, layer = _source.layer, m_active = _source.m_active };
			Transform from = _source.transform, to = copy.transform;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			to.m_parent = _parent;
			if ((object)_parent != null)
				_parent.m_children.Add(to);
			_map[_source] = copy;
			_map[from] = to;
			foreach (Component component in _source.m_components)
			{
				if (component is Transform)
					continue;
				Component made = (Component)Activator.CreateInstance(component.GetType(), true);
				made.m_gameObject = copy;
				copy.m_components.Add(made);
				_map[component] = made;
				if (made is Behaviour)
					((Behaviour)made).m_enabled = ((Behaviour)component).m_enabled;
			}
			foreach (Transform child in from.m_children)
				Clone(child.gameObject, to, _map);
			return copy;
		}

		static object Repoint(object _value, Dictionary<Object, Object> _map)
		{
			Object obj = _value as Object;
			Object mapped;
			if ((object)obj != null)
				return _map.TryGetValue(obj, out mapped) ? mapped : obj;
			if (_value is AnimationState)
				return ((AnimationState)_value).Copy();
			if (_value is Object[])
			{
				Object[] array = (Object[])((Object[])_value).Clone();
				for (int i = 0; i < array.Length; ++i)
					array[i] = (Object)Repoint(array[i], _map);
				return array;
			}
			if (_value != null && _value.GetType().IsGenericType && _value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(_value.GetType());
				foreach (object item in (IList)_value)
					list.Add(Repoint(item, _map));
				return list;
			}
			return _value;
		}

		public static void Destroy(Object _obj)
		{
			Destroy(_obj, 0f);
		}

		public static void Destroy(Object _obj, float _delay)
		{
			if (!IsNull(_obj))
				Host.s_destroys.Add(new KeyValuePair<Object, float>(_obj, Time.time + _delay));
		}

		/// <summary>
		/// Does nothing in this stub, whereas Unity keeps the target alive when a new scene is
		/// loaded.
		/// </summary>
		public static void DontDestroyOnLoad(Object _target)
		{
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_active = true;
		internal bool m_template;

		public string tag = "Untagged";
		public int layer;

		public GameObject(string _name)
		{
			name = _name;
			Host.s_objects.Add(this);
			AddComponent<Transform>();
		}

		public Transform transform => (Transform)m_components[0];
		public bool activeSelf => m_active;
		public bool activeInHierarchy => m_active && ((object)transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);
		internal bool Live => !m_template && !m_destroyed && activeInHierarchy;

		public void SetActive(bool _value)
		{
			if (_value == m_active)
				return;
			bool was = Live;
			m_active = _value;
			if (was != Live)
				Host.Activate(this, !was);
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component component in m_components)
			{
				if (component is T)
					return (T)component;
			}
			return null;
		}

		public Component GetComponent(string _type) => m_components.Find(_c => _c.GetType().Name == _type);

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			Collect(found);
			return found.ToArray();
		}

		void Collect<T>(List<T> _found) where T : Component
		{
			if (!activeInHierarchy)
				return;
			foreach (Component component in m_components)
			{
				if (component is T)
					_found.Add((T)component);
			}
			foreach (Transform child in transform.m_children)
				child.gameObject.Collect(_found);
		}

		public T AddComponent<T>() where T : Component
		{
			T component = (T)Activator.CreateInstance(typeof(T), true);
			component.m_gameObject = this;
			m_components.Add(component);
			if (component is Behaviour && Live)
				Host.Send(component as Behaviour, Host.ENABLE);
			return component;
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject.transform;
		public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
		public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

		public T GetComponent<T>() where T : Component => m_gameObject.GetComponent<T>();
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		internal bool m_started;

		public bool enabled
		{
			get => m_enabled;
			set
			{
				if (value == m_enabled)
					return;
				m_enabled = value;
				if (m_gameObject.Live)
					Host.Send(this, value ? Host.ENABLE : Host.DISABLE);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator _routine)
		{
			Coroutine coroutine = new Coroutine(this, _routine);
			coroutine.Step();
			if (!coroutine.m_done)
				Host.s_coroutines.Add(coroutine);
			return coroutine;
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float _seconds)
		{
			m_seconds = _seconds;
		}
	}

	public sealed class Coroutine
	{
		internal readonly MonoBehaviour m_owner;
		internal bool m_done;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		object m_wait;
		float m_until;
		int m_frame;

		internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
		{
			m_owner = _owner;
			m_stack.Push(_routine);
		}

		internal bool Ready
		{
			get
			{
				if (Host.s_frame <= m_frame)
					return false;
				if (m_wait is WWW)
					return ((WWW)m_wait).isDone;
				if (m_wait is Coroutine)
					return ((Coroutine)m_wait).m_done;
				return Time.time >= m_until;
			}
		}

		// runs the routine (and the routines it yields) up to its next wait
		internal void Step()
		{
			try
			{
				while (m_stack.Count > 0)
				{
					if (!m_stack.Peek().MoveNext())
					{
						m_stack.Pop();
						continue;
					}
					m_wait = m_stack.Peek().Current;
					if (m_wait is IEnumerator)
					{
						m_stack.Push((IEnumerator)m_wait);
						continue;
					}
					m_frame = Host.s_frame;
					m_until = m_wait is WaitForSeconds ? Time.time + ((WaitForSeconds)m_wait).m_seconds : 0f;
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
			m_done = true;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get => m_parent;
			set
			{
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				if ((object)m_parent != null)
					m_parent.m_children.Remove(this);
				m_parent = value;
				if ((object)value != null)
					value.m_children.Add(this);
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		public Vector3 position
		{
			// Only the parents' positions and rotations enter the world position here; a parent's
			// localScale is ignored, while Unity also scales the child's offset by it.
			get => (object)m_parent == null ? localPosition : m_parent.position + m_parent.rotation * localPosition;
			set => localPosition = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position);
		}

		public Quaternion rotation
		{
			get => (object)m_parent == null ? localRotation : m_parent.rotation * localRotation;
			set => localRotation = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
		}

		public Vector3 eulerAngles
		{
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value.x, value.y, value.z);
		}

		public int childCount => m_children.Count;

		public Transform GetChild(int _index) => m_children[_index];

		public Transform FindChild(string _name) => m_children.Find(_t => _t.name == _name);

		public void RotateAround(Vector3 _point, Vector3 _axis, float _angle)
		{
			Quaternion turn = Quaternion.AngleAxis(_angle, _axis);
			position = _point + turn * (position - _point);
			rotation = turn * rotation;
		}

		public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
	}
}
