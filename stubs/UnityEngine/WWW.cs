// Stand-in for UnityEngine.WWW and WWWForm: a real HTTP request through HttpClient (loopback hosts only), awaitable from a coroutine.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();

        volatile bool done;
        string err;
        byte[] data = new byte[0];

        public string url { get; private set; }

        public WWW(string url) : this(url, (byte[])null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Uri uri;
            // Only loopback http and https addresses are ever requested here. Any other absolute
            // host finishes at once with the host error below and no request is made, whereas
            // Unity's WWW sends the request to any host.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                Finish("Malformed URL");
            else if (!uri.IsLoopback)
                Finish("Cannot resolve destination host");
            else
                Send(uri, postData, headers);
        }

        async void Send(Uri uri, byte[] postData, Dictionary<string, string> headers)
        {
            HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
            if (postData != null)
            {
                req.Content = new ByteArrayContent(postData);
                req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (req.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        req.Content.Headers.Remove(h.Key);
                        req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else
                        req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            try
            {
                using (HttpResponseMessage resp = await client.SendAsync(req).ConfigureAwait(false))
                {
                    data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    Finish(resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                Finish(e.InnerException != null ? e.InnerException.Message : e.Message);
            }
        }

        void Finish(string error)
        {
            err = error;
            done = true;
        }

        public bool isDone
        {
            get { return done; }
        }

        public override bool keepWaiting
        {
            get { return !done; }
        }

        public string error
        {
            get { return done ? err : null; }
        }

        public string text
        {
            get { return done ? new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF') : ""; }
        }

        // Images are art: the texture stays a blank placeholder, resized to the image (a PNG's header) as the engine does.
        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return;
            tex.width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            tex.height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }
    }

    public class WWWForm
    {
        readonly StringBuilder body = new StringBuilder();

        public Dictionary<string, string> headers { get; } = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0)
                body.Append('&');
            body.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value ?? ""));
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(body.ToString()); }
        }
    }
}
