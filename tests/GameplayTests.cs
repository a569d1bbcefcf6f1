/*
 * Drives whole quiz levels through the live scene built by GameScene.Build. It steps simulated
 * time with EngineHost and checks both the on-screen layout and the rows written to ParseBackend.
 * Every test starts through Play, which waits for user data and lives to load, forces the saved
 * level, coins and hints, and waits until the gameplay layout is current and the clouds have
 * stopped hiding. Answer and Continue advance the clock after each press so animations and
 * coroutines settle before assertions run. Saved reads the stored user row, so its asserts see
 * what reached the backend rather than in-memory counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Parse;
using UnityEngine;
using Xunit;
using State = AnswerButton.State;

public class GameplayTests
{
    /// <summary>
    /// Order matters here. SetGameData runs only after isDataLoaded is true, so the loaded values
    /// cannot overwrite it, and MapLogic.currentLevel is set before StartGameWithLevel so the
    /// forced level is the one launched. Each wait gives up after 5 seconds of simulated time and
    /// fails the test through Assert.True.
    /// </summary>
    static GameplayManager Play(int level, int coins = 0, int hints = 0)
    {
        GameScene.Build();
        Assert.True(EngineHost.RunUntil(() => ParseManager.user.isDataLoaded && LivesCounter.CurrentLife > 0, 5));
        ParseManager.user.SetGameData(level, coins, hints, -1, -1, true);
        UnityEngine.Object.FindObjectOfType<MapLogic>().currentLevel = level;
        var gm = GameplayManager.instance;
        UnityEngine.Object.FindObjectOfType<MapAdapter>().StartGameWithLevel();
        Assert.True(EngineHost.RunUntil(() => gm.layoutManger.currentLayout == gm.gameplayLayout && !gm.clouds.isHiding, 5));
        return gm;
    }

    /// <summary>
    /// Gives the index of the correct button for the question on screen. Wrong answers in these
    /// tests use (Right + 1) % 4, which stays within 0..3; for example, right answer 3 gives button
    /// 0.
    /// </summary>
    static int Right(GameplayManager gm) => gm.questionManager.GetQuestion(gm.currentQuestion).rightAnswer;

    /// <summary>
    /// One second of simulated time after the press lets the result screen appear before the caller
    /// inspects it.
    /// </summary>
    static void Answer(GameplayManager gm, int button)
    {
        gm.answerButtons[button].OnButtonPressed();
        EngineHost.Run(1);
    }

    /// <summary>
    /// Presses Continue twice in a row. The tests depend on this giving exactly one advance: three
    /// Continue calls in the first test move through questions 0, 1 and 2 and fire a single
    /// LevelPassed event.
    /// </summary>
    static void Continue(GameplayManager gm)
    {
        gm.gameplayLayout.OnContinuePressed();
        gm.gameplayLayout.OnContinuePressed();
        EngineHost.Run(0.5f);
    }

    /// <summary>
    /// Single throws if the user's row is missing or duplicated, so a save that creates a second
    /// row also fails the test. Convert.ToInt32 accepts whatever numeric type the backend stored.
    /// </summary>
    static int Saved(string key) => Convert.ToInt32(ParseBackend.Rows(BackendManager.USER_DATA_TABLE_KEY).Single(r => r.ObjectId == ParseManager.user.userData.ObjectId)[key]);

    /// <summary>
    /// An active result blackout is taken as the sign that the answer result screen is up.
    /// </summary>
    static bool ResultShown(GameplayManager gm) => gm.gameplayLayout.resultBlackout.gameObject.activeSelf;

    /// <summary>
    /// Level 4 has three questions here. After the third right answer the row is saved with level
    /// 5, 10 coins and 1 hint, matching the one LevelPassed event, and the layout becomes null once
    /// play returns to the map. No life is spent, so lives stay at 5.
    /// </summary>
    [Fact]
    public void LevelPlayedToPassFiresItsRewardsAndAdvancesTheMap()
    {
        var gm = Play(4);
        var passed = new List<RenreVia.LevelPassed>();
        RenreVia.LevelPassed.OnFireEvent += passed.Add;
        for (int step = 0; step < 3; step++)
        {
            Assert.Equal(step, gm.currentQuestion);
            Assert.Equal(gm.questionManager.GetQuestion(gm.currentQuestion).questionText, gm.gameplayLayout.questionImage.text.text);
            Answer(gm, Right(gm));
            Assert.True(ResultShown(gm));
            Continue(gm);
        }
        // RunUntil is needed because the backend writes land asynchronously; hints are read only
        // after coins have arrived.
        Assert.True(EngineHost.RunUntil(() => Saved("gameplayLevel") == 5 && Saved("coins") == 10, 5));
        Assert.Equal(1, Saved("hints"));
        Assert.Null(gm.layoutManger.currentLayout);
        var e = Assert.Single(passed);
        Assert.Equal((4, 10, 1), (e.Level, e.CoinReward, e.HintReward));
        Assert.Equal(5, LivesCounter.CurrentLife);
    }

    /// <summary>
    /// A wrong answer and an expired timer must end the level the same way, differing only in the
    /// icon: alarm for time, cross for a wrong answer. In both cases the right button is revealed,
    /// one life is lost in both the row and LivesCounter (5 to 4), and the saved level stays 4.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void WrongAnswerOrTimeUpFailsTheLevelAndCostsALife(bool timeUp)
    {
        var gm = Play(4);
        var failed = new List<RenreVia.LevelFailed>();
        RenreVia.LevelFailed.OnFireEvent += failed.Add;
        if (timeUp)
        {
            // After 27 seconds in half-second steps the result is still hidden, and it must appear
            // within the next 3 seconds, so the timer expires somewhere between 27 and 30 seconds.
            EngineHost.Run(27, 0.5f);
            Assert.False(ResultShown(gm));
            Assert.True(EngineHost.RunUntil(() => ResultShown(gm), 3, 0.5f));
        }
        else
        {
            Answer(gm, (Right(gm) + 1) % 4);
        }
        Assert.Equal(timeUp, gm.gameplayLayout.alarm.enabled);
        Assert.Equal(!timeUp, gm.gameplayLayout.cross.enabled);
        Assert.Equal(State.Right, gm.answerButtons[Right(gm)].state);
        Continue(gm);
        Assert.True(EngineHost.RunUntil(() => gm.layoutManger.currentLayout == null, 5));
        Assert.Equal(4, Saved("lives"));
        Assert.Equal(4, LivesCounter.CurrentLife);
        Assert.Equal(4, Assert.Single(failed).Level);
        Assert.Equal(4, Saved("gameplayLevel"));
        // Five more seconds on the map let map music resume and the citizen controller leave
        // initialization with citizens present under the CitizenPool.
        EngineHost.Run(5);
        Assert.True(SoundManager.IsSoundPlaying(SoundClip.MapMusic));
        Assert.False(Singleton<CitizenController>.Instance.InitializationTime);
        Assert.NotEmpty(UnityEngine.Object.FindObjectOfType<CitizenPool>().GetComponentsInChildren<Citizen>());
    }

    /// <summary>
    /// A right press marks only that button Right and shows its check; Continue clears every state
    /// and icon. On the next question a wrong press shows the cross and wrongColor and reveals the
    /// right button. A second press is ignored: QuestionFailed fires once and that button stays
    /// Default.
    /// </summary>
    [Fact]
    public void AnswerButtonsShowRightAndWrongTakeOnePressAndResetOnTheNextQuestion()
    {
        var gm = Play(4);
        var b = gm.answerButtons;
        int right = Right(gm);
        Answer(gm, right);
        Assert.Equal(Enumerable.Range(0, 4).Select(i => i == right ? State.Right : State.Default), b.Select(x => x.state));
        Assert.True(b[right].check.enabled);
        Continue(gm);
        Assert.All(b, x => Assert.Equal(State.Default, x.state));
        Assert.All(b, x => Assert.False(x.check.enabled || x.cross.enabled));
        var failed = new List<RenreVia.QuestionFailed>();
        RenreVia.QuestionFailed.OnFireEvent += failed.Add;
        right = Right(gm);
        int wrong = (right + 1) % 4;
        Answer(gm, wrong);
        Answer(gm, (right + 2) % 4);
        Assert.Single(failed);
        Assert.Equal(State.Wrong, b[wrong].state);
        Assert.True(b[wrong].cross.enabled);
        Assert.Equal(b[wrong].wrongColor, b[wrong].button.image.color);
        Assert.Equal(State.Right, b[right].state);
        Assert.Equal(State.Default, b[(right + 2) % 4].state);
    }

    /// <summary>
    /// With 100 coins but 0 hints a hint cannot be bought, and 24 coins is one short of the 25 a
    /// skip costs. Confirming then leaves coins and hints untouched, opens the matching shop popup,
    /// and keeps the current question and button states.
    /// </summary>
    [Theory]
    [InlineData(PowerupType.Hint, 100, 0, PopupType.HintShop)]
    [InlineData(PowerupType.Skip, 24, 5, PopupType.CoinShop)]
    public void PowerupRefusedForWantOfItsPriceTakesNothingAndOpensTheShop(PowerupType type, int coins, int hints, PopupType shop)
    {
        var gm = Play(4, coins, hints);
        var layout = gm.gameplayLayout;
        int question = gm.currentQuestion;
        layout.ShowPopup(type);
        EngineHost.Run(1);
        layout.popup.OnConfirmButtonPressed();
        EngineHost.Run(1);
        Assert.Equal((coins, hints), (StoreController.Coins, StoreController.Hints));
        var popups = UnityEngine.Object.FindObjectOfType<PopupManager>();
        Assert.Same(popups.popups.First(p => p.type == shop).popup, popups.activePopup);
        Assert.False(layout.isShowingPopup || layout.isShowingHint || ResultShown(gm));
        Assert.Equal(question, gm.currentQuestion);
        Assert.All(gm.answerButtons, x => Assert.Equal(State.Default, x.state));
    }

    /// <summary>
    /// Every case starts at 100 coins and 2 hints, and the expected remainders follow from the
    /// displayed price. For example, Time at 10 coins leaves 90, Remove at 60 leaves 40, and Hint
    /// costs one hint and no coins. Closing the popup first must scale it to zero and charge
    /// nothing.
    /// </summary>
    [Theory]
    [InlineData(PowerupType.Hint, 100, 1, "1 hint")]
    [InlineData(PowerupType.Time, 90, 2, "10 coins")]
    [InlineData(PowerupType.Skip, 75, 2, "25 coins")]
    [InlineData(PowerupType.Remove, 40, 2, "60 coins")]
    public void PowerupCancelledTakesNothingAndConfirmedTakesItsPriceAndApplies(PowerupType type, int coins, int hints, string price)
    {
        var gm = Play(4, 100, 2);
        var layout = gm.gameplayLayout;
        var question = gm.questionManager.GetQuestion(gm.currentQuestion);
        layout.ShowPopup(type);
        EngineHost.Run(1);
        Assert.Equal(price, layout.popup.coins.TextComponent.text);
        layout.popup.OnCloseButtonPressed();
        EngineHost.Run(1);
        Assert.False(layout.isShowingPopup);
        Assert.Equal(Vector3.zero, layout.popup.background.rectTransform.localScale);
        Assert.Equal((100, 2), (StoreController.Coins, StoreController.Hints));
        layout.ShowPopup(type);
        EngineHost.Run(1);
        layout.popup.OnConfirmButtonPressed();
        EngineHost.Run(1);
        Assert.Equal((coins, hints), (StoreController.Coins, StoreController.Hints));
        Assert.True(EngineHost.RunUntil(() => Saved("coins") == coins && Saved("hints") == hints, 2));
        Assert.False(layout.isShowingPopup);
        switch (type)
        {
            case PowerupType.Hint:
                Assert.True(layout.isShowingHint);
                Assert.Equal(question.hint, layout.hintText.text);
                Assert.Equal(Vector3.one, layout.hintBox.localScale);
                layout.OnHintClosePressed();
                EngineHost.Run(2);
                Assert.False(layout.isShowingHint || layout.hintBlackout.gameObject.activeSelf);
                break;
            case PowerupType.Time:
                // With Time bought, the result is still hidden after 40 seconds, well past the 27
                // to 30 seconds seen without it, and it ends by the alarm within 5 more.
                EngineHost.Run(40, 0.5f);
                Assert.False(ResultShown(gm));
                Assert.True(EngineHost.RunUntil(() => ResultShown(gm), 5, 0.5f));
                Assert.True(layout.alarm.enabled);
                break;
            // Skip moves straight to question 1 without showing a result screen.
            case PowerupType.Skip:
                Assert.Equal(1, gm.currentQuestion);
                Assert.False(ResultShown(gm));
                break;
            // Remove disables exactly two buttons, and neither of them is the right answer.
            case PowerupType.Remove:
                var disabled = gm.answerButtons.Where(x => x.state == State.Disabled).ToList();
                Assert.Equal(2, disabled.Count);
                Assert.All(disabled, x => Assert.False(x.button.interactable || x.number == question.rightAnswer));
                break;
        }
    }

    /// <summary>
    /// Skipping the third question of level 4 still passes the level. The 25 coins spent on the
    /// skip leave 0, so the 10 shown as the reward is also the whole saved balance.
    /// </summary>
    [Fact]
    public void SkipOnTheLastQuestionPassesTheLevel()
    {
        var gm = Play(4, 25);
        for (int step = 0; step < 2; step++)
        {
            Answer(gm, Right(gm));
            Continue(gm);
        }
        gm.gameplayLayout.ShowPopup(PowerupType.Skip);
        EngineHost.Run(1);
        gm.gameplayLayout.popup.OnConfirmButtonPressed();
        EngineHost.Run(3);
        Assert.Equal("10", gm.gameplayLayout.coinsRewardText.text);
        Continue(gm);
        Assert.True(EngineHost.RunUntil(() => Saved("gameplayLevel") == 5 && Saved("coins") == 10, 5));
    }

    /// <summary>
    /// Level 0 opens the tutorial overlay, which re-parents TopArea under a tutorial anchor; while
    /// it is open, an answer plus 35 seconds of waiting shows no result. Each of four Next presses
    /// advances the active caption and indicator by one. Only on the last step do the instructions
    /// fade to 0 and the tutorial buttons to 1. Afterwards TopArea returns to its own parent and
    /// answering shows the result again.
    /// </summary>
    [Fact]
    public void FirstLevelStepsThroughTheTutorialBeforeTheQuestionIsAnswered()
    {
        var gm = Play(0);
        var layout = gm.gameplayLayout;
        Assert.True(layout.tutoriaRoot.gameObject.activeSelf);
        Assert.Same(layout.PlaceTopAreaHereOnTutorial, layout.TopArea.parent);
        Answer(gm, Right(gm));
        EngineHost.Run(35, 0.5f);
        Assert.False(ResultShown(gm));
        for (int step = 0; step < 4; step++)
        {
            // There are five captions but four indicators, so the fifth caption stays inactive
            // through all four steps.
            Assert.Equal(Enumerable.Range(0, 5).Select(i => i == step), layout.tutorialCaptions.Select(c => c.activeSelf));
            Assert.Equal(Enumerable.Range(0, 4).Select(i => i == step), layout.tutorialIndicators.Select(t => t.isOn));
            Assert.Equal(step == 3 ? 0 : 1, layout.tutorialInstructions.alpha);
            Assert.All(layout.tutorialButtons, x => Assert.Equal(step == 3 ? 1 : 0, x.alpha));
            layout.OnTutorialNextPressed();
            EngineHost.Run(1);
        }
        Assert.True(EngineHost.RunUntil(() => !layout.tutoriaRoot.gameObject.activeSelf, 2));
        Assert.Same(layout.TopAreaParent, layout.TopArea.parent);
        Answer(gm, Right(gm));
        Assert.True(ResultShown(gm));
    }

    /// <summary>
    /// Level 4 pays 10 coins and 1 hint, while level 40 pays 20 coins and no hint, so its hint
    /// block stays hidden. The reward block appears only after the last of MaxQuestions answers.
    /// Texts number the level from one: level 4 shows "Level 5 completed!" and 5/167, with a fill
    /// of 5/167 checked to three places. Continue then scales the bar and reward visuals back to
    /// zero.
    /// </summary>
    [Theory]
    [InlineData(4, "10", 1)]
    [InlineData(40, "20", 0)]
    public void PassedLevelsResultScreenCountsItsRewardsAndHidesThem(int level, string coins, int hints)
    {
        var gm = Play(level);
        var layout = gm.gameplayLayout;
        int count = gm.GetSetupForLevel(level).MaxQuestions;
        for (int step = 1; step < count; step++)
        {
            Answer(gm, Right(gm));
            Assert.False(layout.coinsRewardBlock.activeSelf);
            Continue(gm);
        }
        Answer(gm, Right(gm));
        EngineHost.Run(2);
        Assert.True(layout.coinsRewardBlock.activeSelf);
        Assert.Equal(coins, layout.coinsRewardText.text);
        Assert.Equal(hints > 0, layout.hintsRewardBlock.activeSelf);
        if (hints > 0)
            Assert.Equal(hints.ToString(), layout.hintsRewardText.text);
        Assert.Equal("Level " + (level + 1) + " completed!", layout.levelCompletedText.TextComponent.text);
        Assert.Equal(Vector3.one, layout.coinsRewardImage.rectTransform.localScale);
        Assert.Equal((level + 1) + "/167", layout.progressBarText.text);
        Assert.Equal((level + 1) / 167f, layout.bhindImage.fillAmount, 3);
        Assert.Equal(Vector3.one, layout.progressBar.transform.localScale);
        Continue(gm);
        Assert.Equal(Vector3.zero, layout.progressBar.transform.localScale);
        Assert.Equal(Vector3.zero, layout.coinsRewardImage.rectTransform.localScale);
        Assert.Equal(0, layout.coinsRewardText.rectTransform.localScale.y);
    }

    /// <summary>
    /// After a right answer, two quick share presses post a single photo captioned Share Puzzle
    /// Solved. It is built from a QuestionSnapshot holding the question text and fourth answer, and
    /// no snapshot object remains afterwards. A wrong answer on the next question then posts Help
    /// Needed, so the once-only rule resets with each result screen.
    /// </summary>
    [Fact]
    public void ResultScreenSharesARightAnswerAndAsksAboutAWrongOneOncePerResult()
    {
        var gm = Play(4);
        FB.LogIn("p1");
        var photos = FB.Entries("p1/photos");
        var question = gm.questionManager.GetQuestion(gm.currentQuestion);
        Answer(gm, Right(gm));
        gm.gameplayLayout.OnSharePressed();
        gm.gameplayLayout.OnSharePressed();
        EngineHost.Run(1);
        Assert.Equal("Share Puzzle Solved", Assert.Single(photos)["caption"]);
        Assert.IsType<Texture2D>(photos[0]["image"]);
        Assert.Equal(question.questionText, QuestionSnapshot.Text);
        Assert.Equal(question.answers[3], QuestionSnapshot.Answer4);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<QuestionSnapshot>());
        Continue(gm);
        Answer(gm, (Right(gm) + 1) % 4);
        gm.gameplayLayout.OnSharePressed();
        EngineHost.Run(1);
        Assert.Equal(new object[] { "Share Puzzle Solved", "Help Needed" }, photos.Select(p => p["caption"]));
    }

    /// <summary>
    /// With one life left, a wrong answer spends it and the saved lives reach 0. The LivesPopup
    /// with its out-of-lives reason is active once the cloud canvas is disabled.
    /// </summary>
    [Fact]
    public void LosingTheLastLifeOpensTheOutOfLivesShopWhenTheTransitionEnds()
    {
        var gm = Play(4);
        LivesCounter.CurrentLife = 1;
        Answer(gm, (Right(gm) + 1) % 4);
        Continue(gm);
        Assert.True(EngineHost.RunUntil(() => !gm.clouds.cloudCanvas.enabled, 5));
        var shop = Assert.IsType<LivesPopup>(UnityEngine.Object.FindObjectOfType<PopupManager>().activePopup);
        Assert.Equal("You are out of lives", shop.reasonText.TextComponent.text);
        Assert.Equal(0, Saved("lives"));
    }

    /// <summary>
    /// Sharing on the final result leads to an AchievementPopup that holds back the level's
    /// rewards. Coins stay 0 for five seconds, and in the frame after Hide they are saved as 13
    /// rather than the usual 10, together with the one hint.
    /// </summary>
    [Fact]
    public void RewardsHeldBackByAnAchievementPopupAreSavedOnceItCloses()
    {
        var gm = Play(4);
        for (int step = 0; step < 3; step++)
        {
            Answer(gm, Right(gm));
            if (step == 2) gm.gameplayLayout.OnSharePressed();
            Continue(gm);
        }
        var popups = UnityEngine.Object.FindObjectOfType<PopupManager>();
        Assert.True(EngineHost.RunUntil(() => popups.activePopup is AchievementPopup, 2));
        EngineHost.Run(5);
        Assert.Equal(0, Saved("coins"));
        popups.activePopup.Hide();
        EngineHost.Frame();
        Assert.Equal(13, Saved("coins"));
        Assert.Equal(1, Saved("hints"));
    }

    /// <summary>
    /// Reporting from a wrong-answer result saves one QuestionReport row with question 0, level 4
    /// and a pointer to the user's own row, then hides the report section.
    /// </summary>
    [Fact]
    public void ReportStoresTheQuestionOnScreenInTheBackend()
    {
        var gm = Play(4);
        Answer(gm, (Right(gm) + 1) % 4);
        Assert.True(gm.gameplayLayout.ReportAuthorSection.activeSelf);
        gm.gameplayLayout.OnReportButton();
        Assert.True(EngineHost.RunUntil(() => ParseBackend.Rows("QuestionReport").Count == 1, 2));
        var report = ParseBackend.Rows("QuestionReport")[0];
        Assert.Equal((0, 4), (report.Get<int>("question"), report.Get<int>("level")));
        Assert.Equal(ParseManager.user.userData.ObjectId, report.Get<ParseObject>("reporter").ObjectId);
        Assert.False(gm.gameplayLayout.ReportAuthorSection.activeSelf);
    }
}
