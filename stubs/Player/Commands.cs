// Stand-in for the user at the device: the start's typed commands, each given as the engine's input.
using System;
using System.Globalization;
using UnityEngine;

public class Commands
{
	const float FRAME = 1f / 30f;

	readonly CGame m_game;

	public Commands(CGame _game)
	{
		m_game = _game;
	}

	/// <summary>
	/// Runs one command line; what it prints goes to standard output. Returns false for quit.
	/// </summary>
	public bool Execute(string _line)
	{
		string[] parts = _line.Trim().Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0)
			return true;
		string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
		try
		{
			switch (parts[0])
			{
				case "wait": Host.Run(Number(arg)); break;
				case "screen": PrintScreen(); break;
				case "click": Click(arg); break;
				case "tap": Tap(Column(Int(arg)).transform.position, 0f); break;
				case "tapcube": TapCube(arg); break;
				case "swipe": Swipe(Number(arg)); break;
				case "type": TypeText(arg); break;
				case "key": PressKey(arg); break;
				case "axis": Axis(arg); break;
				case "board": PrintBoard(); break;
				case "pause": Host.Pause(true); break;
				case "resume": Host.Pause(false); break;
				case "quit": return false;
				default: throw new ArgumentException("unknown command " + parts[0]);
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("error: " + e.Message);
		}
		return !Host.QuitRequested;
	}

	CGame Game
	{
		get
		{
			if (m_game == null)
				throw new InvalidOperationException("this scene has no game");
			return m_game;
		}
	}

	static void Step()
	{
		Host.Run(FRAME);
	}

	static void PrintScreen()
	{
		foreach (GuiControl c in Host.Controls)
			Console.WriteLine("{0} \"{1}\" {2:0} {3:0} {4:0} {5:0}", c.kind, c.text.Replace("\n", "\\n"), c.rect.x, c.rect.y, c.rect.width, c.rect.height);
	}

	static void Click(string _arg)
	{
		string[] xy = _arg.Split(' ');
		float x, y;
		if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
		    && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
		{
			Press(new Vector3(x, Screen.height - y, 0f), 0f);
			return;
		}
		foreach (GuiControl c in Host.Controls)
		{
			if (c.text == _arg)
			{
				Press(new Vector3(c.rect.center.x, Screen.height - c.rect.center.y, 0f), 0f);
				return;
			}
		}
		throw new ArgumentException("nothing on screen reads \"" + _arg + "\"");
	}

	/// <summary>
	/// Presses at a screen point (bottom-left origin), holds it for _hold seconds and releases it in a later frame.
	/// </summary>
	static void Press(Vector3 _point, float _hold)
	{
		Host.MousePosition = _point;
		Host.MouseButton = true;
		Step();
		if (_hold > 0f)
			Host.Run(_hold);
		Host.MouseButton = false;
		Step();
		// one more frame, so that the screen shows what the release did
		Step();
	}

	static void Tap(Vector3 _world, float _hold)
	{
		Press(Camera.main.WorldToScreenPoint(_world), _hold);
	}

	GameObject Column(int _column)
	{
		foreach (Transform t in Game.triggers.transform)
		{
			CTrigger trigger = t.GetComponent<CTrigger>();
			if (trigger != null && trigger.rowIndex == _column && t.gameObject.activeInHierarchy)
				return t.gameObject;
		}
		throw new ArgumentException("no trigger for column " + _column + " (not in a game?)");
	}

	void TapCube(string _arg)
	{
		string[] xy = _arg.Split(' ');
		int x = Int(xy[0]);
		int y = Int(xy.Length > 1 ? xy[1] : string.Empty);
		foreach (Transform t in Game.coinOrigin.transform)
		{
			CCube cube = t.GetComponent<CCube>();
			if (cube != null && cube.x == x && cube.y == y)
			{
				// a cube is chosen by holding it until its selection has run
				Tap(t.position, t.GetComponent<CCubeSelect>().duration + 0.3f);
				return;
			}
		}
		throw new ArgumentException("no cube at " + x + " " + y);
	}

	static void Swipe(float _dx)
	{
		// starts above the ring, where no trigger is
		Vector3 point = new Vector3(Screen.width / 2f, Screen.height - 40f, 0f);
		Host.MousePosition = point;
		Host.MouseButton = true;
		Step();
		for (int i = 1; i <= 3; ++i)
		{
			Host.MousePosition = point + new Vector3(_dx * i / 3f, 0f, 0f);
			Step();
		}
		Host.MouseButton = false;
		Step();
	}

	static void TypeText(string _arg)
	{
		string[] parts = _arg.Split(new char[] { ' ' }, 2);
		Host.TypeText(Int(parts[0]), parts.Length > 1 ? parts[1] : string.Empty);
		Step();
	}

	static void PressKey(string _name)
	{
		KeyCode key;
		if (!Enum.TryParse(_name, true, out key))
			throw new ArgumentException("no key " + _name);
		Host.PressKey(key);
		Step();
		Step();
	}

	static void Axis(string _arg)
	{
		string[] parts = _arg.Split(' ');
		if (parts.Length != 2)
			throw new ArgumentException("axis NAME VALUE");
		Host.SetAxis(parts[0], Number(parts[1]));
		Step();
		Host.SetAxis(parts[0], 0f);
		Step();
	}

	void PrintBoard()
	{
		if (Game.SessionControl == null || Game.SessionControl.Board == null)
			throw new InvalidOperationException("no board yet");
		foreach (Transform t in Game.coinOrigin.transform)
		{
			CCube cube = t.GetComponent<CCube>();
			if (cube != null && cube.model.activeSelf)
			{
				Transform models = cube.model.transform;
				string model = models.childCount > 0 ? models.GetChild(models.childCount - 1).name.Replace("(Clone)", string.Empty) : "-";
				Console.WriteLine("cube {0} {1} {2}", cube.x, cube.y, model);
			}
		}
		FIR.Board board = Game.SessionControl.Board;
		for (int column = 0; column < board.Width; ++column)
		{
			if (board.HasExtra(column))
				Console.WriteLine("extra {0}", column);
		}
	}

	static float Number(string _s)
	{
		float value;
		if (!float.TryParse(_s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			throw new ArgumentException("not a number: " + _s);
		return value;
	}

	static int Int(string _s)
	{
		int value;
		if (!int.TryParse(_s, out value))
			throw new ArgumentException("not a whole number: " + _s);
		return value;
	}
}
