// Online play: CNetwork against the server stand-in, and NetworkGame as the game joins it (a second CNetwork is the other player).
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives CNetwork objects directly, without the game's menu. The tests share one server, so names
/// are made unique with a fresh Guid, and waits run World's loop until a condition holds.
/// </summary>
public class NetClientTests
{
	/// <summary>
	/// A CNetwork of its own on the loop, sending its login with the name and password given (empty: a new
	/// guest); modes: 1 classic, 2 arcade, 3 both. One that waits for an opponent looks from its first poll on.
	/// </summary>
	internal static CNetwork Client(string _name = "", string _pwd = "", int _modes = 1, bool _waiting = false)
	{
		// Each client sits on a GameObject of its own, so several run side by side in one loop;
		// the matchmaking tests need two.
		CNetwork net = new GameObject("client").AddComponent<CNetwork>();
		net.host = "http://net.game.example:9877/s4net/";
		// _modes is read bit by bit: for example 2 gives 2 & 1 = 0 (no classic) and 2 & 2 = 2
		// (arcade), while 3 sets both.
		net.EnableClassic = (_modes & 1) != 0;
		net.EnableArcade = (_modes & 2) != 0;
		net.IsMatchmaking = _waiting;
		net.SetUser(_name, _pwd);
		// Connect only starts the exchange; callers run the loop through Answered or
		// World.RunUntil before reading any reply.
		net.Connect();
		return net;
	}

	/// <summary>
	/// Any status other than Connecting ends the wait, a refused login as much as a good one, which
	/// the wrong-password case relies on. The same instance is returned, so it can wrap Client()
	/// inside an expression.
	/// </summary>
	internal static CNetwork Answered(CNetwork _net)
	{
		World.RunUntil(() => _net.LastStatus != CNetwork.ConnectingState.Connecting);
		return _net;
	}

	[Fact]
	public void NetGuestRegistersANameThatIsRefusedToOthersAndLogsInOnlyWithItsPassword()
	{
		World.Reset();
		// Empty name and password on both make two guests, whose generated names must differ.
		CNetwork guest = Answered(Client()), other = Answered(Client());
		Assert.True(guest.LoggedIn && guest.LocalUser.Guest);
		Assert.StartsWith("Guest", guest.LocalUser.Name);
		Assert.NotEqual(guest.LocalUser.Name, other.LocalUser.Name);
		string name = "Net" + Guid.NewGuid().ToString("N").Substring(0, 8);
		// -1 stands for "nothing reported yet"; the codes seen here are 3 and 1, so a wait on >= 0
		// ends at the first reply.
		int guestError = -1, otherError = -1;
		guest.OnRegisterError += _code => guestError = _code;
		other.OnRegisterError += _code => otherError = _code;
		// The name with a semicolon is refused with code 3, sent before the good one; the test
		// waits only on later replies, by which time that refusal has arrived.
		guest.SendRegister("semi;colon", "pw");
		guest.SendRegister(name, "secret");
		World.RunUntil(() => guest.LocalUser.Name == name);
		// The name now belongs to the guest's account, so the other client gets code 1 for it.
		other.SendRegister(name, "mine");
		World.RunUntil(() => otherError >= 0);
		Assert.Equal(3, guestError);
		Assert.Equal(1, otherError);
		bool loginError = false;
		// The handler is attached after Connect but before Answered runs the loop, so the reply
		// cannot arrive before it.
		CNetwork wrong = Client(name, "wrong");
		wrong.OnLoginError += () => loginError = true;
		Answered(wrong);
		Assert.True(loginError);
		Assert.Equal(CNetwork.DisconnectReason.LoginFailed, wrong.LastDisconnectReason);
		Assert.False(wrong.LoggedIn);
		// Only the right password opens the registered account, which is then no longer a guest.
		CNetwork again = Answered(Client(name, "secret"));
		Assert.True(again.LoggedIn);
		Assert.False(again.LocalUser.Guest);
	}

