/*
 * Modal dialog. Set stores the text, the buttons and an optional callback and registers the dialog
 * as CGame's current dialog. Update draws a centred 300 by 200 box with the text and a row of
 * buttons, and Close clears the registration.
 */
using UnityEngine;

public class GuiDialog
{
	string m_text;
	string[] m_buttons;
	System.Action<GuiDialog, int> m_onClick;

	public void Set(string _text, string[] _buttons, System.Action<GuiDialog, int> _onClick = null)
	{
		if (_buttons.Length > 2)
		{
			EX.Misc.LogError("more than 2 buttons not yet supported: "+string.Join(",", _buttons));
		}
		m_text = _text;
		m_buttons = _buttons;
		m_onClick = _onClick;

		CGame.Instance.gui.CurrentDialog = this;
	}

	public void Update()
	{
		GUI.BeginGroup(CGui.RectCenteredOnScreeen(300f, 200f));

		// box
		GUI.Box(new Rect(0f, 0f, 300f, 200f), string.Empty);

		// headline
		GUI.Label(new Rect(0f, 0f, 300f, 146f), m_text, "dlg_label");

		// Buttons share the 300-pixel width with 5-pixel margins; with two buttons, each is 140
		// wide, at x 5 and x 155.
		int btWidth = (300 / m_buttons.Length) - 10;
		for (int idx = 0; idx < m_buttons.Length; ++idx)
		{
			int xBt = (300 / m_buttons.Length) * idx + 5;
			if (GUI.Button(new Rect(xBt, 148f, btWidth, 50f), m_buttons[idx]))
			{
				// Without a callback, any button closes the dialog. With a callback, closing is
				// left to the callback.
				if (m_onClick != null)
					m_onClick(this, idx);
				else
					Close();
			}
		}

		GUI.EndGroup();
	}

	public void Close()
	{
		CGame.Instance.gui.CurrentDialog = null;
	}
}
