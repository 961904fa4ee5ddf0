/*
 * Runs the dungeon scene's ads: a bottom smart banner and an interstitial, both created and loaded
 * in Awake only while the stored "BetaHairBandPurchased" value is 0. ShowInterstitial has two
 * paths. If an ad is loaded, it shows a one-second loading panel and then the ad. If not, it goes
 * straight to the closed handler. Both paths end in HandleOnAdClosedInterstitial, which requests
 * the next ad and, after another one-second panel, calls gameScene.OnInterstitialAdClosed, so the
 * scene gets that callback whether or not an ad played.
 */
using UnityEngine;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class AdmobDungeonScript : MonoBehaviour {

	public InfiniteModeScene gameScene;
	public LoadingScript panelLoading;

	private static string androidInGameInterstitialAdUnitID = "YOUR_DUNGEON_INTERSTITIAL_AD_UNIT_ID";
	private static string androidInGameBottomBannerAdUnitID = "YOUR_DUNGEON_BOTTOM_BANNER_AD_UNIT_ID";

	
	private BannerView bottomBanner;
	private InterstitialAd interstitial;
	
	/// <summary>
	/// InitInterstitial must come before RequestInterstitial because the load call needs the
	/// InterstitialAd it creates. With a nonzero stored value, neither ad object is made.
	/// </summary>
	void Awake() {
		if(SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 0) {
			RequestBottomBanner ();	
			InitInterstitial();
			RequestInterstitial ();
		}
	}
	
	/// <summary>
	/// Hides the banner before destroying it, then destroys the interstitial. Fresh ads afterwards
	/// need RequestBottomBanner and InitInterstitial again.
	/// </summary>
	public void HideAndDestroyAll() {
		HideBottomBanner ();
		DestroyBottomBanner ();
		DestroyInterstitial ();
	}

	
	public void ShowBottomBanner() {
		bottomBanner.Show ();
	}
	
	public void HideBottomBanner() {
		bottomBanner.Hide ();
	}
	
	public void DestroyBottomBanner() {
		bottomBanner.Destroy ();
	}
	
	/// <summary>
	/// An interstitial that has not loaded is treated as already closed, with null sender and args,
	/// so the game still resumes and a fresh load is requested.
	/// </summary>
	public void ShowInterstitial() {
		if(interstitial.IsLoaded()) {
			ShowLoadingBeforeShowingInterstitial ();
		} else {
			HandleOnAdClosedInterstitial(null, null);
		}
	}
	
	public void DestroyInterstitial() {
		interstitial.Destroy ();
	}
	
	/// <summary>
	/// Each call builds a new BannerView and replaces the field. The handlers are subscribed before
	/// LoadAd so the load result reaches them.
	/// </summary>
	public void RequestBottomBanner() {
		string adUnitId = androidInGameBottomBannerAdUnitID;
		
		bottomBanner = new BannerView (adUnitId, AdSize.SmartBanner, AdPosition.Bottom);
		
		AdRequest request = new AdRequest.Builder ().Build ();
		
		bottomBanner.OnAdLoaded += HandleOnAdLoadedBottom;
		bottomBanner.OnAdFailedToLoad += HandleOnAdFailedToLoadBottom;
		bottomBanner.OnAdOpening += HandleOnAdOpeningBottom;
		bottomBanner.OnAdClosed += HandleOnAdClosedBottom;
		bottomBanner.OnAdLeavingApplication += HandleOnAdLeavingApplicationBottom;
		
		bottomBanner.LoadAd (request);
	}
	
	/// <summary>
	/// Rechecks the stored value when loading finishes, so if it turned nonzero after Awake, the
	/// banner loads but is not shown.
	/// </summary>
	public void HandleOnAdLoadedBottom(object sender, System.EventArgs args)
	{
		print(sender + " HandleOnAdLoadedBottom");

		if(SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 0)
			ShowBottomBanner();

	}
	
	public void HandleOnAdFailedToLoadBottom(object sender, AdFailedToLoadEventArgs args)
	{
		print (sender + " HandleOnAdFailedToLoadBottom");
	}
	
	public void HandleOnAdOpeningBottom(object sender, System.EventArgs args)
	{
		print (sender + " HandleOnAdOpenedBottom");
	}
	
	public void HandleOnAdClosedBottom(object sender, System.EventArgs args)
	{
		print (sender + " HandleOnAdClosedBottom");
	}
	
	public void HandleOnAdLeavingApplicationBottom(object sender, System.EventArgs args)
	{
		print (sender + " HandleOnAdLeavingApplication");
	}

	public void InitInterstitial() {
		string adUnitId = androidInGameInterstitialAdUnitID;
		
		interstitial = new InterstitialAd(adUnitId);
		
		// Called when an ad request has successfully loaded.
		interstitial.OnAdLoaded += HandleOnAdLoadedInterstitial;
		// Called when an ad request failed to load.
		interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoadInterstitial;
		// Called when an ad is shown.
		interstitial.OnAdOpening += HandleOnAdOpeningInterstitial;
		// Called when the ad click caused the user to leave the application.
		interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplicationInterstitial;
		// Called when the ad is closed.
		interstitial.OnAdClosed += HandleOnAdClosedInterstitial;
	}

	public void HandleOnAdLoadedInterstitial(object sender, System.EventArgs args)
	{
		print (sender + " HandleOnAdLoadedInterstitial");
	}
	
	public void HandleOnAdFailedToLoadInterstitial(object sender, AdFailedToLoadEventArgs args)
	{
		print (sender + " HandleOnAdFailedToLoadInterstitial");
	}
	
	public void HandleOnAdOpeningInterstitial(object sender, System.EventArgs args)
	{
		print (sender + " HandleOnAdOpenedInterstitial");

	}

	public void HandleOnAdLeavingApplicationInterstitial(object sender, System.EventArgs args)
	{
		print (sender + " HandleOnAdLeavingApplication");
	}
	
	/// <summary>
	/// Reached either from the ad's own close event or from ShowInterstitial's not-loaded branch.
	/// The next ad is requested before the scene is told to resume.
	/// </summary>
	public void HandleOnAdClosedInterstitial(object sender, System.EventArgs args)
	{
		print ("############# HandleOnAdClosedInterstitial #############");
		RequestInterstitial(); // request next ad after closing the current one
		ShowLoadingAfterShowingInterstitial();
	}

	/// <summary>
	/// Invoke finds its target by string name after one second, so renaming the method also means
	/// changing this string.
	/// </summary>
	void ShowLoadingBeforeShowingInterstitial() {
		panelLoading.ShowLoadingPanelImmediate();
		Invoke ("HideLoadingBeforeShowingInterstitial", 1f);
	}
	
	void HideLoadingBeforeShowingInterstitial() {
		panelLoading.StopLoadingPanelImmediate ();
		interstitial.Show ();
	}
	
	void ShowLoadingAfterShowingInterstitial() {
		panelLoading.ShowLoadingPanelImmediate();
		Invoke ("HideLoadingAfterShowingInterstitial", 1f);
	}
	
	void HideLoadingAfterShowingInterstitial() {
		panelLoading.StopLoadingPanelImmediate ();
		gameScene.OnInterstitialAdClosed ();
	}
	
	public void RequestInterstitial() {
		interstitial.LoadAd (createAdRequest ());
	}
	
	private AdRequest createAdRequest()
	{
		return new AdRequest.Builder ().Build();
	}
}
