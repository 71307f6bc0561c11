// Online play through the game's net menu, against the server stand-in; a second CNetwork on the same loop plays the other side.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class JobsOnline
{
	static Commands Connect()
	{
		Commands commands = Jobs.Start();
		World.Menu(commands, "btn_root_online");
		World.RunUntil(() => CGame.Instance.network.StatusReceived);
		Assert.True(World.Shows(string.Format(World.Loca("l_user"), CGame.Instance.network.LocalUser.Name)));
		return commands;
	}

	static void Dialog(Commands _commands, string _key)
	{
		World.RunUntil(() => World.Shows(World.Loca(_key)), 3f);
		World.Menu(_commands, "ok");
	}

	/// <summary>
	/// The other player: a second client on the same loop and server, logging in as a new guest for classic games.
	/// </summary>
	static CNetwork Other()
	{
		CNetwork other = new GameObject("other player").AddComponent<CNetwork>();
		other.host = CGame.Instance.network.host;
		other.SetUser(string.Empty, string.Empty);
		other.EnableClassic = true;
		other.Connect();
		return other;
	}

	[Fact]
	public void GuestIsRefusedEmptyOrBadNamesAndAWrongLoginThenRegistersAName()
	{
		Commands commands = Connect();
		Assert.True(CGame.Instance.network.LocalUser.Guest);
		World.Menu(commands, "btn_net_register");
		World.Do(commands, "type 0");
		World.Menu(commands, "btn_reg_register");
		Dialog(commands, "usr_empty");
		World.Do(commands, "type 0 a;b");
		World.Menu(commands, "btn_reg_register");
		Dialog(commands, "reg_error_3");
		string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
		World.Do(commands, "type 0 " + name);
		World.Menu(commands, "btn_reg_register");
		Dialog(commands, "pwd_empty");
		World.Do(commands, "type 1 secret");
		// the name has no account yet
		World.Menu(commands, "btn_reg_login");
		Dialog(commands, "invalid_login");
		World.Menu(commands, "btn_reg_register");
		World.RunUntil(() => World.Shows(string.Format(World.Loca("l_user"), name)));
		Assert.Contains("net-user=" + name + "\nnet-pwd=secret", Jobs.Settings());
	}

	[Fact]
	public void MatchedGamesRelayMovesShowTheOtherPlayerAndAnAbortCountsForTheOther()
	{
		Commands commands = Connect();
		CNetwork other = Other();
		World.Menu(commands, "btn_net_play");
		Assert.True(World.Shows(World.Loca("net_matchmaking")));
		// the game looks first, so it hosts and moves first
		World.Do(commands, "wait 1.5");
		other.IsMatchmaking = true;
		World.RunUntil(() => CGame.Instance.GetState == CGame.GameState.Ingame);
		World.Do(commands, "wait 0.1");
		Assert.True(CGame.Instance.NetGame.IsHost && World.Shows("clock"));
		Jobs.Drop(commands, 0);
		Jobs.WaitFor("#1 i,0 by " + CGame.Instance.network.LocalUser.Name);
		other.SendMove("i", 2, 12, FIR.ExtraType.Type.Invalid, 0, 0);
		other.SendCamPos(90);
		World.RunUntil(() => CGame.Instance.Session.GetCurrentPlayer() == 1);
		World.Do(commands, "wait 1");
		// the camera turns to the other's column, the marker to the other's view
		Assert.InRange(CGame.Instance.mainCamera.transform.eulerAngles.y, 45f, 315f);
		Assert.InRange(CGame.Instance.onlinePlayerMarker.transform.eulerAngles.y, 45f, 135f);
		World.Do(commands, "board");
		Assert.Contains("cube 12 0 cube player 2", World.Output());
		World.Do(commands, "key Escape");
		World.Menu(commands, "btn_yes");
		Jobs.WaitFor("left, winner " + other.LocalUser.Name);
		// the ranking opens, scrolled to the player's own row; the other has won one game
		World.RunUntil(() => World.Shows(CGame.Instance.network.LocalUser.Name));
		Assert.Equal("1", CGame.Instance.network.Ranking.Entries.First(e => e.name == other.LocalUser.Name).value);
	}
}
