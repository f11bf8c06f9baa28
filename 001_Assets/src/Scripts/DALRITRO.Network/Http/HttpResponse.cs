/*
 * Result of one HTTP command: either parsed JSON Data, or IsHttpError set together with the
 * exception message.
 */
using UnityEngine;

namespace DALRITRO.Network.Http
{
    using DALRITRO.Basic.Json;
    public class HttpResponse
    {
        public HttpResponse()
        {

        }

        public bool IsHttpError { get; internal set; }

        public string ErrorMessage { get; internal set; }

        public JSONObject Data { get; internal set; }
    }
}
