// The rules of a match (GameSession as SessionController makes it): turns, classic and arcade ends, scores and extras.
using System.Collections.Generic;
using System.Linq;
using FIR;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit makes a new instance for each test, so each one has its own FakeGame and
/// SessionController.
/// </summary>
public class RulesSession
{
	/// <summary>
	/// What the session asks of the running game, recorded; the demo mode keeps the GUI out.
	/// </summary>
	class FakeGame : IGame, IGameView
	{
		/// <summary>
		/// Empty component, needed only to construct Analytics.
		/// </summary>
		class Behaviour : MonoBehaviour
		{
		}

		/// <summary>
		/// Keeps the order of repaint, explode and use calls, which the extra tests compare.
		/// </summary>
		public readonly List<string> calls = new List<string>();
		readonly Analytics m_analytics = new Analytics(new GameObject("game").AddComponent<Behaviour>(), "tests", "http://analytics.example:8888");

		public float GetTime() { return 0f; }
		public bool IsDemoMode { get { return true; } }
		public Analytics Analytics { get { return m_analytics; } }
		public CGui GUI { get { return null; } }
		public IGameView GameView { get { return this; } }
		public bool IsTutorialOpen { get { return false; } }
		public void TurnDone(int _player, int _lastInsert, Extra _extra) { }
		public void SwapCubeMaterial(int _x, int _y, bool _skipAnimation) { calls.Add("repaint " + _x + " " + _y); }
		public void CubeExplode(int _x, int _y, bool _skipAnimation) { calls.Add("explode " + _x + " " + _y); }
		public void SpawnExtra(int _column) { }
		public void UpdateValuesGui() { }
		public bool TriggerRow(int _rowIdx) { return false; }
		public void TriggerExtraUse(ExtraType.Type _type, int _player) { calls.Add("use " + _type); }
	}

	readonly FakeGame m_game;
	readonly SessionController m_control;

	public RulesSession()
	{
		World.Reset();
		m_game = new FakeGame();
		m_control = new SessionController(m_game);
	}

	IGameSession NewGame(bool _arcade)
	{
		m_control.NewGame(_arcade, GameSession.PlayerControl.None, 24, true, 1);
		return m_control.Session;
	}

	/// <summary>
	/// A tap on the column's trigger as CGame.TriggerRow answers it: the cube, the extra waiting there, the next turn.
	/// </summary>
	void Drop(params int[] _columns)
	{
		// The cube, then the extra in its column, then NextTurn, so the extra goes to the player
		// who dropped the cube.
		foreach (int column in _columns)
		{
			Assert.True(m_control.InsertInRow(column) >= 0);
			if (m_control.Board.HasExtra(column))
				m_control.Session.CollectedExtra(m_control.Board.RemoveExtra(column));
			m_control.Session.NextTurn(0f);
		}
	}

	int Owner(int _x, int _y)
	{
		return RulesBoard.Owner(m_control.Board, _x, _y);
	}

	int Score(int _player)
	{
		// GetCurrentGuiContent fills two states whose playerId counts from 0, hence _player - 1.
		var states = new List<GameSession.PlayerSessionState> { new GameSession.PlayerSessionState(), new GameSession.PlayerSessionState() };
		m_control.Session.GetCurrentGuiContent(states);
		return states.Single(s => s.playerId == _player - 1).currentScore;
	}

	[Fact]
	public void PlayersTakeTurnsUntilFourInARowAcrossTheSeamWins()
	{
		IGameSession session = NewGame(false);
		Assert.Equal(1, session.GetCurrentPlayer());
		Drop(22);
		Assert.Equal(2, session.GetCurrentPlayer());
		// Player 1 gets 23 and 0, player 2 column 5 three times; with 22 before and 1 next, player
		// 1's row runs 22, 23, 0, 1 across the seam after seven drops.
		Drop(5, 23, 5, 0, 5);
		Assert.Equal(new[] { 1, 1, 1, 2, 2, 2 }, new[] { Owner(22, 0), Owner(23, 0), Owner(0, 0), Owner(5, 0), Owner(5, 1), Owner(5, 2) });
		Assert.False(session.IsGameOver);
		Assert.False(session.TriggerExtra((int)ExtraType.Type.CubePlus1));
		Drop(1);
		Assert.True(session.IsGameOver);
		Assert.Equal(1, session.GetWinner());
		Assert.Equal(7u, session.TurnCount);
	}

