using UnityEngine;

/// <summary>
/// Holds the signed-in player's data and loads it when the scene starts.
/// </summary>
public class ParseManager : MonoBehaviour
{
    public static ParseUserData user = new ParseUserData();

    void Awake()
    {
        user.Load();
    }
}
