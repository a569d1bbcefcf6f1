using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Snapshot layout of an unlocked vehicle; the statics are set before the layout is instantiated.
/// </summary>
public class VehicleSnapshot : MonoBehaviour, SnapshotBooth.ISnapshotable
{
    public static Sprite Icon;
    public static string Title;
    public static float ScaleFactor;

    public Image iconImage;
    public Text titleText;

    void Awake()
    {
        iconImage.sprite = Icon;
        iconImage.transform.localScale = new Vector3(ScaleFactor, ScaleFactor, ScaleFactor);
        titleText.text = Title;
    }
}
