using System.Collections.Generic;
using UnityEngine;

namespace EX
{
	/// <summary>
	/// Localised texts from the text asset path + language ("key=value" lines, "\n" for a line
	/// break), falling back to English; a missing key comes back as the key.
	/// </summary>
	public class LocaManager
	{
		private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();

		public LocaManager(string _language, string _path)
		{
			TextAsset asset = Resources.Load(_path + _language) as TextAsset;
			if (asset == null)
				asset = Resources.Load(_path + "English") as TextAsset;

			foreach (string line in asset.text.Split('\n'))
			{
				int split = line.IndexOf('=');
				if (split > 0)
					m_texts[line.Substring(0, split)] = line.Substring(split + 1).TrimEnd('\r').Replace("\\n", "\n");
			}
		}

		public string GetStr(string _key)
		{
			string text;
			return m_texts.TryGetValue(_key, out text) ? text : _key;
		}
	}
}
