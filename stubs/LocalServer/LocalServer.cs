// Stand-in for the game's servers on *.example hosts (news fetch, the score server, file downloads): plain stand-in answering from a folder a run supplies and from the scores posted to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

public static class LocalServer
{
    const string FETCH_PATH = "/fetch";
    const string FETCH_FILE = "fetch.json";
    const string NO_UPDATE = "{}";
    const string TEXT = "text/plain; charset=utf-8";
    const string JSON = "application/json";
    const string BINARY = "application/octet-stream";

    const string FIELD_CHALLENGEID = "challengeId";
    const string FIELD_NAME = "name";
    const string FIELD_SCORE = "score";
    const string FIELD_TIMESPAN = "timeSpan";
    const string PASS = "pass";
    const string FAIL = "fail";

    class Score
    {
        public string Name;
        public int Value;
        public DateTime Posted;
    }

    static readonly object s_lock = new object();
    static readonly Dictionary<string, List<Score>> s_boards = new Dictionary<string, List<Score>>();
    static HttpListener s_listener;

    /// <summary>Starts answering on 127.0.0.1 and returns the base URL (for PLAYER_LOCAL_SERVER). Scores start empty.</summary>
    public static string Start(string folder)
    {
        Stop();
        string root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        for (int attempt = 0; ; attempt++)
        {
            string url = "http://127.0.0.1:" + FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            try
            {
                listener.Start();
            }
            catch (HttpListenerException) when (attempt < 5)
            {
                // The port was taken between finding it and binding it.
                listener.Close();
                continue;
            }
            lock (s_lock)
            {
                s_boards.Clear();
                s_listener = listener;
            }
            new Thread(() => Serve(listener, root)) { IsBackground = true, Name = "LocalServer" }.Start();
            return url;
        }
    }

    public static void Stop()
    {
        HttpListener listener;
        lock (s_lock)
        {
            listener = s_listener;
            s_listener = null;
        }
        if (listener != null)
        {
            listener.Close();
        }
    }

    static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    static void Serve(HttpListener listener, string root)
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return;
            }
            int status = 200;
            string type = TEXT;
            byte[] body;
            try
            {
                body = Answer(context.Request, root, ref status, ref type);
            }
            catch (Exception e)
            {
                status = 500;
                body = Encoding.UTF8.GetBytes(e.Message);
            }
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = type;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
                // The client went away.
            }
        }
    }

    static byte[] Answer(HttpListenerRequest request, string root, ref int status, ref string type)
    {
        string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
        if (request.HttpMethod == "POST")
        {
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            if (path == FETCH_PATH)
            {
                // The request names only the sku and game, which this one-game server has no use for.
                string file = Path.Combine(root, FETCH_FILE);
                type = JSON;
                return File.Exists(file) ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes(NO_UPDATE);
            }
            // The score server's URLs come from the scene's settings, so its requests are told apart by their fields.
            Dictionary<string, string> form = ParseForm(body);
            if (form.ContainsKey(FIELD_SCORE))
            {
                return Encoding.UTF8.GetBytes(PostScore(form) ? PASS : FAIL);
            }
            if (form.ContainsKey(FIELD_CHALLENGEID))
            {
                type = JSON;
                return Encoding.UTF8.GetBytes(ListScores(form));
            }
        }
        else if (request.HttpMethod == "GET")
        {
            string full = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
            if (full.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(full))
            {
                type = BINARY;
                return File.ReadAllBytes(full);
            }
        }
        status = 404;
        return new byte[0];
    }

    static bool PostScore(Dictionary<string, string> form)
    {
        string board;
        string score;
        if (!form.TryGetValue(FIELD_CHALLENGEID, out board) || !form.TryGetValue(FIELD_SCORE, out score) || !int.TryParse(score, out int value))
        {
            return false;
        }
        string name;
        form.TryGetValue(FIELD_NAME, out name);
        lock (s_lock)
        {
            if (!s_boards.TryGetValue(board, out List<Score> scores))
            {
                scores = new List<Score>();
                s_boards[board] = scores;
            }
            scores.Add(new Score { Name = name ?? "", Value = value, Posted = DateTime.UtcNow });
        }
        return true;
    }

    /// <summary>Rows [name, score] of the board within the time span, each name once with its best score, highest first.</summary>
    static string ListScores(Dictionary<string, string> form)
    {
        string span;
        form.TryGetValue(FIELD_TIMESPAN, out span);
        DateTime since;
        switch (span)
        {
            case "day":
                since = DateTime.UtcNow.AddDays(-1);
                break;
            case "week":
                since = DateTime.UtcNow.AddDays(-7);
                break;
            case "5min":
                since = DateTime.UtcNow.AddMinutes(-5);
                break;
            default:
                since = DateTime.MinValue;
                break;
        }
        List<object[]> rows;
        lock (s_lock)
        {
            List<Score> scores;
            if (!s_boards.TryGetValue(form[FIELD_CHALLENGEID], out scores))
            {
                scores = new List<Score>();
            }
            rows = scores
                .Where(s => s.Posted >= since)
                .GroupBy(s => s.Name)
                .Select(g => g.OrderByDescending(s => s.Value).First())
                .OrderByDescending(s => s.Value)
                .ThenBy(s => s.Posted)
                .Select(s => new object[] { s.Name, s.Value })
                .ToList();
        }
        return JsonSerializer.Serialize(rows);
    }

    static Dictionary<string, string> ParseForm(string body)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int equals = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(equals >= 0 ? pair.Substring(0, equals) : pair);
            form[key] = equals >= 0 ? WebUtility.UrlDecode(pair.Substring(equals + 1)) : "";
        }
        return form;
    }
}
