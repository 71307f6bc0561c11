using System;
using System.Globalization;
using System.Text;
using EX;
using UnityEngine;

namespace StackAlytics
{
	/// <summary>
	/// Usage analytics client: each event is one GET request to
	/// url/?event=name&amp;customer=id&amp;time=unix-seconds&amp;key1=value1&amp;... sent from a coroutine.
	/// </summary>
	public class StackAlytics : IAnalytics
	{
		protected readonly float startTime;

		private readonly string m_url;
		private readonly MonoBehaviour m_mono;
		private readonly string m_customerId;

		public StackAlytics(string _url, MonoBehaviour _mono, string _customerId)
		{
			m_url = _url.TrimEnd('/');
			m_mono = _mono;
			m_customerId = _customerId;
			startTime = Time.time;
		}

		/// <summary>
		/// The pairs alternate name and value; a failed request is only logged.
		/// </summary>
		public void Track(string _eventName, params object[] _pairs)
		{
			StringBuilder url = new StringBuilder(m_url);
			url.Append("/?event=").Append(Escape(_eventName));
			url.Append("&customer=").Append(Escape(m_customerId));
			url.Append("&time=").Append(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			for (int i = 0; i < _pairs.Length; i += 2)
				url.Append('&').Append(Escape(_pairs[i])).Append('=').Append(Escape(_pairs[i + 1]));

			m_mono.StartCoroutine(Misc.HttpRequestString(url.ToString(), OnResponse));
		}

		private static string Escape(object _value)
		{
			// Convert.ToString gives an empty string for null.
			return Uri.EscapeDataString(Convert.ToString(_value, CultureInfo.InvariantCulture));
		}

		private static void OnResponse(string _url, bool _error, string _text)
		{
			// A plain log: a warning or an error would come back through the analytics log callback
			// as another event.
			if (_error)
				Misc.Log("analytics request failed: " + _text + " (" + _url + ")");
		}
	}
}
