/*
 * Computes the AI's move off the main thread: FindTurn copies the board and starts a minimax
 * search on a shared background task, the caller polls HasResult, and PerformTurn collects the
 * chosen column and passes it to the trigger callback. The search reuses pooled AiBoardRating
 * objects and reports its duration and gen-0 collection count.
 */
using System;
using System.Diagnostics;
using EX;

namespace FIR
{
	public class AiPlayer
	{
		/// <summary>
		/// Recursion Depth (Moves to calculate in advance)
		/// </summary>
		private const int MOVES_TO_RATE = 4;

		/// <summary>
		/// Returns whether the game accepted the column; PerformTurn throws when it is rejected.
		/// </summary>
		public delegate bool OnTriggerColumn(int _rowIdx);
		public struct ThreadResult
		{
			public readonly long threadDuration;
			public readonly int threadGcCycles;
			public readonly int move;

			public ThreadResult(long _duration, int _cycles, int _move)
			{
				this.threadDuration = _duration;
				this.threadGcCycles = _cycles;
				this.move = _move;
			}
		}

		private Board m_board;
		private readonly int m_playerId;
		private readonly bool m_classicMode;
		private readonly OnTriggerColumn m_triggerCallback;
		private uint m_currentInsertIdx;
		private ThreadResult m_threadResult;
		private readonly ObjectPool<AiBoardRating> m_aiRatingPool;

		public AiPlayer(int _playerId, bool _classicMode, OnTriggerColumn _trigger, int _boardWidth)
		{
			this.m_triggerCallback = _trigger;
			this.m_playerId = _playerId;
			this.m_classicMode = _classicMode;
			// create a rating pool for non recursion mem-alloc (less gc, faster)
			this.m_aiRatingPool = new ObjectPool<AiBoardRating>(() => new AiBoardRating(_boardWidth), MOVES_TO_RATE);
		}
		
		/// <summary>
		/// Static, so all AiPlayer instances share one task and only one search can run at a time.
		/// </summary>
		static readonly AsyncTask<ThreadResult> AsyncAiTask = new AsyncTask<ThreadResult>();
		
		/// <summary>true, if a finding a turn is done.</summary>
		public bool HasResult
		{
			get 
			{
				return AsyncAiTask.IsCompleted;
			}
		}
		
		public bool IsComputing
		{
			get 
			{
				return AsyncAiTask.IsRunning;
			}
		}
		
		public uint CurrentInsertIdx
		{
			get
			{
				return this.m_currentInsertIdx;
			}
		}

		public ThreadResult ThreadInfo
		{
			get
			{
				return this.m_threadResult;
			}
		}

		public void FindTurn(Board _board, uint _currentInsert)
		{
			if (!AsyncAiTask.IsRunning)
			{
				// Remembers which insert state was searched, so callers can avoid starting a
				// second search for the same position.
				this.m_currentInsertIdx = _currentInsert;
				// Searches a private copy with MinComboLength 2, so pairs also count toward the
				// rating and the live board may change meanwhile.
				this.m_board = new Board(_board) { MinComboLength = 2 };
				AsyncAiTask.StartMethod(ThreadFunc);
			}
		}

		public void PerformTurn()
		{
			if (this.HasResult)
			{
				this.m_threadResult = AsyncAiTask.EndMethod();
				bool triggered = this.m_triggerCallback(this.m_threadResult.move);
				if (!triggered)
				{
					throw new Exception("ai turn was invalid");
				}
				// Drops the copy once the move is applied.
				this.m_board = null;
			}
		}

		public static int ComboRatingFunction(PlayerCombo _combo)
		{
			// Longer combos weigh far more than linearly: a pair rates 2, three in a row 27, four
			// 1024 and five 3125.
			double baseNum = _combo.Length;
			if (_combo.Length == 2)
			{
				// Special Case for pairs of two: rated linear
				return (int)baseNum;// (b)
			}

			if (_combo.Length == 3)
			{
				return (int)Math.Pow(baseNum, 3);// (b ~ b ~ b)
			}
			// Winable, growth from this point
			return (int)Math.Pow(baseNum, 5);// (b ~ b ~ b ~ b ~ b)
		}

		private ThreadResult ThreadFunc()
		{
			int startGcCycles = GC.CollectionCount(0);

			Stopwatch stopWatch = new Stopwatch();
			stopWatch.Start();

			// The root object comes from the pool and goes back after FindBestTurn, like the
			// per-move objects used during recursion.
			AiBoardRating aiBoard = this.m_aiRatingPool.Get();
			aiBoard.Init(this.m_board, this.m_playerId, this.m_aiRatingPool, this.m_classicMode);
			aiBoard.ratingFunction = ComboRatingFunction;
			aiBoard.RateMoves(AiPlayer.MOVES_TO_RATE);

			int choice = aiBoard.FindBestTurn();
			
			this.m_aiRatingPool.Put(aiBoard);

			stopWatch.Stop();

			// Counts only gen-0 collections that happened during the search.
			int gcCycles = GC.CollectionCount(0) - startGcCycles;
			return new ThreadResult(stopWatch.ElapsedMilliseconds, gcCycles, choice);
		}
	}
}
