using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Snapshot layout of a weekly ranking trophy; the statics are set before the layout is
/// instantiated.
/// </summary>
public class WeeklyRankingSnapshot : MonoBehaviour, SnapshotBooth.ISnapshotable
{
    public static Sprite Icon;
    public static string Title;

    public Image iconImage;
    public Text titleText;

    void Awake()
    {
        iconImage.sprite = Icon;
        titleText.text = Title;
    }
}
