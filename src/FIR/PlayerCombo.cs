using System.Collections.Generic;

namespace FIR
{
	/// <summary>
	/// Immutable type which stores information about a combo.
	/// </summary>
	public struct PlayerCombo
	{
		private readonly FieldPos m_startField;
		private readonly int m_dx;
		private readonly int m_dy;
		private readonly uint m_length;

		/// <summary>
		/// Initializes a new instance of the <see cref="FIR.PlayerCombo"/> struct.
		/// </summary>
		public PlayerCombo(FieldPos _start, int _dx, int _dy, uint _length)
		{
			this.m_startField = _start;
			this.m_dx = _dx;
			this.m_dy = _dy;
			this.m_length = _length;
		}

		/// <summary>
		/// Gets the start position (first cube with lowest x/y value).
		/// </summary>
		/// <value>The start position.</value>
		public FieldPos StartPos {
			get
			{
				return this.m_startField;
			}
		}

		/// <summary>
		/// Gets the length of the combo in cubes.
		/// </summary>
		/// <value>The length.</value>
		public uint Length {
			get
			{
				return this.m_length;
			}
		}

		/// <summary>
		/// Gets a simple hash value.
		/// </summary>
		/// <value>The hash.</value>
		public int Hash
		{
			get
			{
				// Overflow in the 17/31 mixing is intended; unchecked keeps a checked build from
				// throwing.
				unchecked {
					int hash = 17;
					hash = hash * 31 + this.m_startField.x;
					hash = hash * 31 + this.m_startField.y;
					hash = hash * 31 + this.m_dx;
					hash = hash * 31 + this.m_dy;
					hash = hash * 31 + (int)this.m_length;
					return hash;
				}
			}
		}

		/// <summary>
		/// Returns all the positions of the combo.
		/// </summary>
		/// <param name="_boardWidth">player field width</param>
		/// <returns>fieldpos from first pos to last pos</returns>
		public IEnumerable<FieldPos> GetFields(int _boardWidth)
		{
			// Capacity is the combo length, so a zero-length combo yields an empty list and never
			// reaches the loop.
			List<FieldPos> positions = new List<FieldPos>((int)this.m_length);
			if (this.m_length > 0)
			{
				FieldPos currentField = new FieldPos(this.m_startField);
				positions.Add(currentField);
				// The first cube is already added, so only Length-1 steps follow; with Length 0
				// the guard above stops the unsigned subtraction from wrapping.
				for (int i = 0; i < this.m_length - 1; i++)
				{
					// X wraps around the board width while y does not, so a horizontal combo can
					// cross the seam between the last and first column.
					currentField.x = Board.WrapRowIndex(currentField.x + this.m_dx, _boardWidth);
					currentField.y += this.m_dy;
					positions.Add(currentField);
				}
			}
			return positions;
		}
	}
}
