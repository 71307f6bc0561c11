/*
 * Vertical scroll area moved either by the GUILayout scrollbar or by touch drags. Callers wrap
 * their OnGUI content between BeginUpdate and EndUpdate and forward touch start, update and end
 * events. A touch that starts inside the area, left of the scrollbar strip, is captured. Its
 * vertical distance is then added to the scroll offset saved at touch start.
 */
using UnityEngine;

namespace EX.components
{
	public class GuiScrollview
	{
		private Vector2 m_scroll;
		private Vector2 m_thumbSizeCache;
		private Rect m_touchRect;
		private TouchInformation m_touch;
		private float m_touchStartScrollY;

		public GuiScrollview(Rect _rect, float _scrollBarWidth)
		{
			// -1 means there is no upper limit on touch scrolling.
			MaxScrollY = -1f;
			Rect = _rect;
			m_touchRect = new Rect(_rect.x, _rect.y, _rect.width-_scrollBarWidth, _rect.height);
		}

		private Rect Rect { get; set; }

		public float Height { get { return Rect.height; } }
		public float Bottom { get { return Rect.yMax; } }
		public float ScrollPosY { get { return m_scroll.y; } }

		public float MaxScrollY { get; set; }

		public float LineHeight { get; set; }

		public float ScrollThumbMinSize { get; set; }

		public void BeginUpdate()
		{
			// The area is placed at 0,0 of the current GUI group, not at Rect's own position.
			GUILayout.BeginArea(new Rect(0f, 0f, Rect.width, Rect.height));
			// The skin's thumb size is swapped for ScrollThumbMinSize here and restored in
			// EndUpdate, so both calls must pair up in the same OnGUI pass.
			if (ScrollThumbMinSize > 0f)
			{
				m_thumbSizeCache = new Vector2(GUI.skin.verticalScrollbarThumb.fixedWidth, GUI.skin.verticalScrollbarThumb.fixedHeight);
				GUI.skin.verticalScrollbarThumb.fixedHeight = ScrollThumbMinSize;
				GUI.skin.verticalScrollbarThumb.fixedWidth = ScrollThumbMinSize;
			}
				
			m_scroll = GUILayout.BeginScrollView(m_scroll, false, true, GUILayout.Width(Rect.width), GUILayout.Height(Rect.height)); 
		}

		public void EndUpdate()
		{
			GUILayout.EndScrollView();
			GUILayout.EndArea();
			if (ScrollThumbMinSize > 0f)
			{
				GUI.skin.verticalScrollbarThumb.fixedHeight = m_thumbSizeCache.y;
				GUI.skin.verticalScrollbarThumb.fixedWidth = m_thumbSizeCache.x;
			}
		}

		public void TouchStart(TouchInformation _ti)
		{
			// Only one touch is tracked at a time, and later touches are ignored until it ends.
			if (m_touchRect.Contains(_ti.ScreenPosition) && m_touch == null)
			{
				m_touch = _ti;
				m_touchStartScrollY = m_scroll.y;
			}
		}

		public void TouchEnd(TouchInformation _ti)
		{
			if (m_touch == _ti)
			{
				m_touch = null;
			}
		}

		public void TouchUpdate(TouchInformation _ti)
		{
			if (m_touch == _ti)
			{
				// For example, a scroll of 100 at touch start plus a drag of 40 gives 140, which a
				// MaxScrollY of 120 clamps to 120.
				m_scroll.y = (m_touchStartScrollY + _ti.m_distanceY);
				if (MaxScrollY > -1f && m_scroll.y > MaxScrollY)
					m_scroll.y = MaxScrollY;
			}
		}

		public void ScrollToY(int _index)
		{
			// Puts line _index at the top; for example, LineHeight 30 and index 4 give a scroll of
			// 120.
			m_scroll.y = LineHeight * _index;
		}
	}
}
