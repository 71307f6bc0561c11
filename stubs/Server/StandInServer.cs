// Stand-in for every server the game talks to: the config host, the analytics log server and the game server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Reached through http_proxy, so each GET carries the full address. Game server commands (the
/// last path segment) answer text lines: "ok" or "err code" first, then fields split by ";".
/// Everything is kept in memory.
/// </summary>
public class StandInServer
{
	class Account
	{
		public string Name, Pwd;
		public bool Guest;
		public int Wins;
	}

	class Session
	{
		public Account Account;
		public DateTime LastPoll = DateTime.UtcNow;
		public bool Matchmaking;
		public int Modes;
		public int Angle;
		public Game Game;
	}

	class Game
	{
		public int Id, Type, Seed;
		public Session[] Players;
		public List<string> Moves = new List<string>();
		public DateTime LastMove = DateTime.UtcNow;
		// CNetwork.GameEndState: -1 ongoing, 0 won, 1 draw, 2 left, 3 timed out.
		public int End = -1;
		// Index into Players, -1 for none.
		public int Winner = -1;
	}

	static readonly TimeSpan PRESENCE_TIME = TimeSpan.FromSeconds(3);
	static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(10);
	static readonly string[] END_NAMES = { "won", "draw", "left", "timed out" };

	readonly int m_port;
	readonly string m_configDir;
	readonly object m_lock = new object();
	readonly Random m_random = new Random();
	readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
	readonly Dictionary<string, Session> m_sessions = new Dictionary<string, Session>();
	int m_gameCount;
	TcpListener m_listener;

	public StandInServer(int _port, string _configDir)
	{
		m_port = _port;
		m_configDir = _configDir;
	}

	public static void Main(string[] _args)
	{
		int port = 8888;
		string configDir = Path.Combine(AppContext.BaseDirectory, "config");
		for (int i = 0; i + 1 < _args.Length; i += 2)
		{
			if (_args[i] == "--port")
				port = int.Parse(_args[i + 1]);
			else if (_args[i] == "--config")
				configDir = _args[i + 1];
		}
		new StandInServer(port, configDir).Start();
		Console.WriteLine($"listening on 127.0.0.1:{port}, config from {configDir}");
		Thread.Sleep(Timeout.Infinite);
	}

	public void Start()
	{
		m_listener = new TcpListener(IPAddress.Loopback, m_port);
		m_listener.Start();
		Task.Run(Accept);
	}

	public void Stop()
	{
		m_listener.Stop();
	}

	async Task Accept()
	{
		try
		{
			while (true)
			{
				TcpClient client = await m_listener.AcceptTcpClientAsync();
				_ = Task.Run(() => Serve(client));
			}
		}
		catch (Exception)
		{
			// Stop() closed the listener.
		}
	}

	void Serve(TcpClient _client)
	{
		using (_client)
		{
			NetworkStream stream = _client.GetStream();
			StreamReader reader = new StreamReader(stream);
			string target = reader.ReadLine().Split(' ')[1];
			string hostHeader = string.Empty;
			for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
			{
				if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
					hostHeader = line.Substring(5).Trim();
			}
			// Absolute form through a proxy, origin form ("/path") with the Host header otherwise.
			Uri uri = new Uri(target.StartsWith('/') ? "http://" + hostHeader + target : target);
			string body = Answer(uri);
			byte[] content = Encoding.UTF8.GetBytes(body ?? "not found");
			string status = body == null ? "404 Not Found" : "200 OK";
			stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n"));
			stream.Write(content);
		}
	}

	/// <summary>
	/// Returns the answer's body, or null for 404.
	/// </summary>
	string Answer(Uri _uri)
	{
		if (_uri.Host == "config.game.example")
		{
			string file = Path.Combine(m_configDir, Path.GetFileName(_uri.AbsolutePath));
			bool found = File.Exists(file);
			Console.WriteLine($"config {_uri.AbsolutePath} {(found ? "sent" : "not found")}");
			return found ? File.ReadAllText(file) : null;
		}
		Dictionary<string, string> query = new Dictionary<string, string>();
		foreach (string pair in _uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = pair.Split('=', 2);
			query[Uri.UnescapeDataString(parts[0].Replace('+', ' '))] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
		}
		if (query.ContainsKey("event"))
		{
			IEnumerable<string> pairs = query.Where(p => p.Key != "event" && p.Key != "customer").Select(p => $" {p.Key}={p.Value}");
			Console.WriteLine($"analytics {query["event"]} customer={query.GetValueOrDefault("customer")}{string.Concat(pairs)}");
			return "ok";
		}
		lock (m_lock)
		{
			return Command(_uri.Segments[^1], query);
		}
	}

