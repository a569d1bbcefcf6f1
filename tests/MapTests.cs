/*
 * Exercises the map screen around a level. It covers the gates that decide whether
 * StartGameWithLevel may leave the map, what a completed or failed level does, and the transition
 * back with its ads and lives shop. It also checks the ambient systems: friend cars, walking
 * citizens and message polling. Map builds the scene and waits until user data, lives and the
 * player car's user id are all ready, since later steps read all three. The FB, ParseBackend,
 * BannerView, InterstitialAd and Chartboost members used here expose what the code posted or
 * showed, so the tests can inspect it.
 */
using System.Linq;
using System.Collections.Generic;
using ChartboostSDK;
using Facebook.Unity;
using GoogleMobileAds.Api;
using Parse;
using UnityEngine;
using Xunit;

public class MapTests
{
    /// <summary>
    /// Object resolves to UnityEngine.Object because System is not imported; FindObjectOfType
    /// returns the first active instance or null.
    /// </summary>
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    static MapAdapter Map()
    {
        GameScene.Build();
        Assert.True(EngineHost.RunUntil(() => ParseManager.user.isDataLoaded && LivesCounter.CurrentLife > 0 && Find<MapLogic>().playerCar.userId != null, 5));
        return Find<MapAdapter>();
    }

    /// <summary>
    /// First throws if the user's row has not been saved.
    /// </summary>
    static ParseObject Row() => ParseBackend.Rows(BackendManager.USER_DATA_TABLE_KEY).First(r => r.ObjectId == ParseManager.user.userData.ObjectId);

    /// <summary>
    /// With no gate closed, starting leaves the map. The gameplay layout appears, map music stops,
    /// the single banner created by ShowBanner is hidden and the map raycaster is off, with no
    /// logged error.
    /// </summary>
    [Fact]
    public void AllClearStartsTheLevelStopsMapMusicAndHidesTheBanner()
    {
        var map = Map();
        map.adController.ShowBanner();
        map.StartGameWithLevel();
        Assert.True(EngineHost.RunUntil(() => GameplayManager.instance.layoutManger.currentLayout != null, 5));
        EngineHost.Run(1);
        Assert.False(SoundManager.IsSoundPlaying(SoundClip.MapMusic));
        Assert.False(BannerView.Created.Single().Visible);
        Assert.False(map.mapGraphicRaycaster.enabled);
        Assert.Empty(Debug.Errors);
    }

    /// <summary>
    /// Each gate blocks the start and leaves levelWasStarted at 0. Level 167 opens Congratulations,
    /// a broken vehicle opens the recovery popup and no WiFi opens nothing. A StandBy challenge
    /// shows NewChallengePopup rather than a PopupManager popup; that case first saves a rival row
    /// and a Challenge and waits until the controller reports it.
    /// </summary>
    [Theory]
    [InlineData("end", "Congratulations")]
    [InlineData("broken", "ChallengeVehicleRecovery")]
    [InlineData("offline", null)]
    [InlineData("standby", null)]
    public void AClosedGateShowsItsPopupInsteadOfTheLevel(string gate, string popup)
    {
        var map = Map();
        var challenges = Find<ChallengeController>();
        if (gate == "end") Find<MapLogic>().currentLevel = 167;
        if (gate == "broken") ParseManager.user.AddBrokenVehicle(new ParseUserData.BrokenVehicle(ParseUserData.DefaultVehicle, 60, 5));
        if (gate == "offline") WiFiChecker.isReady = false;
        if (gate == "standby")
        {
            var rival = new ParseObject(BackendManager.USER_DATA_TABLE_KEY) { ["gameplayLevel"] = 3 };
            rival.SaveAsync();
            new Challenge { status = Challenge.ChallengeStatus.StandBy, statusUpdateDateTime = ParseUserData.Now(), challenger = rival, opponent = ParseManager.user.userData, levelsToBeat = 1, challengePresetId = "missile_small" }.SaveAsync();
            Assert.True(EngineHost.RunUntil(() => challenges.IsChallengeStandBy, 10));
        }
        map.StartGameWithLevel();
        Assert.Equal(popup, Find<PopupManager>().activePopup?.name);
        Assert.Equal(gate == "standby", challenges.NewChallengePopup.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("levelWasStarted"));
    }

