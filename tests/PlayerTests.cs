/*
 * These tests drive the player's saved state through a built game scene and the fake backend:
 * remote config flags and admin checks, lives with their refill timer and "lives full" push,
 * pending rewards, coin spending, reuse of the saved user-data row across runs, and broken-vehicle
 * recovery. Each test calls GameScene.Build first, which gives it a fresh scene, then waits with
 * EngineHost.RunUntil until the data has loaded. Changes are staged as pending amounts and applied
 * by a release call, and the tests check both the in-memory counters and the columns of the
 * backend row. Clock-sensitive cases run under a fixed non-UTC zone and restore the zone
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class PlayerTests
{
    /// <summary>
    /// Returns the first user-data row in the fake backend; these tests assume the scene keeps
    /// exactly one such row.
    /// </summary>
    static ParseObject Row() => ParseBackend.Rows(BackendManager.USER_DATA_TABLE_KEY)[0];

    /// <summary>
    /// Waits until user data has loaded and the lives counter has filled to its maximum, and fails
    /// the test otherwise, so later lives arithmetic starts from a full count.
    /// </summary>
    static void Loaded()
    {
        Assert.True(EngineHost.RunUntil(() => ParseManager.user.isDataLoaded && LivesCounter.CurrentLife == LivesCounter.MaxLives, 2));
    }

    [Fact]
    public void ConfigLoadsAdminsAndFlagsAndTellsTheAdmin()
    {
        GameScene.Build();
        ParseBackend.Config["AdminEmails"] = new List<object> { "boss@x.io" };
        ParseBackend.Config["AppleReview"] = true;
        ParseBackend.Config["WaitForAdminCheck"] = true;
        // Config is fetched asynchronously, so the test waits for both config and user data before
        // reading the flags.
        Assert.True(EngineHost.RunUntil(() => Config.IsLoaded && ParseManager.user.isDataLoaded, 2));
        Assert.True(Config.AppleReview && Config.WaitForAdminCheck);
        Assert.True(Config.IsAdmin("boss@x.io"));
        // The admin match is case-sensitive: the same address with a capital letter is refused.
        Assert.False(Config.IsAdmin("Boss@x.io"));
        // With no argument IsAdmin checks the player's own email, which is still unset here, so it
        // fails until playerEmail is written below.
        Assert.False(Config.IsAdmin());

        ParseManager.user.SetData("playerEmail", "boss@x.io");
        Assert.True(Config.IsAdmin());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ConfigFallsBackToNoAdminsAndFalseFlags(bool fails)
    {
        GameScene.Build();
        // Runs once with a failing fetch and once with a successful fetch of malformed values: a
        // string where a list belongs and a non-boolean flag.
        ParseBackend.ConfigFails = fails;
        ParseBackend.Config["AdminEmails"] = "boss@x.io";
        ParseBackend.Config["WaitForAdminCheck"] = "soon";
        // The wait ends as soon as AdminEmails is non-null, so even a failed fetch must leave an
        // empty list rather than null.
        Assert.True(EngineHost.RunUntil(() => Config.AdminEmails != null, 2));
        Assert.Empty(Config.AdminEmails);
        Assert.False(Config.AppleReview || Config.WaitForAdminCheck || Config.IsAdmin("boss@x.io"));
        // IsLoaded tells the two cases apart: it is true only when the fetch itself succeeded,
        // even though the values were unusable.
        Assert.Equal(!fails, Config.IsLoaded);
    }

    /// <summary>
    /// Seconds until a notification's send_after time. The "zz" specifier reads the signed hour of
    /// the offset and the literal '00' consumes the minutes, so "... GMT+0300" parses with a +3
    /// hour offset.
    /// </summary>
    static double DueIn(OneSignal.Notification n) => (DateTimeOffset.ParseExact((string)n.Data["send_after"], "ddd MMM dd yyyy HH:mm:ss 'GMT'zz'00'", CultureInfo.CurrentCulture) - DateTimeOffset.Now).TotalSeconds;

    [Fact]
    public void LostLivesBlockPlayUntilOneComesBackAndTheirPushIsDueWhenTheyAreFull()
    {
        GameScene.Build();
        Loaded();
        // PlayerID is filled in asynchronously, and the push below must be addressed to it.
        Assert.True(EngineHost.RunUntil(() => PlayerPrefs.GetString("PlayerID") != "", 1));
        // Losing 4 of 5 lives leaves 1 and schedules the first refill push.
        LivesCounter.Instance.AddLivesPending(-4);
        LivesCounter.Instance.ReleasePending();
        var first = Assert.Single(OneSignal.Notifications);
        // A further loss is only pending, so play is still allowed until ReleasePending applies it
        // and the row reaches 0.
        LivesCounter.Instance.AddLivesPending(-1);
        Assert.True(LivesCounter.Instance.CanPlay());
        LivesCounter.Instance.ReleasePending();
        Assert.Equal(0, Row().Get<int>("lives"));
        var map = Object.FindObjectOfType<MapAdapter>();
        map.StartGameWithLevel();
        // Starting a level with no lives opens the lives shop instead, and its reason text names
        // the empty count.
        var shop = Assert.IsType<LivesPopup>(Object.FindObjectOfType<PopupManager>().activePopup);
        Assert.Equal("You are out of lives", shop.reasonText.TextComponent.text);

        var push = OneSignal.Notifications.Last();
        // The new push replaces the first one, which is cancelled, and its id is stored under
        // PushID.
        Assert.True(first.Cancelled && !push.Cancelled);
        Assert.Equal(new[] { PlayerPrefs.GetString("PlayerID") }, push.Data["include_player_ids"]);
        Assert.Equal(PlayerPrefs.GetString("PushID"), push.Id);
        Assert.Equal("Your lives are full!", ((Dictionary<string, string>)push.Data["headings"])["en"]);
        // At 1200 seconds per life, 5 missing lives make the push due in 6000 seconds; the
        // 2-second slack covers time spent by the test.
        Assert.InRange(DueIn(push), 5 * 1200 - 2, 5 * 1200);

        // One second short of a single refill interval, play is still blocked; two more seconds
        // bring the first life back.
        EngineHost.Run(1199, 1f);
        Assert.False(LivesCounter.Instance.CanPlay());
        EngineHost.Run(2, 1f);
        Assert.Equal(1, Row().Get<int>("lives"));
        shop.Hide();
        map.StartGameWithLevel();
        // With a life restored and the shop hidden, the level starts and the gameplay layout
        // appears.
        Assert.True(EngineHost.RunUntil(() => GameplayManager.instance.layoutManger.currentLayout != null, 5));
    }

    [Fact]
    public void ASceneRebuiltFromTheSavedRowCountsTheTimeAwayTowardTheLives()
    {
        GameScene.Build();
        Loaded();
        // 3 lives lost leaves 2, and the saved row records when the next life is due.
        LivesCounter.Instance.AddLivesPending(-3);
        LivesCounter.Instance.ReleasePending();
        var saved = Row();
        // Runs during the scene reset: it writes a fresh row that copies the saved lives and moves
        // the refill time 45 minutes earlier, then points UserDataId at that row so the rebuilt
        // scene loads it.
        Action reopened = () =>
        {
            var row = new ParseObject(BackendManager.USER_DATA_TABLE_KEY) { ["lives"] = saved["lives"], ["livesRefillTime"] = saved.Get<DateTime>("livesRefillTime").AddMinutes(-45) };
            row.SaveAsync();
            PlayerPrefs.SetString("UserDataId", row.ObjectId);
        };
        EngineHost.Resetting += reopened;
        // The handler is removed in finally so that later builds are not redirected to this row.
        try { GameScene.Build(); }
        finally { EngineHost.Resetting -= reopened; }
        // 45 minutes away at 20 minutes per life gives 2 lives back (2 becomes 4), with 5 minutes
        // already spent toward the next one, so the next life is due in 15 minutes (900 s).
        Assert.True(EngineHost.RunUntil(() => LivesCounter.CurrentLife == 4, 1));
        EngineHost.Run(899, 1f);
        // At 899 seconds the count is still 4; two more seconds push it past 900 and the row is
        // full at 5.
        Assert.Equal(4, LivesCounter.CurrentLife);
        EngineHost.Run(2, 1f);
        Assert.Equal(5, Row().Get<int>("lives"));
    }

    /// <summary>
    /// Reasons by lives left: a full counter (0 pending) offers more lives, 2 left reports a lost
    /// life, and 0 left reports running out.
    /// </summary>
    [Theory]
    [InlineData(0, "Get more lives")]
    [InlineData(-3, "You lost a life")]
    [InlineData(-5, "You are out of lives")]
    public void LivesShopTellsWhyFromTheLivesLeft(int pending, string reason)
    {
        GameScene.Build();
        Loaded();
        LivesCounter.Instance.AddLivesPending(pending);
        LivesCounter.Instance.ReleasePending();
        Object.FindObjectOfType<MapAdapter>().OpenLivesShop();
        var shop = Assert.IsType<LivesPopup>(Object.FindObjectOfType<PopupManager>().activePopup);
        Assert.Equal(reason, shop.reasonText.TextComponent.text);
    }

    /// <summary>
    /// -2 from 5 gives 3; -9 clamps at 0; +4 clamps at the maximum of 5.
    /// </summary>
    [Theory]
    [InlineData(-2, 3)]
    [InlineData(-9, 0)]
    [InlineData(4, 5)]
    public void LivesReleaseOnceWithinZeroAndMax(int pending, int expected)
    {
        GameScene.Build();
        Loaded();
        LivesCounter.Instance.AddLivesPending(pending);
        LivesCounter.Instance.ReleasePending();
        // A second release applies nothing, because the pending amount is consumed by the first.
        LivesCounter.Instance.ReleasePending();
        Assert.Equal(expected, LivesCounter.CurrentLife);
        Assert.Equal(expected, Row().Get<int>("lives"));
    }

    [Fact]
    public void PendingRewardsAreGrantedOnce()
    {
        GameScene.Build();
        Loaded();
        StoreController.GiveCoinsPending(30);
        StoreController.GiveHintsPending(2);
        StoreController.GiveDonutsPending(1, false);
        var map = Object.FindObjectOfType<MapAdapter>();
        // The second call grants nothing more, so each pending amount is applied once.
        map.TryReleasePending();
        map.TryReleasePending();
        var row = Row();
        Assert.Equal(new[] { 30, 2, 1 }, new[] { StoreController.Coins, StoreController.Hints, StoreController.Donuts });
        // The row also carries its defaults: full lives and gameplay level 0.
        Assert.Equal(new[] { 30, 2, 1, 5, 0 }, new[] { "coins", "hints", "donuts", "lives", "gameplayLevel" }.Select(k => row.Get<int>(k)));
    }

    /// <summary>
    /// Skip costs 25 coins: a balance of 24 refuses the purchase and keeps the coins, while 25 pays
    /// and leaves 0.
    /// </summary>
    [Theory]
    [InlineData(24, false, 24)]
    [InlineData(25, true, 0)]
    public void SkipSpendsCoinsOnlyWhenTheBalanceCovers(int coins, bool paid, int left)
    {
        GameScene.Build();
        Loaded();
        StoreController.GiveCoinsPending(coins);
        // The coins are released at once so the balance exists before Pay is called.
        StoreController.ReleasePending(0f);
        Assert.Equal(paid, GameplayManager.instance.powerupManager.Pay(PowerupType.Skip));
        Assert.Equal(left, Row().Get<int>("coins"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ALaterRunLoadsTheKeptRowOrMakesANewOne(bool kept)
    {
        GameScene.Build();
        Loaded();
        string id = ParseManager.user.userData.ObjectId;
        StoreController.GiveCoinsPending(7);
        // The coins are saved to the current row before the user object is replaced.
        EngineHost.OnMain(() => StoreController.ReleasePending(0f));
        // A stored id that names no row forces the next load to create a new row.
        if (!kept) PlayerPrefs.SetString("UserDataId", "gone");
        // A fresh ParseUserData stands for a later run; Load is invoked on the main thread as the
        // engine would call it.
        ParseManager.user = new ParseUserData();
        EngineHost.OnMain(ParseManager.user.Load);
        Assert.True(EngineHost.RunUntil(() => ParseManager.user.isDataLoaded, 1));
        Assert.Equal(kept, ParseManager.user.userData.ObjectId == id);
        Assert.Equal(kept ? 7 : 0, StoreController.Coins);
        // A lost row is not deleted: the new one is added beside it, making 2.
        Assert.Equal(kept ? 1 : 2, ParseBackend.Rows(BackendManager.USER_DATA_TABLE_KEY).Count);
        // Whichever row was loaded, its id is written back to UserDataId for the next run.
        Assert.Equal(ParseManager.user.userData.ObjectId, PlayerPrefs.GetString("UserDataId"));
    }

    /// <summary>
    /// Positive seconds put recovery in the future and -1 puts it in the past. The selected vehicle
    /// is a_car; adding a_car a second time replaces its earlier entry, which is why the list then
    /// holds 1 entry instead of 2.
    /// </summary>
    [Theory]
    [InlineData(60, "b_bike", 60, true)]
    [InlineData(-1, "b_bike", 60, false)]
    [InlineData(60, "a_car", -1, false)]
    [InlineData(-1, "a_car", 60, true)]
    public void SelectedVehicleIsBrokenUntilItsRecoveryTime(int carSeconds, string vehicle, int seconds, bool broken)
    {
        GameScene.Build();
        Loaded();
        string tz = System.Environment.GetEnvironmentVariable("TZ");
        // "Etc/GMT-3" is UTC+3 (the sign is inverted in these zone names). The check must hold
        // while local time differs from UTC, and clearing the cached zone data makes .NET read the
        // new TZ.
        System.Environment.SetEnvironmentVariable("TZ", "Etc/GMT-3");
        System.TimeZoneInfo.ClearCachedData();
        try
        {
            ParseManager.user.AddBrokenVehicle(new ParseUserData.BrokenVehicle("a_car", carSeconds, 5));
            ParseManager.user.AddBrokenVehicle(new ParseUserData.BrokenVehicle(vehicle, seconds, 5));
            ParseManager.user.SaveUserData();
            Assert.Equal(broken, ParseManager.user.IsBrokenVehicle(Row()));
            Assert.Equal(vehicle == "a_car" ? 1 : 2, ParseManager.user.GetBrokenVehicles(Row()).Count);
        }
        finally
        {
            // Restores the previous zone, even after a failed assert, so other tests run under the
            // usual clock.
            System.Environment.SetEnvironmentVariable("TZ", tz);
            System.TimeZoneInfo.ClearCachedData();
        }
    }
}
