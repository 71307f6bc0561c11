// Stand-in for Unity's media: textures, sounds, animations, particles, materials and GUIText, kept as state only.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Media objects hold only the state that play calls and time set. An AudioSource reports
	/// playing until its clip length has passed since its start. Animation advances the playing
	/// state's time in its own Update, which the host sends each frame.
	/// </summary>
	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int _width, int _height)
		{
			width = _width;
			height = _height;
		}
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }

		public static AudioClip Create(string _name, int _lengthSamples, int _channels, int _frequency, bool _stream)
		{
			return new AudioClip { name = _name, length = (float)_lengthSamples / _frequency };
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		bool m_playing;
		float m_start;

		public bool isPlaying => m_playing && (object)clip != null && (loop || Time.time - m_start < clip.length);

		public float time
		{
			get
			{
				if (!isPlaying)
					return 0f;
				float played = System.Math.Max(0f, Time.time - m_start);
				return loop ? played % clip.length : played;
			}
		}

		public void Play() => Play(0);

		// the delay counts samples at 44.1 kHz
		public void Play(ulong _delay)
		{
			m_playing = true;
			m_start = Time.time + _delay / 44100f;
		}

		public void Stop() => m_playing = false;

		public static void PlayClipAtPoint(AudioClip _clip, Vector3 _position)
		{
			GameObject go = new GameObject("One shot audio");
			go.transform.position = _position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = _clip;
			source.Play();
			Destroy(go, _clip.length);
		}
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public sealed class AnimationState
	{
		public string name;
		public float speed = 1f;
		public float time;
		internal float m_length;

		internal AnimationState Copy() => (AnimationState)MemberwiseClone();
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> m_states = new List<AnimationState>();
		int m_playing = -1;

		public bool isPlaying => m_playing >= 0 && m_states[m_playing].time < m_states[m_playing].m_length;

		public void AddClip(AnimationClip _clip, string _name) => m_states.Add(new AnimationState { name = _name, m_length = _clip.length });

		public bool Play(string _name)
		{
			m_playing = m_states.FindIndex(_s => _s.name == _name);
			if (m_playing >= 0)
				m_states[m_playing].time = 0f;
			return m_playing >= 0;
		}

		public void Rewind() => m_states.ForEach(_s => _s.time = 0f);

		/// <summary>
		/// Does nothing here, while Unity applies the current animation state to the object.
		/// </summary>
		public void Sample()
		{
		}

		public void Stop()
		{
			Rewind();
			m_playing = -1;
		}

		void Update()
		{
			if (m_playing >= 0)
				m_states[m_playing].time += Time.deltaTime * m_states[m_playing].speed;
		}

		public IEnumerator GetEnumerator() => m_states.GetEnumerator();
	}

	public sealed class ParticleSystem : Component
	{
		/// <summary>
		/// Does nothing here, unlike Unity, where it starts the particle system.
		/// </summary>
		public void Play()
		{
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();

		public Color color
		{
			get
			{
				Color color;
				m_colors.TryGetValue("_Color", out color);
				return color;
			}
			set => SetColor("_Color", value);
		}

		public void SetColor(string _name, Color _color) => m_colors[_name] = _color;
	}

	public sealed class GUIText : Behaviour
	{
		Material m_material;
		public string text;
		public int fontSize;

		public Material material { get => m_material ?? (m_material = new Material()); set => m_material = value; }
	}
}