	/// <summary>
	/// Once the waiting one has polled, the second one looks too; the waiting one hosts the game.
	/// </summary>
	internal static void Match(CNetwork _waiting, CNetwork _second)
	{
		// The second one starts looking only after the waiting one has its status and the second
		// is logged in, so the waiting one is first in line and hosts.
		World.RunUntil(() => _waiting.StatusReceived && _second.LoggedIn);
		_second.IsMatchmaking = true;
	}

	[Fact]
	public void NetMatchmakingStartsOneGameOnBothSidesAndRelaysMoves()
	{
		World.Reset();
		// The host waits with classic only while the client allows both modes; they meet on
		// classic, the type asserted below.
		CNetwork host = Client(_waiting: true), client = Client(_modes: 3);
		string hostInit = null, clientInit = null, clientMoves = null;
		host.OnGameInit += (_id, _isHost, _type, _seed, _hostName, _clientName) => hostInit = string.Join(";", _id, _isHost, _type, _seed, _hostName, _clientName);
		// The client negates its _isHost, so when it receives false both strings hold "True" there
		// and can be compared whole.
		client.OnGameInit += (_id, _isHost, _type, _seed, _hostName, _clientName) => clientInit = string.Join(";", _id, !_isHost, _type, _seed, _hostName, _clientName);
		client.OnGameState += (_id, _moves, _time, _state) => clientMoves = _moves;
		Match(host, client);
		World.RunUntil(() => hostInit != null && clientInit != null);
		Assert.Equal(hostInit, clientInit);
		string[] init = hostInit.Split(';');
		// Fields are id, host flag, type, seed, host name, client name; the id is checked only
		// through the equality above.
		Assert.Equal(new[] { "True", "Classic", host.LocalUser.Name, client.LocalUser.Name }, new[] { init[1], init[2], init[4], init[5] });
		Assert.NotEqual("0", init[3]);
		Assert.False(host.IsMatchmaking || client.IsMatchmaking);
		// The client receives the game's whole move list joined by '|': each move as its type and
		// column, the "ex" move with three more values and "no" with none; the second arguments 1,
		// 2, 3 do not appear in it.
		host.SendMove("i", 1, 5, FIR.ExtraType.Type.Invalid, 0, 0);
		host.SendMove("ex", 2, 7, FIR.ExtraType.Type.Repaint, 3, 1);
		host.SendMove("no", 3, 0, FIR.ExtraType.Type.Invalid, 0, 0);
		// OnGameState can fire more than once, so the wait passes only when the list holds all
		// three moves.
		World.RunUntil(() => clientMoves == "i,5|ex,7,1,3,1|no");
	}
}

/// <summary>
/// Runs the real game online against a second client; the other hosts, so its cubes belong to
/// player 1 and the game's own to player 2.
/// </summary>
public class NetGameTests
{
	/// <summary>
	/// Kept from StartGame for the tests that tap columns.
	/// </summary>
	Commands m_commands;

	/// <summary>
	/// The game online as a guest, matched with a second client that hosts (so it moves first); returns that client.
	/// </summary>
	CNetwork Online(int _modes = 1)
	{
		m_commands = World.StartGame();
		CNetwork net = CGame.Instance.network;
		// The same bit reading as in Client, set on the game's own network before NetGame
		// connects.
		net.EnableClassic = (_modes & 1) != 0;
		net.EnableArcade = (_modes & 2) != 0;
		CNetwork other = NetClientTests.Client(_modes: _modes, _waiting: true);
		CGame.Instance.NetGame.Connect();
		NetClientTests.Match(other, net);
		// the other has its game too, so it no longer looks for one when the test ends
		World.RunUntil(() => CGame.Instance.GetState == CGame.GameState.Ingame && !other.IsMatchmaking);
		return other;
	}

	static FIR.IGameSession Session
	{
		get { return CGame.Instance.Session; }
	}

