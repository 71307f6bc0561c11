/*
 * Immediate-mode button for OnGUI. Each Update call stores its bounds in rect and draws the
 * button, and a press while enabled calls DoClick, which invokes onClick if one is set. Subclasses
 * override Update or DoClick to add drawing or state.
 */
using UnityEngine;

namespace EX.components
{
	public class GuiButton
	{
		public delegate void OnClickEvent();

		public readonly int idx;
		public readonly int idxMax;
		public readonly int group;
		public Rect rect;
		public string txt;
		public readonly OnClickEvent onClick;

		public bool enabled = true;

		public GuiButton(int _idx, int _idxMax, int _group, string _txt, OnClickEvent _event)
		{
			idx = _idx;
			idxMax = _idxMax;
			group = _group;
			txt = _txt;
			onClick = _event;
		}

		public virtual bool Update(float _x, float _y, float _w, float _h, string _style)
		{
			rect.x = _x;
			rect.y = _y;
			rect.width = _w;
			rect.height = _h;

			bool wasClicked = false;
			// A disabled button is still drawn and takes the press, but it reports no click and
			// calls no callback.
			if (GUI.Button(rect, txt, _style) && enabled)
			{
				wasClicked = true;
				DoClick();
			}

			return wasClicked;
		}

		public virtual void DoClick()
		{
			if (onClick != null)
				onClick();
		}
	}
}
