// Stand-in for Unity 4's WWW: a real HTTP GET through one shared HttpClient (so the standard http_proxy applies).
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW
	{
		static readonly HttpClient s_client = new HttpClient();
		volatile bool m_done;
		string m_error;
		string m_text = string.Empty;

		public WWW(string _url)
		{
			_ = Fetch(_url);
		}

		public bool isDone => m_done;
		public string error => m_error;
		public string text => m_text;

		async Task Fetch(string _url)
		{
			try
			{
				using (HttpResponseMessage response = await s_client.GetAsync(_url))
				{
					m_text = await response.Content.ReadAsStringAsync();
					if (!response.IsSuccessStatusCode)
						m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_error = e.Message;
			}
			m_done = true;
		}
	}
}
