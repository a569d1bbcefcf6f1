using System;
using System.Collections;
using Parse;
using UnityEngine;

/// <summary>
/// Runs a level's round: its questions one after the other, the answers, the power-ups and the
/// hand-back to the map. One wrong answer or a time-up fails the level.
/// </summary>
public class GameplayManager : MonoBehaviour
{
    public static GameplayManager instance;

    public AnswerButton[] answerButtons = new AnswerButton[4];
    public Clouds clouds;
    public GameplayLayout gameplayLayout;
    public PowerupManager powerupManager = new PowerupManager();
    public QuestionManager questionManager;
    public int currentQuestion;
    public MapAdapter map;
    public LayoutManager layoutManger;

    public float questionTime = 30f;
    public float timeBonus = 15f;

    protected LevelSetup[] _levels;
    protected int _level;
    protected LevelSetup _setup;
    protected int _step;
    protected bool _isAnswering;
    protected float _timeSpent;
    protected float _timeLimit;

    [Serializable]
    public class LevelSetupList
    {
        public LevelSetup[] levels;
    }

    void Awake()
    {
        // AnswerButton, Clouds and GameplayLayout register here from their own Awake, so this
        // component is created before them.
        instance = this;
        questionManager = new QuestionManager();
        _levels = JsonUtility.FromJson<LevelSetupList>(Resources.Load<TextAsset>("LevelSetups").text).levels;
    }

    void Update()
    {
        if (!_isAnswering || gameplayLayout.isShowingHint || gameplayLayout.isShowingPopup)
        {
            return;
        }
        _timeSpent += Time.deltaTime;
        if (_timeSpent >= _timeLimit)
        {
            _isAnswering = false;
            answerButtons[CurrentQuestion().rightAnswer].state = AnswerButton.State.Right;
            new RenreVia.QuestionFailed(currentQuestion).FireEvent();
            ShowResult(GameplayLayout.PuzzleResult.TimeUp);
        }
    }

    public LevelSetup GetSetupForLevel(int level)
    {
        return _levels[level];
    }

    /// <summary>
    /// Covers the map with the clouds, waits while isBusy returns true, then puts the level's first
    /// question on screen and uncovers it. The first level starts with the tutorial.
    /// </summary>
    public void StartGameWithLevel(int level, Action onStarted, Func<bool> isBusy)
    {
        _level = level;
        _setup = GetSetupForLevel(level);
        _step = 0;
        clouds.Show();
        StartCoroutine(StartLevel(onStarted, isBusy));
    }

    protected IEnumerator StartLevel(Action onStarted, Func<bool> isBusy)
    {
        while (clouds.isShowing || isBusy())
        {
            yield return null;
        }
        onStarted();
        ShowQuestion(true);
        layoutManger.currentLayout = gameplayLayout;
        clouds.Hide();
        if (_level == 0)
        {
            _isAnswering = false;
            gameplayLayout.ShowTutorial();
        }
    }

    public void OnTutorialFinished()
    {
        _isAnswering = true;
    }

    protected Question CurrentQuestion()
    {
        return questionManager.GetQuestion(currentQuestion);
    }

    protected void ShowQuestion(bool instantly)
    {
        // The levels go through the question list one after the other, starting over at its end.
        currentQuestion = (_level * _setup.MaxQuestions + _step) % questionManager.Count;
        Question question = CurrentQuestion();
        for (int i = 0; i < answerButtons.Length; i++)
        {
            answerButtons[i].caption.text = question.answers[i];
            answerButtons[i].state = AnswerButton.State.Default;
        }
        gameplayLayout.SetQuestion(question, _step, instantly);
        _timeSpent = 0;
        _timeLimit = questionTime;
        _isAnswering = true;
    }

