using System;
using System.Collections.Generic;

namespace FIR
{
		/// <summary>
		/// Game rules on top of Field: insertion bounds, the per-column extras and combo detection
		/// on a board whose columns wrap left to right.
		/// </summary>
		public class Board
		{
				readonly uint m_height;
				readonly Field m_field;
				/// <summary>
				/// Holds 0 for no extra, otherwise the extra type plus one.
				/// </summary>
				readonly List<int> m_extras = new List<int>(); // only one extra per column possible
				readonly Dictionary<int, List<PlayerCombo>> m_combos = new Dictionary<int, List<PlayerCombo>>();
				readonly int m_maxComboLength;
				/// <summary>
				/// One flag per height level; true means that row is filled across every column, so
				/// a line may run around the wrap edge.
				/// </summary>
				readonly List<bool> m_comboIsRing = new List<bool>();
				/// <summary>
				/// Settable so the required line length can change during a game; it only takes
				/// effect on the next FindCombos.
				/// </summary>
				int m_minComboLength;
				int m_highestCol; // form analysis purposes

				public Board(uint _width, uint _height, int _minComboLength, int _maxComboLength)
				{
						m_maxComboLength = _maxComboLength;
						m_minComboLength = _minComboLength;
						m_height = _height;
						m_comboIsRing.Capacity = (int)m_height;
						m_field = new Field((int)_width, (int)_height);
						for (int i = 0; i < _width; i++)
								m_extras.Add(0);
				}

				/// <summary>
				/// Copy constructor; the field is cloned, but the combos are left empty until
				/// FindCombos runs on the copy.
				/// </summary>
				public Board(Board _board)
				{
						m_maxComboLength = _board.m_maxComboLength;
						m_minComboLength = _board.m_minComboLength;
						m_height = _board.m_height;
						m_comboIsRing.Capacity = (int)m_height;
						m_highestCol = _board.m_highestCol;
						m_field = new Field(_board.m_field);
						m_extras.AddRange(_board.m_extras);
				}

				public int MinComboLength
				{
						get{ return m_minComboLength; }
						set{ m_minComboLength = value;}
				}

				public int HeighestColumn
				{ get { return m_highestCol; }}

				public bool IsFull { get { return m_field.IsFull; } }

				public int Width { get { return m_field.Width; } }

				public int Height { get { return (int)m_height; } }

				/// <summary>
				/// Checks only the upper bound, so a negative index passes here.
				/// </summary>
				public bool IsValidRow(int _idx) { return _idx < m_field.Width; }

				public bool CanInsertInRow(int _idx)
				{
						if (!IsValidRow(_idx)) return false;
						return m_field.GetColumnHeight(_idx) < m_height;
				}

				/// <summary>
				/// Inserts the cube with the given id in the Board.
				/// </summary>
				/// <returns>The height the Cube reached (index from bottom); -1 if out of bounds.</returns>
				/// <param name="_idx">Index in the row to insert the cube.</param>
				/// <param name="_id">The Index of the player making the turn.</param>
				public int InsertInRow(int _idx, int _id)
				{
						// Rejects invalid or full columns before anything is pushed, so the board
						// is unchanged on failure.
						if (InsertPosition(_idx) == -1)
								return -1;

						int height = m_field.GetColumnHeight(_idx);
						m_field.Push(_idx, (short)_id);
						// Combos are recomputed after every change; callers read them through
						// GetCombos.
						FindCombos();

						return height;
				}

				/// <summary>
				/// Calculate the index in the given column, where a new cube would fall into.
				/// </summary>
				/// <returns>The column height (if no gravity; the new position in the column).</returns>
				/// <param name="_idx">Index within the board where the new cube would fall in (no gravity).</param>
				public int InsertPosition(int _idx)
				{
						if (!IsValidRow(_idx)) return -1;
						if (!CanInsertInRow(_idx)) return -1;

						return m_field.GetColumnHeight(_idx);
				}

				/// <summary>
				/// Checks if there's at least a combo with the given length. 
				/// </summary>
				/// <returns>True if there is a combo, false if not.</returns>
				/// <param name="_length">Length to match. 0 for any length.</param>
				public bool HasCombo(uint _length = 0)
				{
						foreach (var players in m_combos)
						{
								foreach (var combo in players.Value)
								{
										if (combo.Length >= _length)
												return true;
								}
						}

						return false;
				}

