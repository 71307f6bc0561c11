using UnityEngine;

namespace EX.components
{
	/// <summary>
	/// Button with a checkbox on the right. A press on either part counts as one click.
	/// </summary>
	public class GuiToggleButton : GuiButton
	{
		private bool m_toggle;
		public GuiToggleButton(int _idx, int _idxMax, int _group, string _txt, bool _toggled, GuiButton.OnClickEvent _event) : base(_idx, _idxMax, _group, _txt, _event)
		{
			m_toggle = _toggled;
		}

		public bool Toggled
		{
			get
			{
				return m_toggle;
			}
			set
			{
				m_toggle = value;
			}
		}

		public override bool Update(float _x, float _y, float _w, float _h, string _style)
		{
			rect.x = _x;
			rect.y = _y;
			// The label part leaves 27 px: a 25 px checkbox plus a 2 px gap.
			rect.width = _w -27;
			rect.height = _h;

			bool clicked = GUI.Button(rect, txt, _style) && enabled;

			rect.x = _x + (_w - 25);
			rect.width = 25;
			bool toggled = GUI.Toggle(rect, m_toggle, string.Empty);
			// A checkbox flip becomes a click on an enabled button. DoClick then flips m_toggle, so
			// the stored state matches the box.
			if (!clicked && enabled && toggled != m_toggle)
				clicked = true;

			if (clicked)
				DoClick();

			return clicked;
		}

		public override void DoClick()
		{
			// Flips before the callback so the handler sees the new state.
			m_toggle = !m_toggle;
			if (onClick != null)
				onClick();
		}
	}
}
