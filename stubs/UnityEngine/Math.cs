// Stand-in for Unity's math types: vectors, quaternions (Unity's Z-X-Y Euler order), Mathf, Color, Rect, Ray, Random.
using System;

#pragma warning disable 660, 661

namespace UnityEngine
{
	/// <summary>
	/// Vectors, quaternions and colors are plain value structs whose operators build new values.
	/// Quaternion.Euler composes three axis rotations, and the quaternion-times-vector operator
	/// rotates by the cross-product form, which Camera uses to turn screen points into rays and
	/// back. Random.Range on ints draws from one shared System.Random with the upper bound
	/// excluded, and gives the lower bound when the range is empty.
	/// </summary>
	public struct Vector2
	{
		public float x, y;

		public Vector2(float _x, float _y)
		{
			x = _x;
			y = _y;
		}

		public float magnitude => MathF.Sqrt(x * x + y * y);

		public static Vector2 operator +(Vector2 _a, Vector2 _b) => new Vector2(_a.x + _b.x, _a.y + _b.y);
		public static Vector2 operator -(Vector2 _a, Vector2 _b) => new Vector2(_a.x - _b.x, _a.y - _b.y);
		public static Vector2 operator *(Vector2 _a, float _f) => new Vector2(_a.x * _f, _a.y * _f);
		public static bool operator ==(Vector2 _a, Vector2 _b) => (_a - _b).magnitude < 1e-5f;
		public static bool operator !=(Vector2 _a, Vector2 _b) => !(_a == _b);
		public static implicit operator Vector3(Vector2 _v) => new Vector3(_v.x, _v.y, 0f);
		public static implicit operator Vector2(Vector3 _v) => new Vector2(_v.x, _v.y);

		public static float Distance(Vector2 _a, Vector2 _b) => (_a - _b).magnitude;

		public static float Angle(Vector2 _from, Vector2 _to)
		{
			float lengths = _from.magnitude * _to.magnitude;
			return lengths < 1e-10f ? 0f : MathF.Acos(Math.Clamp((_from.x * _to.x + _from.y * _to.y) / lengths, -1f, 1f)) * Mathf.Rad2Deg;
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float _x, float _y, float _z)
		{
			x = _x;
			y = _y;
			z = _z;
		}

		public Vector3(float _x, float _y) : this(_x, _y, 0f)
		{
		}

		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 one => new Vector3(1f, 1f, 1f);
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public static Vector3 down => new Vector3(0f, -1f, 0f);
		public static Vector3 forward => new Vector3(0f, 0f, 1f);
		public static Vector3 right => new Vector3(1f, 0f, 0f);

		public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

		public Vector3 normalized
		{
			get
			{
				float length = magnitude;
				return length > 1e-5f ? this / length : zero;
			}
		}

		public void Normalize()
		{
			this = normalized;
		}

