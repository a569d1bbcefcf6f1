using Localization;
using UnityEngine.UI;

/// <summary>
/// Shows how a challenge ended and what this player won or lost. Callers set the statics before
/// PopupShow(PopupType.ChallengeResult).
/// </summary>
public class ChallengeResult : Popup
{
    public enum Type
    {
        ChallengerFail,
        ChallengerSuccess,
        OpponentFail,
        OpponentSuccess
    }

    private static readonly string[] CaptionIds =
    {
        "challenge_result_challenger_fail",
        "challenge_result_challenger_success",
        "challenge_result_opponent_fail",
        "challenge_result_opponent_success"
    };

    public static Type ResultType;

    private static Challenge _challenge;

    public LocalizedText caption;
    public Text coinsText;
    public Text hintsText;
    public Text donutsText;
    public Text livesText;

    public static void SetChallenge(Challenge c)
    {
        _challenge = c;
    }

    public override void Show(bool showBlackout)
    {
        caption.text = CaptionIds[(int)ResultType];

        // The winner of a challenge gets its coins, a successful opponent also its hints and
        // donuts, and a failed opponent loses lives.
        bool won = ResultType == Type.ChallengerSuccess || ResultType == Type.OpponentSuccess;
        bool opponentWon = ResultType == Type.OpponentSuccess;
        ShowAmount(coinsText, "+", won ? _challenge.coinsReward : 0);
        ShowAmount(hintsText, "+", opponentWon ? _challenge.hintsReward : 0);
        ShowAmount(donutsText, "+", opponentWon ? _challenge.donutsReward : 0);
        ShowAmount(livesText, "-", ResultType == Type.OpponentFail ? _challenge.livesDamage : 0);

        // A recording of the result ends once it shows, before the popup's thumbnails are read.
        Everyplay.StopRecording();
        base.Show(showBlackout);
    }

    private void ShowAmount(Text label, string sign, int amount)
    {
        label.text = sign + amount;
        label.gameObject.SetActive(amount > 0);
    }
}
