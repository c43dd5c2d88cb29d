using UnityEngine;

/// <summary>
/// Shows the ad banner until the remove-ads purchase is made.
/// </summary>
public class Scale_World : MonoBehaviour {

	public GameObject adBanner;

	public void BeginAds(){
		adBanner.SetActive(true);
	}

	public void RemoveAdsPurchaseMade(){
		adBanner.SetActive(false);
	}
}
