/*
 * Schedules and cancels OneSignal push notifications, and asks a Parse cloud function to send
 * localized ones. The send methods build the same request dictionary of headings, contents, one
 * recipient id, a delivery time and an iOS badge increase, then post it. On success, three of them
 * store the returned notification id in PlayerPrefs, and SendPushToUser does so only when given a
 * key. CancelPushBrokenRecovery reads such a stored id back and sends a DELETE for it through
 * CancelPush. The sender's own id comes from the "PlayerID" preference, so it must be saved before
 * these calls or an empty id is sent.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Security;
using System.Text;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Parse;
using System.Threading.Tasks;

public static class SendPushRequest {
    static string AppId = "YOUR_ONESIGNAL_APP_ID";
    public static string ApiUrl = "https://onesignal.com/api/v1/";

	/// <summary>
	/// True from the moment SendPush posts until either of its callbacks runs, so callers can tell
	/// a request is still pending; the other send methods leave it alone.
	/// </summary>
	static public bool SendingLivesPush = false;
    public static void SendPush(string title, string message, int seconds) {
        string playerId = PlayerPrefs.GetString("PlayerID");

        var notification = new System.Collections.Generic.Dictionary<string, object>();

        //Add things to the notification
        notification["headings"] = new System.Collections.Generic.Dictionary<string, string>() { { "en", title } };
        notification["contents"] = new System.Collections.Generic.Dictionary<string, string>() { { "en", message } };
        notification ["include_player_ids"] = new System.Collections.Generic.List<string>() { playerId };
        // Delivery time is local now plus the given seconds, written with a literal GMT, then the
        // signed two-digit hour offset from zz, then a literal 00 for minutes; for example, 3600
        // seconds schedules one hour ahead.
        notification["send_after"] = DateTime.Now.AddSeconds(seconds).ToString("ddd MMM dd yyyy HH:mm:ss G\\MTzz00");// "Thu Sep 24 2015 14:00:00 GMT-0700 (MST)";
        notification ["ios_badgeType"] = "Increase";
        notification ["ios_badgeCount"] = "1";

		SendingLivesPush = true;

        //Put the whole notification together and send it.
        OneSignal.PostNotification(notification, new OneSignal.OnPostNotificationSuccess( (responseSuccess) => {
			SendingLivesPush = false;
		    // Overwrites the previous stored id, so only the most recently scheduled notification
		    // can be found under this key.
		    PlayerPrefs.SetString("PushID", responseSuccess["id"].ToString());
		}), new OneSignal.OnPostNotificationFailure((responseFailure) => {
			SendingLivesPush = false;
		}));
    }
    
    public static void SendPushBirthday(string title, string message, int seconds) {
        string playerId = PlayerPrefs.GetString("PlayerID");
        
        var notification = new System.Collections.Generic.Dictionary<string, object>();
        
        //Add things to the notification
        notification["headings"] = new System.Collections.Generic.Dictionary<string, string>() { { "en", title } };
        notification["contents"] = new System.Collections.Generic.Dictionary<string, string>() { { "en", message } };
        notification ["include_player_ids"] = new System.Collections.Generic.List<string>() { playerId };
        notification["send_after"] = DateTime.Now.AddSeconds(seconds).ToString("ddd MMM dd yyyy HH:mm:ss G\\MTzz00");// "Thu Sep 24 2015 14:00:00 GMT-0700 (MST)";
        notification ["ios_badgeType"] = "Increase";
        notification ["ios_badgeCount"] = "1";

        OneSignal.PostNotification(notification, new OneSignal.OnPostNotificationSuccess( (responseSuccess) => {
            PlayerPrefs.SetString("BirthdayPushID", responseSuccess["id"].ToString());
        }), new OneSignal.OnPostNotificationFailure((responseFailure) => {
            
        }));
    }

    public static void SendPushBrokenRecovery(string vehicleId, string title, string message, int seconds) {
        // A stored pushSettings of 0, which is also what GetInt returns when the key was never
        // set, turns these notifications off.
        if (PlayerPrefs.GetInt("pushSettings") == 0)
            return;

        string playerId = PlayerPrefs.GetString("PlayerID");

        var notification = new System.Collections.Generic.Dictionary<string, object>();

        //Add things to the notification
        notification["headings"] = new System.Collections.Generic.Dictionary<string, string>() { { "en", title } };
        notification["contents"] = new System.Collections.Generic.Dictionary<string, string>() { { "en", message } };
        notification ["include_player_ids"] = new System.Collections.Generic.List<string>() { playerId };
        notification["send_after"] = DateTime.Now.AddSeconds(seconds).ToString("ddd MMM dd yyyy HH:mm:ss G\\MTzz00");// "Thu Sep 24 2015 14:00:00 GMT-0700 (MST)";
        notification ["ios_badgeType"] = "Increase";
        notification ["ios_badgeCount"] = "1";

        //Put the whole notification together and send it.
        OneSignal.PostNotification(notification, new OneSignal.OnPostNotificationSuccess( (responseSuccess) => {
            // The key is built per vehicle: a vehicle "car1" gives "Broken_car1", the same key
            // CancelPushBrokenRecovery reads.
            PlayerPrefs.SetString("Broken_"+vehicleId, responseSuccess["id"].ToString());
        }), new OneSignal.OnPostNotificationFailure((responseFailure) => {
        }));
    }

    public static void CancelPushBrokenRecovery(string vehicleId) {
        string pushId = PlayerPrefs.GetString("Broken_" + vehicleId);
        // No stored id means nothing was scheduled for this vehicle, so no request is made; the
        // stored id is not cleared after cancelling.
        if (!string.IsNullOrEmpty(pushId)) {
            CancelPush(pushId);
        }
    }

    public static void CancelPush(string pushId) {
        var urlString = String.Format(ApiUrl + "notifications/{0}?app_id={1}",
                                       pushId, AppId);

        // Replaces the process-wide validation callback for every later HTTPS request, accepting a
        // certificate only when there were no SSL policy errors.
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        HttpWebRequest req = System.Net.WebRequest.Create(urlString) as HttpWebRequest;
        req.KeepAlive = true;
        req.Method = "DELETE";
        req.ContentType = "application/json";
        String result = null;
        try {
            // Runs synchronously and blocks the calling thread until the server answers; a
            // WebException, which includes error status codes, is only logged.
            using(HttpWebResponse resp = req.GetResponse() as HttpWebResponse) {
                using(StreamReader sr = new StreamReader(resp.GetResponseStream())) {
                    result = sr.ReadToEnd();
                }
            }
        }
        catch(WebException we) {
            Debug.Log(we.Message);
        }
    }

    /// <summary>
    /// Unlike the other senders, this takes the recipient id directly and reads no preferences;
    /// with the default empty prefsKey the returned id is discarded.
    /// </summary>
    public static void SendPushToUser(string userId, string title, string message, int seconds, string prefsKey = "") {
        var notification = new System.Collections.Generic.Dictionary<string, object>();
        
        //Add things to the notification
        notification["headings"] = new System.Collections.Generic.Dictionary<string, string>() { { "en", title } };
        notification["contents"] = new System.Collections.Generic.Dictionary<string, string>() { { "en", message } };
        notification ["include_player_ids"] = new System.Collections.Generic.List<string>() { userId };
        notification["send_after"] = DateTime.Now.AddSeconds(seconds).ToString("ddd MMM dd yyyy HH:mm:ss G\\MTzz00");// "Thu Sep 24 2015 14:00:00 GMT-0700 (MST)";

        notification ["ios_badgeType"] = "Increase";
        notification ["ios_badgeCount"] = "1";
        
        //Put the whole notification together and send it.
        OneSignal.PostNotification(notification, new OneSignal.OnPostNotificationSuccess( (responseSuccess) => {
            if (!string.IsNullOrEmpty(prefsKey)) {
                PlayerPrefs.SetString(prefsKey, responseSuccess["id"].ToString());
            }
        }), new OneSignal.OnPostNotificationFailure((responseFailure) => {
        }));
    }

    public static void SendPushToUserBackend(ParseObject recipientData, string title, string message, string opponentSubstitution, string challengerSubstitution) {
        string lang = recipientData.Get<string>("language");
        string playerId = recipientData.ObjectId;
        string pushId = recipientData.Get<string>("oneSignalId");

        // A missing language falls back to "en", but a missing OneSignal id ends the call before
        // anything is sent.
        if (string.IsNullOrEmpty(lang))
            lang = "en";
        
        if (string.IsNullOrEmpty(pushId))
            return;

        Debug.Log("PUSH USING BACKEND " + lang + " " + title + " " + message + " " + pushId + " " + challengerSubstitution + " " + opponentSubstitution);
        
        var functionName = "sendLocalizedNotification";
        // title and message are passed as string ids under titleStringId and stringId; the two
        // substitution values travel under the C and O keys.
        var parameters = new System.Collections.Generic.Dictionary<string, object>() {
            { "playerId", playerId },
            { "localeId", lang },
            { "titleStringId", title },
            { "stringId", message },
            { "recipientId", pushId },
            { "substitutionC", challengerSubstitution },
            { "substitutionO", opponentSubstitution },
        };
        ParseCloud.CallFunctionAsync<ParseObject>(functionName, parameters)
        .ContinueWith(t => {
            Debug.Log("Task was " + t.IsCompleted + " " + t.IsFaulted + " " + t.Exception);
        });
    }
}
