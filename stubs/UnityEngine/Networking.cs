// Stand-in for UnityEngine.Networking.UnityWebRequest (GET only, as the project calls it): the request
// runs over System.Net.Http in the background; isDone turns true when the answer is in.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();

        readonly string m_Url;
        volatile bool m_Done;

        public UnityWebRequest(string url) { m_Url = url; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

        /// <summary>Seconds; 0 means no limit.</summary>
        public int timeout { get; set; }
        public bool isDone { get { return m_Done; } }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        /// <summary>
        /// This stub returns null, unlike Unity, which returns an AsyncOperation, so a caller can't
        /// yield on the result and must poll isDone.
        /// </summary>
        public AsyncOperation Send() { Run(); return null; }

        async void Run()
        {
            try
            {
                using (var cts = new System.Threading.CancellationTokenSource())
                {
                    if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                    using (HttpResponseMessage response = await s_Client.GetAsync(m_Url, cts.Token).ConfigureAwait(false))
                    {
                        downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        isHttpError = (int)response.StatusCode >= 400;
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                isNetworkError = true;
            }
            m_Done = true;
        }

        public void Dispose() { }
    }
}
