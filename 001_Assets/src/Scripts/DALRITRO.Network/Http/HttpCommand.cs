/*
 * Describes one request for HttpClient: a name, JSON parameters, an optional timeout, and a
 * callback that receives the HttpResponse.
 */
using UnityEngine;
using DALRITRO.Basic.Logging;
using SFSLitJson;

namespace DALRITRO.Network.Http
{
    public class HttpCommand
    {
        public delegate void CallBackHandler(HttpResponse data);

        protected SFSLitJson.JsonData mParams = new SFSLitJson.JsonData();

        /// <summary>
        /// Null means HttpClient fills in its DefaultTimeout, in seconds, when the request is
        /// built.
        /// </summary>
        public int? Timeout { get; set; }

        public string Name { get; set; }

        protected string Act { get; set; }

        public bool Sealed { get; protected set; }

        public HttpCommand.CallBackHandler OnResponse { get; set; }

        public HttpCommand()
        {
        }

        public HttpClient Client { get; internal set; }

        public SFSLitJson.JsonData Params
        {
            get { return mParams; }
        }

        /// <summary>
        /// Acts only once; later calls leave Params alone, so a Name changed after sealing does not
        /// reach the cmd entry.
        /// </summary>
        internal void seal()
        {
            if (Sealed == false)
            {
                mParams["cmd"] = Name;
                Sealed = true;
            }
        }

        internal void notifyResponse(HttpResponse response)
        {
            CriticalEvent.Begin(CriticalEventType.Network, string.Format("HttpClient.notifyResponse[{0}]", Name));
            // The callback is optional; without it the response is dropped.
            if (OnResponse != null)
            {
                OnResponse(response);
            }
            CriticalEvent.End(CriticalEventType.Network, string.Format("HttpClient.notifyResponse[{0}]", Name));
        }

    }
}