				/// <summary>
				/// Gets the first combo found for the given player. 
				/// </summary>
				/// <returns>The combo.</returns>
				/// <param name="_playerId">Player identifier, [1|2].</param>
				public PlayerCombo GetFirstCombo(int _playerId)
				{
						if (!m_combos.ContainsKey(_playerId)) return default(PlayerCombo);
						if (m_combos[_playerId].Count == 0) return default(PlayerCombo);

						return m_combos[_playerId][0];
				}

				/// <summary>
				/// Returns the live dictionary, which FindCombos clears and refills in place, so
				/// callers must not keep the lists across changes.
				/// </summary>
				public Dictionary<int, List<PlayerCombo>> GetCombos()
				{
						return m_combos;
				}

				/// <summary>
				/// Rebuilds every combo from scratch and updates HeighestColumn; the lists are
				/// cleared rather than dropped so that references already handed out stay valid.
				/// </summary>
				public void FindCombos()
				{
						// for updating purposes, we need to clear the content first
						foreach (var players in m_combos)
								players.Value.Clear();

						m_comboIsRing.Clear();
						for (int i = 0; i < m_height; i++)
								m_comboIsRing.Add(true);
						
						m_highestCol = 0;
						int highestValue = 0;
						var pos = new FieldPos(0);
						// combos are only to the bottom or horizontal (from bottom to right) so we need to find the bottom most entry first
						for (int x = 0; x < m_field.Width; x++)
						{
								for (int y = 0; y < m_height; y++)
								{
										// The height is read per cell, so the highest column is
										// found in the same pass.
										short height = m_field.GetColumnHeight(x);
										if (height > highestValue)
										{
												highestValue = height;
												m_highestCol = x;
										}

										if (y < height)
										{
												// Values above 2 are skipped, so only the two player
												// ids can start a combo.
												if (m_field.GetField(x, y) <= 2)
												{
														pos.x = x;
														pos.y = y;
														CheckCombo(ref pos);
												}
										} else
												m_comboIsRing[y] = false;
								}
						}

						// we're only interested in the horizontals from ring edges (from left to right only)
						for (int y = 0; y < m_height; y++)
						{
								if (m_comboIsRing[y])
								{
										pos.x = 0;
										pos.y = y;
										CheckComboFrom(ref pos, 1, 0);
								}
						}
				}

				/// <summary>
				/// Starts a combo search from the given position.
				/// Checks to the right, to the bottom and to the bottom right.
				/// </summary>
				/// <param name="_field">Start position to look for.</param>
				void CheckCombo(ref FieldPos _field)
				{
						int comparingTo = GetField(ref _field);
						var tempPos = _field;

						// check for horizontal line
						tempPos.x--;                                    
						if (comparingTo != GetField(ref tempPos))
						{
								// A cell whose left neighbour differs breaks the row, so that row
								// is not a ring.
								m_comboIsRing[_field.y] = false;
								CheckComboFrom(ref _field, 1, 0);
						}

						// check for right diagonal line
						tempPos.y--;                                    
						if (comparingTo != GetField(ref tempPos))
						{
								CheckComboFrom(ref _field, 1, 1);
						}

						// check for vertical line
						tempPos.x++;                                    
						if (comparingTo != GetField(ref tempPos))
						{
								CheckComboFrom(ref _field, 0, 1);
						}
						// check for left diagonal line
						tempPos.x++;                                    
						if (comparingTo != GetField(ref tempPos))
						{
								CheckComboFrom(ref _field, -1, 1);
						}
				}

				/// <summary>
				/// After finding a start position, this method looks for the combo and adds it to the board.
				/// </summary>
				/// <param name="_field">Start position.</param>
				/// <param name="_dx">direction on the x-axis.</param>
				/// <param name="_dy">direction on the y-axis.</param>
				void CheckComboFrom(ref FieldPos _field, int _dx, int _dy)
				{
						int comparingTo = GetField(ref _field);
						var tempPos = _field;
						int combosize = 0;
						do
						{
								tempPos.x += _dx;
								// Wrapping makes a line continue from the last column into the
								// first.
								tempPos.x = WrapRowIndex(tempPos.x);

								tempPos.y += _dy;
								combosize++;
						} while(comparingTo == GetField(ref tempPos) && combosize < m_maxComboLength);

						if (combosize >= m_minComboLength)
						{
								PlayerCombo combo = new PlayerCombo(_field, _dx, _dy, (uint)combosize);

								if (!m_combos.ContainsKey(comparingTo))
										m_combos[comparingTo] = new List<PlayerCombo>();
								m_combos[comparingTo].Add(combo);
						}
				}

