using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client of the game server. Each command is a GET of host + command + "?session=..." with more
/// parameters; the answer is text lines, the first "ok" or "err code", further lines hold fields
/// split by ";". While logged in the client polls once a second for matchmaking, the game state,
/// the other player's camera and the game end.
/// </summary>
public class CNetwork : MonoBehaviour
{
	public enum ConnectingState { Disconnected, Connecting, Connected }

	public enum DisconnectReason { None, ConnectionFailed, LoginFailed, ServerError, InvalidMove, UserDisconnect }

	public enum GameType { Classic, Arcade }

	public enum GameState { Ongoing, Won, Draw, Aborted }

	/// <summary>
	/// Left: the other player aborted (or, for the one who aborted, the own abort). TimedOut: a
	/// player stopped polling.
	/// </summary>
	public enum GameEndState { Won, Draw, Left, TimedOut }

	public enum CamStateChange { RotateCam, StateOnline, StateOffline }

	public class User
	{
		public string Name;
		public string Pwd;
		public bool Guest;
	}

	public delegate void GameInitHandler(string _gameId, bool _isHost, GameType _gameType, int _seed, string _hostName, string _clientName);

	private const float POLL_INTERVAL = 1f;

	public string host;

	public readonly RankingTable Ranking = new RankingTable();

	public event Action OnLoggedIn = delegate { };
	public event Action OnLoginError = delegate { };
	public event Action<int> OnRegisterError = delegate { };
	public event Action<DisconnectReason, string> OnDisconnected = delegate { };
	public event Action<int> OnRankingUpdate = delegate { };
	public event GameInitHandler OnGameInit = delegate { };
	public event Action<string, string, DateTime, GameState> OnGameState = delegate { };
	public event Action<GameEndState, bool> OnGameEnd = delegate { };
	public event Action<CamStateChange, int> OnCamPos = delegate { };

	private string m_session;
	// Answers to requests sent before the last disconnect are dropped.
	private int m_generation;
	private readonly Queue<IEnumerator> m_requests = new Queue<IEnumerator>();
	private bool m_busy;
	private float m_requestStart;
	private float m_lastPoll;
	private string m_gameId;
	private int m_camAngle;
	private int m_camOnline;

	public ConnectingState LastStatus { get; private set; }

	public DisconnectReason LastDisconnectReason { get; private set; }

	public bool StatusReceived { get; private set; }

	public User LocalUser { get; private set; }

	public string PushId { get; set; }

	public bool EnableClassic { get; set; }

	public bool EnableArcade { get; set; }

	public bool IsMatchmaking { get; set; }

	public int Ping { get; private set; }

	public bool LoggedIn
	{
		get { return LastStatus == ConnectingState.Connected; }
	}

	public void SetUser(string _name, string _pwd)
	{
		LocalUser = new User { Name = _name, Pwd = _pwd };
	}

	/// <summary>
	/// Logs in with the stored user; an empty name makes the server create a guest.
	/// </summary>
	public void Connect()
	{
		// The menu buttons may ask again while a login is on its way.
		if (LastStatus == ConnectingState.Connecting)
		{
			return;
		}
		LastStatus = ConnectingState.Connecting;
		SendLogin(LocalUser.Name, LocalUser.Pwd);
	}

	public void SendLogin(string _name, string _pwd)
	{
		Request("login", "&name=" + Uri.EscapeDataString(_name) + "&pwd=" + Uri.EscapeDataString(_pwd) + "&push=" + Uri.EscapeDataString(PushId ?? string.Empty), _lines =>
		{
			m_session = _lines[1];
			LocalUser = new User { Name = _lines[2], Pwd = _lines[3], Guest = _lines[4] == "1" };
			LastStatus = ConnectingState.Connected;
			StatusReceived = false;
			OnLoggedIn();
		}, _code =>
		{
			OnLoginError();
			if (!LoggedIn)
			{
				Disconnect(DisconnectReason.LoginFailed, string.Empty);
			}
		});
	}

	/// <summary>
	/// Turns the guest into a named account. Error codes: 1 name taken, 3 bad characters.
	/// </summary>
	public void SendRegister(string _name, string _pwd)
	{
		Request("register", "&name=" + Uri.EscapeDataString(_name) + "&pwd=" + Uri.EscapeDataString(_pwd), _lines =>
		{
			LocalUser = new User { Name = _name, Pwd = _pwd };
			OnLoggedIn();
		}, _code => OnRegisterError(_code));
	}

	public void SendDisconnect()
	{
		Disconnect(DisconnectReason.UserDisconnect, string.Empty);
	}

	public void Disconnect()
	{
		Disconnect(DisconnectReason.InvalidMove, string.Empty);
	}

	/// <summary>
	/// Formats as NetworkGame.ApplyMove reads: "i,row", "no" or "ex,lastInsert,type,x,y". The move
	/// number lets the server drop a second move with the same number.
	/// </summary>
	public void SendMove(string _tag, int _moveNumber, int _row, FIR.ExtraType.Type _extraType, int _x, int _y)
	{
		string move = _tag;
		if (_tag == "i")
		{
			move += "," + _row;
		}
		else if (_tag == "ex")
		{
			move += "," + _row + "," + (int)_extraType + "," + _x + "," + _y;
		}
		Request("move", "&n=" + _moveNumber + "&move=" + Uri.EscapeDataString(move), _lines => { }, null);
	}

