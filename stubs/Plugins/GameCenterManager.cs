// Stand-in for Game Center (iOS plugin): init signs a local player in; scores and boards are printed.
using System;

public class GameCenterPlayerTemplate
{
	public string playerId = "local";
	public string displayName = "Local Player";
}

public static class GameCenterManager
{
	public static readonly EventDispatcher dispatcher = new EventDispatcher();
	public static readonly GameCenterPlayerTemplate player = new GameCenterPlayerTemplate();

	public static void init()
	{
		Console.WriteLine("GameCenter: local player signed in");
		dispatcher.dispatch("game_center_player_authenticated");
	}

	public static void reportScore(int _score, string _leaderboardId)
	{
		Console.WriteLine("GameCenter: report score " + _score + " to " + _leaderboardId);
	}

	public static void showLeaderBoard(string _leaderboardId)
	{
		Console.WriteLine("GameCenter: show leaderboard " + _leaderboardId);
	}
}
