// Stand-in for Unity's engine services: camera, physics ray tests, screen, time, application, logging, system info, resources.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	/// <summary>
	/// Engine services answer either from fixed values or from the host's object list. Camera.main,
	/// ScreenPointToRay and Physics.Raycast read Host.s_objects and transforms. Time is written
	/// only by the host's frames. Debug output goes to the console and then to any callback
	/// registered through Application. Screen is always 1280 by 720, the platform is always Android
	/// and the language is always English.
	/// </summary>
	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60f;

		public static Camera main => Host.s_objects.Find(_go => _go.Live && _go.tag == "MainCamera" && _go.GetComponent<Camera>() is Camera camera && camera.enabled)?.GetComponent<Camera>();

		float TanHalfFov => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
		static float Aspect => (float)Screen.width / Screen.height;

		// the camera looks along its local +z; screen origin bottom-left
		public Ray ScreenPointToRay(Vector3 _position)
		{
			Vector3 local = new Vector3((_position.x / Screen.width * 2f - 1f) * TanHalfFov * Aspect, (_position.y / Screen.height * 2f - 1f) * TanHalfFov, 1f);
			return new Ray(transform.position, transform.rotation * local);
		}

		public Vector3 WorldToScreenPoint(Vector3 _position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (_position - transform.position);
			return new Vector3((local.x / (local.z * TanHalfFov * Aspect) + 1f) / 2f * Screen.width, (local.y / (local.z * TanHalfFov) + 1f) / 2f * Screen.height, local.z);
		}
	}

	public class Collider : Component
	{
	}

	public static class Physics
	{
		// the nearest active object with a Collider on a masked layer whose position lies within half a unit of the ray
		public static bool Raycast(Ray _ray, out RaycastHit _hitInfo, float _maxDistance, int _layerMask)
		{
			_hitInfo = new RaycastHit();
			foreach (GameObject go in Host.s_objects)
			{
				Collider collider = go.GetComponent<Collider>();
				if (!go.Live || (_layerMask & (1 << go.layer)) == 0 || (object)collider == null)
					continue;
				Vector3 position = go.transform.position;
				float along = Vector3.Dot(position - _ray.origin, _ray.direction);
				Vector3 point = _ray.origin + _ray.direction * along;
				if (along >= 0f && along <= _maxDistance && Vector3.Distance(position, point) <= 0.5f && ((object)_hitInfo.collider == null || along < _hitInfo.distance))
					_hitInfo = new RaycastHit { collider = collider, distance = along };
			}
			return (object)_hitInfo.collider != null;
		}
	}

	public static class Screen
	{
		public static int width => 1280;
		public static int height => 720;
		public static float dpi => 160f;
		public static Resolution currentResolution => new Resolution { width = width, height = height };
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; } = 0.001f;
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	public enum RuntimePlatform
	{
		Android = 11
	}

	public enum SystemLanguage
	{
		English = 10
	}

	public enum LogType
	{
		Error,
		Warning,
		Log
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static LogCallback s_logCallback;

		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static string persistentDataPath => Directory.CreateDirectory(Host.PersistentDataPath).FullName;
		public static int targetFrameRate { get; set; } = -1;
		public static string unityVersion => "4.3.4f1";

		public static void OpenURL(string _url) => Console.WriteLine("OpenURL: " + _url);
		public static void RegisterLogCallback(LogCallback _handler) => s_logCallback = _handler;
		/// <summary>
		/// This only sets the flag that stops Host.Run. Unlike Unity, it sends no OnApplicationQuit
		/// message; Host.Quit sends it.
		/// </summary>
		public static void Quit() => Host.QuitRequested = true;
	}

	public static class Debug
	{
		public static bool isDebugBuild => true;

		public static void Log(object _message) => Write(LogType.Log, "", _message);
		public static void LogWarning(object _message) => Write(LogType.Warning, "Warning: ", _message);
		public static void LogError(object _message) => Write(LogType.Error, "Error: ", _message);

		static void Write(LogType _type, string _prefix, object _message)
		{
			string text = _message == null ? "Null" : _message.ToString();
			Console.WriteLine(_prefix + text);
			Application.s_logCallback?.Invoke(text, new StackTrace(2, false).ToString(), _type);
		}
	}

	public enum DeviceType
	{
		Desktop
	}

	public enum NPOTSupport
	{
		Full
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier => File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
		public static string deviceName => Environment.MachineName;
		public static string deviceModel => "PC";
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string operatingSystem => RuntimeInformation.OSDescription;
		public static int processorCount => Environment.ProcessorCount;
		public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
		public static int graphicsDeviceID => 0;
		public static string graphicsDeviceName => "none";
		public static string graphicsDeviceVendor => "none";
		public static int graphicsDeviceVendorID => 0;
		public static string graphicsDeviceVersion => "none";
		public static int graphicsMemorySize => 0;
		public static int graphicsPixelFillrate => 0;
		public static int graphicsShaderLevel => 0;
		public static int maxTextureSize => 4096;
		public static NPOTSupport npotSupport => NPOTSupport.Full;
		public static bool supportsGyroscope => false;
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		// a text asset from the Resources folder beside the assembly, or null
		public static Object Load(string _path)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", _path + ".txt");
			return File.Exists(file) ? new TextAsset { name = Path.GetFileName(_path), text = File.ReadAllText(file) } : null;
		}
	}
}
