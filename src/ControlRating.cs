/*
 * Counts launches in PlayerPrefs and, until the user accepts, shows a rating message on every
 * launchesForRequest-th launch.
 */
using UnityEngine;

public class ControlRating : MonoBehaviour, OnClickable {


	public string AppStoreAppID;
	public int launchesForRequest = 3;
	public float popupDelay = 1.5f;
	static bool Rated = false;
	static int LaunchesSinceLastRequest = 0;
	public static bool canPopUp = true;

	public void RatePopup() {
		// canPopUp is a public static switch that lets other code suppress the frame.
		if (canPopUp) {
			MessageFrame frame = MessageSystem.Create ();
			if (frame == null) {
				print ("Frame was null, returning");
				return;
			}
			frame.SetDouble ();
			frame.SetTitle ("Rating");
			frame.SetBodyText ("Thank you for using our app. If you're enjoying your experience, please consider giving us a rating. \n\n(We'll stop asking if you do)");
			frame.SetOnClickDelegate (this);
		}
	}
	
	/// <summary>
	/// Stores the flag Awake checks and opens the Play Store page for this bundle.
	/// </summary>
	public void OnClick(string value){
		PlayerPrefs.SetInt ("DontAskRating", 1);
		PlayerPrefs.Save ();
		Rated = true;
		var url = "https://play.google.com/store/apps/details?id=" + Application.bundleIdentifier;
		Application.OpenURL(url);
	}

	void Awake() {
		Rated = PlayerPrefs.GetInt ("DontAskRating") == 1;
		// With launchesForRequest 3, stored counts go 1, 2, then 3 resets to 0 and schedules the
		// popup.
		LaunchesSinceLastRequest = PlayerPrefs.GetInt ("LaunchesSinceLastRequest") + 1;
		if (!Rated && LaunchesSinceLastRequest >= launchesForRequest) {
			LaunchesSinceLastRequest = 0;
			Invoke ("RatePopup", popupDelay);
		}

		PlayerPrefs.SetInt("LaunchesSinceLastRequest", LaunchesSinceLastRequest);
		PlayerPrefs.Save ();
	}



}
