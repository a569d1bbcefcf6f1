// Stand-in for the OneSignal push SDK (static OneSignal facade) and the push service's REST cancel, served on loopback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

public static class OneSignal
{
    public delegate void OnPostNotificationSuccess(Dictionary<string, object> response);
    public delegate void OnPostNotificationFailure(Dictionary<string, object> response);

    public class Notification
    {
        public string Id;
        public Dictionary<string, object> Data;
        public bool Cancelled;
    }

    static readonly List<Notification> _notifications = new List<Notification>();
    static string _playerId;
    static string _serviceUrl;

    static OneSignal()
    {
        EngineHost.Resetting += Reset;
    }

    /// <summary>
    /// Snapshot of the notifications scheduled since the last Reset.
    /// </summary>
    public static List<Notification> Notifications
    {
        get { lock (_notifications) return _notifications.ToList(); }
    }

    public static void Reset()
    {
        lock (_notifications) _notifications.Clear();
        _playerId = null;
    }

    // Delivery is the push service's and is not rebuilt, so the handler is never called.
    public static void Init(string appId, string googleProjectNumber, Action<string, Dictionary<string, object>, bool> notificationHandler)
    {
    }

    /// <summary>
    /// Calls back at once with a made-up player id and a null push token, where the real SDK calls
    /// back only after registering the device with the push service.
    /// </summary>
    public static void GetIdsAvailable(Action<string, string> idsAvailable)
    {
        if (_playerId == null)
            _playerId = Guid.NewGuid().ToString();
        idsAvailable(_playerId, null);
    }

    /// <summary>
    /// Nothing is sent, and exactly one callback runs before this returns, where the real SDK posts
    /// to the push service and answers later.
    /// </summary>
    public static void PostNotification(Dictionary<string, object> data, OnPostNotificationSuccess onSuccess, OnPostNotificationFailure onFailure)
    {
        object ids;
        data.TryGetValue("include_player_ids", out ids);
        int recipients = ids is IEnumerable<object> list ? list.Count(id => !string.IsNullOrEmpty(id as string)) : 0;
        if (recipients == 0)
        {
            onFailure(new Dictionary<string, object> { { "errors", new List<object> { "All included players are not subscribed" } } });
            return;
        }
        Notification n = new Notification { Id = Guid.NewGuid().ToString(), Data = data };
        lock (_notifications) _notifications.Add(n);
        onSuccess(new Dictionary<string, object> { { "id", n.Id }, { "recipients", recipients } });
    }

    /// <summary>
    /// Starts (once) the REST service on a free loopback port and returns its API base address, "http://127.0.0.1:PORT/api/v1/".
    /// </summary>
    public static string StartService()
    {
        if (_serviceUrl != null)
            return _serviceUrl;
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() => Serve(listener)) { IsBackground = true }.Start();
        return _serviceUrl = "http://127.0.0.1:" + port + "/api/v1/";
    }

    // DELETE /api/v1/notifications/{id}?app_id=... cancels a scheduled notification; anything else is 404.
    static void Serve(HttpListener listener)
    {
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            Match match = Regex.Match(context.Request.Url.AbsolutePath, "^/api/v1/notifications/([^/]+)$");
            Notification n = null;
            if (context.Request.HttpMethod == "DELETE" && match.Success)
                lock (_notifications) n = _notifications.FirstOrDefault(x => x.Id == match.Groups[1].Value);
            if (n != null)
                n.Cancelled = true;
            byte[] body = Encoding.UTF8.GetBytes(n != null ? "{\"success\":true}" : "{\"errors\":[\"Notification not found\"]}");
            try
            {
                context.Response.StatusCode = n != null ? 200 : 404;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
