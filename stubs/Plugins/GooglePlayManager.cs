// Stand-in for the Play Games leaderboards (Android Native plugin): keeps the local player's best
// score per leaderboard; the score is a time in ms, so lower is better.
using System;
using System.Collections.Generic;

public class GooglePlayManager
{
	public static readonly GooglePlayManager instance = new GooglePlayManager();

	private readonly Dictionary<string, int> m_bestScores = new Dictionary<string, int>();

	public void submitScore(string _leaderboardId, int _score)
	{
		if (!m_bestScores.TryGetValue(_leaderboardId, out int best) || _score < best)
			m_bestScores[_leaderboardId] = _score;
		Console.WriteLine("GooglePlay: submit score " + _score + " to " + _leaderboardId);
	}

	public void showLeaderBoard(string _leaderboardId)
	{
		Console.WriteLine("GooglePlay: leaderboard " + _leaderboardId + ": "
			+ (m_bestScores.TryGetValue(_leaderboardId, out int best) ? "1. local player " + best : "no scores"));
	}
}
