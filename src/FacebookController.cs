using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The game's Facebook calls: score, messages (app requests) and sharing. While logged out they
/// do nothing.
/// </summary>
public static class FacebookController
{
    private static string _loadedUserId;

    public static int displayMessagesCount;

    /// <summary>
    /// Reading it while signed in, before the user's messages came, starts loading them.
    /// </summary>
    public static bool isUserLoaded
    {
        get
        {
            if (FB.IsLoggedIn && _loadedUserId != FB.UserId)
            {
                LoadMessages();
            }
            return FB.IsLoggedIn && _loadedUserId == FB.UserId;
        }
    }

    public static void SetMyScore(int level)
    {
        if (!FB.IsLoggedIn)
            return;
        FB.API("me/scores", HttpMethod.POST, null, new Dictionary<string, object> { { "score", level } });
    }

    public static void LoadMessages()
    {
        if (!FB.IsLoggedIn)
            return;
        string userId = FB.UserId;
        FB.API("me/apprequests", HttpMethod.GET, requests =>
        {
            displayMessagesCount = requests.Count;
            _loadedUserId = userId;
        });
    }

    public static void ShareMedia(string caption, string message, Texture2D image)
    {
        if (!FB.IsLoggedIn)
            return;
        FB.API("me/photos", HttpMethod.POST, null, new Dictionary<string, object> { { "caption", caption }, { "message", message }, { "image", image } });
    }
}
