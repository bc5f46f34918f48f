// Stands in for the Unity engine: WWW and UnityWebRequest doing real HTTP on a background task;
// hosts are rewritten by UNITY_WEB_HOSTS ("host=http://127.0.0.1:8081,...").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    // One HTTP exchange: started at once, seen as done from the next frame on.
    internal sealed class WebCall
    {
        static readonly HttpClient client = new HttpClient();

        readonly Task task;
        readonly int frame = Time.frameCount;
        public byte[] body = new byte[0];
        public string error;
        public bool networkError;

        public WebCall(string method, string url, byte[] data, IDictionary<string, string> headers)
        {
            task = Task.Run(async () =>
            {
                try
                {
                    HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), Rewrite(url));
                    if (data != null)
                    {
                        req.Content = new ByteArrayContent(data);
                    }
                    foreach (KeyValuePair<string, string> h in headers ?? new Dictionary<string, string>())
                    {
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value))
                        {
                            req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    using HttpResponseMessage res = await client.SendAsync(req);
                    body = await res.Content.ReadAsByteArrayAsync();
                    if (!res.IsSuccessStatusCode)
                    {
                        error = (int)res.StatusCode + " " + res.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    error = e.InnerException?.Message ?? e.Message;
                    networkError = true;
                }
            });
        }

        public bool isDone => task.IsCompleted && Time.frameCount > frame;

        public string text => System.Text.Encoding.UTF8.GetString(body);

        static string Rewrite(string url)
        {
            Uri uri = new Uri(url);
            foreach (string entry in (Environment.GetEnvironmentVariable("UNITY_WEB_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = entry.Split('=', 2);
                if (kv.Length == 2 && kv[0].Trim().Equals(uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return kv[1].Trim().TrimEnd('/') + uri.PathAndQuery;
                }
            }
            return url;
        }
    }

    public class DownloadHandler
    {
        internal WebCall call;

        public string text => call?.isDone == true ? call.text : null;
    }

    public class UnityWebRequest
    {
        WebCall call;
        AsyncOperation op;

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        // The operation is done from the first frame after the response came.
        public AsyncOperation SendWebRequest()
        {
            // Whatever method is set, the request goes out with no body and no extra headers.
            call = new WebCall(method, url, null, null);
            downloadHandler.call = call;
            op = new AsyncOperation();
            Action<float> tick = null;
            tick = dt =>
            {
                if (call.isDone)
                {
                    PlayerLoop.Frame -= tick;
                    op.progress = 1;
                    op.isDone = true;
                }
            };
            PlayerLoop.Frame += tick;
            return op;
        }

        bool isDone => op != null && op.isDone;
        public string error => isDone ? call.error : null;
        public bool isNetworkError => isDone && call.networkError;
        /// <summary>
        /// Any status outside 200–299 that is not a network failure counts here; Unity flags
        /// response codes of 400 and above.
        /// </summary>
        public bool isHttpError => isDone && !call.networkError && call.error != null;
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        readonly WebCall call;

        public WWW(string url) { call = new WebCall("GET", url, null, null); }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            call = new WebCall(postData == null ? "GET" : "POST", url, postData, headers);
        }

        public string text => call.isDone ? call.text : "";
        public string error => call.isDone ? call.error : null;

        public override bool keepWaiting => !call.isDone;
    }
}
