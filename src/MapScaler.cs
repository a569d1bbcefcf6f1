using UnityEngine;

/// <summary>
/// Holds the map's top and bottom bars in use on this screen.
/// </summary>
public class MapScaler : MonoBehaviour
{
    public GameObject currentTopBar;
    public GameObject currentBottomBar;
}