    public void OnAnswerButtonPressed(int number)
    {
        if (!_isAnswering || gameplayLayout.isShowingHint || gameplayLayout.isShowingPopup)
        {
            return;
        }
        _isAnswering = false;
        Question question = CurrentQuestion();
        answerButtons[question.rightAnswer].state = AnswerButton.State.Right;
        if (number == question.rightAnswer)
        {
            new RenreVia.QuestionAnswered(currentQuestion, question.type, _timeSpent).FireEvent();
            ShowResult(IsLastQuestion() ? GameplayLayout.PuzzleResult.Correct : GameplayLayout.PuzzleResult.IntermediateCorrect);
        }
        else
        {
            answerButtons[number].state = AnswerButton.State.Wrong;
            new RenreVia.QuestionFailed(currentQuestion).FireEvent();
            ShowResult(GameplayLayout.PuzzleResult.Incorrect);
        }
    }

    protected bool IsLastQuestion()
    {
        return _step + 1 >= _setup.MaxQuestions;
    }

    protected void ShowResult(GameplayLayout.PuzzleResult result)
    {
        _isAnswering = false;
        gameplayLayout.ShowResultScreen(result, CurrentQuestion(), _level, _setup.Coins, _setup.Hints);
        if (result == GameplayLayout.PuzzleResult.Correct)
        {
            gameplayLayout.ProgressBar(_level, _level + 1, _levels.Length, delegate { });
        }
    }

    /// <summary>
    /// A right answer goes on to the next question, or passes the level after the last one; any
    /// other result fails the level.
    /// </summary>
    public void OnContinueButtonPressed(GameplayLayout.PuzzleResult result)
    {
        if (result == GameplayLayout.PuzzleResult.IntermediateCorrect)
        {
            _step++;
            ShowQuestion(false);
        }
        else if (result == GameplayLayout.PuzzleResult.Correct)
        {
            new RenreVia.LevelPassed(_level, _setup.Coins, _setup.Hints).FireEvent();
            StoreController.GiveCoinsPending(_setup.Coins);
            StoreController.GiveHintsPending(_setup.Hints);
            EndLevel(map.OnNextPressed);
        }
        else
        {
            // The life is taken at once, so the map sees it when the transition back ends.
            LivesCounter.Instance.AddLivesPending(-1);
            LivesCounter.Instance.ReleasePending();
            new RenreVia.LevelFailed(_level).FireEvent();
            EndLevel(map.OnLevelFailed);
        }
    }

    protected void EndLevel(Action handBack)
    {
        clouds.Show(() =>
        {
            layoutManger.currentLayout = null;
            handBack();
            clouds.Hide(map.OnTransitionFinished);
        });
    }

    /// <summary>
    /// Takes the price shown on the popup; when the player can't pay, the shop opens instead.
    /// </summary>
    public void OnPowerPopupPressed(PowerupType type, bool confirmed)
    {
        bool paid = confirmed && powerupManager.Pay(type);
        if (paid && type == PowerupType.Hint)
        {
            gameplayLayout.ShowHint(CurrentQuestion().hint);
            return;
        }
        gameplayLayout.HidePopup();
        if (!confirmed)
        {
            return;
        }
        if (!paid)
        {
            if (type == PowerupType.Hint)
            {
                gameplayLayout.OnHintsButtonPressed();
            }
            else
            {
                gameplayLayout.OnCoinsButtonPressed();
            }
            return;
        }

        switch (type)
        {
            case PowerupType.Time:
                _timeLimit += timeBonus;
                break;
            case PowerupType.Skip:
                if (IsLastQuestion())
                {
                    ShowResult(GameplayLayout.PuzzleResult.Correct);
                }
                else
                {
                    _step++;
                    ShowQuestion(false);
                }
                break;
            case PowerupType.Remove:
                RemoveWrongAnswers(2);
                break;
        }
    }

    protected void RemoveWrongAnswers(int count)
    {
        int right = CurrentQuestion().rightAnswer;
        foreach (AnswerButton button in answerButtons)
        {
            if (count > 0 && button.number != right && button.state != AnswerButton.State.Disabled)
            {
                button.state = AnswerButton.State.Disabled;
                count--;
            }
        }
    }

    /// <summary>
    /// Stores a report of the question on screen for the question editors.
    /// </summary>
    public void OnReportButtonPressed()
    {
        var report = new ParseObject("QuestionReport");
        report["question"] = currentQuestion;
        report["level"] = _level;
        report["reporter"] = ParseManager.user.userData;
        report.SaveAsync();
        gameplayLayout.ReportAuthorSection.SetActive(false);
    }
}
