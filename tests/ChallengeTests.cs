/*
 * Plays challenge flows end to end on a built scene: rows are written into the in-memory
 * ParseBackend, and simulated time is advanced through EngineHost until the ChallengeController
 * and its Manager react. Player creates opponents, Master builds an outgoing challenge through
 * ChallengeMaster, and Row saves a challenge in any direction, status and age. Stored re-reads a
 * row from the backend, so asserts see what was persisted rather than the local object. Actions
 * that must run inside the main loop go through OnMain, which queues them and steps one frame.
 * Sent pushes are read back from OneSignal.Notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;
using S = Challenge.ChallengeStatus;

public class ChallengeTests
{
    /// <summary>
    /// These shortcuts are evaluated on every use, so after Boot rebuilds the scene they refer to
    /// its new controller, manager and markers.
    /// </summary>
    static ChallengeController C => Singleton<ChallengeController>.Instance;
    static ChallengeManager M => C.Manager;
    static ParseObject Me => ParseManager.user.userData;
    static ChallengeMarker[] Markers => UnityEngine.Object.FindObjectsOfType<ChallengeMarker>();

    /// <summary>
    /// Row and Master read Me, so the player's data must be loaded first; the test fails if that
    /// takes more than one simulated second.
    /// </summary>
    static void Boot()
    {
        GameScene.Build();
        Assert.True(EngineHost.RunUntil(() => ParseManager.user.isDataLoaded, 1));
    }

    static void Loaded() => Assert.True(EngineHost.RunUntil(() => !M.IsLoading, 3));

    static void OnMain(Action a)
    {
        EngineHost.OnMain(a);
        EngineHost.Frame();
    }

    /// <summary>
    /// The first save assigns ObjectId, which is copied into ParseObjectId and saved again. The
    /// oneSignalId is "sig" plus the level, so Player(6) receives pushes as sig6.
    /// </summary>
    static ParseObject Player(int level)
    {
        var p = new ParseObject(BackendManager.USER_DATA_TABLE_KEY) { ["gameplayLevel"] = level, ["selectedVehicle"] = "a_car", ["oneSignalId"] = "sig" + level };
        p.SaveAsync();
        p["ParseObjectId"] = p.ObjectId;
        p.SaveAsync();
        return p;
    }

    static ChallengeMaster Master(ParseObject to, string preset = "missile_medium")
    {
        var m = UnityEngine.Object.FindObjectOfType<ChallengeMaster>();
        m.InitChallenge();
        m.SetChallengeParams(C.Challenges.TryGetById(preset, 0));
        m.SetOpponentParam(to, false);
        return m;
    }

    /// <summary>
    /// If mine is true, the current player is the challenger and other is the opponent; if false,
    /// Master is given Me as the opponent and other becomes the challenger.
    /// </summary>
    static Challenge Row(ParseObject other, bool mine, S status, double ago = 0, int time = 0, int start = 0)
    {
        var c = Master(mine ? other : Me).NewChallenge;
        c.challenger = mine ? Me : other;
        c.status = status;
        // ago backdates the status change in seconds against ParseUserData.Now, so ago 20.1 with
        // time 100 leaves about 79.9 seconds on the clock.
        c.statusUpdateDateTime = ParseUserData.Now().AddSeconds(-ago);
        c.challengeTime = time;
        c.startLevel = start;
        c.SaveAsync();
        return c;
    }

    static Challenge Stored(Challenge c) => (Challenge)ParseBackend.Rows("Challenge").First(r => r.ObjectId == c.ObjectId);

    /// <summary>
    /// Only the first id in include_player_ids of each recorded notification is compared.
    /// </summary>
    static bool PushedTo(string signalId) => OneSignal.Notifications.Any(n => ((List<string>)n.Data["include_player_ids"])[0] == signalId);

    /// <summary>
    /// CreateChallenges makes one unsaved copy per id (ObjectId null, levelsToBeat 3), even for the
    /// unknown "gone", whose opponent row reports no data. Saving then stores a StandBy row worth
    /// 600 coins and keeps the push id under NewChallenge_&lt;id&gt;; that push targets sig4.
    /// </summary>
    [Fact]
    public void MasterSendsChallengeToOpponentWithPush()
    {
        Boot();
        var opp = Player(4);
        var m = Master(opp, "missile_big");
        List<ParseObject> copies = null, opps = null;
        m.CreateChallenges(new List<string> { opp.ObjectId, "gone" }, (c, o) => { copies = c; opps = o; });
        Assert.True(EngineHost.RunUntil(() => copies != null, 1));
        Assert.Equal(new[] { opp.ObjectId, "gone" }, copies.Cast<Challenge>().Select(c => c.opponent.ObjectId));
        Assert.Equal(new[] { true, false }, opps.Select(o => o.IsDataAvailable));
        Assert.All(copies.Cast<Challenge>(), c => Assert.Equal((3, null), (c.levelsToBeat, c.ObjectId)));
        OnMain(() => m.StartCoroutine(m.SaveChallenge()));
        Assert.True(EngineHost.RunUntil(() => PlayerPrefs.HasKey("NewChallenge_" + m.NewChallenge.ObjectId), 1));
        var row = Stored(m.NewChallenge);
        Assert.Equal((S.StandBy, opp.ObjectId, Me.ObjectId, 600), (row.status, row.opponent.ObjectId, row.challenger.ObjectId, row.coinsReward));
        var push = OneSignal.Notifications.Single(n => n.Id == PlayerPrefs.GetString("NewChallenge_" + row.ObjectId));
        Assert.Equal(new[] { "sig4" }, push.Data["include_player_ids"]);
    }

    /// <summary>
    /// A challenge from Player(6) with 1 second per question, 2 per level and one level to beat.
    /// After acceptance it is stored Active with challengeTime 5, and the expire-soon notice
    /// appears with 3 to 4 seconds left. At expiry the row turns OpponentFail, the player's a_car
    /// is broken with its own push, and sig6 is notified.
    /// </summary>
    [Fact]
    public void IncomingChallengeIsTakenUpWarnedAndExpires()
    {
        Boot();
        PlayerPrefs.SetInt("pushSettings", 1);
        var c = Row(Player(6), false, S.StandBy);
        c.secondsPerQuestion = 1;
        c.secondsPerLevel = 2;
        c.levelsToBeat = 1;
        c.SaveAsync();
        Assert.True(EngineHost.RunUntil(() => C.IsChallengeStandBy, 3));
        Assert.Equal("STANDBY", M.ActiveChallenge.AssociatedChallengeMarker.StatusText.text);
        OnMain(C.OnChallengeNewPopup);
        Assert.True(C.NewChallengePopup.activeSelf);
        Assert.Equal("Get to level 2 before time runs out to avoid the missile.", C.NewChallengeText.TextComponent.text);
        OnMain(C.OnNewChallengeAccepted);
        Assert.True(EngineHost.RunUntil(() => C.IsChallengeActive, 1));
        Assert.Equal(C.NewChallengeText.TextComponent.text, C.Timer.DescriptionText.TextComponent.text);
        // The timer has already run a little since acceptance, so it is checked as a range below
        // the stored 5 seconds.
        Assert.InRange(M.ChallengeTimer, 4.1f, 5f);
        Assert.Equal((S.Active, 5, 1), (Stored(c).status, Stored(c).challengeTime, Stored(c).targetLevel));
        Assert.True(EngineHost.RunUntil(() => C.Notice.gameObject.activeSelf, 300));
        Assert.Equal("challenge_expire_soon", C.Notice.text);
        Assert.InRange(M.ChallengeTimer, 3f, 4f);
        Assert.True(EngineHost.RunUntil(() => M.ActiveChallenge == null, 300));
        Assert.Equal(S.OpponentFail, Stored(c).status);
        Assert.True(ParseManager.user.IsBrokenVehicle(Me));
        Assert.Contains(OneSignal.Notifications, n => n.Id == PlayerPrefs.GetString("Broken_a_car"));
        Assert.True(PushedTo("sig6"));
    }

    /// <summary>
    /// The challenge starts at level 3. Passing level 3 leaves it Active with gameplayLevel 0,
    /// while passing level 4 turns it OpponentSuccess with gameplayLevel 5; the 0.1 second run lets
    /// the save land before Stored is read.
    /// </summary>
    [Theory]
    [InlineData(3, S.Active, 0)]
    [InlineData(4, S.OpponentSuccess, 5)]
    public void PassingLevelBeforeTargetBeatsChallenge(int passed, S status, int level)
    {
        Boot();
        var c = Row(Player(6), false, S.Active, start: 3);
        Assert.True(EngineHost.RunUntil(() => C.IsChallengeActive, 3));
        OnMain(() => new RenreVia.LevelPassed(passed, 0, 0).FireEvent());
        EngineHost.Run(0.1f);
        Assert.Equal((status, level), (Stored(c).status, ParseManager.user.GetData<int>("gameplayLevel")));
    }

    /// <summary>
    /// Plays a real round from map level 2 with one level to beat. Every question gets its right
    /// answer, and afterwards the challenge is OpponentSuccess, with both the map and the stored
    /// user row on level 3.
    /// </summary>
    [Fact]
    public void BeatingAChallengeInARoundLeavesThePlayerOnItsTargetLevel()
    {
        Boot();
        PlayerPrefs.SetInt("Purchase_NoADs", 1);
        C.Map.currentLevel = 2;
        var c = Row(Player(6), false, S.Active, start: 2);
        c.levelsToBeat = 1;
        c.SaveAsync();
        Assert.True(EngineHost.RunUntil(() => C.IsChallengeActive, 3));
        EngineHost.OnMain(UnityEngine.Object.FindObjectOfType<MapAdapter>().StartGameWithLevel);
        var gm = GameplayManager.instance;
        Assert.True(EngineHost.RunUntil(() => gm.layoutManger.currentLayout != null, 5));
        // Each question gets two simulated seconds after the answer and one after Continue, for as
        // many questions as level 2's setup allows.
        for (int i = 0; i < gm.GetSetupForLevel(2).MaxQuestions; i++)
        {
            EngineHost.OnMain(() => gm.OnAnswerButtonPressed(gm.questionManager.GetQuestion(gm.currentQuestion).rightAnswer));
            EngineHost.Run(2);
            EngineHost.OnMain(gm.gameplayLayout.OnContinuePressed);
            EngineHost.Run(1);
        }
        Assert.True(EngineHost.RunUntil(() => gm.layoutManger.currentLayout == null, 5));
        EngineHost.Run(3);
        Assert.Equal(S.OpponentSuccess, Stored(c).status);
        Assert.Equal((3, 3), (C.Map.currentLevel, ParseBackend.Rows(BackendManager.USER_DATA_TABLE_KEY).First(r => r.ObjectId == Me.ObjectId).Get<int>("gameplayLevel")));
    }

    /// <summary>
    /// onMap is 10 seconds old and queued 5, so onMap is the one shown first. Cancelling both must
    /// notify each opponent, clear all markers and the standby state, and keep the popup closed
    /// when a game starts. A new row afterwards must still become the active challenge without
    /// logged errors.
    /// </summary>
    [Fact]
    public void IncomingChallengesCancelledInTheQueueOrOnTheMapAreReleasedAndTheNextStillComesIn()
    {
        Boot();
        var onMap = Row(Player(6), false, S.StandBy, ago: 10);
        var queued = Row(Player(7), false, S.StandBy, ago: 5);
        Assert.True(EngineHost.RunUntil(() => C.IsChallengeStandBy && !M.IsLoading, 3));
        Assert.Equal(onMap.ObjectId, M.ActiveChallenge.ObjectId);
        foreach (var c in new[] { onMap, queued })
        {
            c.status = S.Canceled;
            c.SaveAsync();
        }
        Assert.True(EngineHost.RunUntil(() => Stored(queued).opponentNotified && Stored(onMap).opponentNotified, 8));
        Assert.True(EngineHost.RunUntil(() => !M.IsLoading, 1));
        EngineHost.Frame();
        Assert.Empty(Markers);
        Assert.False(C.IsChallengeStandBy);
        UnityEngine.Object.FindObjectOfType<MapAdapter>().StartGameWithLevel();
        Assert.False(C.NewChallengePopup.activeSelf);
        Assert.Equal(S.Canceled, Stored(onMap).status);
        var next = Row(Player(8), false, S.StandBy);
        Assert.True(EngineHost.RunUntil(() => M.ActiveChallenge?.ObjectId == next.ObjectId, 8));
        Assert.Empty(Debug.Errors);
    }

    /// <summary>
    /// Three own StandBy challenges. The marker on cell 7 is pressed, one row expires and another
    /// is accepted with 600 seconds. Once things settle, a single marker is left on cell 0, and the
    /// 150 coins match the refund in CancellingOwnStandbyChallengeRefundsIt.
    /// </summary>
    [Fact]
    public void OwnChallengesCancelledOrExpiredLoseTheirMarkersForGood()
    {
        Boot();
        Row(Player(7), true, S.StandBy);
        var expiring = Row(Player(8), true, S.StandBy);
        var accepted = Row(Player(9), true, S.StandBy);
        Loaded();
        EngineHost.Frame();
        OnMain(Markers.Single(m => m.transform.position.Equals(C.Map.cells[7].transform.position)).OnPressed);
        expiring.status = S.Expired;
        expiring.SaveAsync();
        accepted.status = S.Active;
        accepted.statusUpdateDateTime = ParseUserData.Now();
        accepted.challengeTime = 600;
        accepted.SaveAsync();
        Assert.True(EngineHost.RunUntil(() => Stored(expiring).challengerNotified, 8));
        EngineHost.Run(8);
        Assert.Equal(C.Map.cells[0].transform.position, Markers.Single().transform.position);
        StoreController.ReleasePending(0);
        Assert.Equal(150, StoreController.Coins);
    }

    /// <summary>
    /// An own OpponentFail row starts a recording with the top and bottom bars hidden. When the
    /// ChallengeResult popup opens, recording has stopped and the bars are back. Its thumbnail
    /// display starts on textures[0] and reaches textures[1] within four seconds.
    /// </summary>
    [Fact]
    public void AMissileHitIsRecordedUntilItsResultShowsTheRecordingsThumbnails()
    {
        Boot();
        var bars = C.Map.scaler;
        Row(Player(7), true, S.OpponentFail);
        Assert.True(EngineHost.RunUntil(() => Everyplay.IsRecording(), 15));
        Assert.False(bars.currentTopBar.activeSelf || bars.currentBottomBar.activeSelf);
        Assert.True(EngineHost.RunUntil(() => C.Popups.activePopup is ChallengeResult, 15));
        Assert.False(Everyplay.IsRecording());
        Assert.True(bars.currentTopBar.activeSelf && bars.currentBottomBar.activeSelf);
        var display = C.Popups.activePopup.GetComponentInChildren<EveryplayThumbnailDisplay>();
        var textures = UnityEngine.Object.FindObjectOfType<EveryplayThumbnails>().thumbnailTextures;
        Assert.Same(textures[0], display.Underlay.sprite.texture);
        Assert.True(EngineHost.RunUntil(() => display.Underlay.sprite.texture == textures[1], 4));
    }

    /// <summary>
    /// With 5 donuts, avoiding succeeds: 5 − 2 leaves 3, the row becomes OpponentSuccess and the
    /// opponent is notified. With 1 donut, it stays StandBy, the donut is kept and the no-donuts
    /// notice shows. Neither case leaves a popup open.
    /// </summary>
    [Theory]
    [InlineData(5, S.OpponentSuccess, 3, false)]
    [InlineData(1, S.StandBy, 1, true)]
    public void AvoidingMissileCostsDonuts(int donuts, S status, int left, bool notice)
    {
        Boot();
        ParseManager.user.SetData("donuts", donuts);
        var c = Row(Player(6), false, S.StandBy);
        Assert.True(EngineHost.RunUntil(() => C.IsChallengeStandBy, 3));
        OnMain(C.OnNewChallengeAvoided);
        EngineHost.Run(8);
        Assert.Equal((status, !notice, left, notice), (Stored(c).status, Stored(c).opponentNotified, StoreController.Donuts, C.Notice.text == "challenge_avoid_no_donuts"));
        Assert.Null(C.Popups.activePopup);
    }

    /// <summary>
    /// An Active row 1000 seconds old turns OpponentFail. The damage follows the selected vehicle:
    /// a_car 3600 seconds and 2 lives, a_taxi 2700 and 2, a_truck 3600 and 1. The broken vehicle's
    /// recovery time equals the stored seconds.
    /// </summary>
    [Theory]
    [InlineData("a_car", 3600, 2)]
    [InlineData("a_taxi", 2700, 2)]
    [InlineData("a_truck", 3600, 1)]
    public void OverdueChallengeBreaksTheSelectedVehicle(string vehicle, int seconds, int lives)
    {
        Boot();
        ParseManager.user.SetData("selectedVehicle", vehicle);
        var c = Row(Player(6), false, S.Active, ago: 1000);
        Assert.True(EngineHost.RunUntil(() => Stored(c).status == S.OpponentFail, 60));
        Assert.Equal((vehicle, seconds, lives), (Stored(c).vehicleId, Stored(c).vehicleDamageSeconds, Stored(c).livesDamage));
        Assert.Equal(seconds, ParseManager.user.GetBrokenVehicles(Me).Single().RecoveryDurationSeconds);
    }

    /// <summary>
    /// Rows use challengeTime 100 and start level 3. Active 20.1 seconds ago leaves 79.9, shown as
    /// 01:1x; 90.1 ago leaves 9.9, shown as 00:0x in the ending colour. StandBy sits on cell 7,
    /// Player(7)'s gameplayLevel, and Active on start cell 3. Expired gets no marker and is marked
    /// challengerNotified.
    /// </summary>
    [Theory]
    [InlineData(S.StandBy, 0, "STANDBY", false, 7)]
    [InlineData(S.Active, 20.1, "01:1", false, 3)]
    [InlineData(S.Active, 90.1, "00:0", true, 3)]
    [InlineData(S.Expired, 0, null, false, 0)]
    public void OwnChallengesComeBackWithMarkers(S status, double ago, string text, bool ending, int level)
    {
        Boot();
        var c = Row(Player(7), true, status, ago, 100, 3);
        Loaded();
        EngineHost.Frame();
        var marker = Markers.SingleOrDefault();
        Assert.Equal(text == null, Stored(c).challengerNotified);
        Assert.Equal(text == null, marker == null);
        if (marker == null) return;
        Assert.StartsWith(text, marker.StatusText.text);
        Assert.Equal<Color>(ending ? marker.StatusEndingBackgroundColor : marker.StatusNormalBackgroundColor, marker.StatusBackground.color);
        Assert.Equal(C.Map.cells[level].transform.position, marker.transform.position);
    }

    /// <summary>
    /// All three opponents are on level 0, yet the markers spread over cells 0, 1 and 2, one each.
    /// </summary>
    [Fact]
    public void MarkersTakeFreeLevels()
    {
        Boot();
        Row(Player(0), false, S.StandBy);
        Row(Player(0), true, S.StandBy);
        Row(Player(0), true, S.StandBy);
        Loaded();
        Assert.Equal(3, Markers.Length);
        Assert.Equal(new[] { 0, 1, 2 }, Markers.Select(m => Array.FindIndex(C.Map.cells, l => l.transform.position.Equals(m.transform.position))).OrderBy(i => i));
    }

    /// <summary>
    /// The stored status is changed after the marker was built. If it is still StandBy, pressing
    /// cancels the row and its push and refunds 150 coins. If it is already Active, the press
    /// fails: the push stays, no coins come back, a notice shows and the marker remains.
    /// </summary>
    [Theory]
    [InlineData(S.StandBy, S.Canceled, 150, false)]
    [InlineData(S.Active, S.Active, 0, true)]
    public void CancellingOwnStandbyChallengeRefundsIt(S server, S status, int coins, bool error)
    {
        Boot();
        var m = Master(Player(7));
        OnMain(() => m.StartCoroutine(m.SaveChallenge()));
        Loaded();
        var c = (Challenge)ParseBackend.Rows("Challenge").Single();
        c.status = server;
        c.SaveAsync();
        var push = OneSignal.Notifications.Single();
        Assert.True(Markers.Single().GetComponentInChildren<UnityEngine.UI.Button>().interactable);
        OnMain(Markers.Single().OnPressed);
        EngineHost.Run(0.1f);
        StoreController.ReleasePending(0);
        Assert.Equal((status, !error, coins, error), (Stored(c).status, push.Cancelled, StoreController.Coins, C.Notice.gameObject.activeSelf));
        Assert.Equal(error, Markers.Length == 1);
    }

    /// <summary>
    /// Opponent success pays 300 coins, 2 hints and 1 donut. Opponent failure costs 2 lives, 5 to
    /// 3. A challenger whose missile hit gets 300 coins, and one whose target escaped gets nothing.
    /// The amounts count only after the pending releases, and the side shown the result is marked
    /// notified.
    /// </summary>
    [Theory]
    [InlineData(false, S.OpponentSuccess, "challenge_result_opponent_success", "+300 +2 +1", "300 2 1 5")]
    [InlineData(false, S.OpponentFail, "challenge_result_opponent_fail", "-2", "0 0 0 3")]
    [InlineData(true, S.OpponentFail, "challenge_result_challenger_success", "+300", "300 0 0 5")]
    [InlineData(true, S.OpponentSuccess, "challenge_result_challenger_fail", "", "0 0 0 5")]
    public void ResultIsReleasedAfterExplosion(bool mine, S status, string caption, string shown, string after)
    {
        Boot();
        var c = Row(Player(7), mine, status);
        Assert.True(EngineHost.RunUntil(() => C.Popups.activePopup is ChallengeResult, 15));
        var r = (ChallengeResult)C.Popups.activePopup;
        Assert.Equal(caption, r.caption.text);
        Assert.Equal(shown, string.Join(" ", new[] { r.coinsText, r.hintsText, r.donutsText, r.livesText }.Where(t => t.gameObject.activeSelf).Select(t => t.text)));
        StoreController.ReleasePending(0);
        LivesCounter.Instance.ReleasePending();
        Assert.Equal(after, $"{StoreController.Coins} {StoreController.Hints} {StoreController.Donuts} {LivesCounter.CurrentLife}");
        Assert.True(mine ? Stored(c).challengerNotified : Stored(c).opponentNotified);
    }

    /// <summary>
    /// The second result stays pending while the first popup is open, even after five seconds, and
    /// appears only after Hide; 600 coins are the two 300 rewards.
    /// </summary>
    [Fact]
    public void ResultsAreReleasedOneAtATime()
    {
        Boot();
        Row(Player(7), false, S.OpponentSuccess);
        Row(Player(8), false, S.OpponentSuccess);
        Assert.True(EngineHost.RunUntil(() => C.Popups.activePopup is ChallengeResult, 15));
        EngineHost.Run(5);
        Assert.True(M.IsPendingChallenges);
        OnMain(C.Popups.activePopup.Hide);
        Assert.True(EngineHost.RunUntil(() => !M.IsPendingChallenges && C.Popups.activePopup is ChallengeResult, 5));
        StoreController.ReleasePending(0);
        Assert.Equal(600, StoreController.Coins);
    }

    /// <summary>
    /// 34.1 seconds in, the timer shows 00:4x with the bar at 0.4 to 0.5. At 74.1 it shows 00:0x at
    /// 0.88 to 0.98 in the ending colour. The marker mirrors the timer's text.
    /// </summary>
    [Theory]
    [InlineData(34.1, "00:4", 0.4f, false)]
    [InlineData(74.1, "00:0", 0.88f, true)]
    public void GameplayTimerCountsDown(double ago, string text, float progress, bool ending)
    {
        Boot();
        Row(Player(7), false, S.Active, ago);
        Assert.True(EngineHost.RunUntil(() => C.IsChallengeActive, 3));
        EngineHost.Frame();
        var t = C.Timer;
        Assert.StartsWith(text, t.TimerText.text);
        Assert.Equal(t.TimerText.text, M.ActiveChallenge.AssociatedChallengeMarker.StatusText.text);
        Assert.InRange(t.ProgressBar.localScale.x, progress, progress + 0.1f);
        Assert.Equal<Color>(ending ? t.EndingProgressColor : t.NormalProgressColor, t.ProgressBarImage.color);
    }

    /// <summary>
    /// A known id is found directly and the reward is ignored; an unknown id falls back to a preset
    /// by reward, so "gone" with 250 gives missile_medium.
    /// </summary>
    [Theory]
    [InlineData("missile_big", 0, "missile_big")]
    [InlineData("gone", 250, "missile_medium")]
    public void PresetIsFoundByIdOrClosestReward(string id, int reward, string found)
    {
        Boot();
        Assert.Equal(found, C.Challenges.TryGetById(id, reward).Id);
    }
}
