/*
 * Loads one medium-rectangle banner at the bottom of the screen in Awake, with no stored purchase
 * check, and tracks whether it has loaded and whether it should be visible. ShowExitPopUpBanner
 * and HideExitPopUpBanner set the visibility flag as well as acting on the banner, and the load
 * handler obeys that flag. A show requested before loading finishes therefore takes effect once
 * the ad arrives, and a banner nobody asked for is hidden on arrival.
 */
using UnityEngine;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class AdmobMainScript : MonoBehaviour {


	private static string androidExitPopUpBannerAdUnitID = "YOUR_EXIT_POPUP_BANNER_AD_UNIT_ID";

	/// <summary>
	/// Set true on a successful load and false on a failed one. Callers read it through
	/// IsExitPopUpBannerLoaded.
	/// </summary>
	private bool isExitPopUpBannerLoaded;
	private bool isExitPopUpBannerShowingInGameScene;

	private BannerView exitPopUpBanner;

	public bool IsExitPopUpBannerLoaded {
		get {
			return isExitPopUpBannerLoaded;
		}
		set {
			isExitPopUpBannerLoaded = value;
		}
	}

	public bool IsExitPopUpBannerShowingInGameScene {
		get {
			return isExitPopUpBannerShowingInGameScene;
		}
		set {
			isExitPopUpBannerShowingInGameScene = value;
		}
	}

	void Awake() {
		RequestExitPopUpBanner ();
	}

	public void HideAndDestroyAll() {
		HideExitPopUpBanner ();
		DestroyExitPopUpBanner ();
	}

	public void ShowExitPopUpBanner() {
		exitPopUpBanner.Show ();
		IsExitPopUpBannerShowingInGameScene = true;
	}
	
	public void HideExitPopUpBanner() {
		exitPopUpBanner.Hide ();
		IsExitPopUpBannerShowingInGameScene = false;
	}
	
	public void DestroyExitPopUpBanner() {
		exitPopUpBanner.Destroy ();
	}
	
	public void RequestExitPopUpBanner() {
		string adUnitId = androidExitPopUpBannerAdUnitID;
		
		exitPopUpBanner = new BannerView (adUnitId, AdSize.MediumRectangle, AdPosition.Bottom);
		
		AdRequest request = new AdRequest.Builder ().Build ();
		
		exitPopUpBanner.OnAdLoaded += HandleOnAdLoadedExitPopUp;
		exitPopUpBanner.OnAdFailedToLoad += HandleOnAdFailedToLoadExitPopUp;
		exitPopUpBanner.OnAdOpening += HandleOnAdOpeningExitPopUp;
		exitPopUpBanner.OnAdClosed += HandleOnAdClosedExitPopUp;
		exitPopUpBanner.OnAdLeavingApplication += HandleOnAdLeavingApplicationExitPopUp;
		
		exitPopUpBanner.LoadAd (request);
	}
	
	public void HandleOnAdLoadedExitPopUp(object sender, System.EventArgs args)
	{
		print(sender + " HandleOnAdLoadedExitPopUp");
		IsExitPopUpBannerLoaded = true;
		// Example: ShowExitPopUpBanner called early sets the flag true, so on load the banner is
		// shown again. With the flag false, as it starts, the freshly loaded banner is hidden.
		if(!IsExitPopUpBannerShowingInGameScene)
			HideExitPopUpBanner();
		else
			ShowExitPopUpBanner();
	}
	
	public void HandleOnAdFailedToLoadExitPopUp(object sender, AdFailedToLoadEventArgs args)
	{
		IsExitPopUpBannerLoaded = false;
		print (sender + " HandleOnAdFailedToLoadExitPopUp");
	}
	
	public void HandleOnAdOpeningExitPopUp(object sender, System.EventArgs args)
	{
		print (sender + " HandleOnAdOpenedExitPopUp");
	}
	
	public void HandleOnAdClosedExitPopUp(object sender, System.EventArgs args)
	{
		print (sender + " HandleOnAdClosedExitPopUp");
	}
	
	public void HandleOnAdLeavingApplicationExitPopUp(object sender, System.EventArgs args)
	{
		print (sender + " HandleOnAdLeavingApplication");
	}
}