	static int Owner(int _x, int _y)
	{
		FIR.FieldPos pos = new FIR.FieldPos(_x, _y);
		// GetField takes its position by ref, hence the local copy; 0 means an empty cell, as the
		// sums below rely on.
		return CGame.Instance.SessionControl.Board.GetField(ref pos);
	}

	static bool LocalTurn()
	{
		return CGame.Instance.NetGame.IsLocalPlayerTurn;
	}

	[Fact]
	public void NetGameReplaysTheMovesItMissedOnce()
	{
		CNetwork other = Online();
		// The other sends moves for both sides: column 5 lands as player 1's, column 6 as player
		// 2's, and the turn is back with player 1.
		other.SendMove("i", 1, 5, FIR.ExtraType.Type.Invalid, 0, 0);
		other.SendMove("i", 2, 6, FIR.ExtraType.Type.Invalid, 0, 0);
		World.RunUntil(() => Owner(6, 0) == 2);
		Assert.Equal(1, Owner(5, 0));
		Assert.Equal(1, Session.GetCurrentPlayer());
		other.SendMove("i", 3, 7, FIR.ExtraType.Type.Invalid, 0, 0);
		World.RunUntil(LocalTurn);
		Assert.Equal(1, Owner(7, 0));
		// A second replay of moves 1 to 3 would stack cubes in row 1 of columns 5 to 7; a sum of 0
		// shows each move was applied once.
		Assert.Equal(0, Owner(5, 1) + Owner(6, 1));
		// two more at once: only the new ones are replayed
		other.SendMove("no", 4, 0, FIR.ExtraType.Type.Invalid, 0, 0);
		// Move 4 passes the local turn without a cube, so move 5 in column 8 is player 1's cube
		// again.
		other.SendMove("i", 5, 8, FIR.ExtraType.Type.Invalid, 0, 0);
		World.RunUntil(() => Owner(8, 0) == 1);
		Assert.Equal(0, Owner(5, 1) + Owner(6, 1) + Owner(7, 1));
	}

	[Fact]
	public void NetGameTurnTimeoutCountsDownThenPassesTheTurnWithANoop()
	{
		CNetwork other = Online();
		string moves = null;
		other.OnGameState += (_id, _moves, _time, _state) => moves = _moves;
		other.SendMove("no", 1, 0, FIR.ExtraType.Type.Invalid, 0, 0);
		World.RunUntil(LocalTurn);
		// Turn end 25 s back starts the countdown sound; at 40 s back the turn has timed out, the
		// sound stops, the turn goes to player 1, and the game sends its own "no" after the
		// other's.
		Session.SetLastTurnEndTime(DateTime.UtcNow.AddSeconds(-25));
		Host.Frame();
		Assert.True(CGame.Instance.audioSystem.IsPlayingCountdown());
		Session.SetLastTurnEndTime(DateTime.UtcNow.AddSeconds(-40));
		Host.Frame();
		Assert.False(CGame.Instance.audioSystem.IsPlayingCountdown());
		Assert.Equal(1, Session.GetCurrentPlayer());
		World.RunUntil(() => moves == "no|no");
	}

