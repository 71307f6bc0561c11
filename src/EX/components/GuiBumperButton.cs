/*
 * A GuiButton that draws a bumper texture at its right edge after drawing itself, shifted by
 * BumperOffsetX and BumperOffsetY. It also places the bumper text in the button's rightmost 40
 * pixels.
 */
using UnityEngine;

namespace EX.components
{
	public class GuiBumperButton : GuiButton
	{
		private readonly Texture m_bumper;
		private readonly string m_bumperTxt;

		public GuiBumperButton(int _idx, int _idxMax, int _group, string _txt, string _bumperTxt, Texture _bumper, GuiButton.OnClickEvent _event) : base(_idx, _idxMax, _group, _txt, _event)
		{
			m_bumper = _bumper;
			m_bumperTxt = _bumperTxt;
		}

		public float BumperOffsetX { get; set; }
		public float BumperOffsetY { get; set; }

		public override bool Update(float _x, float _y, float _w, float _h, string _style)
		{
			bool ret = base.Update(_x, _y, _w, _h, _style);
			
			GUI.DrawTexture(new Rect(_x + _w - m_bumper.width + BumperOffsetX, _y + BumperOffsetY, m_bumper.width, m_bumper.height), m_bumper);
			// rect was just filled by base.Update with the same bounds, so the label lines up with
			// the button.
			GUI.Label(new Rect(rect.x + rect.width - 40f, rect.y, 40f, 30f), m_bumperTxt);

			return ret;
		}
	}
}