    /// <summary>
    /// Completing level 5 fires NextLevel with 6, posts 6 as the Facebook score, saves it, and
    /// shows the one pending app request. The 7 pending coins are saved within two seconds, but at
    /// level 166 the Congratulations popup holds them back, so coins stay 0. The car ends on cell
    /// level + 1, capped at index 166.
    /// </summary>
    [Theory]
    [InlineData(5, null, 7)]
    [InlineData(166, "Congratulations", 0)]
    public void ACompletedLevelMovesTheCarScoresAndReleasesRewards(int level, string popup, int coins)
    {
        var map = Map();
        var logic = Find<MapLogic>();
        logic.currentLevel = level;
        FB.LogIn("me");
        FB.Entries("me/apprequests").Add(new Dictionary<string, object>());
        int fired = 0;
        RenreVia.Event<RenreVia.NextLevel>.OnFireEvent += e => fired = e.Level;
        StoreController.GiveCoinsPending(7);
        map.OnLevelCompleted();
        Assert.Equal(level + 1, fired);
        Assert.Equal(level + 1, FB.Entries("me/scores").Single()["score"]);
        Assert.Equal(level + 1, Row().Get<int>("gameplayLevel"));
        Assert.Equal(1, FacebookController.displayMessagesCount);
        Assert.Equal(popup, Find<PopupManager>().activePopup?.name);
        EngineHost.Run(2);
        Assert.Equal(coins, Row().Get<int>("coins"));
        Assert.False(logic.isCarMoving);
        Assert.Equal(logic.cells[System.Math.Min(level + 1, 166)].transform.position, logic.playerCar.transform.position);
    }

    /// <summary>
    /// A life taken with AddLivesPending is saved only when no popup is open: 5 becomes 4, while an
    /// open Congratulations leaves 5. wasLifeLost is set in both cases, and the car's y ends at 0.
    /// </summary>
    [Theory]
    [InlineData(false, 4)]
    [InlineData(true, 5)]
    public void AFailedLevelReleasesTheLostLifeOnceNoPopupIsOpen(bool popupOpen, int lives)
    {
        var map = Map();
        var car = Find<MapLogic>().playerCar;
        Find<MapLogic>().currentLevel = 4;
        Find<MapLocationManager>().UpdatePlayerLocation();
        LivesCounter.Instance.AddLivesPending(-1);
        if (popupOpen) Find<PopupManager>().PopupShow(PopupType.Congratulations);
        map.OnLevelFailed();
        Assert.True(map.wasLifeLost);
        EngineHost.Run(2);
        Assert.Equal(lives, Row().Get<int>("lives"));
        Assert.Equal(0, car.transform.position.y, 3);
    }

    /// <summary>
    /// Level 1 with full lives shows an interstitial and mutes sound but no banner. Level 2 with 0
    /// lives shows the ad, the banner and the LivesPopup, while level 2 with Purchase_NoADs set
    /// shows neither ad nor banner. In every case the map raycaster is turned back on.
    /// </summary>
    [Theory]
    [InlineData(1, 0, 5, true, false)]
    [InlineData(2, 0, 0, true, true)]
    [InlineData(2, 1, 5, false, false)]
    public void TheTransitionBackShowsAdsAndTheOutOfLivesShop(int level, int noAds, int lives, bool ad, bool banner)
    {
        var map = Map();
        Find<MapLogic>().currentLevel = level;
        PlayerPrefs.SetInt("Purchase_NoADs", noAds);
        LivesCounter.CurrentLife = lives;
        map.mapGraphicRaycaster.enabled = false;
        map.OnTransitionFinished();
        Assert.Equal(ad, InterstitialAd.Shown != null);
        Assert.Equal(ad, SoundManager.muteAll);
        Assert.Equal(banner, BannerView.Created.Any(b => b.Visible));
        Assert.Equal(lives == 0 ? "LivesPopup" : null, Find<PopupManager>().activePopup?.name);
        Assert.True(map.mapGraphicRaycaster.enabled);
    }

    /// <summary>
    /// Calls alternate between InterstitialAd and Chartboost, starting with InterstitialAd, with
    /// ResetInterstitial run before the second call. While either ad is on screen, sound is muted
    /// and the RandomFly flier is hidden; closing the ad restores both.
    /// </summary>
    [Fact]
    public void InterstitialsAlternateByCallAndMuteWhileOnScreen()
    {
        var ads = Map().adController;
        var flier = Find<RandomFly>().flier.gameObject;
        ads.ShowInterstitial();
        Assert.NotNull(InterstitialAd.Shown);
        Assert.True(SoundManager.muteAll && !flier.activeSelf);
        InterstitialAd.CloseShown();
        Assert.False(SoundManager.muteAll || !flier.activeSelf);
        ads.ResetInterstitial();
        ads.ShowInterstitial();
        Assert.Null(InterstitialAd.Shown);
        Assert.NotNull(Chartboost.Shown);
        Assert.True(SoundManager.muteAll && !flier.activeSelf);
        Chartboost.CloseShown();
        Assert.False(SoundManager.muteAll || !flier.activeSelf);
        ads.ShowInterstitial();
        Assert.NotNull(InterstitialAd.Shown);
    }

