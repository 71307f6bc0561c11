/*
 * Shows each tutorial page once, the first time its event is triggered, and remembers shown pages
 * as bits in one integer setting. Each event's enum value is its bit index, its texture id and the
 * number in its localisation keys. When the tutorial screen is already open, the event is queued
 * and replayed from the screen's close action.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FIR
{
	public class Tutorial
	{
		public enum Events
		{
			EnterIngame,
			EnterArcade,
			EnterClassic,
			CollectExtra,
			Extra2X,
			ExtraRecolor,
			ExtraDynamite
		}

		private readonly ITutorialScreen m_screen;
		private readonly EX.LocaManager m_loca;
		private readonly SettingsFile m_settings;
		private readonly IAnalytics m_analytics;
		private readonly BitArray m_tutorialsDone;
		private readonly Dictionary<int, int> m_texture = new Dictionary<int, int>();
		private readonly ITutorialAllowed m_allowed;
		private int m_nextEvent = -1;
		private float m_nextDelay;

		public Tutorial(ITutorialScreen _screen, EX.LocaManager _loca, SettingsFile _settings, IAnalytics _analytics, ITutorialAllowed _allowed)
		{
			this.m_screen = _screen;
			this.m_loca = _loca;
			this.m_settings = _settings;
			this.m_analytics = _analytics;
			this.m_allowed = _allowed;
			// Built from the saved int, which gives 32 bits, then cut to one bit per event.
			this.m_tutorialsDone = new BitArray(new[] {this.m_settings.Tutorial})
			{ Length = Enum.GetValues(typeof(Tutorial.Events)).Length };
			foreach (Tutorial.Events t in Enum.GetValues(typeof(Tutorial.Events)))
			{
				// Texture ids equal the event values.
				this.m_texture.Add((int) t, (int) t);
			}
		}

		public void Reset()
		{
			this.m_tutorialsDone.SetAll(false);
			this.Persist();
		}

		public void Trigger(Tutorial.Events _event)
		{
			this.Trigger(_event, 0f);
		}

		public void Trigger(Tutorial.Events _event, float _delay)
		{
			// Disallowed triggers are dropped, not queued.
			if(!this.m_allowed.IsTutorialAllowed) {
				return;
			}
			if (!this.m_tutorialsDone.Get((int) _event))
			{
				if (!this.m_screen.IsOpen())
				{
					// Keys use the two-digit event value, so ExtraRecolor, value 5, reads tut_05_t
					// and tut_05_d.
					string title = this.m_loca.GetStr(string.Format("tut_{0:00}_t", (int) _event));
					string desc = this.m_loca.GetStr(string.Format("tut_{0:00}_d", (int) _event));
					this.m_screen.Open(this.m_texture[(int) _event], title, desc, _delay);
					this.m_tutorialsDone.Set((int) _event, true);
					this.Persist();
					// The steps field is the done mask in binary, padded to the event count with
					// bit 0 rightmost: with the first two events done it reads 0000011.
					this.m_analytics.Track("tutorial-step", new object[]
					{
						"step-id", (int) _event,
						"step", _event,
						"steps", Convert.ToString(GetIntFromBitArray(this.m_tutorialsDone), 2)
							.PadLeft(this.m_tutorialsDone.Length, '0')
					});
				}
				else // try later
				{
					// Only one pending event is kept; a later trigger while the screen is open
					// replaces the earlier one.
					this.m_nextEvent = (int)_event;
					this.m_nextDelay = _delay;
					this.m_screen.SetCloseAction(this.OnTutorialClose);
				}
			}
		}

		private void Persist()
		{
			this.m_settings.Tutorial = GetIntFromBitArray(this.m_tutorialsDone);
		}

		private void OnTutorialClose()
		{
			if(this.m_nextEvent != -1)
			{
				// Cleared before re-triggering so this handler does not run on the next close
				// unless Trigger sets it again.
				this.m_screen.SetCloseAction(null);
				this.Trigger((Events)this.m_nextEvent, this.m_nextDelay);
				this.m_nextEvent = -1;
			}
		}

		private static int GetIntFromBitArray(BitArray _bitArray)
		{
			if (_bitArray.Length > 32)
				throw new ArgumentException("Argument length shall be at most 32 bits.");

			// Copies the bits into one int, bit i of the array becoming bit i of the value.
			var array = new int[1];
			_bitArray.CopyTo(array, 0);
			return array[0];
		}
	}
}
