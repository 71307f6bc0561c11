/*
 * Extends the StackAlytics tracker, whose base is built from a URL, a MonoBehaviour and a customer
 * id, with three kinds of events. Construction sends one app-startup event describing the
 * language, screen, graphics hardware, CPU, memory and input devices. TrackShutdown sends session
 * totals, and HandleLog forwards every log entry whose type is not LogType.Log. Each event goes
 * through the inherited Track as an event name followed by alternating key and value arguments.
 */
using System;
using UnityEngine;

using StackAlytics;
using Debug = UnityEngine.Debug;

public class Analytics : StackAlytics.StackAlytics
{
		public Analytics(MonoBehaviour _mono, string _customerId, string _url) : base(_url, _mono, _customerId)
		{
				// Joystick names are trimmed in place before being joined with semicolons, so
				// padding around a name does not reach the reported list.
				string[] joyst = Input.GetJoystickNames();
				for (int i = 0; i < joyst.Length; i++)
						joyst[i] = joyst[i].Trim();

				Track("app-startup", "lang", Application.systemLanguage.ToString(),
				"screen-width", Screen.width,
				"screen-height", Screen.height,
				"screen-dpi", Screen.dpi,
				"platform", Application.platform,
				"resolution-width", Screen.currentResolution.width,
				"resolution-height", Screen.currentResolution.height,
				"device-model", SystemInfo.deviceModel,
				"device-name", SystemInfo.deviceName,
				"device-type", SystemInfo.deviceType,
				"gfx-device-id", SystemInfo.graphicsDeviceID,
				"gfx-device-name", SystemInfo.graphicsDeviceName,
				"gfx-device-vendor", SystemInfo.graphicsDeviceVendor,
				"gfx-device-vendor-id", SystemInfo.graphicsDeviceVendorID,
				"gfx-device-version", SystemInfo.graphicsDeviceVersion,
				"gfx-mem-size", SystemInfo.graphicsMemorySize,
				"gfx-pixel-fillrate", SystemInfo.graphicsPixelFillrate,
				"gfx-shader-level", SystemInfo.graphicsShaderLevel,
				"gfx-max-tex", SystemInfo.maxTextureSize,
				"gfx-npot", SystemInfo.npotSupport,
				"device-os", SystemInfo.operatingSystem,
				"device-cpu-count", SystemInfo.processorCount,
				"device-cpu-type", SystemInfo.processorType,
				"device-mem-size", SystemInfo.systemMemorySize,
				"unity-version", Application.unityVersion,
				"input-gyro", SystemInfo.supportsGyroscope,
				"input-joysticks-count", joyst.Length,
				"input-joysticks", String.Join(";", joyst),
				"is-debug", Debug.isDebugBuild,
				"little-endian", BitConverter.IsLittleEndian
				);
		}

		/// <summary>
		/// duration-sec is Time.time minus the inherited startTime, cut to whole seconds, e.g.
		/// 125.9 - 0.5 gives 125.
		/// </summary>
		public void TrackShutdown(uint _sessionCounter, string _version, int _pausedCount, int _gcCycles)
		{
				Track("app-shutdown", "session-count", _sessionCounter,
				"platform", Application.platform, "version", _version,
					"paused", _pausedCount, "gc-cycles", _gcCycles,
				"duration-sec", (int)(Time.time - startTime));
		}

		public void HandleLog(string _logString, string _stackTrace, LogType _type)
		{
				if (_type != LogType.Log)
				{
						// A null trace becomes empty so that Substring and Length below can run.
						if (_stackTrace == null) _stackTrace = String.Empty;
						// The trace is cut to its first 160 characters; a 40-character trace is
						// sent whole because Math.Min picks its own length.
						Track("logging",
						"type", _type,
						"msg", EX.Misc.EscapeStrAndRemoveSpecialChars(_logString),
						"trace", EX.Misc.EscapeStrAndRemoveSpecialChars(_stackTrace.Substring(0,Math.Min(160,_stackTrace.Length)))
						);
				}
		}
}