    /// <summary>
    /// ShowBanner followed by HideBanner leaves displayAds false, and a second ShowBanner makes the
    /// same single banner visible. Once Purchase_NoADs is 1, ShowBanner neither shows it nor sets
    /// displayAds, and BannerView.Created still holds only one banner.
    /// </summary>
    [Fact]
    public void TheBannerIsBuiltOnceShownAndHiddenButNeverWithNoAds()
    {
        var ads = Map().adController;
        var game = Find<GameController>();
        ads.ShowBanner();
        ads.HideBanner();
        Assert.False(game.displayAds);
        ads.ShowBanner();
        Assert.True(BannerView.Created.Single().Visible && game.displayAds);
        ads.HideBanner();
        PlayerPrefs.SetInt("Purchase_NoADs", 1);
        ads.ShowBanner();
        Assert.False(BannerView.Created.Single().Visible || game.displayAds);
    }

    /// <summary>
    /// The buttons show when the player's email is listed in AdminEmails and hide when the config
    /// fetch fails. The first button is set opposite to the expected result beforehand, so the
    /// assert proves SetButtonsEnabled changed it.
    /// </summary>
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void AdminButtonsFollowTheBackendConfig(bool fails, bool shown)
    {
        var map = Map();
        ParseManager.user.SetData("playerEmail", "a@b.c");
        ParseBackend.Config["AdminEmails"] = new List<object> { "a@b.c" };
        ParseBackend.ConfigFails = fails;
        map.buttons[0].gameObject.SetActive(!shown);
        map.Invoke("SetButtonsEnabled", 0);
        EngineHost.Run(0.1f);
        Assert.All(map.buttons, b => Assert.Equal(shown, b.gameObject.activeSelf));
    }

    /// <summary>
    /// With a 1-second interval, a request added while running is shown within 1.1 seconds. During
    /// a pause nothing is polled, and resuming counts the waiting request at once and opens the
    /// Messages popup.
    /// </summary>
    [Fact]
    public void MessagesArePolledUntilPauseAndShownOnResume()
    {
        var map = Map();
        map.messageUpdateInterval = 1;
        FB.LogIn("me");
        var requests = FB.Entries("me/apprequests");
        EngineHost.ApplicationPause(false);
        Assert.Null(Find<PopupManager>().activePopup);
        requests.Add(new Dictionary<string, object>());
        EngineHost.Run(1.1f);
        Assert.Equal(1, FacebookController.displayMessagesCount);
        EngineHost.ApplicationPause(true);
        requests.Add(new Dictionary<string, object>());
        EngineHost.Run(2);
        Assert.Equal(1, FacebookController.displayMessagesCount);
        EngineHost.ApplicationPause(false);
        Assert.Equal(2, FacebookController.displayMessagesCount);
        Assert.Equal("Messages", Find<PopupManager>().activePopup?.name);
    }

    /// <summary>
    /// Four rows at levels 3, 3, 0 and 200 compete for free cells. Only the first level-3 row gets
    /// a car, placed on cell 3, and exactly one friend car is active. The player car is the last
    /// child of objectsRoot, and scrolling to the friend ends with that car at y 0.
    /// </summary>
    [Fact]
    public void OtherPlayersTakeFreeCellsDrawnBehindLowerCarsAndTheMapScrollsToThem()
    {
        Map();
        var players = VehicleDatabase.instance.RandomPlayers;
        foreach (int level in new[] { 3, 3, 0, 200 })
        {
            var row = new ParseObject(BackendManager.USER_DATA_TABLE_KEY) { ["gameplayLevel"] = level, ["selectedVehicle"] = "a_car" };
            row.SaveAsync();
            players.Add(row);
        }
        var cars = Find<MapLocationManager>();
        cars.UpdateFriendsLocations();
        var car = cars.GetCarLogicForLevel(3);
        Assert.Equal(players[0].ObjectId, car.userId);
        Assert.Single(cars.friendCars, c => c.gameObject.activeSelf);
        Assert.Equal(cars.map.cells[3].transform.position, car.transform.position);
        var root = cars.map.objectsRoot;
        Assert.Equal(cars.map.playerCar.transform, root.GetChild(root.childCount - 1));
        bool done = false;
        Singleton<MapScroller>.Instance.ScrollToFriend(car.userId, () => done = true);
        Assert.True(EngineHost.RunUntil(() => done, 2));
        Assert.Equal(0, car.transform.position.y, 3);
    }

