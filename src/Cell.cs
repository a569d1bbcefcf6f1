using UnityEngine;

/// <summary>
/// The place of one level on the map; the cars of the players on that level stand on it.
/// </summary>
public class Cell : MonoBehaviour
{
}
