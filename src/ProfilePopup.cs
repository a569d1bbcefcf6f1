using Parse;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the level of the player with a Facebook id, read from that player's row.
/// </summary>
public class ProfilePopup : Popup
{
    private static string _fbId;

    public Text levelText;

    public static void ShowForUser(string fbId)
    {
        _fbId = fbId;
        FindObjectOfType<PopupManager>().PopupShow(PopupType.Profile);
    }

    public override void Show(bool showBlackout)
    {
        levelText.text = string.Empty;
        new ParseQuery<ParseObject>(BackendManager.USER_DATA_TABLE_KEY).WhereEqualTo("playerFacebookId", _fbId).FirstOrDefaultAsync().ContinueWith(t =>
        {
            if (!t.IsFaulted && t.Result != null)
            {
                levelText.text = ParseManager.user.GetData<int>(t.Result, "gameplayLevel").ToString();
            }
        });

        base.Show(showBlackout);
    }
}
