/*
 * Tests the game's HTTP client end to end against a local HttpListener server that records each
 * request and answers with a status and body the test sets. Each test instance starts its own
 * server on a free loopback port and points HttpClient.singleton's Endpoint at it. The singleton
 * is shared state, and the Engine collection keeps two tests from using it at once. Send attaches
 * a callback to a command, queues it, and pumps engine frames and ProcessCommands until the
 * callback fires. The test then checks the answer, the thread it arrived on and the form fields
 * the server saw.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using DALRITRO.Basic.Trackers;
using DALRITRO.Network.Http;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // HttpClient.singleton queues commands; ProcessCommands (pumped once a frame on the main thread)
    // posts the next one to the JSON server with its parameters in `_cs` of the form body, and the answer
    // reaches the command's callback on the main thread, from the player loop.
    [Collection("Engine")]
    public class HttpTests : IDisposable
    {
        // A JSON server on 127.0.0.1: it keeps the requests it gets (method, form body, query string) and answers
        // with the given status and body.
        sealed class JsonServer : IDisposable
        {
            /// <summary>
            /// Each entry holds the HTTP method, the form body decoded as url-encoded fields, and
            /// the raw query string, which is empty when the URL has none. The queue is concurrent
            /// because the serving thread enqueues while the test thread reads.
            /// </summary>
            public readonly ConcurrentQueue<Tuple<string, NameValueCollection, string>> Requests = new ConcurrentQueue<Tuple<string, NameValueCollection, string>>();
            /// <summary>
            /// Status and Body are read for each request on the serving thread, so a test can
            /// change them between two sends and only later requests see the new values.
            /// </summary>
            public volatile int Status = 200;
            public volatile string Body = "{}";
            public readonly string Endpoint;
            readonly HttpListener mListener = new HttpListener();

            public JsonServer()
            {
                // Binding port 0 makes the OS pick a free loopback port, and the probe is stopped
                // at once so that HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // The prefix covers the whole /www/ path, so the json.php endpoint below falls
                // under it.
                mListener.Prefixes.Add("http://127.0.0.1:" + port + "/www/");
                mListener.Start();
                Endpoint = "http://127.0.0.1:" + port + "/www/json.php";
                // A background thread does not keep the test process alive after the tests end.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            void Serve()
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives and throws once Dispose closes
                        // the listener, which is how this loop ends.
                        HttpListenerContext ctx = mListener.GetContext();
                        string form = new System.IO.StreamReader(ctx.Request.InputStream).ReadToEnd();
                        Requests.Enqueue(Tuple.Create(ctx.Request.HttpMethod, HttpUtility.ParseQueryString(form), ctx.Request.Url.Query));
                        byte[] body = Encoding.UTF8.GetBytes(Body);
                        ctx.Response.StatusCode = Status;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            }

            public void Dispose()
            {
                mListener.Close();
            }
        }

        /// <summary>
        /// xUnit builds a new HttpTests for each test, so each test gets its own server and an
        /// empty request queue.
        /// </summary>
        readonly JsonServer mServer = new JsonServer();

        public HttpTests()
        {
            HttpClient.singleton.Endpoint = mServer.Endpoint;
        }

        public void Dispose()
        {
            mServer.Dispose();
        }

        // Runs frames, each pumping the client as GameModule.OnUpdate does, until done() or 10 s.
        static void RunFramesUntil(Func<bool> done)
        {
            // Each pass advances one 0.02 s engine frame and then lets the client handle its queue
            // and any answers that have come in; the short sleep gives the background request time
            // to finish.
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                Engine.Frame(0.02f);
                HttpClient.singleton.ProcessCommands();
                Thread.Sleep(2);
            }
            // done() is checked once more so that an answer arriving in the last pass still
            // counts.
            Assert.True(done(), "no answer within 10 s");
        }

        static HttpResponse Send(HttpCommand cmd, out int callbackThread)
        {
            HttpResponse answer = null;
            int thread = -1;
            // The callback stores the thread it ran on, and a non-null answer is what ends the
            // frame loop.
            cmd.OnResponse = response =>
            {
                thread = Environment.CurrentManagedThreadId;
                answer = response;
            };
            HttpClient.singleton.SendCommand(cmd);
            RunFramesUntil(() => answer != null);
            callbackThread = thread;
            return answer;
        }

        [Fact]
        public void CommandIsPostedWithItsParamsAndTheAnswerReachesTheCallbackOnTheMainThread()
        {
            mServer.Body = "{\"rs\":1,\"name\":\"bob\"}";
            var cmd = new HttpCommand { Name = "up" };
            cmd.Params["uid"] = 42L;
            cmd.Params["nick"] = "bob";

            int thread;
            HttpResponse answer = Send(cmd, out thread);

            Assert.False(answer.IsHttpError);
            Assert.Equal(1L, answer.Data.GetField("rs").ValueAsLong());
            Assert.Equal("bob", answer.Data.GetField("name").ValueAsString());
            Assert.Equal(Environment.CurrentManagedThreadId, thread);

            Tuple<string, NameValueCollection, string> request;
            Assert.True(mServer.Requests.TryDequeue(out request));
            Assert.Equal("POST", request.Item1);
            // the user token is in the body, not in the URL
            Assert.Equal("", request.Item3);
            // _cs is a JSON array holding one object: the params in the order they were set, with
            // the long 42 unquoted, then cmd carrying the command's Name.
            Assert.Equal("[{\"uid\":42,\"nick\":\"bob\",\"cmd\":\"up\"}]", request.Item2["_cs"]);
            Assert.Equal(HttpClient.singleton.Session.UserToken, request.Item2["_su"]);
            Assert.Equal(HttpClient.singleton.Session.Version, request.Item2["_v"]);
        }

        [Fact]
        public void HttpErrorReachesTheCallbackAsAnErrorAndTheNextCommandStillGoes()
        {
            // With status 500 the client must still call the callback, marking the answer as an
            // HTTP error whose message carries the code.
            mServer.Status = 500;
            int thread;
            HttpResponse failed = Send(new HttpCommand { Name = "gr" }, out thread);
            Assert.True(failed.IsHttpError);
            Assert.Contains("500", failed.ErrorMessage);
            Assert.Equal(Environment.CurrentManagedThreadId, thread);

            mServer.Status = 200;
            mServer.Body = "{\"rs\":2}";
            // A second command after the failure must be sent and answered, so an error does not
            // stall the queue.
            HttpResponse next = Send(new HttpCommand { Name = "gr" }, out thread);
            Assert.False(next.IsHttpError);
            Assert.Equal(2L, next.Data.GetField("rs").ValueAsLong());
        }

        [Fact]
        public void GMTrackerSendsItsSlCommandOnceThroughTheClient()
        {
            GMTracker tracker = GMTracker.Create(GMTracker.CategoryType.Tutorial)
                .AppendSegment(GMTracker.SEGMENT_TUTORIAL_STAGE).AppendSegment("3");
            // Sending the same tracker twice must still produce only one sl request.
            tracker.Send();
            tracker.Send();
            // commands go one after another: once this one is answered, whatever the tracker queued has gone
            int thread;
            Send(new HttpCommand { Name = "up" }, out thread);

            // There are two requests, the tracker's one sl and the up, and sl comes first because
            // it was queued first.
            Assert.Equal(2, mServer.Requests.Count);
            Tuple<string, NameValueCollection, string> request;
            mServer.Requests.TryDequeue(out request);
            string cs = request.Item2["_cs"];
            // The seq value between these two fixed ends is not pinned down.
            Assert.StartsWith("[{\"token\":\"" + GMTracker.SESSION_TOKEN + "\",\"seq\":", cs);
            Assert.EndsWith(",\"uid\":\"" + SystemInfo.deviceUniqueIdentifier
                + "\",\"category\":\"Tutorial\",\"separator\":\".\",\"ext\":\"tutorial.stage.3\",\"cmd\":\"sl\"}]", cs);
        }
    }
}
