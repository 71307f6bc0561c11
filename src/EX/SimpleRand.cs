namespace EX
{
	public interface IRandom
	{
		int Next();
	}

	/// <summary>
	/// Xorshift32 random numbers: the same seed gives the same sequence on every machine, so both
	/// players of an online game spawn the same extras.
	/// </summary>
	public class SimpleRand : IRandom
	{
		private uint m_state;

		public SimpleRand(uint _seed)
		{
			// Xorshift stays at zero forever, so a zero seed starts from 1 instead.
			m_state = _seed == 0 ? 1u : _seed;
		}

		/// <summary>
		/// A number in 0..int.MaxValue.
		/// </summary>
		public int Next()
		{
			m_state ^= m_state << 13;
			m_state ^= m_state >> 17;
			m_state ^= m_state << 5;
			return (int)(m_state >> 1);
		}

		/// <summary>
		/// A number in 0..1 (1 excluded).
		/// </summary>
		public float NextFloat()
		{
			return (Next() >> 7) / 16777216f;
		}
	}
}
