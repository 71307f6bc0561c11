namespace FIR
{
	/// <summary>
	/// The arcade round counter (zero-based) and its limit.
	/// </summary>
	public struct RoundConfigs
	{
		public uint currentRound;
		public uint roundLimit;
	}
}
