/*
 * Tracks, per player, which combos are new compared with the previous Update call. Update first
 * empties every change list, then, for each player with a non-empty combo list, records combos
 * whose Hash was absent last time and stores the current hashes as the new baseline.
 * GetChangedCombos reads that result until the next Update.
 */
using System.Collections.Generic;

namespace FIR
{
	/* Known children:
	 * + None
	 */
	class ComboChanges
	{
		#region private vars
		private readonly Dictionary<int, List<int>> m_lastCombos = new Dictionary<int, List<int>>(2);
		private readonly Dictionary<int, List<PlayerCombo>> m_changedCombos = new Dictionary<int, List<PlayerCombo>>(2);
		#endregion

		#region public methods

		public List<PlayerCombo> GetChangedCombos(int _player)
		{
			if(m_changedCombos.ContainsKey(_player))
			{
				return m_changedCombos[_player];
			}
			// Null until the player has had a new combo once; after that, an empty list when
			// nothing changed, because ClearChanges empties lists but keeps their keys.
			return null;
		}

		public void Update(Dictionary<int, List<PlayerCombo>> _combos)
		{
			ClearChanges();
			foreach(KeyValuePair<int, List<PlayerCombo>> kvp in _combos)
			{
				// A player with an empty list keeps the old baseline, so a combo that returns
				// after an empty round is not reported again if it was in the last non-empty set.
				if(kvp.Value.Count > 0)
				{
					// Must run before UpdateLastCombos, since it compares against the previous
					// hashes.
					UpdateChangedCombos(kvp.Key, kvp.Value);
					UpdateLastCombos(kvp.Key, kvp.Value);
				}
			}
		}
		#endregion

		#region Private Methods

		private void UpdateChangedCombos(int _player, List<PlayerCombo> _combos)
		{
			List<int> lasts = null;
			if(m_lastCombos.ContainsKey(_player))
			{
				lasts = m_lastCombos[_player];
			}
			bool has_changed = false;
			for(int i = 0; i < _combos.Count; ++i)
			{
				PlayerCombo combo = _combos[i];
				if(lasts == null || !lasts.Contains(combo.Hash))
				{
					if(!has_changed)
					{
						if(!m_changedCombos.ContainsKey(_player))
						{
							m_changedCombos.Add(_player, new List<PlayerCombo>(1));
						}
					}

					m_changedCombos[_player].Add(combo);
					has_changed = true;
				}
			}
		}

		private void UpdateLastCombos(int _player, List<PlayerCombo> _combos)
		{
			if(!m_lastCombos.ContainsKey(_player))
			{
				m_lastCombos[_player] = new List<int>(1);
			}
			List<int> lasts = m_lastCombos[_player];
			lasts.Clear();
			for(int i = 0; i < _combos.Count; ++i)
			{
				lasts.Add(_combos[i].Hash);
			}
			lasts.Sort();
		}

		private void ClearChanges()
		{
			foreach(KeyValuePair<int, List<PlayerCombo>> kvp in m_changedCombos)
			{
				kvp.Value.Clear();
			}
		}

		#endregion
	}
}
