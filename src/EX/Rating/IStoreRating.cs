namespace EX.Rating
{
	/// <summary>
	/// Opens the platform store's rating page for the game.
	/// </summary>
	public interface IStoreRating
	{
		void Open();
	}
}
