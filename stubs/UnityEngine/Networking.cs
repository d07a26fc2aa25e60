// Stand-in for Unity's UnityEngine.Networking: UnityWebRequest makes a real HTTP request (HttpClient)
// that a coroutine can wait on; completion is reported on the frame loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        /// <summary>
        /// Every request shares a fixed 10-second limit, after which the request ends as
        /// ConnectionError. Unity's UnityWebRequest has no timeout unless one is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        string url;
        string method;
        string body;

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return new UnityWebRequest { url = uri, method = "PUT", body = bodyData };
        }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        /// <summary>Nothing native is held here: the request and its answer are managed objects.</summary>
        public void Dispose() { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
            EngineLoop.operations.Add(operation);
            Task.Run(async () =>
            {
                await Send();
                operation.isDone = true;
            });
            return operation;
        }

        async Task Send()
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
                request.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(body ?? ""));
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                HttpResponseMessage response = await client.SendAsync(request);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    result = Result.Success;
                }
                else
                {
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException || e is UriFormatException)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
        }
    }
}
