/*
 * Owns the board and the current game session and drives the computer opponent: NewGame creates
 * both, and each TickAi call may start the AI search, waits out a minimum turn time, then applies
 * the AI move. It also answers whether the current turn belongs to the AI or the remote player.
 */
using System;
using FIR;

public class SessionController
{
	private const int PLAYER_COUNT = 2;
	private const float AI_TURN_WAIT_SECS = 2.0f;
	private AiPlayer m_aiPlayer;
	private readonly IGame m_game;
	private IGameSession m_session;
	private Board m_board;
	private bool m_host;
	/// <summary>
	/// Demo sessions get id 0 and do not advance the counter, so SessionCount counts only real
	/// sessions.
	/// </summary>
	private uint m_sessionIds = 1; // start at 1 (0 is none)
	
	public SessionController(IGame _game)
	{
		this.m_game = _game;
	}
	
	public IGameSession Session
	{
		get
		{
			return this.m_session;
		}
	}
	
	public Board Board
	{
		get
		{
			return this.m_board;
		}
	}
	
	public uint SessionCount
	{
		get
		{
			return this.m_sessionIds - 1;
		}
	}
	
	public bool IsNonPlayerTurn
	{
		get
		{
			// In AI games the AI is always player 2; in network games the remote side is 2 for the
			// host and 1 otherwise.
			return 
				(this.m_session.IsAiGame && this.m_session.GetCurrentPlayer() == 2) || 
				(this.m_session.ControlMode == GameSession.PlayerControl.Net && this.m_session.GetCurrentPlayer() == this.GetNonPlayerId());
		}
	}
	
	public void NewGame(bool _arcade, GameSession.PlayerControl _control, int _fieldWidth, bool _host, int _rndSeed)
	{
		m_host = _host;
		this.m_board = new Board((uint)_fieldWidth, 6, 4, _arcade ? _fieldWidth : 4);
		this.m_session = new GameSession(m_game, _arcade, m_board, _control, m_game.IsDemoMode ? 0 : m_sessionIds++, _rndSeed);
		
		// no full demo mode, nobody cares. WORKAROUND
		if(_control == GameSession.PlayerControl.Ai)
		{
			// Created only for AI control, otherwise the field keeps the previous game's instance;
			// classic rules apply when not in arcade mode.
			m_aiPlayer = new AiPlayer(2, !_arcade, this.m_game.TriggerRow, this.m_board.Width);
		}
	}
	
	public void TickAi(float _time)
	{
		if(m_session == null)
			return;
		if (this.m_session.IsAiGame && !this.m_session.IsGameOver && this.IsNonPlayerTurn && !this.m_game.IsTutorialOpen)
		{
			// Comparing insert counts starts one search per board state rather than one per tick.
			if (!m_aiPlayer.IsComputing && m_aiPlayer.CurrentInsertIdx != this.m_session.InsertCount)
			{
				m_aiPlayer.FindTurn(this.m_board, this.m_session.InsertCount);
			}
			
			float maxTimeToWait = AI_TURN_WAIT_SECS;
			if (this.m_session.GetCurrentTurnExtra() == FIR.ExtraType.Type.Invalid)
			{
				// With no extra chosen this turn the AI waits 4 seconds instead of 2.
				maxTimeToWait *= 2;
			}
			
			if (this.m_session.CurrentTurnDuration > maxTimeToWait)
			{
				// Before moving, the AI may spend a CubePlus1 extra in arcade mode.
				this.CheckExtraPlus1Use();			
				if (m_aiPlayer.HasResult && m_session.CanChooseTrigger)
				{
					this.m_aiPlayer.PerformTurn();
					this.m_game.Analytics.Track("session-ai", new object[] {
						"duration", m_aiPlayer.ThreadInfo.threadDuration,
						"gc-cycles", m_aiPlayer.ThreadInfo.threadGcCycles,
						"turn", m_session.TurnCount - 1u
					});
				}
			}
		}
	}
	
	public int InsertInRow(int _rowIdx)
	{
		return this.m_session.InsertInRow(_rowIdx);
	}
	
	private int GetNonPlayerId()
	{
		if (this.m_host)
		{
			return 2;
		}
		return 1;
	}
	
	private void CheckExtraPlus1Use()
	{
		if (this.m_session.IsArcadeMode && this.m_session.GetCurrentTurnExtra() == FIR.ExtraType.Type.Invalid)
		{
			bool isExtraValid = this.m_session.GetCurrentExtraCount(FIR.ExtraType.Type.CubePlus1) > 0;
			if (isExtraValid)
			{
				// A failed trigger is only logged, and the AI turn still goes ahead.
				if (!this.m_session.TriggerExtra((int)FIR.ExtraType.Type.CubePlus1))
				{
					EX.Misc.LogError("[AI] trigger extra failed");
				}
			}
		}
	}
}
