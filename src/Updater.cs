using UnityEngine;

/// <summary>
/// The start of the tracking side: on the object with the scene's GoogleAnalyticsV4 it creates the
/// TrackingManager, and it feeds the first-day tracking every frame.
/// </summary>
public class Updater : MonoBehaviour {
	public static Updater Instance { get; private set; }

	/// <summary>
	/// Build flag of another build of the game; off in this one.
	/// </summary>
	public static readonly bool IsCIC = false;

	public PlatformManager PlatformManager { get; private set; }

	private void Awake() {
		Instance = this;
		PlatformManager = new PlatformManager();
		Tracking.Manager = new TrackingManager(GetComponent<GoogleAnalyticsV4>(), () => System.Guid.NewGuid().ToString());
	}

	private void Update() {
		Tracking.Manager.UpdateFirstDayTracking();
	}
}
