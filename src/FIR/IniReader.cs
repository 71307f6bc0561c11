/*
 * Parses INI text into sections of key/value strings and answers lookups. Section names are
 * lowercased both when parsed and when looked up, while keys stay case-sensitive. Parse clears
 * earlier content, so each call replaces what was read before.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FIR
{
	public class IniReader
	{
		private const string COMMENT = ";";
		private const string SECTION_START = "[";
		private const string SECTION_END = "]";
		private readonly Dictionary<string, Dictionary<string, string>> m_sections = new Dictionary<string, Dictionary<string, string>>();
		private readonly char[] m_seperator = new char[]{ '=' };

		public IniReader ()
		{
		}
		
		public IniReader(string _str)
		{
			Parse(new StringReader(_str));
		}

		public Dictionary<string, string> GetSection(string _section)
		{
			_section = _section.ToLower();
			if(m_sections.ContainsKey(_section))
			{
				return m_sections[_section];
			}
			return null;
		}

		public string GetValue(string _section, string _key, string _default)
		{
			_section = _section.ToLower();
			if(m_sections.ContainsKey(_section))
			{
				Dictionary<string, string> section = m_sections[_section];
				if(section.ContainsKey(_key))
				{
					return section[_key];
				}
			}
			return _default;
		}

		public void Parse(TextReader _reader)
		{
			m_sections.Clear();
			int line_number = 0;
			string line;
			Dictionary<string, string> current = null;
			while((line = _reader.ReadLine()) != null)
			{
				line_number++;
				line = line.Trim();
				// Only lines whose first non-blank character is ';' are comments; a ';' later in a
				// line stays part of the value.
				if(line.StartsWith(COMMENT) || line.Length == 0)
				{
					continue;
				}
				// A repeated section header reopens the existing dictionary, so its keys merge
				// with the earlier ones.
				if(line.StartsWith(SECTION_START) && line.EndsWith(SECTION_END))
				{
					string name = line.Substring(1, line.Length - 2).ToLower();
					if(!m_sections.ContainsKey(name))
					{
						current = new Dictionary<string, string>();
						m_sections[name] = current;
					}
					else
					{
						current = m_sections[name];
					}
					continue;
				}
				if(current != null)
				{
					// Splits at the first '=' only, so "a=b=c" gives key "a" and value "b=c".
					string[] parts = line.Split(m_seperator, 2);
					if(parts.Length == 2)
					{
						string key = parts[0].Trim();
						// Turns the two-character sequence backslash-n into a real newline.
						string val = parts[1].Trim().Replace("\\n", "\n");
						// Add throws on a key repeated within a section, including across reopened
						// headers.
						current.Add(key, val);
						continue;
					}
					// A line without '=' inside a section fails; the reported number counts from 1
					// and includes skipped lines.
					throw new Exception(string.Format("ini error [{0}]: line malformed: '{1}'", line_number, line));
				}
				// Key lines before any section header are rejected.
				throw new Exception(string.Format("ini error [{0}]: no section for line", line_number));
			}
		}
	}
}