		public static Vector3 operator +(Vector3 _a, Vector3 _b) => new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z);
		public static Vector3 operator -(Vector3 _a, Vector3 _b) => new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z);
		public static Vector3 operator *(Vector3 _a, float _f) => new Vector3(_a.x * _f, _a.y * _f, _a.z * _f);
		public static Vector3 operator /(Vector3 _a, float _f) => new Vector3(_a.x / _f, _a.y / _f, _a.z / _f);

		public static Vector3 Lerp(Vector3 _a, Vector3 _b, float _t) => _a + (_b - _a) * Mathf.Clamp01(_t);
		public static float Dot(Vector3 _a, Vector3 _b) => _a.x * _b.x + _a.y * _b.y + _a.z * _b.z;
		public static float Distance(Vector3 _a, Vector3 _b) => (_a - _b).magnitude;

		public static Vector3 Cross(Vector3 _a, Vector3 _b)
		{
			return new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x);
		}
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float _x, float _y, float _z, float _w)
		{
			x = _x;
			y = _y;
			z = _z;
			w = _w;
		}

		public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

		public static Quaternion AngleAxis(float _angle, Vector3 _axis)
		{
			Vector3 axis = _axis.normalized * MathF.Sin(_angle * Mathf.Deg2Rad / 2f);
			return new Quaternion(axis.x, axis.y, axis.z, MathF.Cos(_angle * Mathf.Deg2Rad / 2f));
		}

		// z first, then x, then y, as Unity does
		public static Quaternion Euler(float _x, float _y, float _z)
		{
			return AngleAxis(_y, Vector3.up) * AngleAxis(_x, Vector3.right) * AngleAxis(_z, Vector3.forward);
		}

		public Vector3 eulerAngles
		{
			get
			{
				float ex = MathF.Asin(Math.Clamp(2f * (w * x - y * z), -1f, 1f));
				float ey = MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
				float ez = MathF.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
				return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
			}
		}

		static float Degrees(float _radians)
		{
			float degrees = _radians * Mathf.Rad2Deg % 360f;
			return degrees < 0f ? degrees + 360f : degrees;
		}

		public static Quaternion Inverse(Quaternion _q)
		{
			float norm = _q.x * _q.x + _q.y * _q.y + _q.z * _q.z + _q.w * _q.w;
			return new Quaternion(-_q.x / norm, -_q.y / norm, -_q.z / norm, _q.w / norm);
		}

		public static Quaternion operator *(Quaternion _a, Quaternion _b)
		{
			return new Quaternion(
				_a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
				_a.w * _b.y - _a.x * _b.z + _a.y * _b.w + _a.z * _b.x,
				_a.w * _b.z + _a.x * _b.y - _a.y * _b.x + _a.z * _b.w,
				_a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);
		}

		public static Vector3 operator *(Quaternion _q, Vector3 _v)
		{
			Vector3 axis = new Vector3(_q.x, _q.y, _q.z);
			Vector3 t = Vector3.Cross(axis, _v) * 2f;
			return _v + t * _q.w + Vector3.Cross(axis, t);
		}
	}

	public static class Mathf
	{
		public const float Deg2Rad = MathF.PI / 180f;
		public const float Rad2Deg = 180f / MathF.PI;

		public static float Abs(float _f) => Math.Abs(_f);
		public static float Min(float _a, float _b) => Math.Min(_a, _b);
		public static float Clamp(float _value, float _min, float _max) => _value < _min ? _min : _value > _max ? _max : _value;
		public static float Clamp01(float _value) => Clamp(_value, 0f, 1f);
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float _r, float _g, float _b, float _a)
		{
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}

		public Color(float _r, float _g, float _b) : this(_r, _g, _b, 1f)
		{
		}

		public static Color white => new Color(1f, 1f, 1f);

		public static Color Lerp(Color _a, Color _b, float _t)
		{
			_t = Mathf.Clamp01(_t);
			return new Color(_a.r + (_b.r - _a.r) * _t, _a.g + (_b.g - _a.g) * _t, _a.b + (_b.b - _a.b) * _t, _a.a + (_b.a - _a.a) * _t);
		}
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float _x, float _y, float _width, float _height)
		{
			x = _x;
			y = _y;
			width = _width;
			height = _height;
		}

		public float xMax => x + width;
		public float yMax => y + height;
		public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

		public void Set(float _x, float _y, float _width, float _height)
		{
			this = new Rect(_x, _y, _width, _height);
		}

		public bool Contains(Vector2 _point) => _point.x >= x && _point.x < xMax && _point.y >= y && _point.y < yMax;
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 _origin, Vector3 _direction)
		{
			origin = _origin;
			direction = _direction.normalized;
		}
	}

	public struct RaycastHit
	{
		public Collider collider;
		public float distance;
	}

	public struct Resolution
	{
		public int width, height;
	}

	public static class Random
	{
		static readonly System.Random s_random = new System.Random();

		public static int Range(int _min, int _max) => _max > _min ? s_random.Next(_min, _max) : _min;
	}
}
