/*
 * Turns stat change notifications into unlocked achievements and shows each unlock as a popup.
 * Stat ids from GameplayStatistics are queued without duplicates. Once the user data has loaded,
 * LateUpdate loads the definitions and saved state a single time. After that, each frame it
 * re-scores the achievements that watch a queued stat, records newly unlocked ids as owned and
 * pending, and saves them. Pending ids are then released one at a time, each one showing a popup,
 * granting coins and saving again. Saved state lives under one key in both PlayerPrefs and the
 * Parse user data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Parse;
using UnityEngine;

public class AchievementManager : Singleton<AchievementManager>
{
    #region Fields

    public const string AchievementResourcesPath = "Achievements/";

    private PopupManager _popupManager;

    #endregion

    #region Editor visible fields

    public VehiclesHolder AchievementSpritesHolder;

    #endregion
    
    #region Protected

    /// <summary>
    /// Looks up the PopupManager on first use and caches it.
    /// </summary>
    protected PopupManager PopupManagerComp
    {
        get
        {
            if(_popupManager == null)
                _popupManager = FindObjectOfType<PopupManager>();

            return _popupManager;
        }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Set only by LoadAchievements; LateUpdate does nothing else until this is true.
    /// </summary>
    public bool IsLoaded { get; private set; }
    #endregion

    #region List of values

    private List<Achievement> Achievements = new List<Achievement>();

    public List<string> OwnedAchievements = new List<string>();
    /// <summary>
    /// Ids unlocked but not yet shown. ReleaseAchievement always takes the first one, so list order
    /// is display order.
    /// </summary>
    public List<string> PendingAchievements = new List<string>();
    /// <summary>
    /// Distinct stat ids reported since the last frame's processing.
    /// </summary>
    public List<string> UnprocessedStatUpdates = new List<string>();

    #endregion

    /// <summary>
    /// JSON payload saved locally and in the cloud. The second list holds the pending ids, so
    /// unshown popups survive a restart.
    /// </summary>
    [Serializable]
    public class AchievementsUnlocked
    {
        [SerializeField]
        private List<string> _achievements;
        [SerializeField]
        private List<string> _achievements2;

        [SerializeField] private string _updateTime;
        

        public AchievementsUnlocked(List<string> achievements, List<string> pendingAchievements)
        {
            _achievements = achievements;
            _achievements2 = pendingAchievements;
            // Written in the invariant culture's "G" format and read back under the same culture,
            // so a copy from a device with another culture reads the same.
            _updateTime = ParseUserData.ToServerTime(DateTime.Now).ToString("G", CultureInfo.InvariantCulture);
        }
        
        public List<string> Achievements
        {
            get { return _achievements; }
        }
        
        public List<string> PendingAchievements
        {
            get { return _achievements2; }
        }
        
        public System.DateTime UpdateTime
        {
            get
            {
                // If parsing fails, d stays DateTime.MinValue before the conversion.
                DateTime d;
                DateTime.TryParse(_updateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
                return ParseUserData.FromServerTime(d);
            }
        }
    }

    #region Unity methods
    private void Start()
    {
       
    }

    private void OnEnable()
    {
        Singleton<GameplayStatistics>.Instance.StatsUpdate += OnStatsUpdate;
    }

    private void OnDisable()
    {
        // Unsubscribing here pairs with OnEnable, so a disabled manager does not keep queueing
        // stats.
        Singleton<GameplayStatistics>.Instance.StatsUpdate -= OnStatsUpdate;
    }

    void LateUpdate()
    {
        if(!IsLoaded && ParseManager.user.isDataLoaded)
            LoadAchievements();
        if(!IsLoaded)
            return;

        // Stats are processed before release, so an unlock from this frame can show at once if a
        // popup is allowed.
        ProcessStatUpdates();
        ReleaseAchievement();
    }
    #endregion

    #region Methods
    private void OnStatsUpdate(string statFieldId)
    {
        if(!UnprocessedStatUpdates.Contains(statFieldId))
            UnprocessedStatUpdates.Add(statFieldId);
    }

    /// <summary>
    /// GiveAchievement ignores achievements that are already unlocked, so re-scoring them is
    /// harmless. For example, if "kills" is queued and two achievements watch it with scores 0.5
    /// and 1.2, only the second is given. Saving happens once per batch, and only when something
    /// was queued.
    /// </summary>
    private void ProcessStatUpdates()
    {
        if (UnprocessedStatUpdates.Count > 0)
        {
            string statField;

            foreach (string updateEvent in UnprocessedStatUpdates)
            {
                statField = updateEvent;
                Achievements.Where(a => a.StatsOfInterest.Contains(statField)).ToList().ForEach(
                    delegate (Achievement a)
                    {
                        if (a.CheckRule(a) >= 1)
                            GiveAchievement(a);
                    });
            }

            UnprocessedStatUpdates.Clear();
            SaveOwnedAchievements(OwnedAchievements, PendingAchievements);
        }
    }

    public void LoadAchievements()
    {
        Achievements.Clear();
        Achievements.AddRange(GenerateAchievementsList());

        // Replaces the owned and pending lists outright, so anything given before loading is
        // discarded.
        LoadOwnedAchievements(out OwnedAchievements, out PendingAchievements);

        foreach (Achievement a in Achievements)
        {
            if (OwnedAchievements.Contains(a.Id))
                a.Unlocked = true;
        }
        IsLoaded = true;
    }
        
    /// <summary>
    /// Merges the local and cloud copies by timestamp. When both exist, the cloud copy wins if its
    /// time is equal or later, so ties go to the cloud. When only one exists, that one is used;
    /// when neither exists, both lists come back empty.
    /// </summary>
    public void LoadOwnedAchievements(out List<string> ownedAchievements, out List<string> pendingAchievements)
    {
        string p = PlayerPrefs.GetString("AchievementsUnlocked", string.Empty);
        AchievementsUnlocked localAchievementsUnlocked = JsonUtility.FromJson<AchievementsUnlocked>(p);
        
        var mergedAchievementsUnlocked = localAchievementsUnlocked;
        // The cloud copy is only consulted once the user data has loaded; otherwise the local copy
        // is used as is.
        if (ParseManager.user.isDataLoaded)
        {
            string s = ParseManager.user.GetData<string>("AchievementsUnlocked");
            var achievementsUnlocked = JsonUtility.FromJson<AchievementsUnlocked>(s);
            if(achievementsUnlocked != null){
                var cloudTime = achievementsUnlocked.UpdateTime;
                if (localAchievementsUnlocked == null){
                    mergedAchievementsUnlocked = achievementsUnlocked;
                }else{
                    var localTime = localAchievementsUnlocked.UpdateTime;
                    if(localTime <= cloudTime)
                        mergedAchievementsUnlocked = achievementsUnlocked;
                }
            }
        }

        ownedAchievements = new List<string>();
        pendingAchievements = new List<string>();
        if(mergedAchievementsUnlocked == null)
            return;
        
        ownedAchievements = mergedAchievementsUnlocked.Achievements;
        if(mergedAchievementsUnlocked.PendingAchievements != null)
            pendingAchievements = mergedAchievementsUnlocked.PendingAchievements;
    }

    /// <summary>
    /// Reads another user's data object only, with no local copy and no time comparison.
    /// </summary>
    public void LoadFriendOwnedAchievements(ParseObject data, out List<string> ownedAchievements, out List<string> pendingAchievements)
    {
        string s = ParseManager.user.GetData<string>(data, "AchievementsUnlocked");
        var achievementsUnlocked = JsonUtility.FromJson<AchievementsUnlocked>(s);
        ownedAchievements = new List<string>();
        pendingAchievements = new List<string>();
        if(achievementsUnlocked == null)
            return;
        
        ownedAchievements = achievementsUnlocked.Achievements;
        if(achievementsUnlocked.PendingAchievements != null)
            pendingAchievements = achievementsUnlocked.PendingAchievements;
    }

    /// <summary>
    /// Writes the same JSON, stamped with the current time, to both PlayerPrefs and the user data,
    /// then saves the user data.
    /// </summary>
    public void SaveOwnedAchievements(List<string> achievements, List<string> pendingAchievements)
    {
        var a = new AchievementsUnlocked(achievements, pendingAchievements);
        string s = JsonUtility.ToJson(a);
        PlayerPrefs.SetString("AchievementsUnlocked", s);
        ParseManager.user.SetData("AchievementsUnlocked", s);
        ParseManager.user.SaveUserData(true, null);
    }

    /// <summary>
    /// Only adds ids; saving is left to the caller, as ProcessStatUpdates does after its loop.
    /// </summary>
    public void GiveAchievement(Achievement achievement)
    {
        if(achievement.Unlocked)
            return;
        OwnedAchievements.Add(achievement.Id);
        achievement.Unlocked = true;
        PendingAchievements.Add(achievement.Id);
    }

    /// <summary>
    /// Releases at most one achievement per call, and only when the popup manager allows it.
    /// </summary>
    public void ReleaseAchievement()
    {
        if(PendingAchievements.Count <= 0)
            return;

        // Check if achievement's popup can be displayed
        if(!PopupManagerComp.CanDisplayPopup())
            return;

        var achievement = Achievements.FirstOrDefault(x => x.Id == PendingAchievements.First());
        // An id with no matching definition is dropped without a popup, and the next frame moves
        // on to the following id.
        if(achievement == null)
        {
            PendingAchievements.Remove(PendingAchievements.First());
            return;
        }
            
        AchievementPopup.AnimateReward = true;
        AchievementPopup.SetAchievement(achievement);
        PopupManagerComp.PopupShow(PopupType.AchievementsPopup);
        StoreController.GiveCoinsPending(achievement.Reward, false);

        PendingAchievements.Remove(achievement.Id);
        // Saving after removal keeps a shown achievement from being shown again after a restart.
        SaveOwnedAchievements(OwnedAchievements, PendingAchievements);
    }

    public List<Achievement> GenerateAchievementsList()
    {
        return AchievementRules.AchievementsDeclaration().ToList();
    }

    public List<Achievement> GetUserAchievementsList()
    {
        // Returns a copy, so callers cannot change the internal list.
        return Achievements.ToList();
    }
        
    public List<Achievement> GetOwnedAchievementsList()
    {
        return Achievements.Where(a => OwnedAchievements.Contains(a.Id)).ToList();
    }

    public List<Achievement> GetOwnedAchievementsList(ParseObject userData)
    {
        // Reference comparison. The player's own data uses the in-memory owned list; any other
        // object is read from its stored JSON and matched against the current definitions.
        if (userData == ParseManager.user.userData)
            return GetOwnedAchievementsList();
       {
            List<string> ownedAchievements;
            List<string> pendingAchievements;
            LoadFriendOwnedAchievements(userData, out ownedAchievements, out pendingAchievements);
            Debug.Log("Load firend's owned achievements");
            return Achievements.Where(a => ownedAchievements.Contains(a.Id)).ToList();
        }
    }
    #endregion
}
