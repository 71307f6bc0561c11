// Test helpers: the game built and driven as the start does it, with the server stand-in reached through the proxy.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

// one engine, one world: the tests run one after another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
	static readonly StringBuilder s_output = new StringBuilder();
	// writes lock this writer, so reads do too
	static readonly TextWriter s_writer = TextWriter.Synchronized(new StringWriter(s_output));
	public static readonly int Port;

	static World()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		new StandInServer(Port, Path.Combine(AppContext.BaseDirectory, "config")).Start();
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + Port);
		Console.SetOut(s_writer);
	}

	/// <summary>
	/// The server and the proxy come first, before any test makes a web request.
	/// </summary>
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void Init()
	{
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(World).TypeHandle);
	}

	/// <summary>
	/// A new world with the game's scene, its data in a new folder unless one is given; runs its first frames.
	/// </summary>
	public static Commands StartGame(string _data = null)
	{
		Reset(_data);
		Commands commands = new Commands(Scene.BuildGame());
		Host.Run(0.3f);
		return commands;
	}

	public static void Reset(string _data = null)
	{
		Host.Reset();
		Host.PersistentDataPath = _data ?? NewFolder();
		Output();
	}

	public static string NewFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "ring-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// What was printed since the last call.
	/// </summary>
	public static string Output()
	{
		lock (s_writer)
		{
			string text = s_output.ToString();
			s_output.Clear();
			return text;
		}
	}

	public static string Loca(string _key)
	{
		return CGame.Instance.GetLoca.GetStr(_key);
	}

	public static bool Shows(string _text)
	{
		return Host.Controls.Any(c => c.text == _text);
	}

	/// <summary>
	/// Runs frames until the condition holds; fails after the given seconds.
	/// </summary>
	public static void RunUntil(Func<bool> _condition, float _seconds = 10f)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(_seconds);
		while (!_condition())
		{
			Assert.True(DateTime.UtcNow < end, "timed out");
			Host.Run(1f / 30f);
		}
	}

	/// <summary>
	/// From the splash to the main menu, then through the menu buttons whose localisation keys are given.
	/// </summary>
	public static void Menu(Commands _commands, params string[] _buttonKeys)
	{
		if (CGame.Instance.GetState == CGame.GameState.Logo)
			Do(_commands, "click 10 10");
		foreach (string key in _buttonKeys)
			Do(_commands, "click " + Loca(key));
	}

	/// <summary>
	/// Runs a command line and fails on an error.
	/// </summary>
	public static void Do(Commands _commands, string _line)
	{
		Output();
		_commands.Execute(_line);
		string output = Output();
		Assert.DoesNotContain("error:", output);
		Console.Write(output);
	}
}
