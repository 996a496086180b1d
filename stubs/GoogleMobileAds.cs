// Stand-in for the Google Mobile Ads SDK, an ad service: an interstitial loads at once and showing it prints so.
using System;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() => new();
		}
	}

	public class InterstitialAd
	{
		string unitId;
		bool loaded;
		public InterstitialAd(string adUnitId) => unitId = adUnitId;
		public void LoadAd(AdRequest request) => loaded = true;
		public bool IsLoaded() => loaded;
		public void Show()
		{
			Console.WriteLine("ad: interstitial " + unitId + " shown");
			loaded = false;
		}
	}
}
