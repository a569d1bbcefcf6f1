using System;
using System.Collections;
using Localization;
using UnityEngine;

/// <summary>
/// The player's lives, kept on the player's row. Gains and losses are queued and applied by
/// ReleasePending. One life comes back every minutesPerLife minutes up to MaxLives, counting the
/// time the game was closed: the row keeps when the count toward the next life began.
/// </summary>
public class LivesCounter : MonoBehaviour
{
    public static LivesCounter Instance;
    public static int CurrentLife = 0;
    public static int MaxLives = 5;

    public float minutesPerLife = 20f;

    private int _pendingLives = 0;
    private bool _isLoaded = false;
    private double _refillSeconds = 0;

    private double SecondsPerLife
    {
        get { return minutesPerLife * 60.0; }
    }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        StartCoroutine(LoadLives());
    }

    IEnumerator LoadLives()
    {
        while (!ParseManager.user.isDataLoaded)
        {
            yield return null;
        }
        CurrentLife = ParseManager.user.GetData<int>("lives");
        if (ParseManager.user.userData.ContainsKey("livesRefillTime"))
        {
            _refillSeconds = (ParseUserData.Now() - ParseManager.user.GetData<DateTime>("livesRefillTime")).TotalSeconds;
        }
        _isLoaded = true;
        Refill(0f);
    }

    void Update()
    {
        if (_isLoaded)
        {
            Refill(Time.deltaTime);
        }
    }

    /// <summary>
    /// Counts the seconds toward the next life; nothing is counted while the lives are full.
    /// </summary>
    private void Refill(float seconds)
    {
        if (CurrentLife >= MaxLives)
        {
            _refillSeconds = 0;
            return;
        }
        _refillSeconds += seconds;
        int lives = (int)(_refillSeconds / SecondsPerLife);
        if (lives > 0)
        {
            _refillSeconds -= lives * SecondsPerLife;
            CurrentLife = Math.Min(MaxLives, CurrentLife + lives);
            Save();
        }
    }

    private void Save()
    {
        ParseManager.user.SetData("livesRefillTime", ParseUserData.Now().AddSeconds(-_refillSeconds));
        ParseManager.user.SetGameData(-1, -1, -1, -1, CurrentLife, true);
    }

    public bool CanPlay()
    {
        return CurrentLife > 0;
    }

    public void AddLivesPending(int amount)
    {
        _pendingLives += amount;
    }

    /// <summary>
    /// A lost life schedules the lives push for when the lives will be full again, in place of the
    /// one scheduled before.
    /// </summary>
    public void ReleasePending()
    {
        int before = CurrentLife;
        CurrentLife = Math.Min(MaxLives, Math.Max(0, CurrentLife + _pendingLives));
        _pendingLives = 0;
        Save();

        if (CurrentLife < before && !SendPushRequest.SendingLivesPush)
        {
            string previous = PlayerPrefs.GetString("PushID");
            if (!string.IsNullOrEmpty(previous))
            {
                SendPushRequest.CancelPush(previous);
            }
            LocalizationManager strings = Singleton<LocalizationManager>.Instance;
            int seconds = (int)((MaxLives - CurrentLife) * SecondsPerLife - _refillSeconds);
            SendPushRequest.SendPush(strings.GetLocalizedString("push_lives_full"), strings.GetLocalizedString("push_lives_full_2"), seconds);
        }
    }
}
