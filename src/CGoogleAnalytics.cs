/*
 * Unity component that creates one GoogleAnalyticsForApps from its inspector fields, either on the
 * first Analytics read when autoConnect is set or through Connect.
 */
using UnityEngine;

public class CGoogleAnalytics : MonoBehaviour {

	public string appname;
	public string appversion = "0.0.1";
	public string profileId;

	public bool autoConnect = true;
	private GoogleAnalyticsForApps m_ga;

	/// <summary>
	/// Returns null while autoConnect is false and Connect has not been called.
	/// </summary>
	public GoogleAnalyticsForApps Analytics
	{
		get
		{
			if (m_ga == null && autoConnect)
				Connect();
			return m_ga;
		}
	}

	public void Start () {
	
	}

	public void Update () {
	
	}

	public void Connect()
	{
		if (m_ga == null)
			m_ga = new GoogleAnalyticsForApps(profileId, appname, appversion, this);
	}
}
