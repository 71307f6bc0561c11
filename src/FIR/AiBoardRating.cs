using System;
using System.Collections.Generic;

namespace FIR
{
	/// <summary>
	/// Boardrating for a position (after turn taken)
	/// </summary>
	public class AiBoardRating
	{
		/// <summary>
		/// col rating + move data
		/// </summary>
		public struct Move
		{
			public int column;

			public int rating;

			public bool pruned;

			/// <summary>
			/// Rating starts at int.MinValue so any evaluated score beats an unrated move.
			/// </summary>
			public void Set(int _col)
			{
				this.column = _col;
				this.pruned = false;
				this.rating = int.MinValue;
			}

			public override string ToString()
			{
				return string.Format("[{0}]:{1}", this.column, this.rating);
			}
		}

		/// <summary>
		/// Combo rating to evaluate
		/// </summary>
		public delegate int ComboRating(PlayerCombo _combo);

		public ComboRating ratingFunction;
		private Board m_board; /// board which is applicable to this rating class

		private readonly Move[] m_possibleColumns; /// all possible turns

		private int m_playerId;

		private bool m_classic; /// classic mode don't allow turns if 4 in a row 

		private ObjectPool<AiBoardRating> m_boardPool;

		public AiBoardRating(int _moveSize)
		{
			this.m_possibleColumns = new Move[_moveSize];
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FIR.AiBoardRating"/> class.
		/// </summary>
		/// <param name="_board">board</param>
		/// <param name="_playerId">player id</param>
		public AiBoardRating(Board _board, int _playerId, ObjectPool<AiBoardRating> _boardPool, bool _classic = false) : this(_board.Width)
		{
			this.Init(_board, _playerId, _boardPool, _classic);
		}

		public Move[] PossibleMoves {
			get
			{
				return this.m_possibleColumns;
			}
		}

		public int PossibleMovesCount {
			get;
			set;
		}

		public int Rating {
			get
			{
				return this.RateBoard(this.m_playerId, 0);
			}
		}

		public void Init(Board _board, int _playerId, ObjectPool<AiBoardRating> _boardPool, bool _classic)
		{
			this.m_playerId = _playerId;
			this.m_classic = _classic;
			this.m_board = _board;
			this.m_boardPool = _boardPool;
			this.PossibleMovesCount = 0;
			this.FindPossibleMoves();
		}

		/// <summary>
		/// Rates the moves.
		/// </summary>
		/// <param name="_depth">Move depth calculation depth</param>
		public void RateMoves(int _depth)
		{
			// Alpha-beta search from the AI's point of view, starting with the full window.
			this.RateMovesRecursive(_depth, this.m_playerId, int.MinValue, int.MaxValue, true);
		}

		/// <summary>
		/// Rates all available turns to a defined depth
		/// </summary>
		private int RateMovesRecursive(int _depth, int _playerId, int _alpha, int _beta, bool _max)
		{
			// Leaves and positions with no legal move are scored statically; the remaining depth
			// weights the score.
			if (_depth == 0 || this.PossibleMovesCount == 0)
			{
				return this.RateBoard(_playerId, _depth);
			}

			--_depth;

			// The running best starts at the window edge, so moves outside the window are never
			// picked up.
			int boardRating = _max ? _alpha : _beta;
			for (int turnIdx = 0; turnIdx < this.PossibleMovesCount; turnIdx++)
			{
				if (RateMove(_depth, _playerId, _alpha, _beta, _max, ref this.m_possibleColumns[turnIdx], ref boardRating))
				{
					break; // prune
				}
			}
			return boardRating;
		}

		private bool RateMove(int _depth, int _playerId, int _alpha, int _beta, bool _max, ref Move _move, ref int _ratingResult)
		{
			// The move is applied to the shared board and undone by Pop after the recursion, so
			// every path must pop before returning.
			this.m_board.InsertInRow(_move.column, _playerId);

			// Recursion
			AiBoardRating aiSub = this.m_boardPool.Get();
			// Sub-ratings keep the root player id, so scores are always from the AI's view while
			// the mover alternates.
			aiSub.Init(this.m_board, this.m_playerId, this.m_boardPool, this.m_classic);
			aiSub.ratingFunction = this.ratingFunction;
			try
			{
				if (_max)
				{
					// The current best becomes the child's alpha, narrowing the window for later
					// siblings.
					_move.rating = aiSub.RateMovesRecursive(_depth, _playerId == 1 ? 2 : 1, _ratingResult, _beta, !_max);
					this.m_board.Pop(_move.column);

					if (_move.rating > _ratingResult)
					{
						_ratingResult = _move.rating;
						if (_ratingResult >= _beta)
							return true; // cut-off var of _alpha
					}
					else
					{
						// _bestRating <= _alpha
						_move.pruned = true;
					}
				}
				else
				{
					_move.rating = aiSub.RateMovesRecursive(_depth, _playerId == 1 ? 2 : 1, _alpha, _ratingResult, !_max);
					this.m_board.Pop(_move.column);

					if (_move.rating < _ratingResult)
					{
						_ratingResult = _move.rating;
						if (_ratingResult <= _alpha)
							return true; // cut-off var of _beta
					}
					else
					{
						// _bestRating >= _beta
						_move.pruned = true;
					}
				}
				return false;
			}
			finally
			{
				// The sub-rating goes back to the pool even if the recursion throws.
				this.m_boardPool.Put(aiSub);
			}
		}

		/// <summary>
		/// Finds the best turn.
		/// </summary>
		/// <returns>rowIdx with highest rating</returns>
		public int FindBestTurn()
		{
			if (this.PossibleMovesCount == 0)
			{
				throw new System.Exception("no turn awailable");
			}

			// The first move is the default answer even if its rating is only a bound.
			int maxRating = this.m_possibleColumns[0].rating;
			int maxRow = this.m_possibleColumns[0].column;
			for (int i = 0; i < this.PossibleMovesCount; i++)
			{
				Move t = this.m_possibleColumns[i];
				if (t.column == maxRow)
				{ // skip equals
					continue;
				}
				if (t.pruned)
				{
					continue;
				}

				if (t.rating > maxRating)
				{
					maxRating = t.rating;
					maxRow = t.column;
				}
			}
			return maxRow;
		}

		/// <summary>
		/// Rates a board
		/// </summary>
		/// <param name="_playerId">player id to rating for (AI+ and HUM-)</param>
		private int RateBoard(int _playerId, int _depth)
		{
			int rating = 0;
			Dictionary<int, List<PlayerCombo>> combos = this.m_board.GetCombos();
			foreach (KeyValuePair<int, List<PlayerCombo>> kvp in combos)
			{
				foreach (PlayerCombo combo in kvp.Value)
				{
					int comboRating = this.ratingFunction(combo);
					if (kvp.Key != _playerId)
					{ // defence is more important
						// Opponent combos count double, so blocking beats building at equal
						// length.
						comboRating *= 2;
					}
					// Deeper leaves have less depth left and weigh less, e.g. a leaf at remaining
					// depth 0 scores x1 against x3 two levels higher.
					comboRating *= _depth + 1; //  less recursion deep -> less important
					if (kvp.Key == this.m_playerId)
					{
						rating += comboRating;
					}
					else
					{
						rating -= comboRating;
					}
				}
			}
			return rating;
		}

		/// <summary>
		/// Finds all available turns.
		/// </summary>
		/// <returns>all columns where cubes can be inserted to</returns>
		private void FindPossibleMoves()
		{
			this.PossibleMovesCount = 0;

			// In classic mode a finished four-in-a-row ends the game, so no moves are generated.
			if (this.m_classic && this.m_board.HasCombo(4))
			{
				// classic mode: no further turns once there are 4 in a row
				return;
			}

			for (int i = 0; i < this.m_board.Width; i++)
			{
				bool even = i % 2 == 0;
				// Columns are visited outward from the highest column: offsets 0, 1, -1, 2, -2
				// ..., which helps alpha-beta prune earlier.
				int dir = even ? -(i / 2) : (1 + i) / 2;
				int rowidx = Board.WrapRowIndex(this.m_board.HeighestColumn + dir, this.m_board.Width);
				if (this.m_board.CanInsertInRow(rowidx))
				{
					this.m_possibleColumns[this.PossibleMovesCount].Set(rowidx);
					this.PossibleMovesCount++;
				}
			}
		}
	}
}
