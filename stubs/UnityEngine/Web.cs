// Stand-in for the Unity engine's WWW and WWWForm: real HTTP over HttpClient. When the environment variable
// UNITY_WWW_HOST is set (e.g. http://127.0.0.1:5123), every request goes to that host with its path and query kept.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
    }

    public sealed class WWW : IDisposable
    {
        private static readonly HttpClient s_Client = new HttpClient();
        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private volatile bool m_Done;
        private byte[] m_Bytes = new byte[0];
        private string m_Error;
        private Texture2D m_Texture;

        public WWW(string url) : this(url, null) { }

        // With a form the request is a POST of its fields, urlencoded as Unity's WWWForm sends them.
        public WWW(string url, WWWForm form)
        {
            HttpRequestMessage request;
            try
            {
                request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, Redirect(url));
                if (form != null) request.Content = new FormUrlEncodedContent(form.m_Fields);
            }
            catch (Exception e) { m_Error = e.Message; m_Done = true; return; }
            Task.Run(() => Send(request));
        }

        private static Uri Redirect(string url)
        {
            var uri = new Uri(url);
            string host = Environment.GetEnvironmentVariable("UNITY_WWW_HOST");
            return string.IsNullOrEmpty(host) ? uri : new Uri(new Uri(host), uri.PathAndQuery);
        }

        private async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token))
                {
                    m_Bytes = await response.Content.ReadAsByteArrayAsync(m_Cancel.Token);
                    if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) { m_Error = e.Message; }
            finally { request.Dispose(); m_Done = true; }
        }

        public bool isDone => m_Done;
        public string error => m_Done ? m_Error : null;
        public string text => m_Done ? Encoding.UTF8.GetString(m_Bytes) : "";

        // No image decoding here: a blank texture.
        public Texture2D texture => m_Texture ?? (m_Texture = (Texture2D)Activator.CreateInstance(typeof(Texture2D), true));

        public void Dispose()
        {
            if (!m_Done) m_Cancel.Cancel();
        }
    }
}
