using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BindingFlags = System.Reflection.BindingFlags;
using FieldInfo = System.Reflection.FieldInfo;
using Assets.Target.Common.Tools;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Network.Http;
using UnityEngine;
using UnityEngine.UI;
using selritor.sync.controllers.game;
using Xunit;

namespace Game.Tests
{
    // The launcher puts the object carrying Game into an empty scene over the repo's Assets folder and runs
    // frames: Game starts (the window root, camera and light from their bundles), registers GameModule, which
    // loads the tables and registers its next module.
    [Collection("Engine")]
    public class StartTests
    {
        internal static string RepoAssets()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // This walks up from the test binaries to the folder holding Game.sln. Past the root,
            // dir becomes null and the next check throws.
            while (!File.Exists(Path.Combine(dir.FullName, "Game.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "Assets");
        }

        // Resource keeps the folders it computed; switching isPersistent back and forth drops them.
        internal static void UseStreamingAssets(string path)
        {
            Application.streamingAssetsPath = path;
            // The value changes twice so the cached folders are dropped and streamingAssetsPath is
            // in use again.
            Resource.isPersistent = true;
            Resource.isPersistent = false;
        }

        /// <summary>
        /// Starts the game through the launcher with the given toggles, runs frames and hands the running scene
        /// to check; then quits (Game unregisters its modules), empties the scene and restores the toggles.
        /// </summary>
        internal static void Boot(Action check, params string[] toggles)
        {
            Boot(scene => check(), toggles);
        }

        /// <summary>The same, handing the launcher's scene to check (the player's commands go through it).</summary>
        internal static void Boot(Action<Launcher.Scene> check, params string[] toggles)
        {
            // Every public static toggle is saved before the start's toggle strings change them.
            FieldInfo[] fields = typeof(DebugToggles).GetFields(BindingFlags.Public | BindingFlags.Static);
            object[] saved = Array.ConvertAll(fields, f => f.GetValue(null));
            // This drops whatever an earlier test left in the scene before this start.
            Engine.Reset();
            UseStreamingAssets(Path.Combine(RepoAssets(), "StreamingAssets"));
            try
            {
                // The launcher's output is discarded. The persistent folder is the one all starts
                // share.
                Launcher.Scene scene = Launcher.Scene.Start(RepoAssets(), Path.Combine(Path.GetTempPath(), "moba-test-persistent"), NoServerEndpoint(), toggles, TextWriter.Null);
                for (int i = 0; i < 10; i++) Engine.Frame(0.025f);
                check(scene);
            }
            finally
            {
                // Quit runs while the scene still stands, so Game unregisters its modules. The
                // singletons are let go before Reset empties the scene.
                Engine.Quit();
                ForgetScene();
                Engine.Reset();
                Module.Clean();
                for (int i = 0; i < fields.Length; i++)
                    if (!fields[i].IsInitOnly) fields[i].SetValue(null, saved[i]);
            }
        }

        // The json.php address the start is given: a port of this machine where nothing listens. GameModule pumps the
        // HTTP client each frame, so the tracking commands the start queues go out there and fail.
        static string NoServerEndpoint()
        {
            // Port 0 lets the system pick a free port. The listener stops at once, so nothing
            // listens there.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/json.php";
        }

        // A player starts the game once per process; a test run starts it again. The game's singletons that hold
        // objects of this scene let them go: the managed agents (camera, light, windows), the cache, the
        // music player, the debug console and the bundle preloader; and the HTTP client drops the commands still queued (the quit queues one more).
        internal static void ForgetScene()
        {
            // The queue is private; it is reached by reflection and emptied in place.
            FieldInfo queue = typeof(HttpClient).GetField("mCommandQueue", BindingFlags.NonPublic | BindingFlags.Instance);
            ((Queue<HttpCommand>)queue.GetValue(HttpClient.singleton)).Clear();
            Manager<Agent>.singleton.Clear();
            TCache.Clean();
            FieldInfo bgm = typeof(BgmPlayer).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
            BgmPlayer player = (BgmPlayer)bgm.GetValue(null);
            // The player is released before its instance is dropped.
            if (player != null) player.Release();
            bgm.SetValue(null, null);
            // the debug console's windows (EngineWindow and those it opened)
            typeof(DALRITRO.View.RenderWindowMgr).GetField("sInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // the bundle preloader, which counts each bundle it loaded once per process
            typeof(Assets.Target.App.Game.Controllors.AssetBundlePreloader).GetField("m_Singleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        static GameObject Window(string name)
        {
            Transform t = Agent.windows.transform.Find(name);
            // This returns null when the window is missing, so Assert.NotNull reports it.
            return t != null ? t.gameObject : null;
        }

        [Fact]
        public void With_the_default_toggles_Game_starts_GameModule_and_the_standalone_battle_module()
        {
            Boot(() =>
            {
                Assert.NotNull(Module.FindModule<UT_Modules.GameModule>());
                Assert.NotNull(Module.FindModule<Assets.Target.App.Game.Modules.SyncLogicTestModule>());
                Assert.NotNull(Module.FindModule<UT_Modules.LocalNotificationModule>());
                Assert.Null(Module.FindModule<Assets.Target.App.Game.Modules.LoadingModule>());
                // the debug console is registered, and the plugins were set up through their SDKs
                Assert.IsType<PrinoVio.EngineWindow>(DALRITRO.View.RenderWindowMgr.Instance.FindWindow(PrinoVio.RenderWindowType.Main));
                Assert.Contains(Facebook.Unity.FB.InitCalls, c => c.AppId == Config.PluginConfig.FACEBOOK_APP_ID);

                GameObject game = GameObject.Find("Game");
                Assert.NotNull(game.transform.Find("窗体").GetComponent<Canvas>().worldCamera);
                Assert.NotNull(Camera.main);
                Assert.NotNull(game.transform.Find("场景/灯光").GetComponent<Light>());
                Assert.NotNull(Window("GameWindow"));
                // the tables GameModule loaded
                Assert.Equal("BilliardsTable_1", UT_Data.DRoom.GetRoom(1).sceneName);
            });
        }

        [Fact]
        public void Without_StandAloneSyncLogicTest_GameModule_starts_LoadingModule_with_its_window()
        {
            Boot(() =>
            {
                Assert.NotNull(Module.FindModule<UT_Modules.GameModule>());
                Assert.NotNull(Module.FindModule<Assets.Target.App.Game.Modules.LoadingModule>());
                Assert.Null(Module.FindModule<Assets.Target.App.Game.Modules.SyncLogicTestModule>());

                GameObject loading = Window("LoadingWindow");
                Assert.True(loading.activeInHierarchy);
                // the module runs: the bundle preload has moved the progress on
                Assert.NotEqual("0%", loading.transform.Find("slider_progress/Text").GetComponent<Text>().text);
                Assert.Equal("ver:" + Application.version, loading.transform.Find("txt_version").GetComponent<Text>().text);
                Assert.False(loading.transform.Find("ButtonNormal").gameObject.activeSelf);
            }, "StandAloneSyncLogicTest=false");
        }
    }

    // The game started through the launcher against the server stand-in, started in the test process on free ports
    // with the given options, under the given toggles (to the lobby, its answers in, if asked); Dispose quits it,
    // empties the scene and restores the toggles. The test classes that play against the server derive from it.
    public class ServerGame : IDisposable
    {
        private protected readonly GameServer.Options mOptions;
        private protected readonly GameServer.Accounts mAccounts;
        private protected readonly string mPersistent;
        private protected readonly Launcher.Scene mScene;
        readonly FieldInfo[] mToggles = typeof(DebugToggles).GetFields(BindingFlags.Public | BindingFlags.Static);
        readonly object[] mSavedToggles;
        readonly bool mOwnFolder;

        // ownFolder: a persistent folder of this start alone, deleted at the end (else the one all starts share)
        private protected ServerGame(string server, string[] toggles, bool lobby = false, bool ownFolder = false)
        {
            // Port 0 for both lets the server pick free ports; the HTTP one is read back from
            // mOptions.HttpPort below. The server string is split on single spaces.
            mOptions = GameServer.Options.Parse(new[] { "--http-port", "0", "--sfs-port", "0", "--data",
                Path.Combine(StartTests.RepoAssets(), "StreamingAssets", "data") }.Concat(server.Split(' ')).ToArray());
            mAccounts = GameServer.Server.Start(mOptions);
            mOwnFolder = ownFolder;
            // A fresh folder named by a Guid in its 32-digit "N" form, without dashes.
            mPersistent = Path.Combine(Path.GetTempPath(), ownFolder ? "moba-test-" + Guid.NewGuid().ToString("N") : "moba-test-persistent");

            // The toggles are saved before the start sets them, and restored in Dispose.
            mSavedToggles = Array.ConvertAll(mToggles, f => f.GetValue(null));
            Engine.Reset();
            // a command an earlier start left on its way gets its answer first (it would reach this start's login)
            RunUntil(Idle);
            StartTests.UseStreamingAssets(Path.Combine(StartTests.RepoAssets(), "StreamingAssets"));
            // one start and one login per process in the game: the tables, the bundle loads and the roles an
            // earlier start left go
            ForgetTables();
            ForgetUnfinishedLoads();
            HttpClient.singleton.Session.UserRoles.Clear();
            try
            {
                mScene = Launcher.Scene.Start(StartTests.RepoAssets(), mPersistent, "http://127.0.0.1:" + mOptions.HttpPort + "/json.php", toggles, TextWriter.Null);
                if (lobby) RunUntil(() => Module.FindModule<UT_Modules.GameLobbyModule>() != null && Idle());
            }
            catch
            {
                // A constructor that throws leaves no instance for the test framework to dispose,
                // so the cleanup runs here before rethrowing.
                Dispose();
                throw;
            }
        }

        public virtual void Dispose()
        {
            try
            {
                // GameModule sends the HTTP client's commands; the systems flow has none (its trackers stay queued)
                if (!DebugToggles.UseApp_System_Module_Arch) RunUntil(Idle);
                Engine.Quit();
            }
            finally
            {
                StartTests.ForgetScene();
                ForgetTables();
                Engine.Reset();
                Module.Clean();
                for (int i = 0; i < mToggles.Length; i++)
                    if (!mToggles[i].IsInitOnly) mToggles[i].SetValue(null, mSavedToggles[i]);
                // Only the folder of this start alone is deleted; the shared one stays.
                if (mOwnFolder && Directory.Exists(mPersistent)) Directory.Delete(mPersistent, true);
            }
        }

        // GameModule loads the tables at each start, adding to the rows it loaded before
        static void ForgetTables()
        {
            var tables = (System.Collections.IDictionary)typeof(DALRITRO.Basic.Config.Data)
                .GetField("m_dataList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            tables.Clear();
        }

        // a start cut short (Engine.Reset drops the loading coroutines) leaves bundles loading that no frame
        // finishes: the next preload would wait for them; their requests, kept, give them to the next load
        static void ForgetUnfinishedLoads()
        {
            var bundles = (System.Collections.IList)typeof(AssetLoader).GetField("m_BundleList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The list is walked backwards so RemoveAt does not shift entries not yet checked.
            for (int i = bundles.Count - 1; i >= 0; i--)
                if ((bool)bundles[i].GetType().GetField("isLoading").GetValue(bundles[i])) bundles.RemoveAt(i);
        }

        // no command queued or on its way
        private protected static bool Idle()
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var queue = (System.Collections.ICollection)typeof(HttpClient).GetField("mCommandQueue", flags).GetValue(HttpClient.singleton);
            // A command taken off the queue but not yet answered still counts as busy.
            return queue.Count == 0 && !(bool)typeof(HttpClient).GetField("mHandlingCommand", flags).GetValue(HttpClient.singleton);
        }

        // frames until done() (seconds at most): in real time enough for the servers' answers and turns, or at the
        // pace of real time (a battle, whose clock the client keeps in game time and whose turns the server sends in real time);
        // paused: frames of no game time (a time scale of 0), so that how long the answers take moves nothing in the game
        private protected static void RunUntil(Func<bool> done, int seconds = 10, bool paced = false, bool paused = false)
        {
            var clock = Stopwatch.StartNew();
            // done() is checked before every frame. At the limit it is checked once more, and the
            // assert reports the timeout.
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                Engine.Frame(paused ? 0f : 0.025f);
                // When paced, 25 ms of sleep matches the 0.025 s frame so game time keeps up with
                // real time. Otherwise 2 ms only lets the server's threads answer.
                Thread.Sleep(paced ? 25 : 2);
            }
            Assert.True(done(), "not reached within " + seconds + " s");
        }

        // a click (or a typed text) as the launcher gives it, then frames until the answers are in
        private protected void Do(string command)
        {
            mScene.Run(command, out _);
            Engine.Frame(0.025f);
            RunUntil(Idle);
        }

        private protected static Transform Window(string name)
        {
            return Agent.windows.transform.Find(name);
        }

        private protected static string TextOf(Transform window, string path)
        {
            return window.Find(path).GetComponent<Text>().text;
        }

        private protected GameServer.Account Account
        {
            get { return mAccounts.Find(HttpClient.singleton.Session.UserId); }
        }
    }
}
