using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// Shows an interstitial at some game overs. Other scripts reach it through SharedController.
/// </summary>
public class AdManager : MonoBehaviour
{
	public string adUnitId = "INTERSTITIAL_AD_UNIT_ID";
	static AdManager sharedInstance;
	InterstitialAd interstitial;

	void Awake() {
		if (sharedInstance == null){
			sharedInstance = this;
		}
	}

	void Start () {
		RequestInterstitial();
	}

	public static AdManager SharedController(){
		return sharedInstance;
	}

	/// <summary>
	/// Shows the loaded interstitial on one draw in three, then loads the next one.
	/// </summary>
	public void ShowRandomAds(){
		if (Random.Range(0, 3) == 0 && interstitial.IsLoaded()){
			interstitial.Show();
			RequestInterstitial();
		}
	}

	void RequestInterstitial(){
		interstitial = new InterstitialAd(adUnitId);
		interstitial.LoadAd(new AdRequest.Builder().Build());
	}
}
