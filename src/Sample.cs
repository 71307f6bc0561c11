using UnityEngine;

public class Sample : MonoBehaviour
{
	// Namen für die GA-Komponente; am besten gleich hier einstellen.
	public CGoogleAnalytics ga;

	/// <summary>
	/// Opens a session, sends a screen view and an event, then closes the session, all in one
	/// frame. Expects ga assigned.
	/// </summary>
	public void Start ()
	{
		// Tracke eine Session (falls nicht im Konstruktor geschehen)
		ga.Analytics.TrackSession(true);
		
		// Tracke einen Screenview
		ga.Analytics.TrackAppview("SampleScreen");
		
		// Tracke ein Event
		ga.Analytics.TrackEvent("eventCategory", "eventLabel", "eventAction", 1234);
		
		// Schließe die Session.
		// Das sollte idealerweise im OnDestroy() der Szene geschehen.
		ga.Analytics.TrackSession(false);
	}
}
