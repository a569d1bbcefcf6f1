using System.Collections;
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

    /// <summary>
    /// Puts the device's push id on the row, where other players' pushes read it. InitPush stores
    /// the id at Start, after Awake has loaded or created the row.
    /// </summary>
    IEnumerator Start()
    {
        while (!user.isDataLoaded || string.IsNullOrEmpty(PlayerPrefs.GetString("PlayerID")))
        {
            yield return null;
        }
        if (user.GetData<string>("oneSignalId") != PlayerPrefs.GetString("PlayerID"))
        {
            user.SetData("oneSignalId", PlayerPrefs.GetString("PlayerID"));
            user.SaveUserData();
        }
    }
}
