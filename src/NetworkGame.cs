/*
 * Connects a CNetwork session to the local game for a two-player online match. The constructor
 * subscribes to network and camera events; incoming game states are replayed onto the board, while
 * local inserts, extras and turn timeouts are sent as numbered moves. m_localMoveCount holds how
 * many moves of the shared move list are already applied, and m_gameRunning gates both sending and
 * applying moves. Tick is meant to run every frame to send throttled camera angles, drive the turn
 * countdown sound and timeout, and log ping.
 */
using System;
using UnityEngine;

public class NetworkGame
{
	private const float SEND_CAMPOS_INTERVAL = 2f;
	private const float TRACK_PING_INTERVAL = 10f;
	/// <summary>
	/// Move type tags: the first comma-separated field of each move, which ApplyMove switches on.
	/// </summary>
	private const string FORWARD_MSG_EXTRA = "ex";
	private const string FORWARD_MSG_INSERT = "i";
	private const string FORWARD_MSG_NOOP = "no";
	
	private readonly CNetwork m_net;
	/// <summary>
	/// Index 0 holds the host's name and index 1 the client's; both are set in OnGameInit.
	/// </summary>
	private readonly string[] m_playerNames = new string[] {string.Empty, string.Empty};
	
	private bool m_host;
	private bool m_gameRunning;
	private int m_camRotation;
	private float m_lastCamPosSent;
	private float m_lastPingTrack;
	private bool m_camChanged;
	private int m_localMoveCount;
	private bool m_replayMode;
	
	public NetworkGame(CNetwork _net)
	{
		m_net = _net;
		m_net.OnGameInit += OnGameInit;
		m_net.OnGameState += OnGameState;
		m_net.OnDisconnected += OnDisconnected;
		m_net.OnGameEnd += OnGameEnd;
		m_net.OnCamPos += OnOnCamPos;
		CGame.Instance.cameraManager.OnCamRotated += CamRotated;
	}

	public string[] PlayerNames
	{
		get { return m_playerNames; }
	}

	public string RemotePlayerName
	{
		get
		{
			return m_host ? m_playerNames[1] : m_playerNames[0];
		}
	}

	public bool IsHost
	{
		get
		{
			return m_host;
		}
	}

	public int LocalSessionPlayerId
	{
		get
		{
			return IsHost ? 0 : 1;
		}
	}

	public string PlayerNameLocal
	{
		get
		{
			return IsHost ? m_playerNames[0] : m_playerNames[1];
		}
	}

	public string PlayerNameRemote
	{
		get
		{
			return IsHost ? m_playerNames[1] : m_playerNames[0];
		}
	}

	public bool IsLocalPlayerTurn
	{
		get
		{
			if(m_gameRunning)
			{
				int cp = CGame.Instance.Session.GetCurrentPlayer();
				// Session player numbers are 1-based: the host plays as 1 and the client as 2,
				// whereas LocalSessionPlayerId is 0 or 1.
				return IsHost ? cp == 1 : cp == 2;
			}
			return false;
		}
	}

	public void Connect()
	{
		if(!m_net.LoggedIn)
		{
			m_net.PushId = CGame.Instance.PushPlugin.GetToken();
			m_net.Connect();
		}
	}

	public void InsertedInRow(int _rowIdx)
	{
		if(m_gameRunning)
		{
			// Moves applied while replaying remote state, or during a non-player turn, are not
			// echoed back to the server.
			if(!CGame.Instance.IsNonPlayerTurn && !m_replayMode)
			{
				// The pre-increment keeps the local count equal to the number of moves in the
				// shared list, which OnGameState compares against.
				m_net.SendMove(FORWARD_MSG_INSERT, ++m_localMoveCount, _rowIdx, FIR.ExtraType.Type.Invalid, 0, 0);
			}
		}
	}

	public void ExtraUsed(int _lastInsert, FIR.Extra _extra)
	{
		if(m_gameRunning)
		{
			if(!CGame.Instance.IsNonPlayerTurn && !m_replayMode)
			{
				m_net.SendMove(FORWARD_MSG_EXTRA, ++m_localMoveCount, _lastInsert, _extra.Type, _extra.AppliedOnPos.x, _extra.AppliedOnPos.y);
			}
		}
	}

	public void GameOver(bool _abort, int _winner)
	{
		if(m_gameRunning)
		{
			if(_abort)
			{
				// An aborted game is reported with winner 0.
				m_net.SendGameEnd(true, 0);
			}
			else
			{
				m_net.SendGameEnd(false, _winner);
			}
			m_gameRunning = false;
			CGame.Instance.PushPlugin.CancelNotifications();
		}

	}

