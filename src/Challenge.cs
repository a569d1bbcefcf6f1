/*
 * Wraps a Parse row of the Challenge class in typed properties. Each property reads or writes the
 * column named after it through Column and SetColumn. status is stored as the enum member's name
 * and parsed back, so a missing or unknown value reads as None. Duplicate and DuplicateFor build
 * unsaved copies of the listed columns, one per opponent, so one challenge can go to several
 * players; the plain fields are never part of a copy. The two Calculate methods derive the time
 * limit and the target level from the per-question, per-level and levelsToBeat columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Parse;

/// <summary>
/// A challenge row: the challenger sends a missile that the opponent must outrun by passing
/// levelsToBeat levels in time. Each property is the row's column of the same name; the plain
/// fields are kept on this device only.
/// </summary>
[ParseClassName("Challenge")]
public class Challenge : ParseObject
{
    public enum ChallengeStatus
    {
        None,
        StandBy,
        Active,
        OpponentSuccess,
        OpponentFail,
        Expired,
        Canceled
    }

    /// <summary>
    /// The columns Duplicate copies. A property added without its name here is dropped from every
    /// copy.
    /// </summary>
    private static readonly string[] Columns =
    {
        "status", "statusUpdateDateTime", "challenger", "opponent", "opponentNotified", "challengerNotified",
        "friends", "startLevel", "targetLevel", "challengeTime", "levelsToBeat", "vehicleId", "challengePresetId",
        "vehicleDamageSeconds", "livesDamage", "coinsPrice", "coinsReward", "hintsReward", "donutsReward",
        "avoidDonutsPrice", "recoveryDonutsPrice", "secondsPerQuestion", "secondsPerLevel"
    };

    public bool RecentlyReleased;
    public TimeSpan ServerLocalTimeDifference;
    public DateTime lastRequestDateTime;
    public ChallengeMarker AssociatedChallengeMarker;

    public ChallengeStatus status
    {
        get
        {
            ChallengeStatus value;
            // Enum.TryParse fails on a null or unrecognised name, which then reads as None instead
            // of throwing.
            return Enum.TryParse(Column<string>(), out value) ? value : ChallengeStatus.None;
        }
        // Stored as the member's name, e.g. "Active", not as its number.
        set { SetColumn(value.ToString()); }
    }

    public DateTime statusUpdateDateTime { get { return Column<DateTime>(); } set { SetColumn(value); } }
    public ParseObject challenger { get { return Column<ParseObject>(); } set { SetColumn(value); } }
    public ParseObject opponent { get { return Column<ParseObject>(); } set { SetColumn(value); } }
    public bool opponentNotified { get { return Column<bool>(); } set { SetColumn(value); } }
    public bool challengerNotified { get { return Column<bool>(); } set { SetColumn(value); } }
    public bool friends { get { return Column<bool>(); } set { SetColumn(value); } }
    public int startLevel { get { return Column<int>(); } set { SetColumn(value); } }
    public int targetLevel { get { return Column<int>(); } set { SetColumn(value); } }
    public int challengeTime { get { return Column<int>(); } set { SetColumn(value); } }
    public int levelsToBeat { get { return Column<int>(); } set { SetColumn(value); } }
    public string vehicleId { get { return Column<string>(); } set { SetColumn(value); } }
    public string challengePresetId { get { return Column<string>(); } set { SetColumn(value); } }
    public int vehicleDamageSeconds { get { return Column<int>(); } set { SetColumn(value); } }
    public int livesDamage { get { return Column<int>(); } set { SetColumn(value); } }
    public int coinsPrice { get { return Column<int>(); } set { SetColumn(value); } }
    public int coinsReward { get { return Column<int>(); } set { SetColumn(value); } }
    public int hintsReward { get { return Column<int>(); } set { SetColumn(value); } }
    public int donutsReward { get { return Column<int>(); } set { SetColumn(value); } }
    public int avoidDonutsPrice { get { return Column<int>(); } set { SetColumn(value); } }
    public int recoveryDonutsPrice { get { return Column<int>(); } set { SetColumn(value); } }
    public int secondsPerQuestion { get { return Column<int>(); } set { SetColumn(value); } }
    public int secondsPerLevel { get { return Column<int>(); } set { SetColumn(value); } }

    /// <summary>
    /// CallerMemberName fills column with the calling property's name, so statusUpdateDateTime
    /// reads the "statusUpdateDateTime" column. Renaming a property therefore changes the column it
    /// uses.
    /// </summary>
    private T Column<T>([CallerMemberName] string column = null)
    {
        return Get<T>(column);
    }

    private void SetColumn(object value, [CallerMemberName] string column = null)
    {
        this[column] = value;
    }

    /// <summary>
    /// Seconds given for maxQuestions questions over levelsToBeat levels.
    /// </summary>
    public int CalculateChallengeTime(int maxQuestions)
    {
        // Example: 5 questions at 20 s plus 3 levels at 10 s gives 100 + 30 = 130 seconds.
        return maxQuestions * secondsPerQuestion + levelsToBeat * secondsPerLevel;
    }

    /// <summary>
    /// The level to reach: the opponent beats the challenge by passing the levelsToBeat levels from
    /// startLevel on.
    /// </summary>
    public int CalculateChallengeLevel(int startLevel)
    {
        // The parameter hides the startLevel property, so the row's own start level is not used
        // here. A start of 12 with levelsToBeat 3 gives 15.
        return startLevel + levelsToBeat;
    }

    /// <summary>
    /// An unsaved copy of the row's columns.
    /// </summary>
    public Challenge Duplicate()
    {
        // The new object has no ObjectId, so saving it creates a new row.
        var copy = new Challenge();
        foreach (string column in Columns)
        {
            // Only columns present on this row are copied, so unset columns stay unset on the
            // copy.
            if (ContainsKey(column))
            {
                copy[column] = this[column];
            }
        }
        return copy;
    }

    public List<ParseObject> DuplicateFor(List<ParseObject> opponents)
    {
        // One copy per opponent, in list order. An empty list gives an empty result.
        return opponents.Select(o =>
        {
            var copy = Duplicate();
            // Each copy differs from this row only in its opponent.
            copy.opponent = o;
            return (ParseObject)copy;
        }).ToList();
    }
}
