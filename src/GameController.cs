using UnityEngine;

/// <summary>
/// Lifts the screen content above the ad banner while the banner is shown.
/// </summary>
public class GameController : MonoBehaviour
{
    public RectTransform content;
    public float bannerHeight = 100f;

    public bool displayAds;

    public void SetDisplayAds(bool display)
    {
        displayAds = display;
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, display ? bannerHeight : 0f);
    }
}
