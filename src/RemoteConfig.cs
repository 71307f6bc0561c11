/*
 * Holds settings read from a remote ini file: an update flag, a message, an online event and the
 * server addresses to use. Update applies sections in the order global, platform, then platform
 * plus build number, and each later section overrides only the keys it sets non-empty. Server
 * choice takes two steps: a section lists allowed numeric ids, and the servers and logservers
 * sections map ids to addresses. Before Update has run, or when no id matches, both lookups return
 * the default addresses.
 */
using System.Collections.Generic;

/// <summary>
/// Remote config.
/// </summary>
public class RemoteConfig
{
	public const string DEFAULT_SERVER = "http://gameserver.example:9877/net/";
	public const string DEFAULT_LOG_SERVER = "http://logserver.example:8888/";

	private List<int> m_serverIds;
	private List<int> m_logServerIds;
	private Dictionary<int, string> m_servers;
	private Dictionary<int, string> m_logServers;

	public bool IsUpdateAvailable { get; private set; }

	public string Msg { get; private set; }

	public string OnlineEvent { get; private set; }

	/// <summary>
	/// The platform name is lower-cased, so a platform "Android" with BUILD 99 reads the section
	/// "android+99".
	/// </summary>
	public void Update(string _platform, FIR.IniReader _ini)
	{
		// global section
		this.ParseConfigSection("global", _ini);

		// platform section
		this.ParseConfigSection(_platform.ToLower(), _ini);

		// platform special section (if Version.BUILD modified by remote conf, this section won't work)
		this.ParseConfigSection(_platform.ToLower() + "+" + FIR.Version.BUILD, _ini);

		this.m_servers = this.ParseAllServersList(_ini, "servers");
		this.m_logServers = this.ParseAllServersList(_ini, "logservers");
	}
	
	public string GetServer(int _rand)
	{
		return GetServer(this.m_serverIds, this.m_servers, _rand, DEFAULT_SERVER);
	}

	public string GetLogServer(int _rand)
	{
		return GetServer(this.m_logServerIds, this.m_logServers, _rand, DEFAULT_LOG_SERVER);
	}

	private void ParseConfigSection(string _section, FIR.IniReader _ini)
	{
		string build = _ini.GetValue(_section, "currentbuild", string.Empty);
		if (!string.IsNullOrEmpty(build)) {
			// True only when the remote build is newer, for example currentbuild 100 against BUILD
			// 99; a non-numeric value makes int.Parse throw.
			this.IsUpdateAvailable = FIR.Version.BUILD < int.Parse(build);
		}

		string msg = _ini.GetValue(_section, "msg", string.Empty);
		if (!string.IsNullOrEmpty(msg)) {
			this.Msg = msg;
		}

		string oevent = _ini.GetValue(_section, "onlineevent", string.Empty);
		if (!string.IsNullOrEmpty(oevent)) {
			this.OnlineEvent = oevent;
		}
						
		// The section key is servers for game servers but loggers for log servers.
		List<int> servers = this.ParseConfigServers(_ini.GetValue(_section, "servers", string.Empty));
		// null means the key was absent, so an earlier section's list stays in force.
		if (servers != null) {
			this.m_serverIds = servers;
		}

		List<int> logServers = this.ParseConfigServers(_ini.GetValue(_section, "loggers", string.Empty));
		if (logServers != null) {
			this.m_logServerIds = logServers;
		}
	}
	
	private List<int> ParseConfigServers(string _serverList)
	{
		if (!string.IsNullOrEmpty(_serverList))
		{
			string[] serverArray = _serverList.Split(',');
			if (serverArray.Length > 0)
			{
				List<int> serverIds = new List<int>(serverArray.Length);
				foreach (string server in serverArray)
				{
					int val;
					// Non-numeric entries are skipped, so "3,x,5" yields 3 and 5; if none parse,
					// the empty list still overrides earlier sections and lookups fall back to the
					// default.
					if (int.TryParse(server, out val))
					{
						serverIds.Add(val);
					}
				}
				return serverIds;
			}
		}
		return null;
	}

	private Dictionary<int, string> ParseAllServersList(FIR.IniReader _ini, string _section)
	{
		Dictionary<string, string> svrList = _ini.GetSection(_section);
		if (svrList != null)
		{
			Dictionary<int, string> serverInfo = new Dictionary<int, string>();
			foreach (KeyValuePair<string, string> kvp in svrList)
			{
				int id;
				if(int.TryParse(kvp.Key, out id) && !string.IsNullOrEmpty(kvp.Value)) {
					// Keys that parse to the same id overwrite each other, so "01" and "1" both
					// land on id 1 and the later one wins.
					serverInfo[id] = kvp.Value;
				}
			}
			return serverInfo;
		}
		return null;
	}

	private static string GetServer(IList<int> _ids, IDictionary<int, string> _servers, int _rnd, string _default)
	{
		if(_ids != null && _ids.Count > 0)
		{
			// _rnd must be non-negative, since a negative remainder would index out of range; with
			// ids [4,7] and _rnd 5 the index is 1, selecting id 7.
			int serverKeyIdx = _rnd % _ids.Count;
			int serverId = _ids[serverKeyIdx];

			if(_servers != null && _servers.ContainsKey(serverId)) {
				return _servers[serverId];
			}
		}

		return _default;
	}
}
