// Stand-in for Unity's UnityWebRequest: real HTTP over HttpClient; a coroutine waits on SendWebRequest's operation.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler { internal byte[] m_Data; }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class DownloadHandler
    {
        internal byte[] m_Data = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Data); } }
        public byte[] data { get { return m_Data; } }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task m_Task;
        public override bool isDone { get { return m_Task.IsCompleted; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// Every request here times out after 30 seconds, whereas Unity requests have no timeout
        /// unless their timeout property is set.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        public string url;
        public string method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, "DELETE"); }

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

        // Unity frees the native request and its handlers here; the stand-in holds only managed buffers.
        public void Dispose() { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { m_Task = Task.Run(Send) };
        }

        async Task Send()
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null) request.Content = new ByteArrayContent(uploadHandler.m_Data);
                foreach (KeyValuePair<string, string> h in m_Headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                HttpResponseMessage response = await s_Client.SendAsync(request).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (downloadHandler != null) downloadHandler.m_Data = body;
                if (response.IsSuccessStatusCode) result = Result.Success;
                else
                {
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
        }
    }
}
