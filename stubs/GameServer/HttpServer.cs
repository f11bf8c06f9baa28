// Stand-in for the web server in front of json.php: plain HTTP/1.1 on 127.0.0.1, one request per
// connection, GET or POST on any path. The parameters come from the query string (and from a form body, if
// any): "_cs" is a JSON array whose first object holds "cmd" and the command's parameters, "_su" the
// client's device id. The answer is the command's JSON object. GMTool/getBattleReport.php?id=<room name> answers
// the log of a battle the SmartFox side relayed (BattleLogs.cs), 404 for a battle it does not know.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>
    /// Each accepted connection is served on its own background thread. The head is read byte by
    /// byte up to the blank line. The query string and then a form-encoded body are decoded into
    /// one parameter map, and a body key overrides the same query key, so ?id=a with body id=b
    /// gives b. The path then picks the battle report or the command handler, and both handlers run
    /// under Server.Lock. A request without _cs still answers 200 with {"code":404}; only an
    /// unknown battle gives status 404.
    /// </summary>
    class HttpServer
    {
        private readonly TcpListener mListener;
        private const string BATTLE_REPORT_PAGE = "/GMTool/getBattleReport.php";

        private readonly Accounts mAccounts;
        private readonly BattleLogs mLogs;

        public HttpServer(int port, Accounts accounts, BattleLogs logs)
        {
            mListener = new TcpListener(IPAddress.Parse(Options.HOST), port);
            mAccounts = accounts;
            mLogs = logs;
        }

        public int Port
        {
            get { return ((IPEndPoint)mListener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            mListener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client = await mListener.AcceptTcpClientAsync();
                // not on the thread pool: a blocked read there holds back the client's own request when the pool is small
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    string head = ReadHead(stream);
                    if (head == null)
                    {
                        return;
                    }
                    string[] lines = head.Split("\r\n");
                    string[] requestLine = lines[0].Split(' ');
                    string target = requestLine.Length > 1 ? requestLine[1] : "/";

                    int contentLength = 0;
                    string contentType = string.Empty;
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon <= 0)
                        {
                            continue;
                        }
                        string name = lines[i].Substring(0, colon).Trim().ToLowerInvariant();
                        string value = lines[i].Substring(colon + 1).Trim();
                        if (name == "content-length")
                        {
                            int.TryParse(value, out contentLength);
                        }
                        else if (name == "content-type")
                        {
                            contentType = value;
                        }
                    }

                    var parameters = new Dictionary<string, string>();
                    int question = target.IndexOf('?');
                    if (question >= 0)
                    {
                        ParseForm(target.Substring(question + 1), parameters);
                    }
                    if (contentLength > 0)
                    {
                        var body = new byte[contentLength];
                        int read = 0;
                        while (read < contentLength)
                        {
                            int n = stream.Read(body, read, contentLength - read);
                            if (n <= 0)
                            {
                                break;
                            }
                            read += n;
                        }
                        if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                        {
                            ParseForm(Encoding.UTF8.GetString(body, 0, read), parameters);
                        }
                    }

                    string path = question >= 0 ? target.Substring(0, question) : target;
                    string answer = path == BATTLE_REPORT_PAGE ? BattleReport(parameters) : Answer(parameters);
                    string status = answer == null ? "404 Not Found" : "200 OK";
                    byte[] content = Encoding.UTF8.GetBytes(answer ?? "no such battle");
                    string header = "HTTP/1.1 " + status + "\r\n"
                        + "Content-Type: application/json; charset=utf-8\r\n"
                        + "Content-Length: " + content.Length + "\r\n"
                        + "Connection: close\r\n\r\n";
                    byte[] headerBytes = Encoding.ASCII.GetBytes(header);
                    stream.Write(headerBytes, 0, headerBytes.Length);
                    stream.Write(content, 0, content.Length);
                    stream.Flush();
                }
                catch (Exception e)
                {
                    Console.WriteLine("http: {0}", e.Message);
                }
            }
        }

        private string Answer(Dictionary<string, string> parameters)
        {
            string cs;
            if (!parameters.TryGetValue("_cs", out cs))
            {
                return "{\"code\":404}";
            }
            string token;
            parameters.TryGetValue("_su", out token);

            using (var doc = JsonDocument.Parse(cs))
            {
                JsonElement command = doc.RootElement.ValueKind == JsonValueKind.Array ? doc.RootElement[0] : doc.RootElement;
                string cmd = Accounts.Str(command, "cmd");
                string answer;
                lock (Server.Lock)
                {
                    answer = mAccounts.Handle(cmd, command, string.IsNullOrEmpty(token) ? null : token).ToJsonString();
                }
                if (cmd != "sl")
                {
                    Console.WriteLine("http {0} {1} -> {2}", cmd, command.GetRawText(), answer);
                }
                return answer;
            }
        }

        private string BattleReport(Dictionary<string, string> parameters)
        {
            string id;
            parameters.TryGetValue("id", out id);
            string log;
            lock (Server.Lock)
            {
                log = mLogs.Find(id);
            }
            Console.WriteLine("http battle report {0} -> {1}", id, log == null ? "404" : log.Length + " bytes");
            return log;
        }

        private static void ParseForm(string form, Dictionary<string, string> parameters)
        {
            foreach (string pair in form.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
                parameters[key] = value;
            }
        }

        private static string ReadHead(NetworkStream stream)
        {
            var head = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                head.Add((byte)b);
                int n = head.Count;
                if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
                {
                    return Encoding.ASCII.GetString(head.ToArray(), 0, n - 4);
                }
            }
            return null;
        }
    }
}
