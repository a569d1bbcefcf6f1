using UnityEngine;

/// <summary>
/// The player's coins, hints and donuts, kept on the player's row. Rewards are given as pending
/// and granted by ReleasePending; purchases owned are kept in PlayerPrefs.
/// </summary>
public static class StoreController
{
    static int _pendingCoins = 0;
    static int _pendingHints = 0;
    static int _pendingDonuts = 0;

    public static int Coins { get { return ParseManager.user.GetData<int>("coins"); } }
    public static int Hints { get { return ParseManager.user.GetData<int>("hints"); } }
    public static int Donuts { get { return ParseManager.user.GetData<int>("donuts"); } }

    public static void GiveCoinsPending(int amount, bool flag = false)
    {
        _pendingCoins += amount;
    }

    public static void GiveHintsPending(int amount)
    {
        _pendingHints += amount;
    }

    public static void GiveDonutsPending(int amount, bool flag)
    {
        _pendingDonuts += amount;
    }

    public static void ReleasePending(float delay)
    {
        ParseManager.user.SetGameData(-1, Coins + _pendingCoins, Hints + _pendingHints, Donuts + _pendingDonuts, -1, true);
        _pendingCoins = 0;
        _pendingHints = 0;
        _pendingDonuts = 0;
    }

    public static bool SpendCoins(int amount)
    {
        return Spend("coins", amount);
    }

    public static bool SpendHints(int amount)
    {
        return Spend("hints", amount);
    }

    public static bool SpendDonuts(int amount)
    {
        return Spend("donuts", amount);
    }

    /// <summary>
    /// Spends nothing when the balance is short.
    /// </summary>
    static bool Spend(string key, int amount)
    {
        int balance = ParseManager.user.GetData<int>(key);
        if (balance < amount)
        {
            return false;
        }
        ParseManager.user.SetData(key, balance - amount);
        ParseManager.user.SaveUserData();
        return true;
    }

    public static int GetItemAmount(PurchaseType type)
    {
        return PlayerPrefs.GetInt("Purchase_" + type);
    }
}
