/*
 * Keeps achievement statistics on the player's Parse row by visiting events from EventManager.
 * Start registers the object as a visitor, so events fired before its first frame are not counted.
 * Each Visit changes its stats through SetValue or AddValue, which write to the row and raise
 * StatsUpdate with the stat id. It then saves the whole row. Counters are read back from the row
 * before each increment, so the row is the only store of the counts.
 */
using System;
using System.Collections.Generic;
using Parse;
using RenreVia;
using UnityEngine;

/// <summary>
/// The statistics that the achievement rules read, kept on the players' rows. As the visitor of
/// every fired event it updates the player's stats, saves the row and raises StatsUpdate with each
/// stat id it changed.
/// </summary>
public class GameplayStatistics : Singleton<GameplayStatistics>, IEventVisitor
{
    #region Fields

    /// <summary>
    /// Returned unchanged by GetMaxLevel.
    /// </summary>
    private const int MaxLevel = 168;
    /// <summary>
    /// An answer counts as quick when its time is strictly below this: 9.5 counts, 10 does not.
    /// </summary>
    private const float QuickAnswerSeconds = 10f;

    /// <summary>
    /// The empty handler lets SetValue raise the event without checking for subscribers.
    /// </summary>
    public event Action<string> StatsUpdate = s => { };

    #endregion

    #region Editor visible fields

    /// <summary>
    /// Ids of the questions counted toward Q_AnsweredItchyScratchy, filled in the editor.
    /// </summary>
    public List<int> ItchyScratchyQuestionIds = new List<int>();

    #endregion

    #region Unity methods
    private void Start()
    {
        Singleton<EventManager>.Instance.Visitors.Add(this);
    }
    #endregion

    #region Values
    public bool GetBoolValue(string statId, ParseObject userData)
    {
        // Reads the row passed in, which need not be the player's. A null row reads as false
        // through GetData's default.
        return ParseManager.user.GetData<bool>(userData, statId);
    }

    /// <summary>
    /// True when either the stat or the other key is set on the row.
    /// </summary>
    public bool GetBoolValue(string statId, string key, ParseObject userData)
    {
        return GetBoolValue(statId, userData) || GetBoolValue(key, userData);
    }

    public int GetIntValue(string statId, ParseObject userData)
    {
        // A null row reads as 0.
        return ParseManager.user.GetData<int>(userData, statId);
    }

    public int GetInvitesCount(ParseObject userData)
    {
        return GetIntValue("SA_FriendsInvitedCount", userData);
    }

    public int GetCurrentLevel(ParseObject userData)
    {
        return GetIntValue("gameplayLevel", userData);
    }

    public int GetMaxLevel()
    {
        return MaxLevel;
    }
    #endregion

    #region Visits
    /// <summary>
    /// Events without an overload of their own end here and change nothing.
    /// </summary>
    public void Visit(IEvent e)
    {
    }

    public void Visit(FacebookSignIn e)
    {
        SetValue("SA_FacebookSignIn", true);
        ParseManager.user.SaveUserData();
    }

    public void Visit(FriendInvited e)
    {
        AddValue("SA_FriendsInvitedCount", 1);
        ParseManager.user.SaveUserData();
    }

    public void Visit(LevelPassed e)
    {
        AddValue("GP_LevelsPassedOnRoll", 1);
        // Keeps the highest reward. With 40 stored, a reward of 50 stores 50 and a reward of 30
        // leaves 40.
        if (e.CoinReward > GetIntValue("GP_MaxCoinReward", ParseManager.user.userData))
            SetValue("GP_MaxCoinReward", e.CoinReward);
        ParseManager.user.SaveUserData();
    }

    public void Visit(LevelFailed e)
    {
        // A failed level ends the run of passed levels.
        SetValue("GP_LevelsPassedOnRoll", 0);
        ParseManager.user.SaveUserData();
    }

    public void Visit(NextLevel e)
    {
        // Overwrites rather than adds: the stat holds the event's level number.
        SetValue("GP_LevelsPassed", e.Level);
        ParseManager.user.SaveUserData();
    }

    public void Visit(GameRated e)
    {
        SetValue("SA_GameRated", true);
        ParseManager.user.SaveUserData();
    }

    public void Visit(FeedbackSent e)
    {
        SetValue("SA_FeedbackSent", true);
        ParseManager.user.SaveUserData();
    }

    public void Visit(FriendHelpAsked e)
    {
        SetValue("SA_FriendsHelpAsked", true);
        ParseManager.user.SaveUserData();
    }

    public void Visit(WeeklyRankBuilt e)
    {
        // The weekly place is stored as a JSON string of Ranks.WeeklyData, not as a number.
        SetValue("Q_WeeklyRanksData", JsonUtility.ToJson(new Ranks.WeeklyData { LastWeeklyPlace = e.RankPosition }));
        ParseManager.user.SaveUserData();
    }

    public void Visit(AlltimeRankBuilt e)
    {
        SetValue("Q_AllTimeRankPosition", e.RankPosition);
        ParseManager.user.SaveUserData();
    }

    public void Visit(Overtake e)
    {
        AddValue("GP_OvertakesCount", 1);
        ParseManager.user.SaveUserData();
    }

    public void Visit(QuestionAnswered e)
    {
        AddValue("Q_AnsweredTotal", 1);
        // A right answer raises the total, the correct count and the current run together.
        AddValue("Q_AnsweredCorrect", 1);
        AddValue("Q_AnsweredCorrectOnRoll", 1);
        if (e.Time < QuickAnswerSeconds)
            AddValue("Q_AnsweredQuick", 1);
        if (ItchyScratchyQuestionIds.Contains(e.QuestionId))
            AddValue("Q_AnsweredItchyScratchy", 1);
        ParseManager.user.SaveUserData();
    }

    public void Visit(QuestionFailed e)
    {
        AddValue("Q_AnsweredTotal", 1);
        // A failed question adds to the total only and resets the run of correct answers to 0.
        SetValue("Q_AnsweredCorrectOnRoll", 0);
        ParseManager.user.SaveUserData();
    }

    public void Visit(LongSession e)
    {
        SetValue("GP_LongSession", true);
        ParseManager.user.SaveUserData();
    }

    public void Visit(AnswerShared e)
    {
        SetValue("SA_AnswerShared", true);
        ParseManager.user.SaveUserData();
    }

    /// <summary>
    /// The vehicle update changes no stat, saves nothing and raises no StatsUpdate.
    /// </summary>
    public void Visit(FriendVehiclesUpdate e)
    {
    }
    #endregion

    #region Methods
    private void SetValue(string statId, object value)
    {
        ParseManager.user.SetData(statId, value);
        StatsUpdate(statId);
    }

    private void AddValue(string statId, int amount)
    {
        // Reads the current value from the player's row, adds amount and writes it back through
        // SetValue. For example, 41 plus 1 stores 42 and reports the id.
        SetValue(statId, GetIntValue(statId, ParseManager.user.userData) + amount);
    }
    #endregion
}
