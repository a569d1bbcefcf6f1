using UnityEngine;

/// <summary>
/// Scale of the popups for the screen, and the layout on screen over the map.
/// </summary>
public class LayoutManager : MonoBehaviour
{
    public float popupScale = 1f;

    /// <summary>
    /// The gameplay layout on screen, or null while the map is shown.
    /// </summary>
    public MonoBehaviour currentLayout;
}
