using System;
using UnityEngine;

/// <summary>
/// The power-ups' icons and prices.
/// </summary>
[Serializable]
public class PowerupManager
{
    public Sprite HintIcon;
    public Sprite TimeIcon;
    public Sprite SkipIcon;
    public Sprite RemoveIcon;

    /// <summary>
    /// Takes the price that ConfirmationPopup shows: a hint, or 10, 25 or 60 coins. False, and
    /// nothing taken, when the player can't pay.
    /// </summary>
    public bool Pay(PowerupType type)
    {
        switch (type)
        {
            case PowerupType.Hint:
                return StoreController.SpendHints(1);
            case PowerupType.Time:
                return StoreController.SpendCoins(10);
            case PowerupType.Skip:
                return StoreController.SpendCoins(25);
            case PowerupType.Remove:
                return StoreController.SpendCoins(60);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
