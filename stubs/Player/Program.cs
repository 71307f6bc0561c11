// Stand-in for the engine's player: loads a scene built in code, runs the loop in real time and takes typed commands.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] _args)
	{
		string data = Path.Combine(AppContext.BaseDirectory, "data");
		string scene = "game";
		for (int i = 0; i + 1 < _args.Length; i += 2)
		{
			if (_args[i] == "--data")
				data = _args[i + 1];
			else if (_args[i] == "--scene")
				scene = _args[i + 1];
			else
			{
				Console.WriteLine("usage: Player [--data DIR] [--scene game|stackalytics-test|ga-sample]");
				return 2;
			}
		}
		Directory.CreateDirectory(data);
		Host.PersistentDataPath = Path.GetFullPath(data);

		CGame game = null;
		if (scene == "game")
			game = Scene.BuildGame();
		else if (scene == "stackalytics-test")
			Scene.BuildStackAlyticsTest();
		else if (scene == "ga-sample")
			Scene.BuildGaSample();
		else
		{
			Console.WriteLine("error: no scene " + scene);
			return 2;
		}
		Commands commands = new Commands(game);

		// standard input is read beside the loop; its end quits like `quit`
		BlockingCollection<string> lines = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		while (!Host.QuitRequested)
		{
			string line;
			if (lines.TryTake(out line))
			{
				if (!commands.Execute(line))
					break;
			}
			else if (lines.IsCompleted)
				break;
			else
				Host.Run(1f / 30f);
		}
		Host.Quit();
		// requests sent at quit (the shutdown event) get a moment to reach the server
		Thread.Sleep(1000);
		return 0;
	}
}
