/*
 * Holds the player's Parse row and the PlayerPrefs id that finds it again. Load fetches the row by
 * that id and falls back to Create when there is no id or the fetch fails. Both finish in task
 * continuations, so userData stays null until isDataLoaded turns true. Setters only change the
 * local row, and SaveUserData sends it. Broken vehicles live in one column as a list of
 * dictionaries; recovery times are stored in UTC and turned back into local time when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Parse;

/// <summary>
/// The signed-in player's row in the user-data table. The row is created on the first run and its
/// id kept in PlayerPrefs, so later runs load the same row.
/// </summary>
public class ParseUserData
{
    public const string DefaultVehicle = "a_car";
    /// <summary>
    /// PlayerPrefs key under which the row's ObjectId is kept.
    /// </summary>
    const string UserIdKey = "UserDataId";

    /// <summary>
    /// A vehicle damaged by a challenge and the local time it is repaired.
    /// </summary>
    public class BrokenVehicle
    {
        public string VehicleId;
        public DateTime RecoveryTime;
        public int RecoveryDurationSeconds;
        public int RecoveryDonutsPrice;

        public BrokenVehicle(string vehicleId, int damageSeconds, int recoveryDonutsPrice)
        {
            VehicleId = vehicleId;
            RecoveryDurationSeconds = damageSeconds;
            RecoveryDonutsPrice = recoveryDonutsPrice;
            // The repair is due damageSeconds after the local time of construction.
            // GetBrokenVehicles overwrites this with the stored time.
            RecoveryTime = DateTime.Now.AddSeconds(damageSeconds);
        }
    }

    public ParseObject userData;
    public bool isDataLoaded = false;

    public void Load()
    {
        string id = PlayerPrefs.GetString(UserIdKey, string.Empty);
        if (string.IsNullOrEmpty(id))
        {
            Create();
            return;
        }
        // A failed or cancelled fetch, or an empty result, creates a new row, and Create replaces
        // the stored id.
        new ParseQuery<ParseObject>(BackendManager.USER_DATA_TABLE_KEY).GetAsync(id).ContinueWith(t =>
        {
            if (t.IsFaulted || t.IsCanceled || t.Result == null)
            {
                Create();
                return;
            }
            userData = t.Result;
            isDataLoaded = true;
        });
    }

    void Create()
    {
        var row = new ParseObject(BackendManager.USER_DATA_TABLE_KEY);
        row["gameplayLevel"] = 0;
        row["lives"] = LivesCounter.MaxLives;
        row["selectedVehicle"] = DefaultVehicle;
        row["language"] = "en";
        // The row has no ObjectId until this first save returns.
        row.SaveAsync().ContinueWith(t =>
        {
            // The id column can only be filled once the save has assigned ObjectId, hence the
            // second save below.
            row["ParseObjectId"] = row.ObjectId;
            PlayerPrefs.SetString(UserIdKey, row.ObjectId);
            userData = row;
            isDataLoaded = true;
            SaveUserData();
        });
    }

    public T GetData<T>(string key)
    {
        return GetData<T>(userData, key);
    }

    public T GetData<T>(ParseObject data, string key)
    {
        // A null row gives the type's default (0, false or null) instead of throwing.
        if (data == null)
        {
            return default(T);
        }
        return data.Get<T>(key);
    }

    public void SetData(string key, object value)
    {
        // Changes the local row only. Nothing reaches the server until SaveUserData.
        userData[key] = value;
    }

    public void SaveUserData(bool force = false, Action<Task> onComplete = null)
    {
        // onComplete receives the finished task whether the save succeeded, failed or was
        // cancelled.
        userData.SaveAsync().ContinueWith(t =>
        {
            if (onComplete != null)
            {
                onComplete(t);
            }
        });
    }

    public string GetSelectedVehicle()
    {
        return GetData<string>("selectedVehicle");
    }

    /// <summary>
    /// Stores the progress; -1 leaves a value as it is. save writes the row at once.
    /// </summary>
    public void SetGameData(int level, int coins, int hints, int donuts, int lives, bool save)
    {
        // Example: SetGameData(-1, 120, -1, -1, 3, false) changes only coins and lives and does
        // not save.
        if (level != -1) userData["gameplayLevel"] = level;
        if (coins != -1) userData["coins"] = coins;
        if (hints != -1) userData["hints"] = hints;
        if (donuts != -1) userData["donuts"] = donuts;
        if (lives != -1) userData["lives"] = lives;
        if (save)
        {
            SaveUserData();
        }
    }

    public List<BrokenVehicle> GetBrokenVehicles(ParseObject data)
    {
        var list = new List<BrokenVehicle>();
        // A row with no list yields an empty list.
        var stored = GetData<List<object>>(data, "brokenVehicles");
        if (stored == null)
        {
            return list;
        }
        foreach (IDictionary<string, object> v in stored)
        {
            // Convert.ToInt32 accepts whichever integer type the stored number is read back as.
            var broken = new BrokenVehicle((string)v["VehicleId"], Convert.ToInt32(v["RecoveryDurationSeconds"]), Convert.ToInt32(v["RecoveryDonutsPrice"]));
            // Stored UTC times are shown in local time.
            broken.RecoveryTime = FromServerTime((DateTime)v["RecoveryTime"]);
            list.Add(broken);
        }
        return list;
    }

    /// <summary>
    /// Replaces the record of the same vehicle, if any.
    /// </summary>
    public void AddBrokenVehicle(BrokenVehicle vehicle)
    {
        // Example: a stored list of a_car and b, given a new a_car record, becomes b followed by
        // the new a_car. The row changes but is not saved.
        var stored = GetBrokenVehicles(userData).Where(v => v.VehicleId != vehicle.VehicleId).ToList();
        stored.Add(vehicle);
        userData["brokenVehicles"] = stored.Select(v => (object)new Dictionary<string, object>
        {
            { "VehicleId", v.VehicleId },
            { "RecoveryTime", ToServerTime(v.RecoveryTime) },
            { "RecoveryDurationSeconds", v.RecoveryDurationSeconds },
            { "RecoveryDonutsPrice", v.RecoveryDonutsPrice }
        }).ToList();
    }

    /// <summary>
    /// True while the row's selected vehicle is waiting for its repair.
    /// </summary>
    public bool IsBrokenVehicle(ParseObject data)
    {
        string selected = GetData<string>(data, "selectedVehicle");
        // Only the selected vehicle counts, and only while its repair time lies ahead. Expired
        // records stay in the list without counting.
        return GetBrokenVehicles(data).Any(v => v.VehicleId == selected && v.RecoveryTime > DateTime.Now);
    }

    public static DateTime Now()
    {
        return DateTime.UtcNow;
    }

    public static DateTime ToServerTime(DateTime local)
    {
        return local.ToUniversalTime();
    }

    public static DateTime FromServerTime(DateTime server)
    {
        // SpecifyKind treats the stored value as UTC whatever its Kind before converting to local
        // time.
        return DateTime.SpecifyKind(server, DateTimeKind.Utc).ToLocalTime();
    }
}