				/// <summary>
				/// If the index is out of bounds, corrects it to the opposite side.
				/// </summary>
				int WrapRowIndex(int _idx)
				{
						if (_idx < 0)
								_idx += m_field.Width;
						_idx %= m_field.Width;
						return _idx;
				}

				/// <summary>
				/// Static form for callers without a Board; it has the same single-wrap range.
				/// </summary>
				public static int WrapRowIndex(int _idx, int _boardWidth)
				{
						if (_idx < 0)
								_idx += _boardWidth;
						_idx %= _boardWidth;
						return _idx;
				}

				/// <summary>
				/// Tells which column contains an extra.
				/// </summary>
				public void PutExtra(int _idx, int _extra)
				{
						m_extras[_idx] = _extra;
				}

				/// <summary>
				/// Removes the existing extra and returns it (or 0).
				/// </summary>
				public int RemoveExtra(int _idx)
				{
						int extra = m_extras[_idx];
						m_extras[_idx] = 0;
						return extra;
				}

				/// <summary>
				/// Tells if there's an extra in the given column.
				/// </summary>
				public bool HasExtra(int _idx)
				{
						return m_extras[_idx] != 0;
				}

				public bool HasFieldId(int _id)
				{
						for (int x = 0; x < m_field.Width; x++)
								for (int y = 0; y < m_field.GetColumnHeight(x); y++)
								{
										if (m_field.GetField(x, y) == _id)
												return true;
								}

						return false;
				}

				/// <summary>
				/// Wraps x in place through the ref parameter; any y outside the column's stack
				/// reads as 0, meaning empty.
				/// </summary>
				public int GetField(ref FieldPos _pos)
				{
						_pos.x = WrapRowIndex(_pos.x);
						if (_pos.y > m_field.GetColumnHeight(_pos.x) - 1)
								return 0;
						if (_pos.y < 0)
								return 0;
						return m_field.GetField(_pos.x, _pos.y);
				}

				/// <summary>
				/// removes the cube (if any) at the given position
				/// </summary>        
				public void RemoveField(FieldPos _pos)
				{
						_pos.x = WrapRowIndex(_pos.x);
						if (_pos.y > m_field.GetColumnHeight(_pos.x) - 1)
								return;
						if (_pos.y < 0)
								return;
						m_field.Remove(_pos.x, _pos.y);

						FindCombos();
				}

				/// <summary>
				/// Repaints an existing cube only; an empty or out-of-range position is ignored.
				/// </summary>
				public void SetField(FieldPos _pos, int _id)
				{
						_pos.x = WrapRowIndex(_pos.x);
						if (_pos.y > m_field.GetColumnHeight(_pos.x) - 1)
								return;
						if (_pos.y < 0)
								return;

						m_field.SetField(_pos.x, _pos.y, (short)_id);
						FindCombos();
				}

				/// <summary>
				/// Returns a list of columns that can contain an extra (no empty or not already contain one)
				/// </summary>        
				public List<int> GetColumnsForExtras(bool _includeEmptys)
				{
						List<int> columnFreeForExtra = new List<int>();
						for (int col = 0; col < m_field.Width; col++)
						{
								bool hasCubes = m_field.GetColumnHeight(col) > 0;
								if (hasCubes || _includeEmptys)
								{
										if (CanInsertInRow(col) && !HasExtra(col))
												columnFreeForExtra.Add(col);
								}
						}
						return columnFreeForExtra;
				}

				/// <summary>
				/// Removes the cube at the given column bottom position.
				/// Used to make the player fall.
				/// </summary>
				public void Pop(int _column)
				{
						_column = WrapRowIndex(_column);
						m_field.Pop(_column);
				}
		}
}