	/// <summary>
	/// Winner: 1 host, 2 client, 0 none.
	/// </summary>
	public void SendGameEnd(bool _abort, int _winner)
	{
		Request("end", "&abort=" + (_abort ? 1 : 0) + "&winner=" + _winner, _lines => { }, null);
	}

	public void SendCamPos(int _angle)
	{
		Request("cam", "&angle=" + _angle, _lines => { }, null);
	}

	/// <summary>
	/// Answer lines: "name;wins", best first. OnRankingUpdate gets the local user's row index.
	/// </summary>
	public void SendFetchRanking()
	{
		Request("ranking", string.Empty, _lines =>
		{
			int userRank = 0;
			Ranking.Entries.Clear();
			for (int i = 1; i < _lines.Length; i++)
			{
				string[] fields = _lines[i].Split(';');
				if (fields[0] == LocalUser.Name)
				{
					userRank = i - 1;
				}
				Ranking.Entries.Add(new RankingTable.Entry { id = i.ToString(), name = fields[0], value = fields[1] });
			}
			OnRankingUpdate(userRank);
		}, null);
	}

	public void Update()
	{
		if (LoggedIn && !m_busy && Time.time - m_lastPoll > POLL_INTERVAL)
		{
			m_lastPoll = Time.time;
			Request("poll", "&mm=" + (IsMatchmaking ? 1 : 0) + "&modes=" + ((EnableClassic ? 1 : 0) + (EnableArcade ? 2 : 0)), OnPoll, null);
		}
	}

	/// <summary>
	/// Lines: "game;id;isHost;type;seed;hostName;clientName", "state;id;moves;lastMoveTicks;state",
	/// "cam;angle;online" and, once, "end;endState;localIsWinner".
	/// </summary>
	private void OnPoll(string[] _lines)
	{
		StatusReceived = true;
		// A handler may disconnect; the remaining lines are then dropped.
		for (int i = 1; i < _lines.Length && LoggedIn; i++)
		{
			string[] fields = _lines[i].Split(';');
			if (fields[0] == "game" && fields[1] != m_gameId)
			{
				m_gameId = fields[1];
				m_camAngle = int.MinValue;
				m_camOnline = -1;
				IsMatchmaking = false;
				OnGameInit(fields[1], fields[2] == "1", (GameType)int.Parse(fields[3]), int.Parse(fields[4]), fields[5], fields[6]);
			}
			else if (fields[0] == "state")
			{
				OnGameState(fields[1], fields[2], new DateTime(long.Parse(fields[3]), DateTimeKind.Utc), (GameState)int.Parse(fields[4]));
			}
			else if (fields[0] == "cam")
			{
				int online = int.Parse(fields[2]);
				if (online != m_camOnline)
				{
					m_camOnline = online;
					OnCamPos(online == 1 ? CamStateChange.StateOnline : CamStateChange.StateOffline, 0);
				}
				int angle = int.Parse(fields[1]);
				if (angle != m_camAngle)
				{
					m_camAngle = angle;
					OnCamPos(CamStateChange.RotateCam, angle);
				}
			}
			else if (fields[0] == "end")
			{
				m_gameId = null;
				OnGameEnd((GameEndState)int.Parse(fields[1]), fields[2] == "1");
			}
		}
	}

	/// <summary>
	/// Sends host + command + "?session=..." + query. A failed request disconnects; an "err" answer
	/// goes to _onError, or disconnects when there is none.
	/// </summary>
	private void Request(string _command, string _query, Action<string[]> _onOk, Action<int> _onError)
	{
		int generation = m_generation;
		Send(host + _command + "?session=" + m_session + _query, (_url, _error, _response) =>
		{
			if (generation != m_generation)
			{
				return;
			}
			if (_error)
			{
				Disconnect(DisconnectReason.ConnectionFailed, _response);
				return;
			}
			string[] lines = _response.Split('\n');
			if (lines[0] == "ok")
			{
				_onOk(lines);
			}
			else if (_onError != null)
			{
				_onError(int.Parse(lines[0].Substring(4)));
			}
			else
			{
				Disconnect(DisconnectReason.ServerError, _response);
			}
		});
	}

	/// <summary>
	/// Requests go out one at a time, in order, so that a move reaches the server before the game
	/// end sent in the same frame.
	/// </summary>
	private void Send(string _url, Action<string, bool, string> _callback)
	{
		m_requests.Enqueue(EX.Misc.HttpRequestString(_url, (_requestUrl, _error, _response) =>
		{
			Ping = (int)((Time.time - m_requestStart) * 1000f);
			try
			{
				_callback(_requestUrl, _error, _response);
			}
			finally
			{
				SendNext();
			}
		}));
		if (!m_busy)
		{
			SendNext();
		}
	}

	private void SendNext()
	{
		m_busy = m_requests.Count > 0;
		if (m_busy)
		{
			m_requestStart = Time.time;
			StartCoroutine(m_requests.Dequeue());
		}
	}

	private void Disconnect(DisconnectReason _reason, string _message)
	{
		if (LoggedIn)
		{
			Send(host + "logout?session=" + m_session, (_url, _error, _response) => { });
		}
		m_generation++;
		m_gameId = null;
		IsMatchmaking = false;
		StatusReceived = false;
		LastStatus = ConnectingState.Disconnected;
		LastDisconnectReason = _reason;
		EX.Misc.Log("net disconnected: " + _reason + " " + _message);
		OnDisconnected(_reason, _message);
	}
}
