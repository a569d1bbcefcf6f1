/*
 * Runs the level map: starting a level, handling success or failure, and returning to the map.
 * StartGameWithLevel checks lives, network, Facebook readiness, the vehicle and canStartLevel. It
 * then opens a challenge popup, hands the level to GameplayManager, or shows whatever popup
 * explains the block. OnLevelCompleted clears canStartLevel and advances MapLogic, which calls
 * AcceptStartLevel back to reopen it. OnTransitionFinished restores map input after a failure and
 * shows ads. UpdateMessages reschedules itself to poll Facebook messages.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Facebook.MiniJSON;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GoogleMobileAds.Api;
using Facebook.Unity;
using Parse;
using System.Threading.Tasks;

public class MapAdapter : MonoBehaviour {

    public delegate void CarControlDelegate();

	/// <summary>
	/// Holds AcceptStartLevel, set in Awake, and is passed to MapLogic.GoToTheNextLevel.
	/// </summary>
	CarControlDelegate StartLevelDelegate;

	/// <summary>
	/// Set by OnLevelCompleted and cleared by OnLevelFailed; OnTransitionFinished uses it to tell
	/// which way play ended.
	/// </summary>
	protected bool isLevelSuccess = false;
    /// <summary>
    /// Gate for starting a level: cleared when a level completes, set again by AcceptStartLevel,
    /// and forced true while a challenge is active.
    /// </summary>
    bool canStartLevel = true;

	private MapLogic mapLogic;

    private PopupManager popups;

    private LivesCounter lifeCounter;

    public GraphicRaycaster mapGraphicRaycaster;

    [HideInInspector]
    public bool wasLifeLost = false;
    

    public AdController adController;

    public float messageUpdateInterval = 10f;

    #region admin functions
    /// <summary>
    /// Becomes true only on a matching admin email; nothing in this class sets it back to false.
    /// </summary>
    protected bool isAdmin = false;
    protected bool useSnow = false;

    public UnityEngine.UI.Button[] buttons;


    /// <summary>
    /// Returns early until the player's data is loaded, then looks for the stored email among the
    /// config's AdminEmails.
    /// </summary>
    public void CheckAdminFunctions()
    {
        if (!ParseManager.user.isDataLoaded)
            return;

        string myMail = ParseManager.user.GetData<string>("playerEmail");
        // The config callback runs asynchronously on the main thread, so isAdmin may still be
        // false right after this call returns; the callback shows the buttons to an admin.
        ParseConfig.GetAsync().ContinueWith(t =>
        {
            if (t.IsFaulted)
            {    
                Debug.Log(t.Exception);
            
                // On a failed fetch every admin button is hidden, whatever isAdmin holds.
                for (int i =0 ; i < buttons.Length; i++)
                {
                    buttons[i].gameObject.SetActive(false);
                }   
            }
            else
            {
                var config = t.Result;
                var adminEmails = config.Get<List<System.Object>>("AdminEmails");
                // Entries are compared by ToString; a match anywhere sets isAdmin, and a non-match
                // never clears it.
                for (int i =0; i < adminEmails.Count; i++)
                {
                    if (myMail == adminEmails[i].ToString())
                    {
                        isAdmin = true;
                    }
                }
                for (int i = 0; isAdmin && i < buttons.Length; i++)
                {
                    buttons[i].gameObject.SetActive(true);
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }
    #endregion
	
	public void StartGameWithLevel()
	{		
        // From level 167 on, no level starts; the Congratulations popup opens instead.
        if (mapLogic.currentLevel >= 167)
        {
            popups.PopupShow(PopupType.Congratulations);
            return;
        }

        bool isFBReady = true;
        // Only logged-in players wait for their Facebook user to load.
        if (FB.IsLoggedIn && !FacebookController.isUserLoaded)
        {
            isFBReady = false;
        }

        bool isNetworkReady = WiFiChecker.isReady;
		bool canPlay = LivesCounter.Instance.CanPlay();
        bool isVehicleBroken = ParseManager.user.IsBrokenVehicle(ParseManager.user.userData);

        // This overrides the gate that OnLevelCompleted clears, so its StartGameWithLevel call can
        // start the next challenge level.
        if (Singleton<ChallengeController>.Instance.IsChallengeActive)
            canStartLevel = true;

        // A challenge on stand-by passes the same checks but opens the new-challenge popup instead
        // of starting play.
        if (canStartLevel && canPlay && isNetworkReady && isFBReady && !isVehicleBroken && Singleton<ChallengeController>.Instance.IsChallengeStandBy)
        {
            Singleton<ChallengeController>.Instance.OnChallengeNewPopup();
        }
        else if (canStartLevel && canPlay && isNetworkReady && isFBReady && !isVehicleBroken)
        {
            // Polling stops and map input is disabled for the level; a later UpdateMessages call
            // restarts polling.
            CancelInvoke("UpdateMessages");
            mapGraphicRaycaster.enabled = false;

            PlayerPrefs.SetInt("levelWasStarted", 1);
            // The first delegate resets interstitials for players without NoADs, refreshes
            // friends' vehicles and challenge data, and releases citizens; the second reports
            // whether friends' vehicles are still being fetched.
            GameplayManager.instance.StartGameWithLevel(mapLogic.currentLevel, delegate
            {
                if (StoreController.GetItemAmount(PurchaseType.NoADs) == 0)
                {
                    adController.ResetInterstitial();
                }

                VehicleDatabase.instance.UpdateFriendsVehicles();
                Singleton<ChallengeController>.Instance.Manager.Load();

                Singleton<CitizenController>.Instance.InitializationTime = true;
                Singleton<CitizenController>.Instance.ReleaseAll();
            }, delegate { return VehicleDatabase.instance.IsGettingFriendsVehicles; });
            SoundManager.StopSound(SoundClip.MapMusic, true);

            Singleton<RandomFly>.Instance.OnGameplayEnter();           
        }
        else if (isVehicleBroken)
        {
            popups.PopupShow(PopupType.ChallengeVehicleRecovery);
        }
		else if (!canPlay)
		{
            LivesPopup.reason = LivesPopup.ShowReason.OutOfLives;
            popups.PopupShow(PopupType.LiveShop);
		}
        else if (!isNetworkReady)
        {            
            Debug.Log("---> no wifi, can't StartGameWithLevel()");
            Debug.Log("MAP ADAPTER CHECK CONNECTION");
            WiFiChecker.CheckConnection();            
        }       

        // Runs after every branch, blocked ones included, so any start attempt hides the banner
        // for players without NoADs.
        if (StoreController.GetItemAmount(PurchaseType.NoADs) == 0)
        {
            adController.HideBanner();
        }    
	}

	
	/// <summary>
	/// Citizens are released before the completion logic runs; the coroutine ends their
	/// initialization window 0.3 s later.
	/// </summary>
	public void OnNextPressed()
	{
        Singleton<CitizenController>.Instance.InitializationTime = true;
        Singleton<CitizenController>.Instance.ReleaseAll();

        OnLevelCompleted();
        StartCoroutine(CitizensInitialization());
        FindObjectOfType<MapLocationManager>().UpdateLocations();
       
	}

    /// <summary>
    /// Restarts map music with a fade. The level advances only if the gate was open: at 166 or
    /// above Congratulations opens and the level is pinned to 167, so for example 166 becomes 167.
    /// Below that, MapLogic moves on. Progress is then saved with the resulting level.
    /// </summary>
    public void OnLevelCompleted()
    {
    	SoundManager.StopSound(SoundClip.MapMusic, true);
		SoundManager.PlaySound(SoundClip.MapMusic, true, true, 1f);

		Singleton<RandomFly>.Instance.OnGameplayLeave();
		
        isLevelSuccess = true;

        // Clearing the gate here means a second completion before AcceptStartLevel runs won't
        // advance the level again.
        if (canStartLevel)
        {
            mapGraphicRaycaster.enabled = true;
            canStartLevel = false;

            if (mapLogic.currentLevel >= 166)
            {
                popups.PopupShow(PopupType.Congratulations);
                mapLogic.currentLevel = 167;
            }
            else
            {
                mapLogic.GoToTheNextLevel(StartLevelDelegate);
            }
        }

        if (FB.IsLoggedIn)
        {
            FacebookController.SetMyScore(mapLogic.currentLevel);
        }
       
        ParseManager.user.SetGameData(mapLogic.currentLevel, -1, -1, -1, LivesCounter.CurrentLife, true);

        var evt = new RenreVia.NextLevel(mapLogic.currentLevel);
        evt.FireEvent();

        FindObjectOfType<MapLocationManager>().UpdatePlayerLocation();

        wasLifeLost = false;

        UpdateMessages();

		// In a challenge the next level starts at once; otherwise pending store items are released
		// after 1.5 s.
		if(Singleton<ChallengeController>.Instance.IsChallengeActive)
		{
			StartGameWithLevel();
        }
		else
		{
            Invoke("TryReleasePending", 1.5f);
        }
    }

    /// <summary>
    /// Runs after a delay and skips the release while a popup is open; nothing here retries it.
    /// </summary>
    public void TryReleasePending()
    {
        if (popups.activePopup == null)
        {
            StoreController.ReleasePending(0.01f);
        }
    }

    public void TryReleaseLives()
    {
        if (popups.activePopup == null)
        {
            LivesCounter.Instance.ReleasePending();
        }
    }

    public IEnumerator CitizensInitialization()
    {
        Singleton<CitizenController>.Instance.Prewarm();
        yield return new WaitForSeconds(0.3f);
        Singleton<CitizenController>.Instance.InitializationTime = false;
    }

    /// <summary>
    /// Mirrors the completion path for a loss but leaves the level and canStartLevel unchanged;
    /// pending lives are released after 1.5 s if no popup is open.
    /// </summary>
    public void OnLevelFailed()
    {
        Debug.Log("LEVEL FAILED");
        SoundManager.StopSound(SoundClip.MapMusic, true);
        SoundManager.PlaySound(SoundClip.MapMusic, true, true, 1f);

        Singleton<RandomFly>.Instance.OnGameplayLeave();

        Invoke("TryReleaseLives", 1.5f);

        mapLogic.OnLevelFailed();

        if (FB.IsLoggedIn)
        {
            FindObjectOfType<MapLocationManager>().UpdateFriendsLocations();
        }

        isLevelSuccess = false;
        wasLifeLost = true;
        UpdateMessages();
    }

    /// <summary>
    /// Example: at MaxLives the reason is GetMoreLives, at 0 or below it is OutOfLives, and
    /// anything between gives LostLife.
    /// </summary>
    public void OpenLivesShop()
    {
        if (LivesCounter.CurrentLife >= LivesCounter.MaxLives)
        {
            LivesPopup.reason = LivesPopup.ShowReason.GetMoreLives;
        }
        else if (LivesCounter.CurrentLife <= 0)
        {
            LivesPopup.reason = LivesPopup.ShowReason.OutOfLives;
        }
        else
        {
            LivesPopup.reason = LivesPopup.ShowReason.LostLife; 
        }

        popups.PopupShow(PopupType.LiveShop);
    }

    /// <summary>
    /// After a failure, input and the start gate come back here, since no next-level callback runs;
    /// with no lives left the shop opens. Outside a challenge, players without NoADs always get the
    /// interstitial, and the banner too from level 2 on.
    /// </summary>
    public void OnTransitionFinished()
    {
        if (!isLevelSuccess)
        {           
            mapGraphicRaycaster.enabled = true;
            AcceptStartLevel();

            if (LivesCounter.CurrentLife == 0)
            {
                LivesPopup.reason = LivesPopup.ShowReason.OutOfLives;
                popups.PopupShow(PopupType.LiveShop);
            }
        }

        if (StoreController.GetItemAmount(PurchaseType.NoADs) == 0 && !Singleton<ChallengeController>.Instance.IsChallengeActive)
        {
			adController.ShowInterstitial();
			if (mapLogic.currentLevel > 1)
			{
				adController.ShowBanner();
			}
        }

        UpdateMessages();
        Debug.Log("ON TRANSITION FINISHED");

        WiFiChecker.CheckConnection();
    }

    public void SetButtonsEnabled()
    {
        CheckAdminFunctions();

        // Reads isAdmin before the asynchronous check in CheckAdminFunctions has finished, so this
        // shows the buttons at once only to an admin already found.
        if (isAdmin)
        {
            for (int i =0; i < buttons.Length; i++)
            {
                buttons[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Sets level 160 and runs the completion path; since 160 is below 166, the map moves on to the
    /// next level if the gate is open.
    /// </summary>
    public void MoveToEnd()
    {
        mapLogic.currentLevel = 160;
        OnLevelCompleted();
    }

    /// <summary>
    /// Also called after a failed level. It stops the car, sorts map objects after 0.2 s and
    /// reopens the start gate.
    /// </summary>
    private void AcceptStartLevel()
    {
        mapLogic.isCarMoving = false;
        mapLogic.Invoke("SortObjects", 0.2f);

        canStartLevel = true;
    }

    /// <summary>
    /// Cancelling before invoking keeps a single pending poll, so calls from many paths don't stack
    /// timers.
    /// </summary>
    public void UpdateMessages()
    {
        if (FB.IsLoggedIn)
        {
            FacebookController.LoadMessages();
        }
        CancelInvoke("UpdateMessages");
        Invoke("UpdateMessages", messageUpdateInterval); 
    }

    /// <summary>
    /// Registers this map with GameplayManager when one exists; the raycaster found here replaces
    /// any assigned in the Inspector.
    /// </summary>
    void Awake()
    {
        if (GameplayManager.instance != null)
        {
            GameplayManager.instance.map = this;
        }
        mapLogic = FindObjectOfType<MapLogic>();
        popups = FindObjectOfType<PopupManager>();
        lifeCounter = FindObjectOfType<LivesCounter>();
        mapGraphicRaycaster = GetComponentInChildren<GraphicRaycaster>();

        StartLevelDelegate = AcceptStartLevel;
    }

    /// <summary>
    /// On resume, pending Facebook messages open a popup only while a level can be started. Polling
    /// stops while paused and restarts at once on resume.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
       
        if (!pause && canStartLevel && FacebookController.displayMessagesCount > 0)
        {
            popups.PopupShow(PopupType.Messages);
        }

        if (pause)
        {
            CancelInvoke("UpdateMessages");
        }
        else
        {
            CancelInvoke("UpdateMessages");
            UpdateMessages();
        }
    }
	
}
