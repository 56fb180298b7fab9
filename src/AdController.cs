/*
 * Shows a banner ad and interstitial ads through Reign from a persistent singleton. Initialize
 * creates the banner once, hidden. ShowBanner makes the banner visible once a callback has marked
 * it ready; otherwise it refreshes the banner and sets a flag that Update polls so it can show the
 * banner when it becomes ready. Each interstitial request creates a new ad. The creation callback
 * caches it, the Cached event shows it, and the Shown and Destroyed events are passed on to
 * OnInterstitialShown and OnInterstitialClosed listeners.
 */
using UnityEngine;
using Reign;

public class AdController : UnitySingletonPersistent<AdController>
{
	public delegate void InterstitialShown();
	public event InterstitialShown OnInterstitialShown;

	public delegate void InterstitialClosed();
	public event InterstitialClosed OnInterstitialClosed;
	
	public bool log = false; //set this to true to trigger AdController logging messages

	private static InterstitialAd interstitialAd;
	
	public bool UseTestAds{
		get; set;
	}

	/// <summary>
	/// The static initialized flag makes sure the banner is created at most once, hidden, with the
	/// current UseTestAds value, so UseTestAds must be set before the first call.
	/// </summary>
	public void Initialize(){
		if (!initialized) {
			initialized = true;
			initBanner(false, UseTestAds);
		}
	}

	private bool interstitialReady = false;
	private bool showInterstitialOnCached = false;

	public void ShowInterstitial(){
		if (UserConfig.LOG_ADS)
			Debug.Log ("AdController.ShowInterstitial - let's see if an ad is displayed.");

		ShowInterstitialNoCache();
	}

	public void ShowInterstitialNoCache(){
		// This creates a new interstitial on every call and replaces the static reference; nothing
		// appears until interstitialCreatedCallback caches the ad and the Cached event arrives.
		interstitialAd = InterstitialAdManager.CreateAd(
			new InterstitialAdDesc()
			{
				WP8_AdAPI = InterstitialAdAPIs.AdMob,
				WP8_AdMob_UnitID = "WP8_ADMOB_INTERSTITIAL_UNIT_ID",
				iOS_AdAPI = InterstitialAdAPIs.AdMob,
				iOS_AdMob_UnitID = "IOS_ADMOB_INTERSTITIAL_UNIT_ID",
				Android_AdAPI = InterstitialAdAPIs.AdMob,
				Android_AdMob_UnitID = "ANDROID_ADMOB_INTERSTITIAL_UNIT_ID",
				Testing = UserConfig.UseTestAds,
				EventCallback = interstitialEventCallback
			},
			interstitialCreatedCallback);
	}

	public void ShowInterstitial(float delayInSeconds){
		// Invoke calls the method by name after the delay, which reaches the parameterless
		// ShowInterstitial.
		Invoke ("ShowInterstitial", delayInSeconds);
	}

	private bool bannerReady = false;
	private bool showBannerOnCached = false;

	private static Ad bannerAd = null;

	private static bool initialized = false;

	/// <summary>
	/// If the banner exists but is not ready, it is refreshed and showBannerOnCached is set so that
	/// Update calls this method again once bannerReady becomes true; if bannerAd is null, the call
	/// does nothing.
	/// </summary>
	public void ShowBanner(){
		if (!initialized) Initialize();
		if (bannerReady){
			bannerAd.Visible = true;
		}else if (bannerAd != null){
			bannerAd.Refresh();
			showBannerOnCached = true;
		}
	}

	public void HideBanner(){
		if (bannerAd != null) bannerAd.Visible = false;
	}

	public bool IsBannerVisible(){
		// Returns false before the banner has been created.
		return bannerAd != null && bannerAd.Visible;
	}

