using FIR;
using UnityEngine;

/// <summary>
/// The arcade extras bar: one button per extra type with its count, stacked at the right edge; the
/// abort mark lies over the extra in use. CGui enables it during an arcade game.
/// </summary>
public class CGuiExtras : MonoBehaviour
{
	private const int EXTRA_TYPE_COUNT = 3;

	public void OnGUI()
	{
		CGui gui = CGame.Instance.gui;
		if (gui.currentExtras == null)
			return;

		CGui.GuiSettings settings = gui.CurrentSettings;
		int size = settings.extrasButtonSize;
		bool greenPlayer = gui.currentExtrasOwner == 1;
		for (int i = 0; i < EXTRA_TYPE_COUNT; ++i)
		{
			Rect rect = new Rect(Screen.width - size - settings.extrasButtonSpacing,
			                     settings.extrasOffsetY + i * (size + settings.extrasButtonSpacing), size, size);
			if (GUI.Button(rect, GetExtraTexture((ExtraType.Type) i, false, greenPlayer)) && !CGame.Instance.IsNonPlayerTurn)
			{
				CGame.Instance.GuiEvent(CGui.GuiEvent.Extra, i);
			}
			GUI.Label(rect, gui.currentExtras[i].ToString());

			if (i == gui.currentExtraId)
			{
				GUI.DrawTexture(new Rect(rect.x + gui.extraAbortOffset.x, rect.y + gui.extraAbortOffset.y,
				                         gui.extraAbort.width, gui.extraAbort.height), gui.extraAbort);
			}
		}
	}

	/// <summary>
	/// The icon of the extra type from CGui: iconTextures, or the highlighted iconTexturesHover on
	/// hover and for the green player (player 2).
	/// </summary>
	public Texture GetExtraTexture(ExtraType.Type _type, bool _hover, bool _greenPlayer)
	{
		CGui gui = CGame.Instance.gui;
		return (_hover || _greenPlayer) ? gui.iconTexturesHover[(int) _type] : gui.iconTextures[(int) _type];
	}
}
