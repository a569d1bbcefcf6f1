/// <summary>
/// The popups that PopupManager opens. PopupDisplay takes the value as an index, so CoinShop
/// must stay 3 and HintShop 4.
/// </summary>
public enum PopupType
{
    AchievementsPopup,
    ChallengeResult,
    Congratulations,
    CoinShop,
    HintShop,
    LiveShop,
    ChallengeVehicleRecovery,
    Messages,
    Profile
}