	public void Tick(float _time)
	{
		if(m_gameRunning)
		{
			// The camera angle is sent at most once per max(2 s, 1 s + ping); for example, a 1500
			// ms ping gives 2.5 s between sends.
			if(m_camChanged && _time - m_lastCamPosSent > Math.Max(SEND_CAMPOS_INTERVAL, 1f + m_net.Ping / 1000f))
			{
				m_lastCamPosSent = _time;
				m_camChanged = false;
				SendCamPos();
			}

			// The countdown sound starts in the last 10 seconds of the local player's turn and
			// stops once time runs out or the turn passes.
			if(CGame.Instance.Session.TimeLeftForTurnInSec <= 10 && IsLocalPlayerTurn && !CGame.Instance.audioSystem.IsPlayingCountdown())
			{
				CGame.Instance.audioSystem.PlayCountdown();
			}

			if(CGame.Instance.Session.TimeLeftForTurnInSec < 0 || !IsLocalPlayerTurn)
			{
				if(CGame.Instance.audioSystem.IsPlayingCountdown())
				{
					CGame.Instance.audioSystem.StopCountdown();
				}
			}

			if(CGame.Instance.Session.TimeLeftForTurnInSec < 0)
			{
				// Called on every Tick while the time left stays negative.
				TurnTimeout();
			}
		}
		if(m_net.LoggedIn)
		{
			if(_time - m_lastPingTrack > TRACK_PING_INTERVAL)
			{
				m_lastPingTrack = _time;
				CGame.Instance.Analytics.Track("net-ping", new object[]{ "ping", m_net.Ping, "in-game", m_gameRunning ? 1 : 0 });
			}
		}
	}

	private void TurnTimeout()
	{
		// A pending extra is triggered on timeout; the no-op move is skipped only when that extra
		// is CubePlus1 and already used this turn.
		bool auto_noop = true;
		if(CGame.Instance.Session.GetCurrentTurnExtra() != FIR.ExtraType.Type.Invalid)
		{
			if(CGame.Instance.Session.GetCurrentTurnExtra() == FIR.ExtraType.Type.CubePlus1 && CGame.Instance.Session.CurrentTurnExtraUsed)
			{
				auto_noop = false;
			}
			CGame.Instance.Session.TriggerExtra((int)CGame.Instance.Session.GetCurrentTurnExtra());
		}
		if(auto_noop)
		{
			CGame.Instance.TurnNoop();
			m_net.SendMove(FORWARD_MSG_NOOP, ++m_localMoveCount, 0, FIR.ExtraType.Type.Invalid, 0, 0);
		}
	}

	private void OnGameInit(string _gameId, bool _ishost, CNetwork.GameType _gameType, int _rndSeed, string _hostName, string _clientName)
	{
		if(m_gameRunning)
		{
			// A second init while a game is running is ignored.
			EX.Misc.LogWarning("skip reinit game");
			return;
		}
		if(_rndSeed == 0)
		{
			// A zero seed is only logged; the game still starts.
			EX.Misc.LogError("net seed == 0");
		}
		m_gameRunning = true;
		m_localMoveCount = 0;
		m_host = _ishost;
		m_playerNames[0] = _hostName;
		m_playerNames[1] = _clientName;
		CGame.Instance.PushPlugin.CancelNotifications();

		//reset abort game flag
		CGame.Instance.gui.NetGameOverAbort = false;

		//reset disconnect game flag
		CGame.Instance.gui.NetGameDisconnnect = false;

		CGame.Instance.StartNetworkGame(_ishost, _gameType, _rndSeed);
		CGame.Instance.Settings.NetIsInGame = true;
	}

	private void OnGameState(string _gameId, string _moves, DateTime _lastTurnTime, CNetwork.GameState _state)
	{
		if(!m_gameRunning)
		{
			return;
		}
		// Moves are '|'-separated and empty entries are dropped, so an empty string gives zero
		// moves.
		string[] moves = _moves.Split(new char[]{ '|' }, StringSplitOptions.RemoveEmptyEntries);
		if(moves.Length > m_localMoveCount)
		{
			// One new move is animated alone. Otherwise the moves not applied yet (the whole list
			// for a new game) are replayed and only the last move is animated.
			if(moves.Length - m_localMoveCount == 1)
			{
				// m_replayMode stops InsertedInRow and ExtraUsed from sending these moves back to
				// the server.
				m_replayMode = true;
				ApplyMove(moves[moves.Length - 1], false);
				m_replayMode = false;
			}
			else
			{
				m_replayMode = true;
				// Example: with 2 moves applied locally and 5 received, indices 2 to 4 are
				// replayed, skipping animation for 2 and 3.
				for (int i = m_localMoveCount; i < moves.Length; i++)
				{
					var move = moves[i];
					ApplyMove(move, i < moves.Length-1);
				}
				m_replayMode = false;
			}
			// If the server list is not longer than the local count, nothing is applied and the
			// count is unchanged.
			m_localMoveCount = moves.Length;
		}
		CGame.Instance.Session.SetLastTurnEndTime(_lastTurnTime);
		if(_state != CNetwork.GameState.Ongoing)
		{
			// Any state other than Ongoing is answered with a game end message carrying winner 0.
			m_net.SendGameEnd(false, 0);
		}
	}

