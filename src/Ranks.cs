using System;
using Parse;
using RenreVia;
using UnityEngine;

/// <summary>
/// The player's ranks: the weekly data kept on a player's row, and the friends' rows of the last
/// load.
/// </summary>
public class Ranks : Singleton<Ranks>
{
    [Serializable]
    public class WeeklyData
    {
        public int LastWeeklyPlace;
    }

    private ParseObject[] _lastFriendsData = new ParseObject[0];

    #region Unity methods
    private void OnEnable()
    {
        Event<FriendVehiclesUpdate>.OnFireEvent += OnFriendsLoaded;
    }

    private void OnDisable()
    {
        Event<FriendVehiclesUpdate>.OnFireEvent -= OnFriendsLoaded;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Null when the row holds no weekly data yet.
    /// </summary>
    public WeeklyData GetWeeklyData(ParseObject userData)
    {
        return JsonUtility.FromJson<WeeklyData>(ParseManager.user.GetData<string>(userData, "Q_WeeklyRanksData"));
    }

    public ParseObject[] GetLastFriendsData()
    {
        return _lastFriendsData;
    }

    private void OnFriendsLoaded(FriendVehiclesUpdate e)
    {
        _lastFriendsData = e.FriendsData;
    }
    #endregion
}
