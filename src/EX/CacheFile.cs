/*
 * Holds string settings in a dictionary that is filled once from the text file when it exists and
 * is written back whole by Flush. Changes stay in memory until Flush is called. The int and bool
 * accessors store a value as its ToString text and parse it back.
 */
using System.Collections.Generic;
using System.IO;

namespace EX
{
	/// <summary>
	/// Key/value settings in a text file, one "key=value" a line; read when made, written by Flush.
	/// </summary>
	public class CacheFile
	{
		private readonly string m_path;
		private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

		public CacheFile(string _path)
		{
			m_path = _path;
			if (File.Exists(m_path))
			{
				foreach (string line in File.ReadAllLines(m_path))
				{
					// The line is split at the first '=', so a value may hold more '=' signs. A
					// line with no '=' or with an empty key is skipped, and a repeated key keeps
					// its last value.
					int split = line.IndexOf('=');
					if (split > 0)
						m_values[line.Substring(0, split)] = line.Substring(split + 1);
				}
			}
		}

		public string GetString(string _key, string _default)
		{
			string value;
			return m_values.TryGetValue(_key, out value) ? value : _default;
		}

		public void SetString(string _key, string _value)
		{
			m_values[_key] = _value;
		}

		public int GetInt(string _key, int _default)
		{
			// A stored value that is not a whole number makes int.Parse throw; it does not fall
			// back to the default.
			return int.Parse(GetString(_key, _default.ToString()));
		}

		public void SetInt(string _key, int _value)
		{
			SetString(_key, _value.ToString());
		}

		public bool GetBool(string _key, bool _default)
		{
			return bool.Parse(GetString(_key, _default.ToString()));
		}

		public void SetBool(string _key, bool _value)
		{
			SetString(_key, _value.ToString());
		}

		public void DeleteKey(string _key)
		{
			m_values.Remove(_key);
		}

		public void Flush()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> entry in m_values)
				lines.Add(entry.Key + "=" + entry.Value);
			// This replaces the whole file with the current entries.
			File.WriteAllLines(m_path, lines.ToArray());
		}
	}
}
