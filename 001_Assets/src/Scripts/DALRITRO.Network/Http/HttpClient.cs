/*
 * Queues HTTP commands and sends them one at a time as form-encoded POST requests to one endpoint,
 * handing each parsed JSON reply or error back to its command. SendCommand only enqueues. Nothing
 * goes out until ProcessCommands takes one command, builds its request with makeRequest and starts
 * sendRequest without waiting for it. The mHandlingCommand flag links these steps: it is set when
 * a command is taken and cleared only after sendRequest has notified that command, so callers must
 * keep calling ProcessCommands to drain the queue.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Threading.Tasks;
using DALRITRO.Basic.Json;
using DALRITRO.Basic.Logging;
using UnityEngine;
using JsonMapper = SFSLitJson.JsonMapper;

namespace DALRITRO.Network.Http
{
    public class HttpClient
    {
        // init with default values
        protected string mEndpoint = "http://gs-center.example/www/json.php";
        protected HttpSession mHttpSession = new HttpSession();
        /// <summary>
        /// Seconds, used for any command whose Timeout is null; makeRequest multiplies it by 1000,
        /// so the default 15 becomes a 15000 ms request timeout.
        /// </summary>
        protected int mDefaultTimeout = 15;

        protected Queue<HttpCommand> mCommandQueue = new Queue<HttpCommand>();

        /// <summary>
        /// Created on first access and reused afterwards; an instance made with new has its own
        /// queue and session.
        /// </summary>
        public static HttpClient singleton
        {
            get
            {
                if (m_Singleton == null)
                {
                    m_Singleton = new HttpClient();
                }
                return m_Singleton;
            }
        }


        private static HttpClient m_Singleton;
        /// <summary>
        /// True from dequeue until notification, which keeps ProcessCommands from starting a second
        /// request.
        /// </summary>
        protected bool mHandlingCommand;

        public string Endpoint
        {
            get
            {
                return mEndpoint;
            }

            set
            {
                mEndpoint = value;
            }
        }

        public HttpSession Session
        {
            get
            {
                return mHttpSession;
            }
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


        /// <summary>
        /// Null commands are ignored; a queued command is given a reference back to this client.
        /// </summary>
        public void SendCommand(HttpCommand command)
        {
            if (command != null)
            {
                command.Client = this;
                mCommandQueue.Enqueue(command);
            }
        }

        /// <summary>
        /// Returns at once if a request is in flight or the queue is empty, so each call starts at
        /// most one request.
        /// </summary>
        public void ProcessCommands()
        {
            if (mHandlingCommand)
            {
                return;
            }

            if (mCommandQueue.Count > 0)
            {
                mHandlingCommand = true;

                HttpCommand command = mCommandQueue.Dequeue();

                WebRequest request = makeRequest(command);
                sendRequest(request, command);
            }
        }

        protected WebRequest makeRequest(HttpCommand command)
        {
            if (command.Timeout == null)
            {
                command.Timeout = DefaultTimeout;
            }

            // Sealed once its timeout is settled and before its Params are serialized.
            command.seal();

            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            // _cs
            // compose params/command object

            SFSLitJson.JsonData paramsObject = new SFSLitJson.JsonData();
            paramsObject.Add(command.Params);

            string jsonString = paramsObject.ToJson();

            dictionary["_cs"] = jsonString;  // _cs= is important

            dictionary["_cv"] = Session.Version;

            dictionary["_h"] = string.Empty;
            dictionary["_hn"] = string.Empty;
            dictionary["_lt"] = string.Empty;
            dictionary["_sb"] = Session.UserToken;
            dictionary["_su"] = Session.UserToken;
            dictionary["_v"] = Session.Version;

            // Each value is URL-encoded and joined to its key, and the pairs are joined with &; an
            // empty _h becomes "_h=".
            string parameters = string.Join("&", dictionary.Select(pair => string.Format("{0}={1}", pair.Key, WebUtility.UrlEncode(pair.Value))));

            HttpWebRequest hwRequest = null;
            string url = Endpoint;

            hwRequest = WebRequest.CreateHttp(url);
            hwRequest.Method = "POST";
            hwRequest.Timeout = command.Timeout.Value * 1000;
            // the parameters, the user token among them, go in the body and not in the URL
            hwRequest.ContentType = "application/x-www-form-urlencoded";
            byte[] body = System.Text.Encoding.UTF8.GetBytes(parameters);
            // The body is written here, so sendRequest only has to fetch the response.
            using (System.IO.Stream stream = hwRequest.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return hwRequest;
        }

        /// <summary>
        /// ProcessCommands does not await this async void method, so completion shows only through
        /// notifyResponse and the cleared flag.
        /// </summary>
        protected async void sendRequest(WebRequest request, HttpCommand command)
        {
            CriticalEvent.Begin(CriticalEventType.Network, string.Format("HttpClient.sendRequest[{0}]", command.Name));
            
            HttpResponse response = new HttpResponse();
            try
            {
                CriticalEvent.Trace(CriticalEventType.Network, "GetResponseAsync.begin");
                Task<WebResponse> responseTask = request.GetResponseAsync();
                // Races the response against a delay of the same timeout in milliseconds. If the
                // delay wins, the request is aborted, and awaiting the aborted task below throws
                // into the catch block.
                if (await Task.WhenAny(responseTask, Task.Delay(request.Timeout)) != responseTask)
                {
                    request.Abort();
                }
                WebResponse webResponse = await responseTask;
                CriticalEvent.Trace(CriticalEventType.Network, "GetResponseAsync.end");
                
                System.IO.StreamReader reader = new System.IO.StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.UTF8);

                string data = reader.ReadToEnd();

                reader.Close();

                response.Data = DALRITRO.Basic.Json.JSONObject.Create(data);
                CriticalEvent.Trace(CriticalEventType.Network, "response.json.length:" + response.Data.Count);
                // Success is marked only after every step above completes; any exception in this
                // block sets IsHttpError and the exception message instead.
                response.IsHttpError = false;
                CriticalEvent.End(CriticalEventType.Network, string.Format("HttpClient.sendRequest[{0}]", command.Name));
            }
            catch (System.Exception e)
            {
                CriticalEvent.Trace(CriticalEventType.Network, string.Format("Error:[{0}]", e.ToString()));
                SCLogger.LogError("HttpClient.getResponse:Error{0}", e.ToString());
                response.IsHttpError = true;
                response.ErrorMessage = e.Message;
            }

            // Reached after both success and error, so every dequeued command is notified before
            // the flag is cleared and the next command can start.
            command.notifyResponse(response);

            mHandlingCommand = false;
        }
    }
}
