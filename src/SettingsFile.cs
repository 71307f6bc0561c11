/*
 * Typed wrapper over a key-value cache file kept in Unity's persistent data folder. Each property
 * reads one key with a fixed default, and each setter writes and flushes at once, so every change
 * reaches the file before the setter returns. The constructor removes the stored last version and
 * clears the analytics URL when the stored build number is below 81.
 */
using UnityEngine;

public class SettingsFile
{
	const string SETTING_ANALYTICS_URL = "analytics_url";
	const string ANALYTICS_DEFAULT_URL = "http://analytics.example:8888";

	readonly private EX.CacheFile m_settings;

	public SettingsFile()
	{
		// Application.persistentDataPath is Unity's per-app writable folder, so the file survives
		// between runs.
		m_settings = new EX.CacheFile(Application.persistentDataPath+"/settings.txt");

		// reset last seen version, needed for CGame
		m_settings.DeleteKey("lastVersion");
		// Flushed right away so the removal is written before anything else reads the file.
		m_settings.Flush();

		// analytics url is broken on previous builds, thus we remove it
		if (LastBuild < 81)
			AnalyticsUrl = string.Empty;
	}

	public int StartUps
	{
		get
		{
			return m_settings.GetInt("startups", 0);
		}
		set
		{
			m_settings.SetInt("startups", value);
			m_settings.Flush();
		}
	}

	/// <summary>
	/// Private, and removed in the constructor on every start, so its getter returns "0.0.0" unless
	/// something sets it later in this run.
	/// </summary>
	string LastVersion
	{
		get
		{
			return m_settings.GetString("lastVersion", "0.0.0");
		}
		set
		{
			m_settings.SetString("lastVersion", value);
			m_settings.Flush();
		}
	}

	public int LastBuild
	{
		get
		{
			return m_settings.GetInt("lastBuild", 0);
		}
		set
		{
			m_settings.SetInt("lastBuild", value);
			m_settings.Flush();
		}
	}

	/// <summary>
	/// Holds the id built by SystemID, and stays empty until SystemID saves one.
	/// </summary>
	public string UniqueId
	{
		get
		{
			return m_settings.GetString("unique-id", string.Empty);
		}
		set
		{
			m_settings.SetString("unique-id", value);
			m_settings.Flush();
		}
	}

	public int Tutorial
	{
		get
		{
			return m_settings.GetInt("tutorial", 0);
		}
		set
		{
			m_settings.SetInt("tutorial", value);
			m_settings.Flush();
		}
	}

	public bool MusicMuted
	{
		get
		{
			return m_settings.GetBool("music-muted", false);
		}
		set
		{
			m_settings.SetBool("music-muted", value);
			m_settings.Flush();
		}
	}

	/// <summary>
	/// Both network flags default to true when their key is missing.
	/// </summary>
	public bool NetEnabledClassic
	{
		get
		{
			return m_settings.GetBool("net-classic", true);
		}
		set
		{
			m_settings.SetBool("net-classic", value);
			m_settings.Flush();
		}
	}

	public bool NetEnabledArcade
	{
		get
		{
			return m_settings.GetBool("net-arcade", true);
		}
		set
		{
			m_settings.SetBool("net-arcade", value);
			m_settings.Flush();
		}
	}

	public string NetUser
	{
		get
		{
			return m_settings.GetString("net-user", string.Empty);
		}
		set
		{
			m_settings.SetString("net-user", value);
			m_settings.Flush();
		}
	}

	public string NetPwd
	{
		get
		{
			return m_settings.GetString("net-pwd", string.Empty);
		}
		set
		{
			m_settings.SetString("net-pwd", value);
			m_settings.Flush();
		}
	}

	public string NetIAPToken
	{
		get
		{
			return m_settings.GetString("net-iap-token", string.Empty);
		}
		set
		{
			m_settings.SetString("net-iap-token", value);
			m_settings.Flush();
		}
	}

	public int NetLoginsAsGuest
	{
		get
		{
			return m_settings.GetInt("net-guestlogins", 0);
		}
		set
		{
			m_settings.SetInt("net-guestlogins", value);
			m_settings.Flush();
		}
	}

	public bool RegisterForFreeGamesShown
	{
		get
		{
			return m_settings.GetBool("net-register-dlg-shown", false);
		}
		set
		{
			m_settings.SetBool("net-register-dlg-shown", value);
			m_settings.Flush();
		}
	}

	public string AnalyticsUrl
	{
		get
		{
			// An empty stored value, whether never set or cleared by the constructor, falls back
			// to ANALYTICS_DEFAULT_URL, so assigning an empty string restores the default.
			string newUrl = m_settings.GetString(SETTING_ANALYTICS_URL, string.Empty);
			if (string.IsNullOrEmpty(newUrl))
				return ANALYTICS_DEFAULT_URL;
			return newUrl;
		}
		set
		{
			m_settings.SetString(SETTING_ANALYTICS_URL, value);
			m_settings.Flush();
		}
	}

	public bool BB10Purchased
    {
        get
        {
            return m_settings.GetBool("bb10-bought", false);
        }
        set
        {
            m_settings.SetBool("bb10-bought", value);
            m_settings.Flush();
        }
    }

	public bool NetIsInGame
	{
		get
		{
			return m_settings.GetBool("net-ingame", false);
		}
		set
		{
			m_settings.SetBool("net-ingame", value);
			m_settings.Flush();
		}
	}

	public bool AskedRating
	{
		get
		{
			return m_settings.GetBool("asked-rating", false);
		}
		set
		{
			m_settings.SetBool("asked-rating", value);
			m_settings.Flush();
		}
	}

	public bool OpenedRating
	{
		get
		{
			return m_settings.GetBool("rating-opened", false);
		}
		set
		{
			m_settings.SetBool("rating-opened", value);
			m_settings.Flush();
		}
	}

	/// <summary>
	/// Defaults to int.MaxValue when no score is stored. The play-service classes skip submitting a
	/// score equal to int.MaxValue.
	/// </summary>
	public int BestAiClassicScore
	{
		get
		{
			return m_settings.GetInt("best-ai-classic", int.MaxValue);
		}
		set
		{
			m_settings.SetInt("best-ai-classic", value);
			m_settings.Flush();
		}
	}

	/// <summary>
	/// Set to true by the play-service classes after a successful sign-in. Their constructors
	/// connect at startup only when it is already true.
	/// </summary>
	public bool GameCenterAuthed
	{
		get
		{
			return m_settings.GetBool("gc-authed", false);
		}
		set
		{
			m_settings.SetBool("gc-authed", value);
			m_settings.Flush();
		}
	}
}
