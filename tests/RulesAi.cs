// The computer player as SessionController makes it (player 2, classic) and the board rating its search rests on.
using System.Linq;
using System.Threading;
using FIR;
using Xunit;

public class RulesAi
{
	/// <summary>
	/// A classic board of the game's size; the players' cubes go in turn, player 1's columns first.
	/// </summary>
	static Board Build(int[] _player1, int[] _player2)
	{
		Board board = new Board(24, 6, 4, 4);
		for (int i = 0; i < _player1.Length; ++i)
		{
			board.InsertInRow(_player1[i], 1);
			if (i < _player2.Length)
				board.InsertInRow(_player2[i], 2);
		}
		return board;
	}

	/// <summary>
	/// The column the computer's background search chooses.
	/// </summary>
	static int Answer(Board _board)
	{
		int column = -1;
		AiPlayer ai = new AiPlayer(2, true, c => { column = c; return true; }, _board.Width);
		Assert.True(SpinWait.SpinUntil(() => !ai.IsComputing, 10000));
		ai.FindTurn(_board, 1);
		Assert.True(SpinWait.SpinUntil(() => ai.HasResult, 10000));
		ai.PerformTurn();
		return column;
	}

	[Fact]
	public void TheComputerTakesAWinningColumnBeforeBlocking()
	{
		Assert.Equal(21, Answer(Build(new[] { 9, 9, 9, 1 }, new[] { 22, 23, 0 })));
	}

	[Fact]
	public void TheComputerBlocksTheOthersFour()
	{
		Assert.Equal(9, Answer(Build(new[] { 9, 9, 9 }, new[] { 15, 20 })));
	}

	[Fact]
	public void TheRatingWeighsLongerLinesAndTheOthersLinesDouble()
	{
		Assert.Equal(new[] { 2, 27, 1024 }, new[] { 2, 3, 4 }.Select(n => AiPlayer.ComboRatingFunction(new PlayerCombo(new FieldPos(0), 1, 0, (uint)n))));
		Board board = new Board(Build(new[] { 3, 4, 5 }, new[] { 12, 13 })) { MinComboLength = 2 };
		board.FindCombos();
		ObjectPool<AiBoardRating> pool = new ObjectPool<AiBoardRating>(() => new AiBoardRating(24), 1);
		Assert.Equal(27 - 2 * 2, new AiBoardRating(board, 1, pool) { ratingFunction = AiPlayer.ComboRatingFunction }.Rating);
		Assert.Equal(2 - 2 * 27, new AiBoardRating(board, 2, pool) { ratingFunction = AiPlayer.ComboRatingFunction }.Rating);
	}
}
