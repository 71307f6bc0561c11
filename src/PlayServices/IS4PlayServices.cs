namespace PlayServices
{
	/// <summary>
	/// The platform leaderboard of the best classic time against the computer (in ms, lower is better).
	/// </summary>
	public interface IS4PlayServices
	{
		void AutoSubmitScore(int _bestScore);
		void OpenLeaderboard(int _bestScore);
	}
}