    /// <summary>
    /// Six citizens exist before OnNextPressed. Afterwards CitizenController holds 50 waypoint
    /// pairs, each with its reverse also present, and every walker has at least one end inside the
    /// vertical bounds. InitializationTime ends within 0.4 seconds, and ReleaseAll empties the pool
    /// within 5.
    /// </summary>
    [Fact]
    public void PrewarmFillsTheVisibleBandFromTwoWayPairsUntilReleaseAll()
    {
        var map = Map();
        Assert.True(EngineHost.RunUntil(() => Find<CitizenPool>().GetComponentsInChildren<Citizen>().Length == 6, 1));
        map.OnNextPressed();
        var c = Find<CitizenController>();
        Assert.Equal(50, c.WPPairs.Count);
        Assert.All(c.WPPairs, p => Assert.Contains(c.WPPairs, q => q.A == p.B && q.B == p.A));
        var walkers = Find<CitizenPool>().GetComponentsInChildren<Citizen>();
        Assert.Equal(6, walkers.Length);
        Assert.All(walkers, w => Assert.True(c.CheckInVerticalBounds(w.WaypointsPair.A.transform) || c.CheckInVerticalBounds(w.WaypointsPair.B.transform)));
        Assert.True(c.InitializationTime);
        EngineHost.Run(0.4f);
        Assert.False(c.InitializationTime);
        c.ReleaseAll();
        EngineHost.Run(5);
        Assert.Empty(Find<CitizenPool>().GetComponentsInChildren<Citizen>());
    }

    /// <summary>
    /// OnTriggerEnter is private, so it is called by reflection with the player car's collider. The
    /// next half-second step must equal the earlier step reversed, within 1e-4. Moving both
    /// waypoints to y 50 sends the walker off screen, after which the pool releases it and the
    /// count drops to 5.
    /// </summary>
    [Fact]
    public void ACitizenTurnsBackOnACarAndLeavesOffScreen()
    {
        Map().OnNextPressed();
        var pool = Find<CitizenPool>();
        var w = pool.GetComponentsInChildren<Citizen>()[0];
        var t = w.transform;
        EngineHost.Frame();
        var p0 = t.position;
        EngineHost.Frame(0.5f);
        var step = t.position - p0;
        typeof(Citizen).GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(w, new object[] { Find<MapLogic>().playerCar.CarCollider.ColliderComponent });
        p0 = t.position;
        EngineHost.Frame(0.5f);
        Assert.True(step.magnitude > 0.01f && (step - (p0 - t.position)).magnitude < 1e-4f);
        w.WaypointsPair.A.transform.position = w.WaypointsPair.B.transform.position = new Vector3(0, 50, 0);
        Assert.True(EngineHost.RunUntil(() => !pool.IsInUse(w), 6));
        Assert.Equal(5, Find<CitizenController>().CitizensCount);
    }

    /// <summary>
    /// LookAt targets the car position plus (x, y). Facing (-1, 1) flips the collider parent to x
    /// scale -1 with offset (0.4, 0.3), and facing (1, -1) gives offset (-0.4, -0.3). The (2, 2)
    /// box scale from SetBounds is unaffected in both cases.
    /// </summary>
    [Theory]
    [InlineData(-1, 1, -1, 1)]
    [InlineData(1, -1, -1, -1)]
    public void TheCarColliderMirrorsWithTheCarDirection(float x, float y, float scale, float sign)
    {
        Map();
        var car = Find<MapLogic>().playerCar;
        var box = (RectTransform)car.CarCollider.transform;
        car.CarCollider.SetBounds(new Vector2(0.4f, 0.3f), new Vector2(2, 2), 30);
        car.LookAt(car.transform.position - new Vector3(-x, -y, 0));
        Assert.Equal(new Vector3(scale, 1, 1), box.parent.localScale);
        Assert.Equal(new Vector2(sign * 0.4f, sign * 0.3f), box.anchoredPosition);
        Assert.Equal(new Vector3(2, 2, 1), box.localScale);
    }
}
