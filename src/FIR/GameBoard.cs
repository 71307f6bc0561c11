namespace FIR
{
	public static class GameBoard
	{
		/// <summary>
		/// The player ids stored in the board's fields; 0 is an empty field.
		/// </summary>
		public enum Player
		{
			One = 1,
			Two = 2
		}
	}
}
