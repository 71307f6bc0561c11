// What the game keeps and looks up: tutorial progress, the settings file across a restart, texts, random numbers, background results.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EX;
using FIR;
using Xunit;

/// <summary>
/// Runs Tutorial with a fake page, analytics and permission, and SettingsFile reads after a
/// World.Reset to stand for a restart.
/// </summary>
public class RulesStorage
{
	/// <summary>
	/// The tutorial page, its analytics and the game's say on whether pages may show, recorded.
	/// </summary>
	class FakeTutorialParts : ITutorialScreen, ITutorialAllowed, IAnalytics
	{
		/// <summary>
		/// Each entry holds texture id, title and delay; steps keeps the sixth value passed to
		/// Track.
		/// </summary>
		public readonly List<string> opened = new List<string>();
		public readonly List<string> steps = new List<string>();
		public bool allowed = true;
		bool m_open;
		Action m_close;

		public void Open(int _texId, string _title, string _text, float _delay) { opened.Add(_texId + " " + _title + " " + _delay); m_open = true; }
		public bool IsOpen() { return m_open; }
		public void SetCloseAction(Action _action) { m_close = _action; }
		public bool IsTutorialAllowed { get { return allowed; } }
		public void Track(string _eventName, params object[] _pairs) { steps.Add(_eventName + " " + _pairs[5]); }

		/// <summary>
		/// A tap closes the page as CTutorialScreen does: closed first, then its close action.
		/// </summary>
		public void Close()
		{
			m_open = false;
			if (m_close != null)
				m_close();
		}
	}

	static LocaManager Loca()
	{
		return new LocaManager("English", "loca/");
	}

	[Fact]
	public void EachTutorialPageShowsOnceAndIsSavedAsBits()
	{
		World.Reset();
		FakeTutorialParts parts = new FakeTutorialParts();
		// EnterClassic opens page 2 with the delay given, 2 s.
		new Tutorial(parts, Loca(), new SettingsFile(), parts, parts).Trigger(Tutorial.Events.EnterClassic, 2f);
		Assert.Equal(new[] { "2 " + Loca().GetStr("tut_02_t") + " 2" }, parts.opened);
		parts.Close();

		// a restart: the saved bits keep the page from showing again
		SettingsFile settings = new SettingsFile();
		// Page 2's bit, 1 << 2 = 4, is read back from the saved settings.
		Assert.Equal(1 << 2, settings.Tutorial);
		Tutorial tutorial = new Tutorial(parts, Loca(), settings, parts, parts);
		tutorial.Trigger(Tutorial.Events.EnterClassic);
		// EnterClassic is already seen and shows nothing; CollectExtra opens page 3, so the bits
		// become 4 | 8 = 12, tracked as 0000100 and then 0001100.
		tutorial.Trigger(Tutorial.Events.CollectExtra);
		Assert.Equal(2, parts.opened.Count);
		Assert.Equal(new[] { "tutorial-step 0000100", "tutorial-step 0001100" }, parts.steps);
		Assert.Equal(12, settings.Tutorial);

		parts.Close();
		// Reset clears the saved bits, so EnterClassic shows page 2 again.
		tutorial.Reset();
		Assert.Equal(0, new SettingsFile().Tutorial);
		tutorial.Trigger(Tutorial.Events.EnterClassic);
		Assert.Equal(3, parts.opened.Count);
	}

	[Fact]
	public void ATutorialPageWaitsForTheOpenOneAndNoneShowsInAnOnlineGame()
	{
		World.Reset();
		FakeTutorialParts parts = new FakeTutorialParts();
		SettingsFile settings = new SettingsFile();
		Tutorial tutorial = new Tutorial(parts, Loca(), settings, parts, parts);
		tutorial.Trigger(Tutorial.Events.EnterArcade);
		// Both triggers come while the EnterArcade page is open; after it closes only Extra2X's
		// page 4 follows, and nothing after that.
		tutorial.Trigger(Tutorial.Events.CollectExtra, 2f);
		tutorial.Trigger(Tutorial.Events.Extra2X, 1f);
		Assert.Single(parts.opened);
		parts.Close();
		Assert.Equal("4 " + Loca().GetStr("tut_04_t") + " 1", parts.opened.Last());
		parts.Close();
		Assert.Equal(2, parts.opened.Count);

		// With pages not allowed, CollectExtra shows nothing and saves no bit, so only bits 1 and
		// 4 remain.
		parts.allowed = false;
		tutorial.Trigger(Tutorial.Events.CollectExtra);
		Assert.Equal(2, parts.opened.Count);
		Assert.Equal((1 << 1) | (1 << 4), settings.Tutorial);
	}