	string Command(string _command, Dictionary<string, string> _query)
	{
		DateTime now = DateTime.UtcNow;
		foreach (Session timedOut in m_sessions.Values.Where(s => s.Game != null && s.Game.End < 0 && now - s.LastPoll > TIMEOUT))
			EndGame(timedOut.Game, 3, 1 - Array.IndexOf(timedOut.Game.Players, timedOut));

		if (_command == "login")
			return Login(_query["name"], _query["pwd"]);

		Session session = m_sessions.GetValueOrDefault(_query.GetValueOrDefault("session") ?? string.Empty);
		if (session == null)
			return "err 0";
		Game game = session.Game;
		int index = game == null ? -1 : Array.IndexOf(game.Players, session);
		switch (_command)
		{
			case "poll":
				session.LastPoll = now;
				session.Matchmaking = _query["mm"] == "1";
				session.Modes = int.Parse(_query["modes"]);
				if (game == null && session.Matchmaking)
					game = Match(session, now);
				return game == null ? "ok" : Poll(session, game, now);
			case "register":
				string name = _query["name"];
				if (name.IndexOfAny(new[] { ';', '"', '\r', '\n' }) >= 0)
					return "err 3";
				if (m_accounts.TryGetValue(name, out Account owner) && owner != session.Account)
					return "err 1";
				Console.WriteLine($"register {session.Account.Name} as {name}");
				m_accounts.Remove(session.Account.Name);
				session.Account.Name = name;
				session.Account.Pwd = _query["pwd"];
				session.Account.Guest = false;
				m_accounts[name] = session.Account;
				return "ok";
			case "move":
				// Both sides send the noop of a timed-out turn; the second one has a number already taken.
				if (game != null && game.End < 0 && int.Parse(_query["n"]) == game.Moves.Count + 1)
				{
					game.Moves.Add(_query["move"]);
					game.LastMove = now;
					Console.WriteLine($"move game {game.Id} #{game.Moves.Count} {_query["move"]} by {session.Account.Name}");
				}
				return "ok";
			case "end":
				// The first end reported counts; winner is 1 host, 2 client, 0 none.
				if (game != null)
				{
					int winner = int.Parse(_query["winner"]);
					if (_query["abort"] == "1")
						EndGame(game, 2, 1 - index);
					else
						EndGame(game, winner == 0 ? 1 : 0, winner - 1);
				}
				return "ok";
			case "cam":
				session.Angle = int.Parse(_query["angle"]);
				return "ok";
			case "ranking":
				return "ok" + string.Concat(m_accounts.Values.OrderByDescending(a => a.Wins).ThenBy(a => a.Name).Select(a => $"\n{a.Name};{a.Wins}"));
			case "logout":
				Console.WriteLine($"logout {session.Account.Name}");
				if (game != null)
					EndGame(game, 2, 1 - index);
				m_sessions.Remove(_query["session"]);
				return "ok";
		}
		return "err 0";
	}

	/// <summary>
	/// An empty name makes a new guest. Answer: ok, session, name, password, guest flag.
	/// </summary>
	string Login(string _name, string _pwd)
	{
		Account account;
		if (_name.Length == 0)
		{
			do
				_name = "Guest" + m_random.Next(1000, 100000);
			while (m_accounts.ContainsKey(_name));
			account = new Account { Name = _name, Pwd = m_random.Next().ToString("x8"), Guest = true };
			m_accounts[_name] = account;
		}
		else if (!m_accounts.TryGetValue(_name, out account) || account.Pwd != _pwd)
		{
			Console.WriteLine($"login refused for {_name}");
			return "err 2";
		}
		string id = Guid.NewGuid().ToString("N");
		m_sessions[id] = new Session { Account = account };
		Console.WriteLine($"login {account.Name}{(account.Guest ? " (guest)" : string.Empty)}");
		return $"ok\n{id}\n{account.Name}\n{account.Pwd}\n{(account.Guest ? 1 : 0)}";
	}

	/// <summary>
	/// Pairs the session with one already waiting (that one hosts) that shares a mode.
	/// </summary>
	Game Match(Session _session, DateTime _now)
	{
		Session waiting = m_sessions.Values.FirstOrDefault(s => s != _session && s.Matchmaking && s.Game == null && s.Account != _session.Account
			&& (s.Modes & _session.Modes) != 0 && _now - s.LastPoll < PRESENCE_TIME);
		if (waiting == null)
			return null;
		// Modes: 1 classic, 2 arcade; both shared picks one at random. The type is CNetwork.GameType.
		int shared = waiting.Modes & _session.Modes;
		Game game = new Game { Id = ++m_gameCount, Type = shared == 3 ? m_random.Next(2) : shared - 1, Seed = m_random.Next(1, int.MaxValue), Players = new[] { waiting, _session } };
		waiting.Game = _session.Game = game;
		waiting.Angle = _session.Angle = 0;
		Console.WriteLine($"match game {game.Id}: {waiting.Account.Name} (host) vs {_session.Account.Name}, {(game.Type == 0 ? "classic" : "arcade")}");
		return game;
	}

	/// <summary>
	/// The game's lines for one player; the end line is sent once, and frees the player for the next game.
	/// </summary>
	string Poll(Session _session, Game _game, DateTime _now)
	{
		int index = Array.IndexOf(_game.Players, _session);
		Session other = _game.Players[1 - index];
		// CNetwork.GameState: 0 ongoing, 1 won, 2 draw, 3 aborted (left or timed out).
		string answer = $"ok\ngame;{_game.Id};{(index == 0 ? 1 : 0)};{_game.Type};{_game.Seed};{_game.Players[0].Account.Name};{_game.Players[1].Account.Name}"
			+ $"\nstate;{_game.Id};{string.Join("|", _game.Moves)};{_game.LastMove.Ticks};{Math.Min(_game.End + 1, 3)}"
			+ $"\ncam;{other.Angle};{(_now - other.LastPoll < PRESENCE_TIME ? 1 : 0)}";
		if (_game.End >= 0)
		{
			answer += $"\nend;{_game.End};{(_game.Winner == index ? 1 : 0)}";
			_session.Game = null;
		}
		return answer;
	}

	void EndGame(Game _game, int _end, int _winner)
	{
		if (_game.End >= 0)
			return;
		_game.End = _end;
		_game.Winner = _winner;
		if (_winner >= 0)
			_game.Players[_winner].Account.Wins++;
		Console.WriteLine($"end game {_game.Id}: {END_NAMES[_end]}, winner {(_winner >= 0 ? _game.Players[_winner].Account.Name : "none")}");
	}
}
