/*
 * Reads the vehicle catalogue from JSON in Awake and looks vehicles up by id or category. On Start
 * it loads the rows of the player's Facebook friends in a coroutine that polls the query every
 * frame, then fires FriendVehiclesUpdate. areFriendsVehiclesLoaded and IsGettingFriendsVehicles
 * tell callers how far that load has got. Friends and random players sit in two lists whose rows
 * can be replaced one at a time, and GetDataForUser searches the player's own row, then friends,
 * then random players. New-item badges come from the seenVehicles list on the player's row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json;
using UnityEngine;
using Parse;

/// <summary>
/// The vehicle catalogue (Resources/Vehicles) and the rows of the friends and of the other players
/// met in challenges. The ids of the vehicles the player has seen in the shop are kept on the
/// player's row.
/// </summary>
public class VehicleDatabase : Singleton<VehicleDatabase>
{
    [Serializable]
    public class Category
    {
        public string name;
        public string stringId;
        public VehicleEntry[] vehicles;
    }

    public static VehicleDatabase instance { get { return Instance; } }

    public bool areFriendsVehiclesLoaded = false;
    public bool IsGettingFriendsVehicles = false;
    public List<ParseObject> RandomPlayers = new List<ParseObject>();

    private Category[] _categories;
    private List<ParseObject> _friends = new List<ParseObject>();

    void Awake()
    {
        _categories = JsonConvert.DeserializeObject<Category[]>(Resources.Load<TextAsset>("Vehicles").text);
    }

    void Start()
    {
        UpdateFriendsVehicles();
    }

    public void UpdateFriendsVehicles()
    {
        IsGettingFriendsVehicles = true;
        StartCoroutine(LoadFriends());
    }

    IEnumerator LoadFriends()
    {
        var rows = new List<ParseObject>();
        if (FB.IsLoggedIn)
        {
            // Friend rows are matched by their playerFacebookId column against the logged-in
            // player's friend ids.
            var task = new ParseQuery<ParseObject>(BackendManager.USER_DATA_TABLE_KEY).WhereContainedIn("playerFacebookId", FB.FriendIds).FindAsync();
            while (!task.IsCompleted)
            {
                // Yields one frame at a time until the query finishes, so the game keeps running
                // while it waits.
                yield return null;
            }
            if (!task.IsFaulted && !task.IsCanceled)
            {
                rows = task.Result.ToList();
            }
        }
        // Not being logged in, or a failed query, leaves an empty list that replaces any friends
        // loaded before.
        _friends = rows;
        IsGettingFriendsVehicles = false;
        areFriendsVehiclesLoaded = true;
        new RenreVia.FriendVehiclesUpdate(_friends).FireEvent();
    }

    public ParseObject[] GetDataForFriends()
    {
        // Returns a new array on each call, so callers cannot change the list through it.
        return _friends.ToArray();
    }

    public void UpdateDataForFriend(string fbId, ParseObject data)
    {
        // The replaced row moves to the end of the list, and so does a new one.
        _friends.RemoveAll(f => f.Get<string>("playerFacebookId") == fbId);
        _friends.Add(data);
    }

    public void UpdateDataForRandom(string objectId, ParseObject data)
    {
        RandomPlayers.RemoveAll(p => p.ObjectId == objectId);
        RandomPlayers.Add(data);
    }

    /// <summary>
    /// The row of the player, a friend or a player met in a challenge; null for anyone else.
    /// </summary>
    public ParseObject GetDataForUser(string objectId)
    {
        if (ParseManager.user.userData.ObjectId == objectId)
        {
            return ParseManager.user.userData;
        }
        // A friend wins over a random player with the same id. No match gives null.
        return _friends.Concat(RandomPlayers).FirstOrDefault(p => p.ObjectId == objectId);
    }

    /// <summary>
    /// Players' pictures are not part of this project, so the avatar is a blank placeholder.
    /// </summary>
    public IEnumerator GetRandomUserAvatar(ParseObject user, Action onComplete)
    {
        Resources.Load<Sprite>("Avatars/" + user.ObjectId);
        // onComplete runs on the next frame.
        yield return null;
        onComplete();
    }

    public VehicleEntry GetVehicleWithId(string id)
    {
        return _categories.SelectMany(c => c.vehicles).FirstOrDefault(v => v.id == id);
    }

    public string[] GetCategories()
    {
        return _categories.Select(c => c.name).ToArray();
    }

    public string[] GetCategoryStringIds()
    {
        return _categories.Select(c => c.stringId).ToArray();
    }

    public VehicleEntry[] GetVehiclesForCategory(string category)
    {
        // First throws for a category name that is not in the catalogue.
        return _categories.First(c => c.name == category).vehicles;
    }

    public bool IsNewItem(string id)
    {
        var seen = ParseManager.user.GetData<List<object>>("seenVehicles");
        // Without a seenVehicles list, every vehicle counts as new.
        return seen == null || !seen.Contains(id);
    }

    public void SetItemSeen(string id)
    {
        if (IsNewItem(id))
        {
            // Only the local row changes; the list reaches the server with the next SaveUserData.
            var seen = ParseManager.user.GetData<List<object>>("seenVehicles") ?? new List<object>();
            seen.Add(id);
            ParseManager.user.SetData("seenVehicles", seen);
        }
    }

    public int NewItemsCount()
    {
        // Example: 10 vehicles, 3 of them in seenVehicles, gives 7.
        return _categories.SelectMany(c => c.vehicles).Count(v => IsNewItem(v.id));
    }
}
