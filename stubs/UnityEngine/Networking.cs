// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking; Unity can't be had here): a real HTTP GET; the coroutine waiting on it blocks until the answer, so runs repeat exactly.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private static HttpClient _client;
        private Task<(long code, string reason, byte[] body, string error)> _task;
        private bool _done;

        internal UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        /// <summary>
        /// In this stub, reading isDone after sending blocks until the answer comes or 30 s pass;
        /// in Unity it returns at once and stays false while the request is in flight.
        /// </summary>
        public bool isDone => _task != null && Finish();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request parameters cannot be modified");
            _client ??= new HttpClient(new HttpClientHandler());
            _task = Fetch(url);
            return new UnityWebRequestAsyncOperation(this);
        }

        private static async Task<(long, string, byte[], string)> Fetch(string url)
        {
            try
            {
                using (var response = await _client.GetAsync(url))
                    return ((long)response.StatusCode, response.ReasonPhrase, await response.Content.ReadAsByteArrayAsync(), null);
            }
            catch (Exception e)
            {
                return (0, null, null, e.Message);
            }
        }

        // Waits up to 30 s for the answer, then takes it in on the caller's thread.
        internal bool Finish()
        {
            if (_done) return true;
            _done = true;
            if (!_task.Wait(TimeSpan.FromSeconds(30)))
            {
                result = Result.ConnectionError;
                error = "Request timeout";
                return true;
            }
            var (code, reason, body, failure) = _task.Result;
            if (failure != null)
            {
                result = Result.ConnectionError;
                error = failure;
                return true;
            }
            result = code >= 400 ? Result.ProtocolError : Result.Success;
            if (result == Result.ProtocolError) error = "HTTP/1.1 " + code + " " + reason;
            downloadHandler?.Receive(url, body, result == Result.Success);
            return true;
        }

        /// <summary>
        /// Does nothing in this stub; in Unity, Dispose releases the request's native resources and
        /// aborts a request that is still running.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            done = request.Finish;
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null || data.Length == 0 ? "" : Encoding.UTF8.GetString(data);

        internal virtual void Receive(string url, byte[] body, bool success) => data = body;
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override void Receive(string url, byte[] body, bool success)
        {
            base.Receive(url, body, success);
            if (!success) return;
            texture = new Texture2D(2, 2) { name = url };
            texture.LoadImage(body);
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (www.result != UnityWebRequest.Result.Success) throw new InvalidOperationException(www.error);
            return ((DownloadHandlerTexture)www.downloadHandler).texture;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, new DownloadHandlerTexture());
    }
}
