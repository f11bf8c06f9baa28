// Stand-in for UnityEngine.WWW: downloads the content of a URL. file:// URLs and plain paths are read from
// disk at once; http(s) URLs are fetched in the background over System.Net.Http, and isDone turns true when
// the answer (or the failure: no content, and error says why) is in. A coroutine may yield on it until it is done.
// Partial: other files of this stand-in may add members (such as the asset-bundle ones).
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly System.Net.Http.HttpClient s_Http = new System.Net.Http.HttpClient();

        readonly Task<byte[]> m_Download;
        byte[] m_Bytes;
        bool m_Done;

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                m_Download = s_Http.GetByteArrayAsync(url);
                return;
            }
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring("file://".Length) : url;
            try
            {
                m_Bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                // no content, as for a failed download
                error = e.Message;
            }
            m_Done = true;
        }

        public string url { get; private set; }

        public bool isDone
        {
            get
            {
                if (!m_Done && m_Download.IsCompleted)
                {
                    if (m_Download.Status == TaskStatus.RanToCompletion)
                        m_Bytes = m_Download.Result;
                    else
                        error = m_Download.Exception?.GetBaseException().Message ?? "cancelled";
                    m_Done = true;
                }
                return m_Done;
            }
        }

        /// <summary>Why the download failed, or null.</summary>
        public string error { get; private set; }

        /// <summary>The content, or null while not done or on error.</summary>
        public byte[] bytes { get { return isDone ? m_Bytes : null; } }

        /// <summary>The content as UTF-8 text, without a byte order mark ("" while not done or on error).</summary>
        public string text
        {
            get
            {
                byte[] data = bytes;
                if (data == null)
                    return "";
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        public override bool keepWaiting { get { return !isDone; } }

        public void Dispose()
        {
        }
    }
}
