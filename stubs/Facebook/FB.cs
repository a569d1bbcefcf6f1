// Stand-in for the Facebook SDK for Unity: a sign-in that host code performs, and an in-memory graph that records what is posted (scores, shared photos).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST
    }

    public static class FB
    {
        static readonly Dictionary<string, List<Dictionary<string, object>>> _graph = new Dictionary<string, List<Dictionary<string, object>>>();

        static FB()
        {
            EngineHost.Resetting += () =>
            {
                UserId = null;
                FriendIds = new List<string>();
                _graph.Clear();
            };
        }

        public static string UserId { get; private set; }

        public static List<string> FriendIds { get; private set; } = new List<string>();

        public static bool IsLoggedIn
        {
            get { return UserId != null; }
        }

        public static void LogIn(string userId, params string[] friendIds)
        {
            UserId = userId;
            FriendIds = friendIds.ToList();
        }

        /// <summary>
        /// The entries posted to a graph path such as "{user id}/photos"; host code reads them and adds to them.
        /// </summary>
        public static List<Dictionary<string, object>> Entries(string path)
        {
            List<Dictionary<string, object>> entries;
            if (!_graph.TryGetValue(path, out entries))
                _graph[path] = entries = new List<Dictionary<string, object>>();
            return entries;
        }

        /// <summary>
        /// "me" is the signed-in user. A POST adds formData to the path; the callback gets the path's entries.
        /// </summary>
        public static void API(string query, HttpMethod method, Action<List<Dictionary<string, object>>> callback, Dictionary<string, object> formData = null)
        {
            List<Dictionary<string, object>> entries = Entries(query.StartsWith("me/") ? UserId + query.Substring(2) : query);
            if (method == HttpMethod.POST)
                entries.Add(formData);
            callback?.Invoke(entries.ToList());
        }
    }
}
