/*
 * Runs one two-player match on a Board and reports to an IGame host; players are ids 1 and 2,
 * stored at index id - 1 in every per-player array. A turn is an InsertInRow or TurnNoop followed
 * by NextTurn, which counts the turn, scores it in arcade mode, checks for game over, adds play
 * time and then switches player. In arcade mode TriggerExtra picks an extra for the turn and
 * ApplyExtra carries it out, calling back into NextTurn. SpawnExtra places new extras between
 * turns, and CollectedExtra credits them. Analytics events are skipped for net games and, in most
 * places, in demo mode.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FIR
{
		public class GameSession : IGameSession
		{
				/// <summary>
				/// Per-player state; the session keeps one per player for the running play time,
				/// and GetCurrentGuiContent fills a caller's list of these.
				/// </summary>
				public class PlayerSessionState
				{
						public int playerId;
						public int currentScore;
						public int currentScoreDelta;
						public float playTime;
				}

				public enum PlayerControl {None, Ai, Net}

				const int PLAYER_COUNT = 2;
				const int COMBO_VALUE_PER_CUBE = 1000;
				/// <summary>
				/// No extras spawn before this many counted turns, i.e. two full rounds.
				/// </summary>
				const int MIN_TURNS_B4_EXTRAS = 4;
				const int EXTRA_CHANCE_PER_ROUND = 50; // in percent
				const int EXTRA_IN_EMPTY_COL = 20; // in percent
				const int NETWORK_TIME_FOR_TURN_SECS = 30;
        const int ROUND_LIMIT_DEFAULT = 20;
				readonly uint m_id;
				readonly bool m_isArcadeMode;
				readonly Board m_board;
				/// <summary>
				/// 1 or 2 once the constructor has run; it is 0 only before GetNextPlayer picks the
				/// first player.
				/// </summary>
				int m_currentPlayer;
				readonly int[] m_scores;
				/// <summary>
				/// Counts of held extras, indexed [player - 1][(int)ExtraType.Type].
				/// </summary>
				readonly List<int>[] m_extras;
				/// <summary>
				/// Score each player gains from the combos standing at the last CalcScoreDelta
				/// call; m_previousDelta keeps the prior values for change logging.
				/// </summary>
				readonly int[] m_lastScoresDelta;
				readonly int[] m_previousDelta;
				readonly EX.SimpleRand m_rand;
				bool m_gameOver;
				/// <summary>
				/// Column of the last successful insert, or -1 after a noop; it is passed to
				/// TurnDone and reused as the column for CubePlus1.
				/// </summary>
				int m_lastInsert;
				/// <summary>
				/// Extra chosen for the current turn, or null; cleared whenever the player changes.
				/// </summary>
				Extra m_extra;
				/// <summary>
				/// -1 while the game runs, then 0 for a draw or the id of the winning player.
				/// </summary>
				int m_winnerId = -1;
				DateTime m_lastTurnEnd;
				readonly float m_sessionStart;
				uint m_turnCount;
				uint m_insertCount;
				/// <summary>
				/// Move record for analytics, with one column entry or noop entry per insert.
				/// </summary>
				readonly StringBuilder m_turnLog = new StringBuilder();
				readonly uint m_roundLimit;
				readonly int m_startGcCycles;
				readonly IGame m_game;
				readonly PlayerControl m_control;
				readonly List<PlayerSessionState> m_playerStates = new List<PlayerSessionState>(PLAYER_COUNT);
				readonly ComboChanges m_comboChanges = new ComboChanges();

				public GameSession(IGame _game, bool _isArcadeMode, Board _board, PlayerControl _control, uint _id, int _rndSeed)
				{
						m_id = _id;
						m_game = _game;
						m_control = _control;
						m_isArcadeMode = _isArcadeMode;
						m_board = _board;
						// m_currentPlayer is still 0 here, so GetNextPlayer makes player 1 start.
						m_currentPlayer = GetNextPlayer();
						m_sessionStart = m_game.GetTime();
						m_lastTurnEnd = DateTime.UtcNow;
						// Generation-0 collection count at the start; the difference is reported
						// as gc-cycles at game over.
						m_startGcCycles = GC.CollectionCount(0);
						m_rand = new EX.SimpleRand((uint)_rndSeed);
            m_roundLimit = ROUND_LIMIT_DEFAULT;
						m_scores = new int[PLAYER_COUNT];
						m_lastScoresDelta = new int[PLAYER_COUNT];
						m_previousDelta = new int[PLAYER_COUNT];
						m_extras = new List<int>[PLAYER_COUNT];

						for (int i = 0; i < PLAYER_COUNT; ++i)
						{
								m_extras[i] = ExtraType.CreateStartList();
								m_playerStates.Add(new PlayerSessionState());
						}

            if (!m_game.IsDemoMode && !IsNetGame)
            m_game.Analytics.Track("session-start",
                "ai-mode", IsAiGame, "id", m_id, "arcade-mode", _isArcadeMode, "control", m_control);
				}

				/// <summary>
				/// Seconds since the last player switch, e.g. 2500 ms gives 2.5.
				/// </summary>
				public float CurrentTurnDuration { get { return (float)(DateTime.UtcNow - m_lastTurnEnd).TotalMilliseconds / 1000f; } }

				public uint TurnCount { get { return m_turnCount; } }

        public uint InsertCount { get { return m_insertCount; } }

				public PlayerControl ControlMode { get { return m_control; } }

				public bool IsArcadeMode { get { return m_isArcadeMode; } }

				public void SetLastTurnEndTime(DateTime _time)
				{
						m_lastTurnEnd = _time;
				}

				/// <summary>
				/// False only for an arcade turn whose extra is Repaint or RemoveCube and not yet
				/// used; the player must then pick a cube, which CanChooseCube reports.
				/// </summary>
				public bool CanChooseTrigger { get { return IsArcadeMode == false || m_extra == null || m_extra.Used || m_extra.Type == ExtraType.Type.CubePlus1; } }

				public bool CanChooseCube { get { return CanChooseTrigger == false && m_extra != null && m_extra.IsSelectAction; } }

				public bool IsAiGame { get { return m_control == PlayerControl.Ai; } }

				public bool IsNetGame { get { return m_control == PlayerControl.Net; } }

				public bool IsGameOver { get { return m_gameOver; } }

        public RoundConfigs RoundSettings { get { return new RoundConfigs { currentRound = Round, roundLimit = m_roundLimit }; } }

        /// <summary>
        /// Two turns make a round, e.g. 7 counted turns is round 3.
        /// </summary>
        public uint Round { get { return m_turnCount / 2; } }

        /// <summary>
        /// Whole seconds left of the 30-second net turn; the value goes negative once the turn runs
        /// over.
        /// </summary>
        public int TimeLeftForTurnInSec { get { return NETWORK_TIME_FOR_TURN_SECS - (int)CurrentTurnDuration; } }

				public bool CurrentTurnExtraUsed { get { return m_extra != null && m_extra.Used; } }

				public int GetCurrentPlayer()
				{
						return m_currentPlayer;
				}

				public List<PlayerCombo> GetPlayerComboChanges(int _player)
				{
						return m_comboChanges.GetChangedCombos(_player);
				}

				public void NextTurn(float _time)
				{
						// An unused extra holds the turn, so the turn is neither counted nor
						// handed to the other player.
						bool nextPlayer = m_extra == null || m_extra.Used;
						if (nextPlayer)
						{
								m_turnCount++;
								m_game.TurnDone(m_currentPlayer, m_lastInsert, m_extra);
						}

						// Scores are added only when a turn really ends, once per finished arcade
						// turn.
						if (m_isArcadeMode && m_currentPlayer > 0 && nextPlayer)
						{
								CalcScores();

								int delta = GetCurrentScoreDelta();
								if (!m_game.IsDemoMode && GetCurrentPlayer() > 0 && delta != 0)
										m_game.GUI.roundScore.StartAnimation(String.Format("{0}", delta));    
						}
            
						// Runs before the switch, so in classic mode a combo makes the player who
						// just moved the winner.
						CheckGameOver();
            // Runs before the player switches, so the time goes to the player who just moved; once a
            // turn, as the turn's start only moves when the player changes.
            if (nextPlayer || m_gameOver)
                m_playerStates[GetCurrentPlayer() - 1].playTime += CurrentTurnDuration;

						if (IsGameOver == false)
						{
								if (nextPlayer)
								{
										CheckComboChanges();
										m_lastTurnEnd = DateTime.UtcNow;
										m_extra = null;
										if (IsArcadeMode)
												SpawnExtra();
										m_currentPlayer = GetNextPlayer();
								} else if (m_extra != null && m_extra.Type == ExtraType.Type.CubePlus1) {
										ApplyExtra(m_lastInsert, -1, _time, false);
								}
						}
            
            m_game.UpdateValuesGui();
				}

				/// <summary>
				/// _idx is zero-based; the running turn's time is added for the player on move.
				/// </summary>
				public float GetPlayerTime(int _idx)
				{
						float playTime = m_playerStates[_idx].playTime;
						// add live playing time if gameover has been not yet set and this player is playing
						if (!m_gameOver && GetCurrentPlayer() - 1 == _idx)
								playTime += CurrentTurnDuration;

						return playTime;
				}

				/// <summary>
				/// _index is an ExtraType.Type value. With no active extra this spends one held
				/// extra of that type, and choosing the active type again cancels it and refunds
				/// the count. Returns false outside arcade mode, with none held, when the type
				/// cannot be used, or when a different extra is active.
				/// </summary>
				public bool TriggerExtra(int _index)
				{
						if (m_isArcadeMode == false)
								return false;

						if (m_extra == null)
						{
								if (m_extras[m_currentPlayer - 1][_index] > 0)
								{
										ExtraType.Type type = (ExtraType.Type)_index;
										if (CanTriggerExtraType(type))
										{
												m_extra = new Extra(type);
												m_extras[m_currentPlayer - 1][_index]--;
												m_game.GameView.TriggerExtraUse(type, m_currentPlayer);
												return true;
										}
								}
						} else if (m_extra.Type == (ExtraType.Type)_index)
						{
								m_extras[m_currentPlayer - 1][_index]++;
								var gameCopyExtra = m_extra;
								m_extra = null;
								// A CubePlus1 cancelled after its first insert ends the turn at
								// once, since m_extra is now null and NextTurn switches player.
								if (gameCopyExtra.Type == ExtraType.Type.CubePlus1 && gameCopyExtra.Used == true)
								{
										NextTurn(m_game.GetTime());
								}
								return true;
						}

						return false;
				}

				public int GetWinner()
				{
						return m_winnerId;
				}

				/// <summary>
				/// _extra is the 1-based value stored on the board, e.g. 2 adds to the Repaint
				/// counter at index 1.
				/// </summary>
				public void CollectedExtra(int _extra)
				{
						if (m_isArcadeMode && m_currentPlayer > 0)
						{
								m_extras[m_currentPlayer - 1][_extra - 1]++;
                if (!m_game.IsDemoMode && !IsNetGame)
                m_game.Analytics.Track("extra-collect", 
                    "player-id", m_currentPlayer, "ai-mode", IsAiGame, "session-id", m_id, "extra-id", _extra, "turn", m_turnCount, "control", m_control);
						}
				}

				/// <summary>
				/// _state needs at least two entries: index 0 gets the player on move and index 1
				/// the other player, both as zero-based ids; scores are filled in only in arcade
				/// mode.
				/// </summary>
				public void GetCurrentGuiContent(List<PlayerSessionState> _state)
				{
						if (_state == null || _state.Count == 0)
								return;

						int cpl = GetCurrentPlayer() - 1;
						if (m_currentPlayer < 0)
								return;

						int npl = GetNextPlayer() - 1;
						if (npl < 0)
								return;

						_state[0].playerId = cpl;
						_state[1].playerId = npl;

						if (IsArcadeMode)
						{
								_state[0].currentScore = m_scores[cpl];
								_state[0].currentScoreDelta = m_lastScoresDelta[cpl];
								_state[1].currentScore = m_scores[npl];
								_state[1].currentScoreDelta = m_lastScoresDelta[npl];
						}
				}

				/// <summary>
				/// Picks whose counts are shown: the local player in net games, index 0 against the
				/// AI, otherwise the player on move. The session's own list is returned, so the
				/// caller sees later count changes.
				/// </summary>
				public List<int> GetCurrentExtras(int _localPlayer, ref int _currentExtrasOwner)
				{
						if (m_isArcadeMode && m_currentPlayer > 0)
						{
								if (m_control == PlayerControl.Net)
										_currentExtrasOwner = _localPlayer;
								else if (m_control == PlayerControl.Ai)
										_currentExtrasOwner = 0;
								else
										_currentExtrasOwner = m_currentPlayer - 1;

								return m_extras[_currentExtrasOwner];
						}

						return null;
				}

				public int GetCurrentExtraCount(ExtraType.Type _type)
				{
						if (m_isArcadeMode && m_currentPlayer > 0)
						{
								return m_extras[m_currentPlayer - 1][(int)_type];
						}

						return 0;
				}

				public ExtraType.Type GetCurrentTurnExtra()
				{
						if (m_extra != null)
								return m_extra.Type;

						return ExtraType.Type.Invalid;
				}

				/// <summary>
				/// For CubePlus1, NextTurn passes the last insert column and -1, and this only
				/// records that position.
				/// </summary>
				public void ApplyExtra(int _x, int _y, float _time, bool _skipAnimation)
				{
						if (GetCurrentTurnExtra() == ExtraType.Type.Invalid)
								return;

						var fieldPos = new FieldPos(_x, _y);

						// Marked used before the effect so that a NextTurn reached from here
						// switches player.
						m_extra.AppliedOnPos = fieldPos;
						m_extra.Used = true;
						bool nextTurn = true;

						if (GetCurrentTurnExtra() == ExtraType.Type.Repaint)
						{
								// GetField wraps fieldPos.x into the board width by reference; the
								// wrapped position is used for the write and is stored again
								// below.
								int id = m_board.GetField(ref fieldPos);
								// Any id other than Player.One becomes One, and One becomes Two.
								m_board.SetField(fieldPos, id == (int)GameBoard.Player.One ? (int)GameBoard.Player.Two : (int)GameBoard.Player.One);
								m_game.SwapCubeMaterial(_x, _y, _skipAnimation);
								m_extra.AppliedOnPos = fieldPos;
						} else if (GetCurrentTurnExtra() == ExtraType.Type.RemoveCube)
						{
								// Cubes above the removed one move down one cell in that column.
								m_board.RemoveField(fieldPos);
								m_game.CubeExplode(_x, _y, _skipAnimation);
						} else if (GetCurrentTurnExtra() == ExtraType.Type.CubePlus1)
						{
								nextTurn = false;
						}

						m_board.FindCombos();
						// Only refreshes the deltas; scores are added when NextTurn ends the turn.
						CalcScoreDelta();

            if (!m_game.IsDemoMode && !IsNetGame)
            m_game.Analytics.Track("extra-apply",
                "player-id", m_currentPlayer, "ai-mode", IsAiGame, "session-id", m_id, "extra-type", m_extra.Type, "field-x", _x, "field-y", _y, "turn", m_turnCount, "control", m_control);

						// Repaint and RemoveCube end the turn here; CubePlus1 leaves that to the
						// next insert.
						if (nextTurn)
								NextTurn(_time); //continue game without wait for next user input
				}

				public int InsertInRow(int _rowIdx)
				{
						// Returns the landing height, or -1 for a full or invalid column, in which
						// case nothing is logged or counted.
						int height = m_board.InsertInRow(_rowIdx, GetCurrentPlayer());
						if (height >= 0)
						{
								m_turnLog.AppendFormat("{0};", _rowIdx);
								m_lastInsert = _rowIdx;
								m_insertCount++;
						}
						return height;
				}

				public void TurnNoop()
				{
						// A skipped move: -1 tells TurnDone that no column was used, and it still
						// counts as an insert.
						m_lastInsert = -1;
						m_turnLog.AppendFormat("noop;");
						m_insertCount++;
				}

				void CheckComboChanges()
				{
						m_comboChanges.Update(m_board.GetCombos());
				}

				int GetNextPlayer()
				{
						// Alternates between 1 and 2; from 0 it gives 1.
						int curr = m_currentPlayer + 1;
						if (curr > PLAYER_COUNT)
								curr = 1;
						return curr;
				}

				int GetCurrentScoreDelta()
				{ 
						if (m_isArcadeMode && m_currentPlayer > 0 && m_currentPlayer - 1 < m_lastScoresDelta.Length)
								return m_lastScoresDelta[m_currentPlayer - 1];
						return 0; 
				}

				void SpawnExtra()
				{
						if (m_turnCount < MIN_TURNS_B4_EXTRAS)
								return; // not way after game start

						// Draws below EXTRA_CHANCE_PER_ROUND skip spawning, and only 50 to 99 go
						// on.
						int rand = m_rand.Next() % 100;
						if (rand < EXTRA_CHANCE_PER_ROUND)
								return; // only think about next extra all so often

						rand = m_rand.Next() % 100;
						// Draws below 20 also allow empty columns.
						bool includeEmpty = rand < EXTRA_IN_EMPTY_COL;
						// Candidate columns have room for a cube and hold no extra yet; if there
						// are none, nothing spawns.
						var columns = m_board.GetColumnsForExtras(includeEmpty);
						if (columns.Count > 0)
						{
								rand = m_rand.Next() % columns.Count;
								int column = columns[rand];
								int type = ExtraType.GetRandom(m_rand);
								m_board.PutExtra(column, type + 1); // plus 1 to use 0 as "no extra"
								m_game.SpawnExtra(column);

								if (!IsNetGame)
										m_game.Analytics.Track("extra-spawned", "turn", m_turnCount, "type", type, "control", m_control);
						}
				}

				void CheckGameOver()
				{
						if (m_gameOver == false)
						{
								if (m_isArcadeMode)
								{
										// The round limit of 20 is reached at 40 counted turns; a
										// full board also ends the game. In both cases the higher
										// score wins and equal scores draw.
										if (Round >= m_roundLimit)
										{
												m_gameOver = true;
												m_winnerId = m_scores[0] > m_scores[1] ? 1 : 2;
												if (m_scores[0] == m_scores[1])
													m_winnerId = 0;
										}
										if (m_board.IsFull)
										{
												m_gameOver = true;
												m_winnerId = m_scores[0] > m_scores[1] ? 1 : 2;
												if (m_scores[0] == m_scores[1])
													m_winnerId = 0;
										}
								} else
								{
										// Any combo the board recorded, each at least
										// MinComboLength long, ends a classic game; a full board
										// without one is a draw.
										if (m_board.HasCombo())
										{
												m_gameOver = true;
												m_winnerId = m_currentPlayer;
										} else if (m_board.IsFull)
										{
												m_gameOver = true;
												m_winnerId = 0;
										}
								}

								if (m_gameOver == true && !m_game.IsDemoMode)
								{
                    int gcCycles = GC.CollectionCount(0) - m_startGcCycles;

                    if (!IsNetGame)
                    {
										int winner = m_winnerId;
										if (winner > 0)
										{
												// winner % 2 indexes the other player: winner 1
												// reads m_scores[1] and winner 2 reads m_scores[0].
												m_game.Analytics.Track("session-gameover",
														"winner", m_winnerId, "score-winner", m_scores[winner - 1], "score-looser", m_scores[winner % 2],
														"duration-p0", m_playerStates[0].playTime, "duration-p1", m_playerStates[1].playTime, 
														"arcade-mode", m_isArcadeMode, "ai-mode", IsAiGame, "session-id", m_id, "turn-count", m_turnCount, "duration", (int)(m_game.GetTime() - m_sessionStart), "turns", m_turnLog, "gc-cycles", gcCycles, "control", m_control);
										} else
										{
												m_game.Analytics.Track("session-draw",
														"score-p0", m_scores[0], "score-p1", m_scores[1],
														"duration-p0", m_playerStates[0].playTime, "duration-p1", m_playerStates[1].playTime, 
														"arcade-mode", m_isArcadeMode, "ai-mode", IsAiGame, "session-id", m_id, "turn-count", m_turnCount, "duration", (int)(m_game.GetTime() - m_sessionStart), "turns", m_turnLog, "gc-cycles", gcCycles, "control", m_control);
										}                                
                    }
								}
						}
				}

				/// <summary>
				/// Recomputes from every combo now on the board, not just new ones: each adds
				/// length * 1000 to the owner of its start cell, e.g. a 4-cube combo gives 4000.
				/// </summary>
				void CalcScoreDelta()
				{
						m_previousDelta[0] = m_lastScoresDelta[0];
						m_previousDelta[1] = m_lastScoresDelta[1];
						m_lastScoresDelta[0] = 0;
						m_lastScoresDelta[1] = 0;
            var combos = m_board.GetCombos();
						foreach (var players in combos)
						{
								foreach (var combo in players.Value)
								{
										var pos = combo.StartPos;
										int id = m_board.GetField(ref pos);
										m_lastScoresDelta[id - 1] += (int)combo.Length * COMBO_VALUE_PER_CUBE;
								}
						}

						for (int i = 0; i < m_previousDelta.Length; ++i)
						{
								// Logged only when a player's delta changed since the previous
								// call.
								if (m_previousDelta[i] != m_lastScoresDelta[i] && !IsNetGame)
								{
										m_game.Analytics.Track("score-change", "player-id", i, "turn", m_turnCount, "delta-old", m_previousDelta[i], "delta-new", m_lastScoresDelta[i]
										, "combos", combos[i + 1].Count, "control", m_control);
								}
						}
				}

				/// <summary>
				/// Adds the mover's whole delta on each finished turn, so a 4-cube combo that
				/// stands through three of its owner's turns adds 12000.
				/// </summary>
				void CalcScores()
				{
						CalcScoreDelta();
						m_scores[m_currentPlayer - 1] += m_lastScoresDelta[m_currentPlayer - 1];
				}

				/// <summary>
				/// Repaint needs at least one cube of the opponent, the player who moves next.
				/// </summary>
				bool CanTriggerExtraType(ExtraType.Type _type)
				{
						if (_type == ExtraType.Type.Repaint)
								return m_board.HasFieldId(GetNextPlayer());

						return true;
				}
		}
}
