/// <summary>
/// The in-game chat dialog. Nothing in the game opens it yet, so it stays hidden and draws nothing.
/// </summary>
public class GuiChatDlg
{
	public bool Visible { get; private set; }

	public void Reset()
	{
		Visible = false;
	}

	public void Update(float _fontSizeFactor)
	{
	}
}
