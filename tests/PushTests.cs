/*
 * These tests check the push layer: how the player's device id reaches the saved row, how own
 * pushes are scheduled and their ids stored, cancelling, pushes to other players, and localised
 * pushes sent through the backend. Notifications go to the fake OneSignal list, where the tests
 * inspect recipient, contents and send_after. Timing cases set a fixed UTC+3 zone so that the
 * offset printed in send_after can be checked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

public class PushTests
{
    /// <summary>
    /// Builds the scene and waits until user data has loaded and the device id (PlayerID) is known,
    /// then returns that id.
    /// </summary>
    static string Started()
    {
        GameScene.Build();
        Assert.True(EngineHost.RunUntil(() => ParseManager.user.isDataLoaded && PlayerPrefs.GetString("PlayerID") != "", 2));
        return PlayerPrefs.GetString("PlayerID");
    }

    /// <summary>
    /// Reads the only recipient of a notification; the cast and Single fail if it has none or
    /// several.
    /// </summary>
    static string To(OneSignal.Notification n) => ((IEnumerable<string>)n.Data["include_player_ids"]).Single();

    [Fact]
    public void PlayersRowCarriesTheDeviceIdForOthersToPushTo()
    {
        string id = Started();
        // The device id is written to the player's row under oneSignalId, which is where another
        // player's client reads it when sending a push.
        Assert.True(EngineHost.RunUntil(() => ParseBackend.Rows(BackendManager.USER_DATA_TABLE_KEY)[0].Get<string>("oneSignalId") == id, 1));
    }

    /// <summary>
    /// Each kind of own push stores its notification id under its own key; the broken-vehicle key
    /// ends in the vehicle id.
    /// </summary>
    [Theory]
    [InlineData("lives", "PushID")]
    [InlineData("birthday", "BirthdayPushID")]
    [InlineData("broken", "Broken_a_car")]
    public void OwnPushIsDueAfterTheDelayInLocalTimeWithItsOffset(string kind, string key)
    {
        Started();
        // Pushes are enabled here; the broken-vehicle push is skipped while pushSettings is unset,
        // as the test below shows.
        PlayerPrefs.SetInt("pushSettings", 1);
        string tz = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "Etc/GMT-3");
        TimeZoneInfo.ClearCachedData();
        try
        {
            if (kind == "lives") SendPushRequest.SendPush("t", "m", 90);
            else if (kind == "birthday") SendPushRequest.SendPushBirthday("t", "m", 90);
            else SendPushRequest.SendPushBrokenRecovery("a_car", "t", "m", 90);
            var n = Assert.Single(OneSignal.Notifications);
            Assert.Equal(n.Id, PlayerPrefs.GetString(key));
            string after = (string)n.Data["send_after"];
            // Under Etc/GMT-3 the send time is written in local time with the +03:00 offset,
            // "GMT+0300".
            Assert.EndsWith(" GMT+0300", after);
            var due = DateTimeOffset.ParseExact(after, "ddd MMM dd yyyy HH:mm:ss 'GMT'zz'00'", CultureInfo.CurrentCulture);
            // With a 90-second delay, the 88 to 91 range allows for time spent by the test and for
            // seconds truncated in the text.
            Assert.InRange((due - DateTimeOffset.Now).TotalSeconds, 88, 91);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public void BrokenRecoveryPushIsSkippedWhilePushesAreOff()
    {
        Started();
        SendPushRequest.SendPushBrokenRecovery("a_car", "t", "m", 60);
        Assert.Empty(OneSignal.Notifications);
        Assert.False(PlayerPrefs.HasKey("Broken_a_car"));
    }

    [Theory]
    [InlineData("a_car", true)]
    [InlineData("b_bike", false)]
    public void CancellingReachesTheServiceAndAnUnknownIdIsOnlyLogged(string vehicle, bool cancelled)
    {
        Started();
        PlayerPrefs.SetInt("pushSettings", 1);
        SendPushRequest.SendPushBrokenRecovery("a_car", "t", "m", 60);
        // A stored id that the service does not know; cancelling it must not fail.
        PlayerPrefs.SetString("Broken_b_bike", "gone");
        SendPushRequest.CancelPushBrokenRecovery(vehicle);
        // Cancelling a_car cancels its notification; cancelling b_bike leaves it untouched and
        // logs no error.
        Assert.Equal(cancelled, Assert.Single(OneSignal.Notifications).Cancelled);
        Assert.Empty(Debug.Errors);
    }

    [Theory]
    [InlineData("NewChallenge_c1", true)]
    [InlineData("", false)]
    public void PushToAnotherPlayerKeepsItsIdOnlyUnderAGivenKey(string key, bool kept)
    {
        Started();
        SendPushRequest.SendPushToUser("other-device", "t", "m", 10, key);
        var n = Assert.Single(OneSignal.Notifications);
        Assert.Equal("other-device", To(n));
        // With an empty key nothing is stored, and GetString("") returns "".
        Assert.Equal(kept ? n.Id : "", PlayerPrefs.GetString(key));
    }

    /// <summary>
    /// A recipient language of "de" is used for the contents, a null language falls back to "en",
    /// and a recipient with an empty device id gets no notification.
    /// </summary>
    [Theory]
    [InlineData("de", "dev-2", "de")]
    [InlineData(null, "dev-2", "en")]
    [InlineData("de", "", null)]
    public void BackendPushIsLocalizedForTheRecipient(string language, string device, string locale)
    {
        Started();
        var other = new ParseObject(BackendManager.USER_DATA_TABLE_KEY);
        other["language"] = language;
        other["oneSignalId"] = device;
        other.SaveAsync();
        SendPushRequest.SendPushToUserBackend(other, "challenge_title", "challenge_text", "Ann", "Bob");
        // The result is not asserted because in the empty-device case the wait may run out; it
        // only bounds the time allowed for the backend call.
        EngineHost.RunUntil(() => ParseBackend.Rows("Notification").Count > 0, 0.3f);
        if (locale == null)
        {
            Assert.Empty(OneSignal.Notifications);
            return;
        }
        var n = Assert.Single(OneSignal.Notifications);
        Assert.Equal(device, To(n));
        Assert.Equal("challenge_text", ((Dictionary<string, string>)n.Data["contents"])[locale]);
        // The backend records each sent push in a Notification row that names the recipient's row.
        Assert.Equal(other.ObjectId, Assert.Single(ParseBackend.Rows("Notification")).Get<string>("playerId"));
    }
}
