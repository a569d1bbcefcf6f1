using Localization;

/// <summary>
/// The lives shop; it tells why it opened. Callers set reason before PopupShow(PopupType.LiveShop).
/// </summary>
public class LivesPopup : Popup
{
    public enum ShowReason
    {
        OutOfLives,
        GetMoreLives,
        LostLife
    }

    private static readonly string[] ReasonIds =
    {
        "lives_out_of_lives",
        "lives_get_more_lives",
        "lives_lost_life"
    };

    public static ShowReason reason;

    public LocalizedText reasonText;

    public override void Show(bool showBlackout)
    {
        reasonText.text = ReasonIds[(int)reason];

        base.Show(showBlackout);
    }
}
