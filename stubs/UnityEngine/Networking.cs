// Stand-in for UnityEngine.Networking.UnityWebRequest (GET, and POST of form fields, as the project calls it): the
// request runs over System.Net.Http in the background; isDone turns true when the answer is in.
using System;
using System.Collections.Generic;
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
        HttpContent m_Form;
        volatile bool m_Done;

        public UnityWebRequest(string url) { m_Url = url; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            return new UnityWebRequest(uri) { m_Form = new FormUrlEncodedContent(formFields) };
        }

        /// <summary>Seconds; 0 means no limit.</summary>
        public int timeout { get; set; }
        public bool isDone { get { return m_Done; } }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        /// <summary>
        /// Send returns null here, unlike Unity, whose Send gives an AsyncOperation to yield on;
        /// with this stub, callers can only poll isDone.
        /// </summary>
        public AsyncOperation Send() { Run(); return null; }

        async void Run()
        {
            try
            {
                using (var cts = new System.Threading.CancellationTokenSource())
                {
                    if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                    using (HttpResponseMessage response = await (m_Form == null ? s_Client.GetAsync(m_Url, cts.Token) : s_Client.PostAsync(m_Url, m_Form, cts.Token)).ConfigureAwait(false))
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

        /// <summary>
        /// Dispose does nothing here, while Unity's releases the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