	[Fact]
	public void SettingsSurviveARestart()
	{
		World.Reset();
		SettingsFile settings = new SettingsFile();
		Assert.Equal(0, settings.StartUps);
		Assert.True(settings.NetEnabledArcade);
		Assert.Equal(int.MaxValue, settings.BestAiClassicScore);
		settings.StartUps++;
		settings.MusicMuted = true;
		// A value holding '=' is read back whole.
		settings.NetPwd = "a=b";
		settings.AnalyticsUrl = "http://old/";

		settings = new SettingsFile();
		Assert.Equal(1, settings.StartUps);
		Assert.True(settings.MusicMuted);
		Assert.Equal("a=b", settings.NetPwd);
		// an address saved before build 81 is dropped for the default
		Assert.Equal("http://analytics.example:8888", settings.AnalyticsUrl);
		// With LastBuild set to 99 the new address is kept across a restart.
		settings.LastBuild = 99;
		settings.AnalyticsUrl = "http://new/";
		Assert.Equal("http://new/", new SettingsFile().AnalyticsUrl);
	}

	[Fact]
	public void TextsFallBackToEnglishAndToTheirKey()
	{
		// No texts exist for this language, so English is used, and a key with no text at all
		// comes back as the key.
		LocaManager loca = new LocaManager("Klingon", "loca/");
		Assert.Equal("OK", loca.GetStr("ok"));
		Assert.Equal("Game over\nIt's a draw!", loca.GetStr("gameover_draw"));
		Assert.Equal("no_such_text", loca.GetStr("no_such_text"));
	}

	[Fact]
	public void RandomNumbersRepeatForTheSameSeed()
	{
		int[] first = Draw(new SimpleRand(42));
		Assert.Equal(first, Draw(new SimpleRand(42)));
		Assert.NotEqual(first, Draw(new SimpleRand(43)));
		// Seeds 0 and 1 give the same sequence.
		Assert.Equal(Draw(new SimpleRand(1)), Draw(new SimpleRand(0)));
		Assert.True(first.Distinct().Count() > 90 && first.All(n => n >= 0));
		float value = new SimpleRand(7).NextFloat();
		Assert.True(value >= 0f && value < 1f);
	}

	static int[] Draw(SimpleRand _rand)
	{
		return Enumerable.Range(0, 100).Select(i => _rand.Next()).ToArray();
	}

	[Fact]
	public void ABackgroundTaskHandsOverItsResultOrItsException()
	{
		AsyncTask<int> task = new AsyncTask<int>();
		ManualResetEventSlim gate = new ManualResetEventSlim();
		// The gate keeps the work waiting, so the running state can be seen before it completes.
		task.StartMethod(() => { gate.Wait(); return 5; });
		Assert.True(task.IsRunning && !task.IsCompleted);
		gate.Set();
		Assert.True(SpinWait.SpinUntil(() => task.IsCompleted, 5000));
		Assert.Equal(5, task.EndMethod());
		// EndMethod hands over the result and clears both flags, which lets the same task start
		// again below.
		Assert.False(task.IsCompleted || task.IsRunning);

		task.StartMethod(() => { throw new InvalidOperationException("lost"); });
		Assert.True(SpinWait.SpinUntil(() => task.IsCompleted, 5000));
		// The exception from the work comes out of EndMethod with its message.
		Assert.Equal("lost", Assert.Throws<InvalidOperationException>(() => task.EndMethod()).Message);
	}
}
