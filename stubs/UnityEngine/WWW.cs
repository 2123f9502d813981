// Stand-in for UnityEngine.WWW and WWWForm: real HTTP with HttpClient. Requests to *.example hosts are never sent
// out: the setting PLAYER_LOCAL_SERVER (e.g. http://127.0.0.1:8765) points them at this machine, and without it they
// fail as an unresolvable host would. Working replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable, IEnumerator
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly Task m_task;
        byte[] m_bytes = new byte[0];
        string m_error;
        Texture2D m_texture;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            responseHeaders = new Dictionary<string, string>();
            // Unity's WWW has no such redirect. A null target means nothing is sent, and since the
            // task is already complete, isDone is true and error is set at once.
            string target = Redirect(url);
            if (target == null)
            {
                m_error = "Cannot resolve destination host";
                m_task = Task.CompletedTask;
                return;
            }
            m_task = Send(target, postData, headers);
        }

        /// <summary>The address a request really goes to, or null when an *.example host has no local server set.</summary>
        public static string Redirect(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return url;
            }
            if (!uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }
            string local = Environment.GetEnvironmentVariable("PLAYER_LOCAL_SERVER");
            if (string.IsNullOrEmpty(local))
            {
                return null;
            }
            return local.TrimEnd('/') + uri.PathAndQuery;
        }

        async Task Send(string target, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, target))
                {
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                    }
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> h in headers)
                        {
                            if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                            {
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                    }
                    using (HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false))
                    {
                        m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        Dictionary<string, string> received = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                        {
                            received[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                        {
                            received[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                        }
                        received["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        responseHeaders = received;
                        if (!response.IsSuccessStatusCode)
                        {
                            m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return m_task.IsCompleted; }
        }

        public string error
        {
            get { return isDone ? m_error : null; }
        }

        public byte[] bytes
        {
            get { return isDone ? m_bytes : new byte[0]; }
        }

        public string text
        {
            get { return isDone ? Encoding.UTF8.GetString(m_bytes) : ""; }
        }

        public Dictionary<string, string> responseHeaders { get; private set; }

        public Texture2D texture
        {
            get
            {
                if (m_texture == null)
                {
                    m_texture = new Texture2D(8, 8);
                    m_texture.LoadImage(bytes);
                }
                return m_texture;
            }
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s ?? "").Replace("%20", "+");
        }

        /// <summary>
        /// An empty body in this stub, so a running request goes on, unlike Unity, where Dispose
        /// aborts a download still in progress.
        /// </summary>
        public void Dispose()
        {
        }

        object IEnumerator.Current
        {
            get { return null; }
        }

        bool IEnumerator.MoveNext()
        {
            return !isDone;
        }

        void IEnumerator.Reset()
        {
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in m_fields)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('&');
                    }
                    sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }
}