	[Fact]
	public void AFullBoardWithoutALineIsADraw()
	{
		IGameSession session = NewGame(false);
		// row by row, the players alternating; the owner of a cell changes every second column and every row
		for (int row = 0; row < 6; ++row)
			for (int i = 0; i < 24; ++i)
			{
				Assert.False(session.IsGameOver);
				// Example for row 0: i = 0 to 3 gives columns 0, 2, 1, 3, so player 1 takes 0 and
				// 1, player 2 takes 2 and 3; in row 1 the same i give 2, 0, 3, 1 and the pairs
				// swap, so no four cells of one player line up.
				Drop(4 * (i / 4) + 2 * ((i % 2 + row) % 2) + i / 2 % 2);
			}
		Assert.True(m_control.Board.IsFull);
		Assert.True(session.IsGameOver);
		Assert.Equal(0, session.GetWinner());
	}

	[Fact]
	public void ArcadeLinesScoreAThousandACubeEachTurnOfTheirOwnerAndAreReportedOnce()
	{
		IGameSession session = NewGame(true);
		// Player 1 drops 0 to 3, making a four-line worth 4 × 1000; player 2's scattered cubes
		// make none.
		Drop(0, 10, 1, 12, 2, 14, 3);
		Assert.Equal(4000, Score(1));
		Assert.Equal(4, (int)session.GetPlayerComboChanges(1).Single().Length);
		Assert.Null(session.GetPlayerComboChanges(2));
		Drop(16);
		Assert.Equal(0, Score(2));
		Assert.Empty(session.GetPlayerComboChanges(1));
		// Column 4 lengthens player 1's line to five, so this turn adds 5000 on top of the earlier
		// 4000.
		Drop(4);
		Assert.Equal(4000 + 5000, Score(1));
		Assert.Equal(5, (int)session.GetPlayerComboChanges(1).Single().Length);
		Assert.False(session.IsGameOver);
	}

	[Fact]
	public void TheRoundLimitEndsAnArcadeGameForTheHigherScoreOrADraw()
	{
		// cubes stacked alternately into every second column make no line
		IGameSession session = NewGame(true);
		for (int turn = 0; turn < 39; ++turn)
			Drop(2 * (turn / 6));
		Assert.False(session.IsGameOver);
		Drop(12);
		Assert.True(session.IsGameOver);
		Assert.Equal(0, session.GetWinner());

		session = NewGame(true);
		// Player 1 makes a four-line in columns 17 to 20 while player 2 stacks column 22; the
		// filler then brings the drops to 40.
		Drop(17, 22, 18, 22, 19, 22, 20);
		for (int turn = 7; turn < 40; ++turn)
			Drop(2 * (turn / 6));
		Assert.True(session.IsGameOver);
		Assert.Equal(1, session.GetWinner());
		Assert.Equal(0, Score(2));
	}

