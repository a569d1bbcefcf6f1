using System.Collections;
using UnityEngine;

/// <summary>
/// The player's lives, kept on the player's row. Gains and losses are queued and applied by
/// ReleasePending.
/// </summary>
public class LivesCounter : MonoBehaviour
{
    public static LivesCounter Instance;
    public static int CurrentLife = 0;
    public static int MaxLives = 5;

    private int _pendingLives = 0;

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
    }

    public bool CanPlay()
    {
        return CurrentLife > 0;
    }

    public void AddLivesPending(int amount)
    {
        _pendingLives += amount;
    }

    public void ReleasePending()
    {
        CurrentLife = System.Math.Min(MaxLives, System.Math.Max(0, CurrentLife + _pendingLives));
        _pendingLives = 0;
        ParseManager.user.SetGameData(-1, -1, -1, -1, CurrentLife, true);
    }
}
