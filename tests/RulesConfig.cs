// The remote config: the ini reader and how RemoteConfig picks its messages and servers from the sections.
using System;
using FIR;
using Xunit;

/// <summary>
/// Checks IniReader parsing and RemoteConfig's pick of messages and servers for one platform.
/// </summary>
public class RulesConfig
{
	[Fact]
	public void IniSectionsIgnoreCaseAndValuesKeepTheirText()
	{
		// The text trims key and value, splits at the first '=', turns the escaped "\\n" into a
		// line break, skips ';' lines and merges [GLOBAL] into [Global], so that section holds
		// Msg, text and more; keys stay case sensitive.
		IniReader ini = new IniReader("; config\n[Global]\n  Msg = a=b \n\n;key=no\ntext=one\\ntwo\n[other]\nmsg=x\n[GLOBAL]\nmore=1");
		Assert.Equal("a=b", ini.GetValue("global", "Msg", null));
		Assert.Equal("one\ntwo", ini.GetValue("GLOBAL", "text", null));
		Assert.Equal("1", ini.GetValue("Global", "more", null));
		Assert.Equal("none", ini.GetValue("global", "msg", "none"));
		Assert.Equal("none", ini.GetValue("global", "key", "none"));
		Assert.Equal(3, ini.GetSection("global").Count);
		Assert.Null(ini.GetSection("missing"));
	}

	[Fact]
	public void IniRefusesAKeyBeforeAnySectionAMalformedLineAndARepeatedKey()
	{
		Assert.Contains("no section", Assert.Throws<Exception>(() => new IniReader("a=1\n[s]")).Message);
		Assert.Contains("malformed", Assert.Throws<Exception>(() => new IniReader("[s]\na=1\nnothing")).Message);
		// The merged [s] and [S] meet a second "a", which throws an ArgumentException or subtype.
		Assert.ThrowsAny<ArgumentException>(() => new IniReader("[s]\na=1\n[S]\na=2"));
	}

	[Fact]
	public void LaterSectionsOverrideTheGlobalOneAndTheServerIsPickedFromTheList()
	{
		RemoteConfig config = new RemoteConfig();
		// For "Android" only [android] and [android+99] apply over [global]; [ios] does not.
		// GetServer picks among the two listed servers by its argument: 4 gives the first, 5 the
		// second.
		config.Update("Android", new IniReader("[global]\nmsg=hello\nonlineevent=cup\ncurrentbuild=100\nservers=1,2\nloggers=7\n"
			+ "[android]\nmsg=news\n[android+99]\ncurrentbuild=99\n[ios]\nmsg=no\n[servers]\n1=http://one/\n2=http://two/\n[logservers]\n7=http://log/"));
		Assert.Equal("news", config.Msg);
		Assert.Equal("cup", config.OnlineEvent);
		Assert.False(config.IsUpdateAvailable);
		Assert.Equal("http://one/", config.GetServer(4));
		Assert.Equal("http://two/", config.GetServer(5));
		Assert.Equal("http://log/", config.GetLogServer(12345));

		// A second Update keeps Msg from before; servers=3 names no server present and no loggers
		// are given, so both fall back to the defaults.
		config.Update("Android", new IniReader("[android]\ncurrentbuild=100\nservers=3\n[servers]\n1=http://one/"));
		Assert.True(config.IsUpdateAvailable);
		Assert.Equal("news", config.Msg);
		Assert.Equal(RemoteConfig.DEFAULT_SERVER, config.GetServer(0));
		Assert.Equal(RemoteConfig.DEFAULT_LOG_SERVER, config.GetLogServer(0));
	}
}
