using System.Collections.Generic;

/// <summary>
/// The ranking the server sent: one entry per account, best first.
/// </summary>
public class RankingTable
{
	public class Entry
	{
		public string id;
		public string name;
		public string value;
	}

	public readonly List<Entry> Entries = new List<Entry>();
}
