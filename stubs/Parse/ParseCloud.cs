// Stand-in for Parse.ParseCloud of the Parse .NET/Unity SDK, with the game server's cloud functions run against ParseBackend.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
    public static class ParseCloud
    {
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            return ParseBackend.Run(() => (T)Call(name, parameters));
        }

        static object Call(string name, IDictionary<string, object> p)
        {
            switch (name)
            {
                case "getNewChallenges":
                    return GetNewChallenges((string)p["playerId"], ((string)p["existingChallenges"]).Split(','));
                case "getMyChallenges":
                    return GetMyChallenges((string)p["playerId"], ((string)p["existing"]).Split(','));
                case "cancelChallenge":
                    return CancelChallenge((string)p["challengeId"]);
                case "sendLocalizedNotification":
                    return SendLocalizedNotification(p);
                default:
                    // An unknown function fails the task with InvalidOperationException, where the
                    // Parse SDK fails it with a ParseException.
                    throw new InvalidOperationException("Invalid function: " + name);
            }
        }

        /// <summary>
        /// Challenges sent to the player that it has not been notified of, except those it already holds;
        /// a canceled or expired one comes back even then, so it can be taken out of the player's queue.
        /// </summary>
        static Dictionary<string, object> GetNewChallenges(string playerId, string[] existing)
        {
            return Result(ParseBackend.Table("Challenge").Where(r =>
                ParseBackend.RefId(r, "opponent") == playerId &&
                !Flag(r, "opponentNotified") &&
                (!existing.Contains(r.ObjectId) || Status(r) == "Canceled" || Status(r) == "Expired")));
        }

        /// <summary>
        /// Challenges the player sent that it has not been notified of, except those it holds with the same status
        /// (existing is "id:status").
        /// </summary>
        static Dictionary<string, object> GetMyChallenges(string playerId, string[] existing)
        {
            return Result(ParseBackend.Table("Challenge").Where(r =>
                ParseBackend.RefId(r, "challenger") == playerId &&
                !Flag(r, "challengerNotified") &&
                !existing.Contains(r.ObjectId + ":" + Status(r))));
        }

        static int CancelChallenge(string challengeId)
        {
            ParseBackend.Row row = ParseBackend.Find("Challenge", challengeId);
            if (row == null || Status(row) != "StandBy")
                throw new InvalidOperationException("Challenge " + challengeId + " can't be canceled");
            row.Data["status"] = "Canceled";
            row.Data["statusUpdateDateTime"] = row.UpdatedAt = DateTime.UtcNow;
            return 1;
        }

        static ParseObject SendLocalizedNotification(IDictionary<string, object> p)
        {
            string locale = (string)p["localeId"];
            Dictionary<string, object> notification = new Dictionary<string, object> {
                { "include_player_ids", new List<string> { (string)p["recipientId"] } },
                { "headings", new Dictionary<string, string> { { locale, (string)p["titleStringId"] } } },
                { "contents", new Dictionary<string, string> { { locale, (string)p["stringId"] } } },
                { "data", new Dictionary<string, object> { { "substitutionC", p["substitutionC"] }, { "substitutionO", p["substitutionO"] } } }
            };
            string id = null;
            OneSignal.PostNotification(notification, response => id = response["id"].ToString(), response => { });
            if (id == null)
                throw new InvalidOperationException("Notification to " + p["recipientId"] + " was not sent");

            ParseObject sent = new ParseObject("Notification");
            foreach (KeyValuePair<string, object> kv in p)
                sent[kv.Key] = kv.Value;
            sent["notificationId"] = id;
            return ParseBackend.Save(sent);
        }

        static Dictionary<string, object> Result(IEnumerable<ParseBackend.Row> rows)
        {
            return new Dictionary<string, object> {
                { "result", rows.Select(r => (object)ParseBackend.Load("Challenge", r)).ToList() },
                { "lastRequestDateTime", DateTime.UtcNow }
            };
        }

        static string Status(ParseBackend.Row row)
        {
            object value;
            row.Data.TryGetValue("status", out value);
            return value as string;
        }

        static bool Flag(ParseBackend.Row row, string key)
        {
            object value;
            row.Data.TryGetValue(key, out value);
            return value is true;
        }
    }
}
