/*
 * Shows full-screen and banner ads from AdMob and Chartboost. Start caches a Chartboost
 * interstitial and requests an AdMob one. ShowInterstitial uses AdMob on even-numbered calls when
 * its ad has loaded, and Chartboost otherwise. Open and close events from both networks lead to
 * OnIterstitialShown and OnInterstitialClosed, which mute or unmute sound, notify RandomFly, keep
 * IsInterstitialShown up to date and resume or pause Everyplay recording. The banner is created on
 * first use and is never shown once a NoADs item is owned.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;
using GoogleMobileAds;
using ChartboostSDK;

public class AdController : MonoBehaviour
{
	#region fields
	/// <summary>
	/// Counts ShowInterstitial calls; its parity picks the network, so calls 0, 2 and 4 try AdMob
	/// and calls 1, 3 and 5 go to Chartboost.
	/// </summary>
	private int showNumber = 0;

	/// <summary>
	/// Null until Start runs; each RequestAdMobInterstitial call replaces it with a new object.
	/// </summary>
	private InterstitialAd interstitial;

	private AdRequest request; 

	private BannerView bannerView;

	private GameController _controller;	
	
	#endregion

	#region properties

	/// <summary>
	/// True from an interstitial's open event until its close event, whichever network showed it.
	/// </summary>
	public bool IsInterstitialShown { get; private set; }

	#endregion

    #region Creation

	void Start ()
    {
        InitChartboost();
        RequestAdMobInterstitial();
	}

	#endregion

	#region local methods

    /// <summary>
    /// The scene search runs on first access and its result is cached; while no GameController
    /// exists, the search repeats on every access.
    /// </summary>
    public GameController Controller
    {
        get
        {
            if (_controller == null)
            {
                _controller = GameObject.FindObjectOfType<GameController>();
            }
            return _controller;
        }       
    }

    public void RequestAdMob()
    {
        RequestAdMobInterstitial();
    }

    /// <summary>
    /// False before any request exists; only the AdMob ad is checked, so a ready Chartboost ad does
    /// not count.
    /// </summary>
    public bool IsInterstitialLoaded
    {
        get
        {
            if (interstitial != null)
            {
                return interstitial.IsLoaded();
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Both networks' close events end here, so unmuting and resetting state don't depend on which
    /// network showed the ad.
    /// </summary>
    protected void OnInterstitialClosed()
    {
        SoundManager.muteAll = false;
        Singleton<RandomFly>.Instance.OnGameplayLeave();
        IsInterstitialShown = false;
        if (Everyplay.IsRecording())
        {
            Everyplay.PauseRecording();
        }
    }

    protected void OnIterstitialShown()
    {
        SoundManager.muteAll = true;
        Singleton<RandomFly>.Instance.OnGameplayEnter();
        IsInterstitialShown = true;
        if (Everyplay.IsPaused())
        {
            Everyplay.ResumeRecording();
        }
    }

    /// <summary>
    /// Example: with showNumber 2 and a loaded AdMob ad, AdMob shows; with 3, or with 2 and nothing
    /// loaded, Chartboost is asked. The counter advances either way, so a missed AdMob turn is not
    /// retried.
    /// </summary>
    public void ShowInterstitial()
    {       
        if (interstitial.IsLoaded() && showNumber % 2 == 0)
        {
           interstitial.Show();
        }
        else
        {
            ShowChartboostInterstitial();
        }
        showNumber++;
    }

    /// <summary>
    /// Destroys the current AdMob ad before requesting a new one; DestroyAdmobInterstitial also
    /// re-caches Chartboost.
    /// </summary>
    public void ResetInterstitial()
    {
        DestroyAdmobInterstitial();
        RequestAdMobInterstitial();
    }

    public void ShowBanner()
    {
        if (StoreController.GetItemAmount(PurchaseType.NoADs) > 0)
        {
            Debug.LogWarning("No ads purchased");
            return;
        }
        ShowAdMobBanner();
    }

    public void HideBanner()
    {
        HideAdMobBanner();
    }
    #endregion

    #region chartboost
    private void InitChartboost()
    {
        CacheChartboostInterstitial();

        Chartboost.didCloseInterstitial += HandledidCloseInterstitial;
        Chartboost.didDisplayInterstitial += HandledidDisplayInterstitial;
    }

    private void HandledidDisplayInterstitial (CBLocation obj)
    {
        OnIterstitialShown();
    }

    private void HandledidCloseInterstitial (CBLocation obj)
    {
        OnInterstitialClosed();
    }

    private void CacheChartboostInterstitial()
    {
        Chartboost.cacheInterstitial(CBLocation.Default);
    }

    private void ShowChartboostInterstitial()
    {
        Chartboost.showInterstitial(CBLocation.Default);
    }
    #endregion

    #region AdMob

    private String adBannerId
    {
        get
        {
            string id = @"ADMOB_BANNER_UNIT_ID";

            return id;
        }       
    }

    /// <summary>
    /// The first call builds a smart-size banner at the bottom and starts loading it; later calls
    /// only show the existing view. Either way the controller is told that ads are displayed before
    /// any load finishes.
    /// </summary>
    private void ShowAdMobBanner()
    {
        if (bannerView == null)
        {  
            AdSize smartBanner = AdSize.SmartBanner;
            bannerView = new BannerView(adBannerId, smartBanner, AdPosition.Bottom);


            AdRequest request = new AdRequest.Builder().Build();
            bannerView.LoadAd(request);

            // Loading or opening reports the banner as displayed; closing or failing to load
            // reports it as hidden.
            bannerView.OnAdLoaded += HandleBannerViewShown;
            bannerView.OnAdOpening += HandleBannerViewShown;
            bannerView.OnAdClosed += HandleBannerViewClosed;
			bannerView.OnAdFailedToLoad += HandleBannerViewClosed;

            Controller.SetDisplayAds(true);
        }
        else
        {
            bannerView.Show();
            Controller.SetDisplayAds(true);
        }
    }

    /// <summary>
    /// Does nothing before a banner exists, leaving the controller's flag unchanged.
    /// </summary>
    private void HideAdMobBanner()
    {
        if (bannerView != null)
        {
            bannerView.Hide();
            Controller.SetDisplayAds(false);
        }
    }

	private String adUnitId
	{
		get
		{
            string id = @"ADMOB_INTERSTITIAL_UNIT_ID";
			return id;
		}		
	}

    /// <summary>
    /// Open and close handlers are attached to each new object, because the previous ad is dropped
    /// rather than reused.
    /// </summary>
    private void RequestAdMobInterstitial()
    {
        interstitial = new InterstitialAd(adUnitId);

        request = new AdRequest.Builder().Build();
        interstitial.LoadAd(request);

        interstitial.OnAdClosed += new EventHandler<EventArgs>(HandleAdClosed);
        interstitial.OnAdOpening += new EventHandler<EventArgs>(HandleAdOpened);
    }

    private void HandleAdOpened(object sender, EventArgs e)
    {
        OnIterstitialShown();
    }

    private void HandleAdClosed(object sender, EventArgs e)
    {
        OnInterstitialClosed();
    }

    private void HandleBannerViewShown(object sender, EventArgs e)
    {
        Controller.SetDisplayAds(true);
    }

    private void HandleBannerViewClosed(object sender, EventArgs e)
    {
        Controller.SetDisplayAds(false);
    }

    private void DestroyAdmobInterstitial()
    {       
        if (interstitial != null)
        {
            interstitial.Destroy();
        }
        CacheChartboostInterstitial();
    }

    private void ShowAdMobInterstitial()
    {
        if (interstitial.IsLoaded())
        {
            interstitial.Show();
        }
    }
    #endregion
}