	[Fact]
	public void ThePlusOneExtraGivesASecondDropAndCancellingReturnsIt()
	{
		IGameSession session = NewGame(true);
		session.CollectedExtra((int)ExtraType.Type.CubePlus1 + 1);
		Assert.True(session.TriggerExtra((int)ExtraType.Type.CubePlus1));
		Assert.Equal(0, session.GetCurrentExtraCount(ExtraType.Type.CubePlus1));
		// A second trigger cancels the unused +1 and gives it back.
		Assert.True(session.TriggerExtra((int)ExtraType.Type.CubePlus1));
		Assert.Equal(1, session.GetCurrentExtraCount(ExtraType.Type.CubePlus1));
		Assert.Equal(ExtraType.Type.Invalid, session.GetCurrentTurnExtra());

		Assert.True(session.TriggerExtra((int)ExtraType.Type.CubePlus1));
		// With the turn started 10 s ago, both drops of the one turn add the time only once.
		session.SetLastTurnEndTime(System.DateTime.UtcNow.AddSeconds(-10));
		Drop(5);
		Assert.Equal(1, session.GetCurrentPlayer());
		Assert.True(session.CurrentTurnExtraUsed);
		Drop(6);
		Assert.Equal(2, session.GetCurrentPlayer());
		Assert.Equal(new[] { 1, 1 }, new[] { Owner(5, 0), Owner(6, 0) });
		// the turn's time counts once, not once a drop
		Assert.InRange(session.GetPlayerTime(0), 10f, 11f);

		// cancelled after its first cube: the extra comes back and the turn ends
		session.CollectedExtra((int)ExtraType.Type.CubePlus1 + 1);
		// Player 2 now holds the +1; after its first cube the second trigger cancels, ending its
		// turn, and column 9 is player 1's next drop.
		Assert.True(session.TriggerExtra((int)ExtraType.Type.CubePlus1));
		Drop(7);
		Assert.True(session.TriggerExtra((int)ExtraType.Type.CubePlus1));
		Assert.Equal(1, session.GetCurrentPlayer());
		Assert.Equal(2, Owner(7, 0));
		Drop(9);
		Assert.Equal(1, session.GetCurrentExtraCount(ExtraType.Type.CubePlus1));
	}

	[Fact]
	public void RepaintGivesTheOthersCubeToThePlayerAndTheLineScores()
	{
		IGameSession session = NewGame(true);
		session.CollectedExtra((int)ExtraType.Type.Repaint + 1);
		// nothing of the other player's to repaint yet
		Assert.False(session.TriggerExtra((int)ExtraType.Type.Repaint));
		// Player 1 holds 0, 2 and 3 and player 2 holds 1, 8 and 9, so repainting cell (1,0)
		// completes player 1's row 0 to 3.
		Drop(0, 1, 2, 8, 3, 9);
		Assert.True(session.TriggerExtra((int)ExtraType.Type.Repaint));
		Assert.Equal(0, session.GetCurrentExtraCount(ExtraType.Type.Repaint));
		// The session now waits for a cube to be chosen, not a column.
		Assert.True(session.CanChooseCube && !session.CanChooseTrigger);
		session.ApplyExtra(1, 0, 0f, false);
		Assert.Equal(1, Owner(1, 0));
		Assert.Equal(new[] { "use Repaint", "repaint 1 0" }, m_game.calls);
		Assert.Equal(2, session.GetCurrentPlayer());
		Assert.Equal(4000, Score(1));
	}

	[Fact]
	public void BlowingUpACubeLetsTheCubesAboveFall()
	{
		IGameSession session = NewGame(true);
		session.CollectedExtra((int)ExtraType.Type.RemoveCube + 1);
		// Column 3 holds player 2's cube under player 1's; blowing up (3,0) drops player 1's cube
		// into row 0, which completes the row 0 to 3.
		Drop(0, 3, 3, 10, 1, 12, 2, 14);
		Assert.True(session.TriggerExtra((int)ExtraType.Type.RemoveCube));
		session.ApplyExtra(3, 0, 0f, false);
		Assert.Equal(new[] { 1, 1 }, new[] { Owner(3, 0), m_control.Board.InsertPosition(3) });
		Assert.Contains("explode 3 0", m_game.calls);
		Assert.Equal(2, session.GetCurrentPlayer());
		Assert.Equal(4000, Score(1));
	}

	[Fact]
	public void ACollectedExtraCountsForThePlayerWhoDroppedIntoItsColumn()
	{
		IGameSession session = NewGame(true);
		Drop(4);
		m_control.Board.PutExtra(6, (int)ExtraType.Type.RemoveCube + 1);
		// Player 2 drops into column 6 and takes the extra, so player 1, now current, has none.
		Drop(6);
		Assert.False(m_control.Board.HasExtra(6));
		Assert.Equal(0, session.GetCurrentExtraCount(ExtraType.Type.RemoveCube));
		Drop(5);
		int owner = -1;
		// Once player 2 is current, the extras read back hold a single count in the third place.
		Assert.Equal(new[] { 0, 0, 1 }, session.GetCurrentExtras(0, ref owner));
		Assert.Equal(1, owner);
	}
}
