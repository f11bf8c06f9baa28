/*
 * Sends named JSON commands to a game server as form POSTs and delivers the parsed reply as a
 * UniRx observable. NetSystem builds one HttpClient, which holds the endpoint and default timeout
 * and creates HttpRequest objects by command name. A caller fills Params, then subscribes to
 * AsObservable. A coroutine then builds the web request, polls it each frame, parses the body as
 * JSON and emits an HttpResponse. A response starts in Error state and becomes OK only after its
 * body parses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DALRITRO.Basic.Json;
using DALRITRO.Basic.Logging;
using DALRITRO.Sync;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Target.App.Game.Systems.Net
{
    using Assets.Target.App.Game.Systems.Device;
    using DALRITRO.Basic.Json;
    using System.Net;

    public class HttpClient
    {
        /// <summary>
        /// Timeout in seconds, as UnityWebRequest.timeout expects; it is copied into any request
        /// whose Timeout is still null when its web request is built.
        /// </summary>
        protected int mDefaultTimeout = 15;
        protected string mEndpoint = "http://game-server.example/www/json.php";

        public HttpClient(NetSystem netSystem)
        {
            NetSys = netSystem;
        }

        public string Endpoint
        {
            get { return mEndpoint; }
            set { mEndpoint = value; }
        }

        public int DefaultTimeout
        {
            get
            {
                return mDefaultTimeout;
            }

            set
            {
                mDefaultTimeout = value;
            }
        }

        public HttpRequest Request(string name)
        {
            return new HttpRequest(this, name);
        }

        public NetSystem NetSys
        {
            get;
            private set;
        }
    }

    public class HttpRequest
    {
        /// <summary>
        /// Holds the caller's command arguments; seal adds the "cmd" key to it.
        /// </summary>
        protected SFSLitJson.JsonData mParams = new SFSLitJson.JsonData();

        private HttpClient mHttpClient = null;

        internal HttpRequest(HttpClient httpClient, string name)
        {
            mHttpClient = httpClient;
            Name = name;
        }

        public int? Timeout { get; set; }

        public string Name { get; set; }

        protected string Act { get; set; }

        public bool Sealed { get; protected set; }

        public SFSLitJson.JsonData Params
        {
            get
            {
                return mParams;
            }
        }

        /// <summary>
        /// Runs only once, so changing Name after the first seal does not change the "cmd" value
        /// already written.
        /// </summary>
        internal void seal()
        {
            if (Sealed)
            {
                return;
            }

            mParams["cmd"] = Name;

            Sealed = true;
        }

        /// <summary>
        /// If Timeout was left null, it becomes the client default (15 unless changed), while an
        /// explicit 30 stays 30. The params are wrapped in a new JsonData, serialized and sent
        /// under "_cs". Device fields come from the DeviceInfoSystem reached through the client's
        /// NetSystem.
        /// </summary>
        internal UnityWebRequest makeWebRequest()
        {
            if (null == Timeout)
            {
                Timeout = mHttpClient.DefaultTimeout;
            }

            seal();
            
            Dictionary<string,string> _params = new Dictionary<string, string>();
            SFSLitJson.JsonData jd = new SFSLitJson.JsonData();
            jd.Add(Params);
            var json_for_sign = jd.ToJson();
            _params["_cs"] = json_for_sign;
            DeviceInfoSystem devSys = mHttpClient.NetSys.Manager.Acquire<DeviceInfoSystem>();
            _params["_cv"] = devSys.DeviceID;
            _params["_h"] = string.Empty;
            _params["_hn"] = string.Empty;
            _params["_lt"] = string.Empty;
            _params["_sb"] = devSys.DeviceID;
            _params["_su"] = devSys.DeviceID;
            _params["_v"] = devSys.AppVersion;

            string url = mHttpClient.Endpoint;

            // the parameters, the device id that names the account among them, go in the body and not in the URL
            UnityWebRequest webRequest = UnityWebRequest.Post(url, _params);

            webRequest.timeout = Timeout.Value;

            return webRequest;
        }

        /// <summary>
        /// A cancellation seen right after building skips sending, though the request is already
        /// sealed. While the request is pending, the coroutine yields one frame per check. A
        /// network or HTTP error seen in the loop emits the Error response without OnCompleted.
        /// </summary>
        static IEnumerator questCore(HttpRequest request, IObserver<HttpResponse> observer, CancellationToken cancellationToken)
        {
            var webRequest = request.makeWebRequest();

            if (cancellationToken.IsCancellationRequested)
            {
                yield break;
            }

            // Disposes the web request on every exit from this block, including the yield break
            // paths.
            using (webRequest)
            {
                webRequest.Send();

                var response = new HttpResponse();
                response.State = HttpResponse.StateType.Error;

                while (!webRequest.isDone)
                {
                    yield return null;

                    if (cancellationToken.IsCancellationRequested)
                    {
                        yield break;
                    }

                    if (webRequest.isNetworkError || webRequest.isHttpError)
                    {
                        observer.OnNext(response);
                        yield break;
                    }
                }

                // On a parse exception the error is logged and the response keeps its Error state,
                // but it is still emitted and completed below.
                try
                {
                    CriticalEvent.Trace(CriticalEventType.Network, "GetResponseAsync.begin");
                    var json_text = webRequest.downloadHandler.text;
                    response.Data = JSONObject.Create(json_text);
                    CriticalEvent.Trace(CriticalEventType.Network, "response.json.length:" + response.Data.Count);
                    CriticalEvent.End(CriticalEventType.Network, String.Format("HttpClient.send[{0}]", request.Name));
                    response.State = HttpResponse.StateType.OK;
                }
                catch (Exception e)
                {
                    CriticalEvent.Trace(CriticalEventType.Network, String.Format("Error:[{0}]", e.ToString()));
                    SCLogger.LogError("HttpRequest.getResponse:Error{0}", e.ToString());
                }

                observer.OnNext(response);
                observer.OnCompleted();
            }
        }

        public IObservable<HttpResponse> AsObservable()
        {
            // The trace begins when the observable is created, not on subscribe. The matching End
            // is recorded only after a body parses.
            CriticalEvent.Begin(CriticalEventType.Network, String.Format("HttpRequest.send[{0}]", Name));

            // FromCoroutine starts a fresh coroutine per subscription, so each subscription sends
            // its own POST from this same request.
            return Observable.FromCoroutine<HttpResponse>((observer, cancellationToken) => questCore(this, observer, cancellationToken));
        }
    }

    public class HttpResponse
    {
        internal HttpResponse()
        {

        }

        public enum StateType : int
        {
            /// <summary>
            /// Zero, so an unset State reads as Error.
            /// </summary>
            Error = 0,
            OK = 1,
        }

        public StateType State
        {
            get;
            internal set;
        }

        public JSONObject Data
        {
            get;
            internal set;
        }
    }

    public class NetSystem : global::DALRITRO.App.BaseSystem
    {
        private HttpClient mHttpClient = null;

        private SFSClient mSFSClient = null;

        public NetSystem(global::DALRITRO.App.SystemManager systemMgr)
            : base(systemMgr)
        {
            // Both clients get this system so they can reach the system manager, which
            // makeWebRequest uses to acquire DeviceInfoSystem.
            mSFSClient = new SFSClient(this);
            mHttpClient = new HttpClient(this);
        }

        public HttpClient HTTP
        {
            get { return mHttpClient; }
        }

        public SFSClient SFS
        {
            get { return mSFSClient; }
        }
    }
}
