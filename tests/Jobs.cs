// One test for each thing the game does: the game started as the start does it and driven by the user's commands.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class Jobs
{
	/// <summary>
	/// A new data folder with the given settings lines (all tutorial pages seen unless told otherwise), then the game.
	/// </summary>
	internal static Commands Start(params string[] _settings)
	{
		string dir = World.NewFolder();
		// Lines passed in replace the default entirely, so a caller that still wants the tutorial
		// pages marked seen must list tutorial=127 itself.
		File.WriteAllLines(Path.Combine(dir, "settings.txt"), _settings.Length > 0 ? _settings : new[] { "tutorial=127" });
		return World.StartGame(dir);
	}

	internal static string Settings()
	{
		// Reads from the data folder of the running game, the same folder tests pass back to
		// World.StartGame to restart on saved settings.
		return File.ReadAllText(Path.Combine(Host.PersistentDataPath, "settings.txt"));
	}

	static string Setting(string _key)
	{
		// Takes the first line that starts with the key and '=', e.g. 'best-ai-classic=12' gives
		// '12'; Trim drops a trailing carriage return, and First throws when no line has the key.
		return Settings().Split('\n').First(line => line.StartsWith(_key + "=")).Substring(_key.Length + 1).Trim();
	}

	/// <summary>
	/// Runs frames until the output holds each text; returns what was printed meanwhile.
	/// </summary>
	internal static string WaitFor(params string[] _texts)
	{
		string seen = string.Empty;
		World.RunUntil(() =>
		{
			// World.Output yields only what is new since the last read, so the pieces are added up
			// and a text split across two reads still matches.
			seen += World.Output();
			return _texts.All(seen.Contains);
		}, 5f);
		return seen;
	}

	internal static void Drop(Commands _commands, params int[] _columns)
	{
		foreach (int column in _columns)
			World.Do(_commands, "tap " + column);
	}

	static string Board(Commands _commands)
	{
		World.Do(_commands, "board");
		return World.Output();
	}

	/// <summary>
	/// Player 1 wins upwards in column 0 against player 2 in column 1.
	/// </summary>
	static void PlayToWin(Commands _commands)
	{
		// Player 1 takes the odd drops and player 2 the even ones, so the seventh drop is player
		// 1's fourth cube in column 0.
		Drop(_commands, 0, 1, 0, 1, 0, 1, 0);
		Assert.Equal(CGame.GameState.Gameover, CGame.Instance.GetState);
	}

	static void CloseAd(Commands _commands)
	{
		// Waits up to 4 seconds for the ad's close button before clicking it.
		World.RunUntil(() => World.Shows("extra_abort"), 4f);
		World.Do(_commands, "click extra_abort");
	}

	[Fact]
	public void StartShowsTheSplashThenTheMenuCountsStartupsAndFetchesTheConfig()
	{
		Commands commands = Start();
		Assert.True(World.Shows("logo") && World.Shows(World.Loca("l_logo_text")) && World.Shows("v.0.5.2  (099)"));
		// The collected output must hold the request for config3.ini by the time changes.txt has
		// been sent.
		string fetched = WaitFor("config /changes.txt sent");
		Assert.Contains("config /config3.ini sent", fetched);
		World.Menu(commands);
		Assert.True(World.Shows(World.Loca("btn_root_local")));
		World.Do(commands, "wait 1");
		// A second in the main menu is enough for a cube to appear on the board, with no game
		// started.
		Assert.Contains("cube ", Board(commands));
		Assert.Contains("startups=1\n", Settings());
		// the log server of the remote config replaces the default
		Assert.Contains("analytics_url=http://analytics.example:8888/", Settings());
		// Restarting on the same folder counts the second startup.
		World.StartGame(Host.PersistentDataPath);
		Assert.Contains("startups=2\n", Settings());
	}

	[Fact]
	public void HotseatClassicLineAcrossTheSeamWinsAndRetryStartsAgain()
	{
		Commands commands = Start();
		World.Menu(commands, "btn_root_local", "btn_local_hotseat", "btn_classicmode");
		// No delay before the ad after game over, so CloseAd finds its close button without
		// waiting one out.
		CGame.Instance.gui.adDelayDuration = 0f;
		// Columns 23 and 0 are neighbours across the seam of the 24 columns: player 1 fills 22, 23
		// and 0 at the bottom and player 2 stacks on them, so no line is complete yet.
		Drop(commands, 22, 22, 23, 23, 0, 0);
		Assert.Equal(CGame.GameState.Ingame, CGame.Instance.GetState);
		// The drop into 1 makes player 1's fourth bottom cube in a row, from 22 across the seam to
		// 1.
		Drop(commands, 1);
		CloseAd(commands);
		Assert.True(World.Shows(World.Loca("gameover") + "\n" + World.Loca("winner") + " 1"));
		Assert.True(World.Shows(World.Loca("ok")));
		// a new game on a cleared board
		World.Menu(commands, "retry");
		Drop(commands, 5);
		// Board lines give the column and height, here 5 and 0, before the owner; only the one new
		// cube is listed after retry.
		Assert.Equal("cube 5 0 cube player 1\n", Board(commands));
	}

	/// <summary>
	/// Plays on until an extra appears, player 1 drops into its column, then player 2 drops; other drops go
	/// into empty columns from 8 on. Returns the type of the extra that player 1's bar now counts.
	/// </summary>
	static int CollectExtra(Commands _commands)
	{
		int filler = 8;
		// Each pass reads the board; if some column shows an extra and player 1 is to move, player
		// 1 drops there and the loop ends, otherwise the drop goes into the next filler column
		// without an extra so that the turn passes.
		for (bool collected = false; !collected; )
		{
			string board = Board(_commands);
			// The lowest column holding an extra, or -1 when none is shown.
			int waiting = Enumerable.Range(0, 24).FirstOrDefault(c => board.Contains("extra " + c + "\n"), -1);
			collected = waiting >= 0 && CGame.Instance.Session.GetCurrentPlayer() == 1;
			while (board.Contains("extra " + filler + "\n"))
				filler++;
			Drop(_commands, collected ? waiting : filler++);
		}
		Drop(_commands, filler);
		// currentExtras counts extras by type, so the index holding a 1 is the type just
		// collected, matching the order of the buttons array in the arcade test.
		return CGame.Instance.gui.currentExtras.IndexOf(1);
	}

	[Fact]
	public void HotseatArcadeScoresCombosAndCollectsAndUsesAnExtra()
	{
		Commands commands = Start();
		World.Menu(commands, "btn_root_local", "btn_local_hotseat", "btn_arcademode");
		// Player 1 gets columns 0 to 3 at the bottom while player 2 stacks on 0 to 2.
		Drop(commands, 0, 0, 1, 1, 2, 2, 3);
		// four of player 1 in a row: 4000 shown as the round score and in player 1's box; round 4 of 20 begins
		Assert.True(World.Shows("4000") && World.Shows("4,000") && World.Shows("<color=white>4</color>/20"));
		int extra = CollectExtra(commands);
		string[] buttons = { "extra_plus1", "extra_repaint", "extra_remove" };
		// The collected extra's button is shown with the count 1.
		Assert.True(World.Shows(buttons[extra]) && World.Shows("1"));
		World.Do(commands, "click " + buttons[extra]);
		// one more cube: two drops in one turn; repaint and blow up: player 2's cube at 0 1 is chosen
		World.Do(commands, extra == 0 ? "tap 5" : "tapcube 0 1");
		// The apply event is sent for player 1.
		Assert.Contains("player-id=1", WaitFor("analytics extra-apply"));
		if (extra == 0)
			Drop(commands, 5);
		string after = Board(commands);
		Assert.True(extra == 0 ? after.Contains("cube 5 1 cube player 1") : !after.Contains("cube 0 1 cube player 2"));
		Assert.Equal(2, CGame.Instance.Session.GetCurrentPlayer());
		// a cube without an animation is chosen all the same
		bool chosen = false;
		new GameObject("bare cube").AddComponent<CCubeSelect>().StartSelect((_cube, _skip) => chosen = true);
		World.RunUntil(() => chosen, 3f);
	}

	[Fact]
	public void ComputerAnswersAfterItsWaitAndAWinRecordsTheBestTimeForTheLeaderboard()
	{
		Commands commands = Start();
		World.Menu(commands, "btn_root_local", "btn_local_ai", "btn_ai_classic");
		CGame.Instance.gui.adDelayDuration = 0f;
		Drop(commands, 0);
		// Timed from the drop, the computer's answer must come between 3.8 and 6 seconds later.
		DateTime dropped = DateTime.UtcNow;
		Assert.True(World.Shows(string.Format(World.Loca("playerturn_ai"), "#33CC33FF")));
		World.RunUntil(() => CGame.Instance.Session.GetCurrentPlayer() == 1);
		Assert.InRange((DateTime.UtcNow - dropped).TotalSeconds, 3.8, 6);
		WaitFor("analytics session-ai ");
		Assert.Contains("cube player 2", Board(commands));
		// then the test answers for the computer, away from the player's line, so that the player wins without more waits
		foreach (int column in new[] { 6, 7, 8 })
		{
			Drop(commands, column + 6);
			CGame.Instance.TriggerRow(column);
		}
		// Completes player 1's row of 12 to 15 after the three forced computer drops at 6, 7 and
		// 8.
		Drop(commands, 15);
		string best = Setting("best-ai-classic");
		// The best time just saved is the score sent to Play Games.
		Assert.Contains("GooglePlay: submit score " + best, World.Output());
		CloseAd(commands);
		// The game-over text shows the time of this game and the best time, which are equal after
		// the first win.
		Assert.True(World.Shows(string.Format(World.Loca("winner_ai_score"), best) + "\n" + string.Format(World.Loca("winner_ai_best"), best)));
		// the first press signs in to Play Games, the second opens the board
		World.Menu(commands, "btn_leaderboard", "btn_leaderboard");
		Assert.Contains("GooglePlay: leaderboard leaderboard_classic: 1. local player " + best, World.Output());
	}

	[Fact]
	public void ComputerUsesItsPlusOneExtraForTwoCubesInOneTurn()
	{
		Commands commands = Start();
		World.Menu(commands, "btn_root_local", "btn_local_ai", "btn_ai_arcade");
		Drop(commands, 0);
		// the computer's turn: it holds a +1, as a drop into an extra's column gives it
		CGame.Instance.Session.CollectedExtra(1);
		Assert.Contains("player-id=2", WaitFor("extra-type=CubePlus1"));
		World.RunUntil(() => CGame.Instance.Session.GetCurrentPlayer() == 1, 5f);
		// Two of player 2's cubes after its single turn show the +1 was used.
		Assert.Equal(2, Board(commands).Split('\n').Count(line => line.EndsWith("cube player 2")));
	}

	[Fact]
	public void TutorialPageShowsOnceIsClosedByATapAndOptionsResetIt()
	{
		// Unlike Start, this writes no tutorial=127 line, so the first tutorial page appears.
		Commands commands = World.StartGame();
		string title = World.Loca("tut_00_t");
		World.Menu(commands, "btn_root_local", "btn_local_hotseat", "btn_classicmode");
		Assert.True(World.Shows(title));
		// the tap closes the page and drops nothing
		Drop(commands, 0);
		Assert.False(World.Shows(title));
		Assert.DoesNotContain("cube ", Board(commands));
		// The seen page is saved, so a restart on the same folder skips it.
		Assert.Contains("tutorial=1\n", Settings());
		commands = World.StartGame(Host.PersistentDataPath);
		World.Menu(commands, "btn_root_local", "btn_local_hotseat", "btn_classicmode");
		Assert.False(World.Shows(title));
		World.Do(commands, "key Escape");
		// Yes on the exit question returns to the root menu; resetting in the options brings the
		// page back for the next game.
		World.Menu(commands, "btn_yes", "btn_root_options", "btn_resetTutorial", "btn_back", "btn_root_local", "btn_local_hotseat", "btn_classicmode");
		Assert.True(World.Shows(title));
	}

	[Fact]
	public void OptionsShowTheVersionHistoryOpenTheHomepageAndSaveTheMusicSwitch()
	{
		Commands commands = Start();
		// The expected history is the changes.txt in the config folder next to the test binaries;
		// the screen may show it only once the fetch is done, so the check waits.
		string changes = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config", "changes.txt"));
		World.Menu(commands, "btn_root_options", "btn_versionhistory");
		World.RunUntil(() => World.Shows(changes), 3f);
		World.Menu(commands, "btn_back", "btn_homepage");
		Assert.Contains("OpenURL: http://game.example/", World.Output());
		Assert.True(CGame.Instance.audioSystem.music.audioSource.isPlaying);
		// Switching music off stops the playing source at once and saves music-muted, which the
		// restart below reads back.
		World.Menu(commands, "btn_musicEnabled", "btn_back");
		Assert.False(CGame.Instance.audioSystem.music.audioSource.isPlaying);
		Assert.True(World.Shows(World.Loca("btn_root_local")));
		Assert.Contains("music-muted=True", Settings());
		World.StartGame(Host.PersistentDataPath);
		Assert.False(CGame.Instance.IsMusicEnabled || CGame.Instance.audioSystem.music.audioSource.isPlaying);
	}

	[Fact]
	public void EscapeAsksBeforeLeavingAGameAndQuitsFromTheRootMenu()
	{
		Commands commands = Start();
		World.Menu(commands, "btn_root_local", "btn_local_hotseat", "btn_classicmode");
		World.Do(commands, "key Escape");
		Assert.True(World.Shows(World.Loca("l_exitGame")));
		World.Menu(commands, "btn_no");
		Drop(commands, 0);
		Assert.Contains("cube 0 0", Board(commands));
		World.Do(commands, "key Escape");
		World.Menu(commands, "btn_yes");
		Assert.Equal(CGame.GameState.Main, CGame.Instance.GetState);
		Assert.False(Host.QuitRequested);
		// Escape inside a game only asks; from the root menu it requests quitting without a
		// question.
		World.Do(commands, "key Escape");
		Assert.True(Host.QuitRequested);
	}

	[Fact]
	public void RatingIsAskedAfterTheSecondGameAndTheRootButtonOpensTheStore()
	{
		// startups=1 replaces Start's default, so tutorial=127 is given again to keep the tutorial
		// page away.
		Commands commands = Start("tutorial=127", "startups=1");
		World.Menu(commands, "btn_root_local", "btn_local_hotseat", "btn_classicmode");
		CGame.Instance.gui.adDelayDuration = 0f;
		PlayToWin(commands);
		CloseAd(commands);
		World.Menu(commands, "retry");
		// The rating dialog comes up on retry after the won game; never is saved as asked-rating.
		Assert.True(World.Shows(World.Loca("dlg_rating")));
		World.Menu(commands, "never");
		Assert.Contains("asked-rating=True", Settings());
		World.Do(commands, "key Escape");
		World.Menu(commands, "btn_yes", "btn_rating");
		Assert.Contains("OpenURL: market://details?id=", World.Output());
		Assert.Contains("rating-opened=True", Settings());
	}

	[Fact]
	public void AdShowsAfterTheGameOverDelayAndHidesAfterItsTime()
	{
		Commands commands = Start();
		World.Menu(commands, "btn_root_local", "btn_local_hotseat", "btn_classicmode");
		// The ad stays 3 seconds, which bounds the wait for it to hide.
		CGame.Instance.gui.adDurationSecs = 3;
		PlayToWin(commands);
		DateTime over = DateTime.UtcNow;
		// the game-over screen waits behind the ad
		Assert.False(World.Shows(World.Loca("retry")));
		WaitFor("Ads: show banner 0");
		// The banner shows between 1.5 and 4 seconds after the game ended.
		Assert.InRange((DateTime.UtcNow - over).TotalSeconds, 1.5, 4);
		Assert.True(World.Shows("darkening") && World.Shows("extra_abort"));
		WaitFor("Ads: hide banner 0");
		// A short wait after the ad hides lets the game-over screen with retry appear.
		World.Do(commands, "wait 0.1");
		Assert.True(World.Shows(World.Loca("retry")));
	}

	[Fact]
	public void KeysAndGamepadMoveTheMenuCursorAndConfirm()
	{
		Commands commands = Start();
		World.Menu(commands);
		// The cursor is the text of the control drawn with the activebutton style, or null when
		// none is.
		Func<string> cursor = () => Host.Controls.Where(c => c.style == "activebutton").Select(c => c.text).FirstOrDefault();
		Assert.Null(cursor());
		// The first push only puts the cursor on the top button; two more move it two buttons down
		// and two pushes of -1 bring it back.
		World.Do(commands, "axis Vertical 1");
		Assert.Equal(World.Loca("btn_root_local"), cursor());
		World.Do(commands, "axis Vertical 1");
		World.Do(commands, "axis Vertical 1");
		Assert.Equal(World.Loca("btn_root_options"), cursor());
		World.Do(commands, "axis Vertical -1");
		World.Do(commands, "axis Vertical -1");
		Assert.Equal(World.Loca("btn_root_local"), cursor());
		World.Do(commands, "key Return");
		Assert.True(World.Shows(World.Loca("btn_local_hotseat")));
	}

	/// <summary>
	/// The turn between two y angles, in -180..180.
	/// </summary>
	static float Turn(float _from, float _to)
	{
		// Adding 540 keeps the remainder positive; e.g. from 350 to 10 gives (200 % 360) - 180 =
		// 20, and from 10 to 350 gives -20.
		return (_to - _from + 540f) % 360f - 180f;
	}

	[Fact]
	public void SwipeTurnsTheCameraBothWaysWithoutDropping()
	{
		Commands commands = Start();
		World.Menu(commands, "btn_root_local", "btn_local_hotseat", "btn_classicmode");
		Transform camera = CGame.Instance.mainCamera.transform;
		float start = camera.eulerAngles.y;
		World.Do(commands, "swipe 60");
		World.Do(commands, "wait 0.5");
		// Turn measures the shortest way, so crossing 0/360 does not count as a near-full turn.
		float turned = Turn(start, camera.eulerAngles.y);
		Assert.True(Math.Abs(turned) > 10f, "turned " + turned);
		float middle = camera.eulerAngles.y;
		World.Do(commands, "swipe -60");
		World.Do(commands, "wait 0.5");
		// The product is below -100 only when the second turn runs the other way, e.g. 20 and then
		// -10 give -200.
		Assert.True(Turn(middle, camera.eulerAngles.y) * turned < -100f);
		Assert.DoesNotContain("cube ", Board(commands));
		// after a frame of half a second, a turn of 75 degrees in 50-degree steps still ends on its target
		Thread.Sleep(500);
		Host.Frame();
		int target = ((int)camera.eulerAngles.y + 75) % 360;
		// RotateTo runs on a worker thread and must return within 3 seconds; the target is cut to
		// whole degrees and wrapped to 0..359.
		Assert.True(Task.Run(() => CGame.Instance.cameraManager.RotateTo(target)).Wait(3000));
		Assert.InRange(Turn(camera.eulerAngles.y, target), -5f, 5f);
	}

	[Fact]
	public void AnalyticsEventsReachTheServerFromStartToShutdown()
	{
		Commands commands = Start();
		// The unique id from the settings is the customer sent with each analytics event.
		string customer = Setting("unique-id");
		WaitFor("analytics app-startup customer=" + customer, "analytics startup customer=" + customer, "GA appview start");
		World.Menu(commands);
		WaitFor("state-old=Logo state-new=Main", "GA appview state:Main");
		Debug.LogError("broken");
		// An error logged through Debug is sent as a logging event with its message.
		Assert.Contains("msg=broken", WaitFor("analytics logging "));
		Host.Quit();
		// Quitting sends the shutdown events with the same customer.
		WaitFor("analytics app-shutdown customer=" + customer, "GA appview quit");
	}

	[Fact]
	public void DebugOverlayShowsFrameRateHeapAndCollections()
	{
		Start();
		// Half-second updates, so one update has happened by the end of the 0.6 seconds run below.
		CGame.Instance.debugStats.updateInterval = 0.5f;
		Host.Run(0.6f);
		// The text after 'fps (cur): ', 11 characters, is the rate, parsed with the invariant
		// culture so a decimal point reads the same on any machine.
		string fps = Host.Controls.First(c => c.text.StartsWith("fps (cur): ")).text.Substring(11);
		Assert.InRange(float.Parse(fps, System.Globalization.CultureInfo.InvariantCulture), 5f, 60f);
		Assert.Contains(Host.Controls, c => c.text.StartsWith("heap (size): ") && c.text != "heap (size): 0 k");
		Assert.Contains(Host.Controls, c => c.text.StartsWith("gc collections [0]: "));
	}

	[Fact]
	public void AnalyticsTestSceneSendsItsStartAndEndEvents()
	{
		World.Reset();
		Scene.BuildStackAlyticsTest();
		WaitFor("analytics test customer= ", "test=start", "test=end");
	}

	[Fact]
	public void GaSampleSceneSendsASessionAScreenViewAndAnEvent()
	{
		World.Reset();
		Scene.BuildGaSample();
		Host.Run(0.1f);
		// (?s) lets the dot cross line breaks, so the four events only have to appear in this
		// order.
		Assert.Matches("(?s)GA session start.*GA appview SampleScreen.*GA event eventCategory/eventAction/eventLabel = 1234.*GA session end", World.Output());
	}

	[Fact]
	public void ResumeCancelsNotificationsAndQuitCountsThePauses()
	{
		Commands commands = Start();
		World.Do(commands, "pause");
		// Pausing alone cancels nothing.
		Assert.DoesNotContain("notifications cancelled", World.Output());
		World.Do(commands, "resume");
		Assert.Contains("AndroidPush: notifications cancelled", World.Output());
		Host.Quit();
		// The shutdown event carries the pause count, 2 here with one pause command before the
		// quit.
		Assert.Contains("paused=2", WaitFor("analytics app-shutdown "));
	}
}
