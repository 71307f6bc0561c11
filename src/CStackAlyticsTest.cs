/*
 * Test component that, on Start, creates a StackAlytics tracker pointed at a local server and
 * sends a start event and an end event.
 */
using UnityEngine;

public class CStackAlyticsTest : MonoBehaviour
{
	StackAlytics.StackAlytics m_analytics;

	public void Start()
	{
		m_analytics = new StackAlytics.StackAlytics("http://localhost:8888", this, string.Empty);
		m_analytics.Track("test", "test", "start");
		m_analytics.Track("test", "test", "end");
	}
}