	[Fact]
	public void NetGameAppliesTheOtherPlayersMovesAndPlus1ExtraAndSendsItsOwn()
	{
		// Mode 2 means arcade only, where extras exist.
		CNetwork other = Online(2);
		string moves = null;
		other.OnGameState += (_id, _moves, _time, _state) => moves = _moves;
		// +1 cube extras wait on columns 5 and 9
		CGame.Instance.SessionControl.Board.PutExtra(5, (int)FIR.ExtraType.Type.CubePlus1 + 1);
		CGame.Instance.SessionControl.Board.PutExtra(9, (int)FIR.ExtraType.Type.CubePlus1 + 1);
		// The other's cube in column 5 takes that column's extra; the local tap on 9 takes the
		// other, leaving the local player with one +1.
		other.SendMove("i", 1, 5, FIR.ExtraType.Type.Invalid, 0, 0);
		World.RunUntil(LocalTurn);
		Assert.Equal(1, Owner(5, 0));
		World.Do(m_commands, "tap 9");
		World.RunUntil(() => moves == "i,5|i,9");
		Assert.Equal(1, Session.GetCurrentExtraCount(FIR.ExtraType.Type.CubePlus1));
		// the other's extra cube goes to column 6, then its turn's cube to 7
		other.SendMove("ex", 3, 7, FIR.ExtraType.Type.CubePlus1, 6, -1);
		World.RunUntil(LocalTurn);
		int host = 0;
		Assert.Equal(new[] { 1, 1, 0 }, new[] { Owner(6, 0), Owner(7, 0), Session.GetCurrentExtras(0, ref host)[0] });
		CGame.Instance.GuiEvent(CGui.GuiEvent.Extra, (int)FIR.ExtraType.Type.CubePlus1);
		World.Do(m_commands, "tap 10");
		World.Do(m_commands, "tap 11");
		// Both of the local player's cubes land before the turn passes back to player 1.
		Assert.Equal(new[] { 2, 2, 1 }, new[] { Owner(10, 0), Owner(11, 0), Session.GetCurrentPlayer() });
		World.RunUntil(() => moves == "i,5|i,9|ex,7,0,6,-1|ex,11,0,10,-1");
	}

	[Fact]
	public void NetGameAbortedByTheOtherIsALocalWinThatTheRankingCounts()
	{
		CNetwork other = Online();
		// Starts at Won so that reading Left afterwards proves the handler ran.
		CNetwork.GameEndState otherEnd = CNetwork.GameEndState.Won;
		bool? otherWon = null;
		other.OnGameEnd += (_end, _won) => { otherEnd = _end; otherWon = _won; };
		// The other leaves the running game; the game shows an abort won by player 2, the local
		// side.
		other.SendGameEnd(true, 0);
		World.RunUntil(() => CGame.Instance.GetState == CGame.GameState.Gameover && otherWon != null);
		Assert.True(CGame.Instance.gui.NetGameOverAbort);
		Assert.Equal(2, CGame.Instance.gui.winner);
		Assert.False(CGame.Instance.Settings.NetIsInGame);
		Assert.Equal(CNetwork.GameEndState.Left, otherEnd);
		Assert.False(otherWon.Value);
		int rank = -1;
		other.OnRankingUpdate += _rank => rank = _rank;
		other.SendFetchRanking();
		World.RunUntil(() => rank >= 0);
		var entries = other.Ranking.Entries;
		Assert.Equal(other.LocalUser.Name, entries[rank].name);
		// The local guest is new, so its count of 1 is this game's win; the second check wants the
		// list sorted by value, highest first.
		Assert.Equal("1", entries.Single(_e => _e.name == CGame.Instance.network.LocalUser.Name).value);
		Assert.Equal(entries.OrderByDescending(_e => int.Parse(_e.value)), entries);
	}

	[Fact]
	public void NetGameDisconnectsOnAMoveItCannotMake()
	{
		CNetwork other = Online();
		bool? otherWon = null;
		other.OnGameEnd += (_end, _won) => otherWon = _won;
		// Column 24 is past the last of the 24 columns, where RulesBoard shows InsertInRow
		// returning -1.
		other.SendMove("i", 1, 24, FIR.ExtraType.Type.Invalid, 0, 0);
		World.RunUntil(() => CGame.Instance.GetState == CGame.GameState.Gameover);
		Assert.True(CGame.Instance.gui.NetGameDisconnnect);
		// No winner is shown locally, while the other side is told it won.
		Assert.Equal(0, CGame.Instance.gui.winner);
		Assert.Equal(CNetwork.DisconnectReason.InvalidMove, CGame.Instance.network.LastDisconnectReason);
		World.RunUntil(() => otherWon == true);
	}
}
