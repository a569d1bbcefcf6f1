/*
 * Smoke test of a full session: the scene loads user data, config and challenges and plays map
 * music, then the first level is played through tutorial and every question to its end. It checks
 * that the level was saved as completed and that nothing logged an error.
 */
using Parse;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void SceneLoadsPollsChallengesAndPlaysALevel()
    {
        GameScene.Build();
        var challenges = UnityEngine.Object.FindObjectOfType<ChallengeManager>();
        // All three startup loads run in parallel, so the test waits for all of them together,
        // allowing 10 seconds.
        Assert.True(EngineHost.RunUntil(() => ParseManager.user.isDataLoaded && Config.IsLoaded && !challenges.IsLoading, 10));
        Assert.Single(ParseBackend.Rows(BackendManager.USER_DATA_TABLE_KEY));
        Assert.True(SoundManager.IsSoundPlaying(SoundClip.MapMusic));

        UnityEngine.Object.FindObjectOfType<MapAdapter>().StartGameWithLevel();
        var round = GameplayManager.instance;
        Assert.True(EngineHost.RunUntil(() => round.layoutManger.currentLayout != null, 5));
        // Steps through the 4 tutorial pages that open the first level.
        for (int step = 0; step < 4; step++)
        {
            round.gameplayLayout.OnTutorialNextPressed();
        }
        // Answers every question of level 0 correctly, waiting for feedback before pressing
        // continue and then for the next question.
        for (int i = 0; i < round.GetSetupForLevel(0).MaxQuestions; i++)
        {
            round.OnAnswerButtonPressed(round.questionManager.GetQuestion(round.currentQuestion).rightAnswer);
            EngineHost.Run(2);
            round.gameplayLayout.OnContinuePressed();
            EngineHost.Run(1);
        }
        // When the last answer is done the round closes its layout and gameplayLevel advances from
        // 0 to 1.
        Assert.True(EngineHost.RunUntil(() => round.layoutManger.currentLayout == null, 5));
        Assert.Equal(1, ParseManager.user.GetData<int>("gameplayLevel"));
        Assert.Empty(Debug.Errors);
    }
}
