// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine): hands on to System.Net.Http.HttpClient.
// SendWebRequest starts the exchange in the background; the request is done when the HTTP task ends.
// Transport failures and timeouts set isNetworkError; answers with status 400 or above set isHttpError.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private CancellationTokenSource cancellation;
        private UnityWebRequestAsyncOperation operation;
        private volatile bool done;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandler() };

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds before the request is given up; 0 means no limit.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public bool isDone => done;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            operation = new UnityWebRequestAsyncOperation(this);
            cancellation = new CancellationTokenSource();
            if (timeout > 0) cancellation.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(() => Exchange(cancellation.Token));
            return operation;
        }

        private async Task Exchange(CancellationToken token)
        {
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(method), url);
                using (HttpResponseMessage response = await Client.SendAsync(message, token).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    responseCode = (long)response.StatusCode;
                    downloadHandler?.SetData(body);
                    if (responseCode >= 400)
                        isHttpError = true;
                }
            }
            catch (OperationCanceledException)
            {
                isNetworkError = true;
            }
            catch (Exception)
            {
                // Every exception, including one from a malformed URL or method, ends as
                // isNetworkError with responseCode left at 0; this stub gives no error text,
                // unlike Unity's UnityWebRequest.error.
                isNetworkError = true;
            }
            finally
            {
                done = true;
            }
        }

        public void Abort()
        {
            if (!done) cancellation?.Cancel();
        }

        public void Dispose()
        {
            Abort();
            downloadHandler?.Dispose();
        }
    }
}
