// The board's rules: lines in every direction and across the seam of the ring, their lengths, inserts, removes and extras.
using System.Linq;
using FIR;
using Xunit;

public class RulesBoard
{
	/// <summary>
	/// A board of the game's size (24 columns, 6 high, lines from 4); each "column:owners" stacks its owners from the bottom.
	/// </summary>
	static Board Build(int _maxLength, string _columns)
	{
		Board board = new Board(24, 6, 4, _maxLength);
		foreach (string column in _columns.Split(' '))
		{
			string[] parts = column.Split(':');
			foreach (char owner in parts[1])
				Assert.True(board.InsertInRow(int.Parse(parts[0]), owner - '0') >= 0);
		}
		return board;
	}

	/// <summary>
	/// The cells of each line of the player, "x,y x,y ..." joined by " | ".
	/// </summary>
	static string Lines(Board _board, int _player)
	{
		return string.Join(" | ", _board.GetCombos()[_player].Select(c => string.Join(" ", c.GetFields(_board.Width).Select(f => f.x + "," + f.y))));
	}

	internal static int Owner(Board _board, int _x, int _y)
	{
		FieldPos pos = new FieldPos(_x, _y);
		return _board.GetField(ref pos);
	}

	[Fact]
	public void LinesRunInEveryDirectionAndAcrossTheSeam()
	{
		Assert.Equal("5,0 5,1 5,2 5,3", Lines(Build(4, "5:1111 6:222"), 1));
		Assert.Equal("22,0 23,0 0,0 1,0", Lines(Build(4, "22:1 23:1 0:1 1:1 2:2 21:2"), 1));
		Assert.Equal("22,0 23,1 0,2 1,3", Lines(Build(4, "22:1 23:21 0:221 1:2221"), 1));
		Assert.Equal("1,0 0,1 23,2 22,3", Lines(Build(4, "1:1 0:21 23:221 22:2221"), 1));
		Assert.False(Build(4, "3:1 4:21 5:2 6:1").HasCombo());
	}

	[Fact]
	public void LinesAreAtLeastTheMinimumAndAtMostTheMaximumLong()
	{
		Assert.False(Build(4, "10:1 11:1 12:1").HasCombo());
		Board classic = Build(4, "10:1 11:1 12:1 13:1 14:1");
		Assert.Equal("10,0 11,0 12,0 13,0", Lines(classic, 1));
		Assert.Equal("10,0 11,0 12,0 13,0 14,0", Lines(Build(24, "10:1 11:1 12:1 13:1 14:1"), 1));
		// the computer's copy counts pairs, from its next search on
		Board copy = new Board(Build(4, "10:1 11:1 12:2")) { MinComboLength = 2 };
		copy.FindCombos();
		Assert.Equal("10,0 11,0", Lines(copy, 1));
		Assert.False(copy.HasCombo(3));
	}

	[Fact]
	public void AFullRingRowOfOnePlayerIsOneLine()
	{
		Board ring = Build(24, string.Join(" ", Enumerable.Range(0, 24).Select(x => x + ":1")));
		Assert.Equal(string.Join(" ", Enumerable.Range(0, 24).Select(x => x + ",0")), Lines(ring, 1));
		// one cube of the other player: the line runs from beside it once around to it
		Board broken = Build(24, string.Join(" ", Enumerable.Range(0, 24).Select(x => x + (x == 10 ? ":2" : ":1"))));
		Assert.Equal(string.Join(" ", Enumerable.Range(11, 23).Select(x => x % 24 + ",0")), Lines(broken, 1));
	}

	[Fact]
	public void InsertStopsAtAFullOrInvalidColumn()
	{
		Board board = Build(4, "7:12121");
		Assert.True(board.CanInsertInRow(7));
		Assert.Equal(5, board.InsertInRow(7, 2));
		Assert.False(board.CanInsertInRow(7));
		Assert.Equal(-1, board.InsertInRow(7, 1));
		Assert.Equal(-1, board.InsertPosition(7));
		Assert.Equal(-1, board.InsertInRow(24, 1));
		Assert.Equal(2, Owner(board, 7, 5));
		Assert.False(board.IsFull);
	}

	[Fact]
	public void RemovingACubeLetsTheCubesAboveFallAndPopTakesTheTopCube()
	{
		Board board = Build(4, "0:1 1:1 2:1 3:212");
		board.RemoveField(new FieldPos(3, 0));
		Assert.Equal(1, Owner(board, 3, 0));
		Assert.Equal(2, Owner(board, 3, 1));
		Assert.Equal(2, board.InsertPosition(3));
		Assert.Equal("0,0 1,0 2,0 3,0", Lines(board, 1));
		board.RemoveField(new FieldPos(3, 4));
		Assert.Equal(2, board.InsertPosition(3));
		board.Pop(3);
		Assert.Equal(1, board.InsertPosition(3));
		Assert.Equal(1, Owner(board, 3, 0));
		board.Pop(5);
		Assert.Equal(0, board.InsertPosition(5));
		// a removed cube is gone for good, though its old value stays above the column
		board = Build(4, "3:12");
		board.RemoveField(new FieldPos(3, 1));
		Assert.False(board.HasFieldId(2));
	}

	[Fact]
	public void ExtrasWaitOnlyOverOpenColumns()
	{
		Board board = Build(4, "2:1 3:121212 4:2");
		board.PutExtra(4, (int)ExtraType.Type.Repaint + 1);
		Assert.Equal(new[] { 2 }, board.GetColumnsForExtras(false));
		Assert.Equal(22, board.GetColumnsForExtras(true).Count);
		Assert.True(board.HasExtra(4));
		Assert.Equal(2, board.RemoveExtra(4));
		Assert.Equal(0, board.RemoveExtra(4));
		Assert.Equal(new[] { 2, 4 }, board.GetColumnsForExtras(false));
	}
}
