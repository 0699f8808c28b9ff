// Stands in for Unity's WWW and WWWForm: HTTP requests over one shared HttpClient, started at once
// and finished in the background, so a script polls isDone from frame to frame; as in Unity, a
// request is never done in the frame that started it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });

        volatile bool done;
        string _error;
        byte[] _bytes = new byte[0];
        readonly int startFrame = Time.frameCount;

        public string url { get; private set; }
        public bool isDone { get { return done && Time.frameCount > startFrame; } }
        public string error { get { return isDone ? _error : null; } }
        public byte[] bytes { get { return isDone ? _bytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public WWW(string url)
        {
            this.url = url;
            Send(HttpMethod.Get, null, null);
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Send(HttpMethod.Post, postData ?? new byte[0], headers);
        }

        async void Send(HttpMethod method, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                await Task.Yield();
                using (var request = new HttpRequestMessage(method, url))
                {
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    }
                    if (headers != null)
                    {
                        foreach (var pair in headers)
                        {
                            if (request.Content != null && string.Equals(pair.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(pair.Value);
                            else
                                request.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
                        }
                    }
                    using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        _bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (!response.IsSuccessStatusCode)
                            _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
            finally
            {
                done = true;
            }
        }
    }

    public class WWWForm
    {
        /// <summary>
        /// Gives the urlencoded Content-Type every time, because this stub form holds no fields.
        /// Unity's WWWForm switches to a multipart/form-data type with a boundary once binary data
        /// has been added.
        /// </summary>
        public Dictionary<string, string> headers
        {
            get
            {
                var result = new Dictionary<string, string>();
                result["Content-Type"] = "application/x-www-form-urlencoded";
                return result;
            }
        }
    }
}
