namespace FIR
{
		public class Field
		{
				readonly short[] m_field;
				readonly int m_width;
				readonly int m_height;
				int m_usedFields;

				/// <summary>
				/// Cubes enter with Push and leave with Remove or Pop.
				/// </summary>
				public Field(int _width, int _height)
				{
						m_width = _width;
						m_height = _height;
						// Width height counters followed by Width * Height cells, e.g. a 7x6 field
						// takes 7 + 42 = 49 shorts.
						m_field = new short[_width + _width * _height];
				}

				public Field(Field _other)
				{
						m_width = _other.m_width;
						m_height = _other.m_height;
						m_usedFields = _other.m_usedFields;
						m_field = (short[])_other.m_field.Clone();
				}

				public int Width { get { return m_width; } }

				public bool IsFull { get { return m_usedFields == Width * m_height; } }

				public short GetColumnHeight(int _idx)
				{
						return m_field[_idx];
				}

				public int GetFieldIdx(int _x, int _y)
				{
						// Cells come after the counters, column by column: in a 7x6 field, (2,3)
						// maps to 7 + 3 + 2 * 6 = 22.
						return Width + (_y + _x * m_height);
				}

				public short GetField(int _x, int _y)
				{
						return m_field[GetFieldIdx(_x, _y)];
				}

				public void SetField(int _x, int _y, short _value)
				{
						m_field[GetFieldIdx(_x, _y)] = _value;
				}

				public void Push(int _x, short _value)
				{
						short columnHeight = GetColumnHeight(_x);
						m_field[_x]++;
						m_field[GetFieldIdx(_x, columnHeight)] = _value;
						m_usedFields++;
				}

				public void Remove(int _x, int _y)
				{
						short columnHeight = GetColumnHeight(_x);
						if (columnHeight == 0) return;
						// Cells above _y move down one place; the old top cell keeps its value but
						// now lies beyond the shortened height.
						if (_y != columnHeight - 1)
						{
								int columnStart = GetFieldIdx(_x, 0);
								for (int i = _y; i < columnHeight - 1; i++)
										m_field[columnStart + i] = m_field[columnStart + i + 1];
						}
						m_field[_x]--;
						m_usedFields--;
				}

				/// <summary>
				/// Drops the top cell of the column by shrinking its height; an empty column is
				/// left unchanged.
				/// </summary>
				public void Pop(int _x)
				{
						if (m_field[_x] > 0)
						{
								m_field[_x]--;
								m_usedFields--;
						}
				}
		}
}
