using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace EX
{
	public static class Misc
	{
		/// <summary>
		/// Shared random numbers for effects (the camera shake).
		/// </summary>
		public static readonly SimpleRand staticRand = new SimpleRand(1);

		public static void Log(object _msg)
		{
			Debug.Log(_msg);
		}

		public static void LogWarning(object _msg)
		{
			Debug.LogWarning(_msg);
		}

		public static void LogError(object _msg)
		{
			Debug.LogError(_msg);
		}

		/// <summary>
		/// A coroutine that fetches the url and calls back once with (url, error, text); on an error the
		/// text is the error message.
		/// </summary>
		public static IEnumerator HttpRequestString(string _url, Action<string, bool, string> _callback)
		{
			WWW www = new WWW(_url);
			yield return www;
			bool error = www.error != null;
			_callback(_url, error, error ? www.error : www.text);
		}

		/// <summary>
		/// Bytes the managed heap holds (at least what is in use).
		/// </summary>
		public static long GetHeapSize()
		{
			return Math.Max(GC.GetGCMemoryInfo().TotalCommittedBytes, GetHeapUsed());
		}

		public static long GetHeapUsed()
		{
			return GC.GetTotalMemory(false);
		}

		/// <summary>
		/// Escapes quotes and backslashes with a backslash and drops control characters.
		/// </summary>
		public static string EscapeStrAndRemoveSpecialChars(string _str)
		{
			StringBuilder sb = new StringBuilder(_str.Length);
			foreach (char c in _str)
			{
				if (c == '"' || c == '\\')
					sb.Append('\\');
				if (!char.IsControl(c))
					sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The MD5 digest of the string's UTF-8 bytes as 32 lower-case hex digits.
		/// </summary>
		public static string GetHashString(string _str)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(_str))).ToLowerInvariant();
		}
	}
}