	private void ApplyMove(string _s, bool _skipAnimation = false)
	{
		// Format is the tag, then the row index for inserts, or for extras the last insert, extra
		// type as int, x and y. Unknown tags are ignored, and int.Parse throws on malformed
		// numbers.
		string[] parts = _s.Split(new char[]{ ',' });
		switch(parts[0])
		{
			case FORWARD_MSG_INSERT:
				// A row insert the game rejects drops the connection.
				if(!CGame.Instance.TriggerRow(int.Parse(parts[1]), _skipAnimation))
				{
					m_net.Disconnect();
				}
				break;
			case FORWARD_MSG_NOOP:
				CGame.Instance.TurnNoop();
				break;
			case FORWARD_MSG_EXTRA:
				int lastInsert = int.Parse(parts[1]);
				FIR.ExtraType.Type extraType = (FIR.ExtraType.Type)int.Parse(parts[2]);
				int x = int.Parse(parts[3]);
				int y = int.Parse(parts[4]);
				RemoteExtraUsed(extraType, lastInsert, new FIR.FieldPos(x, y), _skipAnimation);
				break;
		}
	}

	private void OnGameEnd(CNetwork.GameEndState _state, bool _localIsWinner)
	{
		CGame.Instance.Settings.NetIsInGame = false;
		if(m_gameRunning)
		{
			// Won and Draw leave m_gameRunning set. Other end states mark an abort and pick the
			// winner number with the host as 1 and the client as 2, so a host that lost gets 2.
			if(_state == CNetwork.GameEndState.Won || _state == CNetwork.GameEndState.Draw)
			{
				//nothing to do (specialized state - see ui)
			}
			else
			{
				m_gameRunning = false;
				CGame.Instance.gui.NetGameOverAbort = true;
				CGame.Instance.ChangeStateGameOver(IsHost ? (_localIsWinner ? 1 : 2) : (_localIsWinner ? 2 : 1));
			}
		}
	}

	private void OnOnCamPos(CNetwork.CamStateChange _state, int _angle)
	{
		// Any other state toggles the remote player marker, shown only for StateOnline.
		if(_state == CNetwork.CamStateChange.RotateCam)
		{
			CGame.Instance.onlinePlayerMarker.StartRotate(_angle);
		}
		else
		{
			CGame.Instance.onlinePlayerMarker.gameObject.SetActive(_state == CNetwork.CamStateChange.StateOnline);
		}
	}

	private void OnDisconnected(CNetwork.DisconnectReason _reason, string _message)
	{
		if(m_gameRunning)
		{
			m_gameRunning = false;
			CGame.Instance.gui.NetGameDisconnnect = true;
			// Ends the game with winner 0 together with the disconnect flag.
			CGame.Instance.ChangeStateGameOver(0);
		}
	}

	private void CamRotated(Vector3 _eulerangles)
	{
		// Truncated to whole degrees, so changes below one degree do not flag a resend.
		int angle = (int)_eulerangles.y;
		if(angle != m_camRotation)
		{
			m_camRotation = angle;
			m_camChanged = true;
		}
	}

	private void SendCamPos()
	{
		m_net.SendCamPos(m_camRotation);
	}

	private void RemoteExtraUsed(FIR.ExtraType.Type _extraType, int _lastInsert, FIR.FieldPos _fieldPos, bool _skipAnimation)
	{
		if(!CGame.Instance.Session.TriggerExtra((int)_extraType))
		{
			m_net.Disconnect();
			return;
		}

		// Extras arriving during the local player's turn are applied without animation.
		if(IsLocalPlayerTurn)
		{
			_skipAnimation = true;
		}
		CGame.Instance.UpdateValuesGui();
		switch(_extraType)
		{
			case FIR.ExtraType.Type.CubePlus1:
				// CubePlus1 inserts twice, first in the row given by x, then in the last insert
				// row; either failure disconnects.
				if (!CGame.Instance.TriggerRow(_fieldPos.x, _skipAnimation))
				{
					m_net.Disconnect();
					return;
				}
				if (!CGame.Instance.TriggerRow(_lastInsert, _skipAnimation))
				{
					m_net.Disconnect();
				}
				break;
			case FIR.ExtraType.Type.RemoveCube:
				// RemoveCube and Repaint both rotate the camera to the cube's row and start cube
				// selection; a missing cube disconnects.
				GameObject cubeToRemove = CGame.Instance.GetFieldCubeAt(_fieldPos);
				if(cubeToRemove != null)
				{
					CGame.Instance.RotateCameraToRow(_fieldPos.x, true);
					CGame.Instance.StartCubeSelect(cubeToRemove, _skipAnimation);
				}
				else
				{
					m_net.Disconnect();
				}
				break;
			case FIR.ExtraType.Type.Repaint:
				GameObject cubeToRepaint = CGame.Instance.GetFieldCubeAt(_fieldPos);
				if(cubeToRepaint != null)
				{
					CGame.Instance.RotateCameraToRow(_fieldPos.x, true);
					CGame.Instance.StartCubeSelect(cubeToRepaint, _skipAnimation);
				}
				else
				{
					m_net.Disconnect();
				}
				break;
		}
	}
}
