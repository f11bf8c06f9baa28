// Stand-in for the game's servers, which are not part of the project: one program on 127.0.0.1 that is
// both the HTTP account server (json.php) and the SmartFox battle server, sharing the accounts.
//   dotnet run --project stubs/GameServer -- --http-port 8080 --sfs-port 9933
// A port of 0 takes a free one; the ports in use are printed on the first line.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

// the tests start the servers in their process
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]

namespace GameServer
{
    class Options
    {
        public const string HOST = "127.0.0.1";
        // the zone the client logs in to (SmartFoxConnectInfo's)
        public const string ZONE = "Moba";

        public int HttpPort = 8080;
        public int SfsPort = 9933;
        public string DataDir = Path.Combine("Assets", "StreamingAssets", "data");
        public int BattleSeconds = 180;
        public int MatchWaitSeconds = 3;
        public float StartScore;
        public float StartRainbow;
        public int StartTutorialStage;
        public string ForceUpdateUrl;
        public string TipUpdateUrl;
        public bool ShortKeys;

        public static Options Parse(string[] args)
        {
            var o = new Options();
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i];
                if (name == "--short-keys")
                {
                    o.ShortKeys = true;
                    continue;
                }
                if (i + 1 >= args.Length)
                {
                    throw new ArgumentException("no value for " + name);
                }
                string value = args[++i];
                switch (name)
                {
                    case "--http-port": o.HttpPort = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--sfs-port": o.SfsPort = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--data": o.DataDir = value; break;
                    case "--battle-seconds": o.BattleSeconds = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--match-wait": o.MatchWaitSeconds = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--start-score": o.StartScore = float.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--start-rainbow": o.StartRainbow = float.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--start-tutorial-stage": o.StartTutorialStage = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--force-update": o.ForceUpdateUrl = value; break;
                    case "--tip-update": o.TipUpdateUrl = value; break;
                    default: throw new ArgumentException("unknown option " + name);
                }
            }
            return o;
        }
    }

    static class Server
    {
        /// <summary>One lock over the accounts and the rooms.</summary>
        public static readonly object Lock = new object();

        static int Main(string[] args)
        {
            Options options;
            try
            {
                options = Options.Parse(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("options: --http-port N --sfs-port N --data DIR --battle-seconds N --match-wait N"
                    + " --start-score N --start-rainbow N --start-tutorial-stage N --force-update URL --tip-update URL --short-keys");
                return 2;
            }

            Start(options);
            Console.WriteLine("http://{0}:{1}/json.php sfs {0}:{2}", Options.HOST, options.HttpPort, options.SfsPort);

            var quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                quit.Set();
            };
            quit.WaitOne();
            return 0;
        }

        /// <summary>Starts both servers (a port of 0 takes a free one, then the options hold the port in use); the accounts they share.</summary>
        public static Accounts Start(Options options)
        {
            Tables tables = Tables.Load(options.DataDir);
            var accounts = new Accounts(options, tables);
            var logs = new BattleLogs();

            var sfs = new SfsServer(options, tables, accounts, logs);
            sfs.Start();
            options.SfsPort = sfs.Port;

            var http = new HttpServer(options.HttpPort, accounts, logs);
            http.Start();
            options.HttpPort = http.Port;
            return accounts;
        }
    }
}
