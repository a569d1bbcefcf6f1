/*
 * Drives the achievement system through a freshly built game scene: tests fire game events, step
 * the engine host and then read the manager's owned and pending lists, the active popup and the
 * backend rows. Every test starts with Loaded, and most effects of an event are visible only after
 * a Frame, so the order is always fire, step, assert. Answer fires batches of answered questions.
 * Copy builds the stored JSON form of an owned list with a chosen update time, which lets tests
 * plant competing local and cloud copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using RenreVia;
using UnityEngine;
using Xunit;

public class AchievementTests
{
    /// <summary>
    /// Fails at once if the new manager hasn't loaded within two simulated seconds, so no later
    /// assert reads a half-loaded list.
    /// </summary>
    static AchievementManager Loaded()
    {
        GameScene.Build();
        Assert.True(EngineHost.RunUntil(() => AchievementManager.Instance.IsLoaded, 2));
        return AchievementManager.Instance;
    }

    /// <summary>
    /// Fires QuestionAnswered events with indices 0 to count−1, all with the same other arguments;
    /// a count of 0 fires nothing.
    /// </summary>
    static void Answer(int count)
    {
        for (int i = 0; i < count; i++)
            new QuestionAnswered(i, default, 1f).FireEvent();
    }

    /// <summary>
    /// The id goes into both _achievements and _achievements2, and _updateTime is the time passed
    /// through ParseUserData.ToServerTime and formatted with the general "G" pattern, the value the
    /// load compares between copies.
    /// </summary>
    static string Copy(string id, DateTime time)
    {
        return "{\"_achievements\":[\"" + id + "\"],\"_achievements2\":[\"" + id + "\"],\"_updateTime\":\"" + ParseUserData.ToServerTime(time).ToString("G") + "\"}";
    }

    /// <summary>
    /// With popups off, ten answers unlock qconsequtive1 and quickanswers. Both are written to the
    /// backend row and to PlayerPrefs at once. Allowing popups then shows them one per Hide, and
    /// five more answers unlock nothing twice.
    /// </summary>
    [Fact]
    public void FastAnswersUnlockRewardsReleasedOneAtATimeAndNeverTwice()
    {
        var m = Loaded();
        var popups = UnityEngine.Object.FindObjectOfType<PopupManager>();
        PopupManager.AllowPopups = false;
        Answer(10);
        EngineHost.Frame();
        // Pending keeps unlock order, and nothing is shown while AllowPopups is false.
        Assert.Equal(new[] { "qconsequtive1", "quickanswers" }, m.PendingAchievements);
        Assert.Null(popups.activePopup);
        // A single row holding 10 quick answers shows that the save happens at unlock time, not
        // when a popup is shown, and that PlayerPrefs holds the same string.
        var row = ParseBackend.Rows(BackendManager.USER_DATA_TABLE_KEY).Single();
        Assert.Equal(10, row.Get<int>("Q_AnsweredQuick"));
        Assert.Contains("\"quickanswers\"]", row.Get<string>("AchievementsUnlocked"));
        Assert.Equal(PlayerPrefs.GetString("AchievementsUnlocked"), row.Get<string>("AchievementsUnlocked"));

        PopupManager.AllowPopups = true;
        // One simulated second with popups allowed shows the first pending unlock and removes it
        // from the queue; each Hide followed by a Frame brings the next.
        EngineHost.Run(1);
        var popup = Assert.IsType<AchievementPopup>(popups.activePopup);
        Assert.Equal("Third Time's A Charm", popup.nameText.text);
        Assert.Equal(new[] { "quickanswers" }, m.PendingAchievements);
        popup.Hide();
        EngineHost.Frame();
        Assert.Equal("Speedy Gonzalez", popup.nameText.text);
        Assert.EndsWith("quickanswers", popup.image.sprite.name);
        Assert.Empty(m.PendingAchievements);
        popup.Hide();

        // Five more answers must not add a third owned entry or reopen a popup, and 63 is the coin
        // total once the pending coins are released.
        Answer(5);
        EngineHost.Frame();
        Assert.Equal(2, m.OwnedAchievements.Count);
        Assert.Null(popups.activePopup);
        StoreController.ReleasePending(0);
        Assert.Equal(63, StoreController.Coins);
        Assert.Empty(Debug.Errors);
    }

    /// <summary>
    /// A negative age plants no copy. Trace: (1, 2) gives a local copy one hour old against a cloud
    /// copy two hours old, so local gameRated wins; (0, 0) is a tie, and the cloud wins it; (-1, 0)
    /// and (0, -1) each have a single copy. The winner becomes both owned and pending. Firing both
    /// events afterwards adds only the missing id, so the sorted list holds exactly two.
    /// </summary>
    [Theory]
    [InlineData(1, 2, false)]
    [InlineData(0, 0, true)]
    [InlineData(-1, 0, true)]
    [InlineData(0, -1, false)]
    public void OwnedListsLoadFromTheNewerCopyTheCloudOnATie(int localAge, int cloudAge, bool cloudWins)
    {
        var m = Loaded();
        PopupManager.AllowPopups = false;
        var now = DateTime.Now;
        if (localAge >= 0)
            PlayerPrefs.SetString("AchievementsUnlocked", Copy("gameRated", now.AddHours(-localAge)));
        if (cloudAge >= 0)
            ParseManager.user.SetData("AchievementsUnlocked", Copy("feedbackSent", now.AddHours(-cloudAge)));
        m.LoadAchievements();
        string won = cloudWins ? "feedbackSent" : "gameRated";
        Assert.Equal(new[] { won }, m.OwnedAchievements);
        Assert.Equal(new[] { won }, m.PendingAchievements);

        new GameRated().FireEvent();
        new FeedbackSent().FireEvent();
        EngineHost.Frame();
        Assert.Equal(new[] { "feedbackSent", "gameRated" }, m.OwnedAchievements.OrderBy(x => x));
    }

    /// <summary>
    /// Given a row, the list is read from that row's AchievementsUnlocked; without one, the list is
    /// empty here because this test unlocked nothing.
    /// </summary>
    [Fact]
    public void FriendsAchievementsAreReadFromTheFriendsRow()
    {
        var m = Loaded();
        var friend = new ParseObject(BackendManager.USER_DATA_TABLE_KEY);
        friend["AchievementsUnlocked"] = Copy("overtake", DateTime.Now);
        Assert.Equal(new[] { "overtake" }, m.GetOwnedAchievementsList(friend).Select(a => a.Id));
        Assert.Empty(m.GetOwnedAchievementsList());
    }

    /// <summary>
    /// Both the weekly and the all-time event get the same place. Place 0 unlocks alltimeranks1 and
    /// weeklyranks1, place 7 only alltimeranks5, and place 10 nothing.
    /// </summary>
    [Theory]
    [InlineData(0, "alltimeranks1 weeklyranks1")]
    [InlineData(7, "alltimeranks5")]
    [InlineData(10, "")]
    public void RankAchievementsUnlockOnlyInsideTheirRange(int place, string expected)
    {
        var m = Loaded();
        new WeeklyRankBuilt(place).FireEvent();
        new AlltimeRankBuilt(place).FireEvent();
        EngineHost.Frame();
        Assert.Equal(expected, string.Join(" ", m.OwnedAchievements.OrderBy(x => x)));
    }

    /// <summary>
    /// Stats come from one failure, twelve answers, three invites, one passed level and level 100,
    /// and each result is compared to three decimals. Worked values: totalanswers25 is 13/25 = 0.52
    /// and correctanswers20 is 12/20 = 0.6. firnedsInvited5 is 3/5 = 0.6, and friendsInvited2 would
    /// be 3/2 but is clamped to 1.0.
    /// </summary>
    [Theory]
    [InlineData("qconsequtive2", 0.48)]
    [InlineData("totalanswers25", 0.52)]
    [InlineData("correctanswers20", 0.6)]
    [InlineData("quickanswers", 1.0)]
    [InlineData("friendsInvited2", 1.0)]
    [InlineData("firnedsInvited5", 0.6)]
    [InlineData("earncoins", 1.0)]
    [InlineData("levelsonroll1", 0.2)]
    [InlineData("reachlastlevel", 0.599)]
    [InlineData("weeklyranks1", 0.0)]
    [InlineData("qconsequtive1", 0.0, true)]
    [InlineData("totalanswers25", 0.0, true)]
    [InlineData("correctanswers20", 0.0, true)]
    public void RulesTurnThePlayersStatsIntoClampedProgress(string id, double expected, bool noArgs = false)
    {
        var m = Loaded();
        new QuestionFailed(0).FireEvent();
        Answer(12);
        for (int i = 0; i < 3; i++)
            new FriendInvited().FireEvent();
        new LevelPassed(1, 300, 0).FireEvent();
        ParseManager.user.SetData("gameplayLevel", 100);
        new NextLevel(100).FireEvent();
        var a = m.GetUserAchievementsList().Single(x => x.Id == id);
        // With Args emptied, the three count rules return 0 instead of a ratio.
        if (noArgs)
            a.Args = new object[0];
        Assert.Equal(expected, a.CheckRule(a), 3);
    }

    /// <summary>
    /// 14400 simulated seconds is four hours. The rule reports less than 1 before that. Once the
    /// time has passed, it fires LongSession only while UserData is null: two calls fire it once,
    /// and a Frame later longsession is owned.
    /// </summary>
    [Fact]
    public void LongSessionFiresItsEventOnceFourHoursHavePassed()
    {
        var m = Loaded();
        var a = m.GetUserAchievementsList().Single(x => x.Id == "longsession");
        int fired = 0;
        Event<LongSession>.OnFireEvent += e => fired++;
        Assert.True(a.CheckRule(a) < 1);
        EngineHost.Frame(14400);
        a.UserData = new ParseObject(BackendManager.USER_DATA_TABLE_KEY);
        a.CheckRule(a);
        Assert.Equal(0, fired);
        a.UserData = null;
        Assert.Equal(1f, a.CheckRule(a));
        a.CheckRule(a);
        Assert.Equal(1, fired);
        EngineHost.Frame();
        Assert.Contains("longsession", m.OwnedAchievements);
    }

    /// <summary>
    /// GP_LevelsPassedOnRoll starts at 3. The test's listeners see 4 after LevelPassed and 0 after
    /// LevelFailed, each exactly once, so the stored count is already updated when they run.
    /// </summary>
    [Theory]
    [InlineData(true, 4)]
    [InlineData(false, 0)]
    public void EventVisitsFirstThenCallsEachListenerOnce(bool passed, int expected)
    {
        Loaded();
        ParseManager.user.SetData("GP_LevelsPassedOnRoll", 3);
        var seen = new List<int>();
        Action record = () => seen.Add(ParseManager.user.GetData<int>("GP_LevelsPassedOnRoll"));
        Event<LevelPassed>.OnFireEvent += e => record();
        Event<LevelFailed>.OnFireEvent += e => record();
        if (passed)
            new LevelPassed(1, 10, 0).FireEvent();
        else
            new LevelFailed(1).FireEvent();
        Assert.Equal(new[] { expected }, seen);
    }
}