	/// <summary>
	/// Fills one AdDesc with settings for each platform, all anchored at the bottom; readiness
	/// arrives later through bannerCreatedCallback or the Ready event.
	/// </summary>
	private void initBanner(bool visible, bool testing)
	{
		AdDesc adDesc = new AdDesc();
		adDesc.Testing = testing;
		adDesc.Visible = visible;
		adDesc.EventCallback = bannerEventCallback;
		
		adDesc.Editor_AdAPI = AdAPIs.MillennialMediaAdvertising;
		adDesc.Editor_AdGravity = AdGravity.Bottom;
		adDesc.Editor_AdWidth = 256;
		adDesc.Editor_AdHeight = 32;
		adDesc.Editor_MillennialMediaAdvertising_APID = "EDITOR_MILLENNIAL_APID";
		adDesc.Editor_MillennialMediaAdvertising_AdGravity = AdGravity.Bottom;
		adDesc.Editor_GuiAdScale = 1.0f;
		
		adDesc.WP8_AdAPI = AdAPIs.AdMob;
		adDesc.WP8_AdMob_UnitID = "WP8_ADMOB_BANNER_UNIT_ID";
		adDesc.WP8_AdMob_AdGravity = AdGravity.Bottom;
		adDesc.WP8_AdMob_AdSize = WP8_AdMob_AdSize._320x50;
		
		adDesc.BB10_AdAPI = AdAPIs.MillennialMediaAdvertising;
		adDesc.BB10_MillennialMediaAdvertising_APID = "BB10_MILLENNIAL_APID";
		adDesc.BB10_MillennialMediaAdvertising_AdGravity = AdGravity.Bottom;
		adDesc.BB10_GuiAdScale = 2.0f;
		
		adDesc.iOS_AdAPI = AdAPIs.AdMob;
		adDesc.iOS_AdMob_AdGravity = AdGravity.Bottom;
		adDesc.iOS_AdMob_UnitID = "IOS_ADMOB_BANNER_UNIT_ID";
		adDesc.iOS_AdMob_AdSize = iOS_AdMob_AdSize._320x50;
		
		adDesc.Android_AdAPI = AdAPIs.AdMob;
		adDesc.Android_AdMob_UnitID = "ANDROID_ADMOB_BANNER_UNIT_ID";
		adDesc.Android_AdMob_AdGravity = AdGravity.Bottom;
		adDesc.Android_AdMob_AdSize = Android_AdMob_AdSize._320x50;
		
		bannerAd = AdManager.CreateAd(adDesc, bannerCreatedCallback);
	}
	
	private void initInterstitial(bool testing)
	{
		interstitialAd = InterstitialAdManager.CreateAd(
			new InterstitialAdDesc()
			{
				WP8_AdAPI = InterstitialAdAPIs.AdMob,
				WP8_AdMob_UnitID = "WP8_ADMOB_INTERSTITIAL_UNIT_ID",
				iOS_AdAPI = InterstitialAdAPIs.AdMob,
				iOS_AdMob_UnitID = "IOS_ADMOB_INTERSTITIAL_UNIT_ID",
				Android_AdAPI = InterstitialAdAPIs.AdMob,
				Android_AdMob_UnitID = "ANDROID_ADMOB_INTERSTITIAL_UNIT_ID",
				Testing = testing,
				EventCallback = interstitialEventCallback
			},
			interstitialCreatedCallback);
	}
	
	private void bannerCreatedCallback(bool succeeded)
	{
		// A failed creation leaves bannerReady false, so ShowBanner keeps taking the refresh path.
		bannerReady = succeeded;
	}
	
	private void bannerEventCallback(AdEvents adEvent, string eventMessage)
	{
		// Only Ready changes state; every event is logged when log is true.
		switch (adEvent)
		{
		case AdEvents.Ready:
			bannerReady = true;
			break;
		case AdEvents.FailedToReceive:
			break;
		case AdEvents.Clicked:
			break;
		}
		if (log) Debug.Log("adEvent:" + adEvent.ToString() + ":" + eventMessage);
	}
	
	private void interstitialCreatedCallback(bool success)
	{
		if (success)
		{
			if (log) Debug.Log("interstitialCreatedCallback InterstitialAd!");
			// Caching loads the ad; the Cached event it raises is what triggers Show below.
			interstitialAd.Cache();
		}
		else
		{
			Debug.LogError("Failed to create InterstitialAd!");
		}
	}
	
	private void interstitialEventCallback(InterstitialAdEvents adEvent, string eventMessage)
	{
		if (log) Debug.Log("interstitialEventCallback:" + adEvent);

		if (adEvent == InterstitialAdEvents.FailedToReceive){
			Debug.LogError(eventMessage);
		}
		
		// Show interstitial when it is ready.
		if (adEvent == InterstitialAdEvents.Cached){
			// Acts on the static interstitialAd, which is the most recently created one.
			interstitialAd.Show();
		}

		if (adEvent == InterstitialAdEvents.Shown){
			if (OnInterstitialShown != null) OnInterstitialShown();
		}
		else if (adEvent == InterstitialAdEvents.Destroyed){
			if (OnInterstitialClosed != null) OnInterstitialClosed(); //Pass along InterstitialClosed event to listeners if they are hooked up
		}
	}
	
	void Update(){
		if (bannerReady){
			if (showBannerOnCached){
				// The flag is cleared first, and ShowBanner with bannerReady true only sets
				// Visible, so the banner is shown once and not again on every frame.
				showBannerOnCached = false;
				ShowBanner();
			}
		}
	}
}
