using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Target.App.Game.Modules;
using com.selritor.moba.entitys;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Cache;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Data;
using DALRITRO.Sync.Data.BattleLog;
using DALRITRO.AbilitySystem.Properties;
using selritor.sync.controllers.game.actors.role;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using BindingFlags = System.Reflection.BindingFlags;

namespace Game.Tests
{
    // The battle replay (F7, 回放): a network battle against the server stand-in (started here, on free ports), recorded
    // by the client (sendBattleLogFile) under its room name, plays back from the replay window: 播放本地战报 reads
    // battlelog/<room>, 播放网络战报 downloads the server's battle report into netbattlelog/<room>; each moves the roles
    // as the battle did, runs to the log's last turn and returns to the lobby.
    [Collection("Engine")]
    public class ReplayTests : ServerGame
    {
        public ReplayTests() : base("--start-tutorial-stage 5 --battle-seconds 3 --match-wait 0",
            new[] { "StandAloneSyncLogicTest=false", "sendBattleLogFile=true" }, lobby: true, ownFolder: true)
        {
        }

        public override void Dispose()
        {
            // the console's windows outlive a start: the replay window is closed
            if (GUI.LastPass.Any(c => c.Kind == "Window" && c.Text == "回放"))
            {
                GUI.Click(ReplayControl("Button", "关闭"));
                // As Do: the click, then two frames.
                Engine.Frame(0.025f);
                Engine.Frame(0.025f);
            }
            // The replay window is closed first, while the game still runs; base.Dispose then
            // quits it.
            base.Dispose();
        }

        // here a command as the launcher gives it and two frames, not waiting for the answers
        new void Do(string command)
        {
            mScene.Run(command, out _);
            Engine.Frame(0.025f);
            Engine.Frame(0.025f);
        }

        // a control of the replay window, the first of that kind or label (another console window may draw its own before it)
        static int ReplayControl(string kind, string label = null)
        {
            int window = GUI.LastPass.First(c => c.Kind == "Window" && c.Text == "回放").Index;
            // Controls are in draw order, so the first match after the window's index is taken.
            return GUI.LastPass.First(c => c.Index > window && c.Kind == kind && (label == null || c.Text == label)).Index;
        }

        // while the logic runs: where each role stands and how much health it has, by logic frame
        static void Keep(Dictionary<int, string> frames, SyncLogic logic)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // Context and LogicFrameID are non-public and read by reflection; renaming either
            // fails only at run time.
            var context = (SyncLogicContext)typeof(SyncLogic).GetProperty("Context", flags).GetValue(logic);
            int frame = (int)typeof(SyncLogicContext).GetProperty("LogicFrameID", flags).GetValue(context);
            // Several engine frames can fall in one logic frame: only the first sight of each
            // frame is kept, and nothing is kept while not syncing.
            if (!context.IsSycning || frames.ContainsKey(frame)) return;
            var each = new List<string>();
            logic.LogicObjMgr.Foreach<LogicRole>(r => each.Add(r.Session.ID + ":" + (float)r.Position.x + "," + (float)r.Position.y + " " + r.AbilitySystem.Properties[PropertyKey.Health].Value));
            // Sorted so the string does not depend on the order the manager visits the roles. Two
            // runs with equal roles give equal strings, e.g. "3:28,20 100" for role 3 at (28, 20)
            // with health 100.
            frames[frame] = string.Join(", ", each.OrderBy(e => e));
        }

        // the last logic frame both kept, and the roles of each then
        static (int frame, string one, string other) Last(Dictionary<int, string> one, Dictionary<int, string> other)
        {
            // Max throws on an empty sequence: the two runs must share at least one kept frame.
            int frame = one.Keys.Intersect(other.Keys).Max();
            return (frame, one[frame], other[frame]);
        }

        // F7, 回放, the replay id typed in, then the play button: frames until the playback has ended; the replay's
        // playback module, what the window shows of the log (the label after 回合数: and after 玩家数:), and the roles
        // by logic frame
        (BattlePlaybackModule playback, int turns, int players, Dictionary<int, string> frames) Replay(string token, string button)
        {
            if (!GUI.LastPass.Any(c => c.Kind == "Window" && c.Text == "回放"))
            {
                Do("key F7");
                Do("click 回放");
            }
            Do("type #" + ReplayControl("TextField") + " " + token);
            Do("click #" + ReplayControl("Button", button));
            BattlePlaybackModule playback = Module.FindModule<BattlePlaybackModule>();
            Assert.True(playback.IsInPlayback);
            List<GUIControl> pass = GUI.LastPass.ToList();
            // A label's value is the control drawn right after it, read from this pass, before the
            // playback ends. int.Parse throws if that control is not a number.
            Func<string, int> after = label => int.Parse(pass[pass.FindIndex(c => c.Text == label) + 1].Text);
            int turns = after("回合数:"), players = after("玩家数:");
            var frames = new Dictionary<int, string>();
            // The playback module goes when the playback ends, which ends the loop. The playback
            // object is kept so its context can still be read afterwards.
            RunUntil(() =>
            {
                if (Module.FindModule<BattlePlaybackModule>() == null) return true;
                Keep(frames, playback.SyncLogic);
                return false;
            }, 20);
            // back in the lobby, which asks the server for the profile and the map slots
            RunUntil(() => Module.FindModule<UT_Modules.GameLobbyModule>() != null && Idle());
            return (playback, turns, players, frames);
        }

        [Fact]
        public void A_recorded_network_battle_replays_from_its_local_log_and_from_the_servers_report_to_its_last_turn()
        {
            // the battle, as the client simulated it
            var battle = new Dictionary<int, string>();
            Do("click btn_fight");
            RunUntil(() =>
            {
                SyncLogic logic = Module.FindModule<BattleControllerModule>()?.SyncLogic;
                if (logic != null) Keep(battle, logic);
                return Agent.windows.transform.Find("OverWindow/stage1/btn_mask")?.gameObject.activeInHierarchy == true;
            }, 30, true);
            Do("click btn_mask");
            RunUntil(() => Agent.windows.transform.Find("OverWindow/stage2/btn_back")?.gameObject.activeInHierarchy == true);
            Do("click btn_back");
            RunUntil(() => Module.FindModule<UT_Modules.GameLobbyModule>() != null && Idle());
            // The folder is this start's own, so exactly one log, this battle's, must be in it.
            string token = Path.GetFileName(Directory.GetFiles(Path.Combine(mPersistent, "battlelog")).Single());
            Assert.StartsWith("Room_", token);

            var local = Replay(token, "播放本地战报");
            Assert.Equal(6, local.players);
            Assert.InRange(local.turns, 90, 130);
            // the last turn played is the log's last (the playback's context keeps its turn data)
            Assert.Equal(local.turns - 1, local.playback.SyncLogicContext.CurTurnData.TurnID);
            // it plays the battle again: the roles move as they did, to the end
            var again = Last(battle, local.frames);
            // Two logic frames a turn, as NextTurnLogicFrameID = (t + 1) * 2 in the log written
            // below. For 100 turns the last shared frame lies in 196..200.
            Assert.InRange(again.frame, 2 * (local.turns - 2), 2 * local.turns);
            // A replay whose roles never moved would compare equal to the battle's first frame;
            // the last frame must differ from it.
            Assert.NotEqual(battle[battle.Keys.Min()], again.one);
            Assert.Equal(again.one, again.other);

            var downloaded = Replay(token, "播放网络战报");
            // The downloaded report is stored under the same room name, in netbattlelog.
            Assert.True(File.Exists(Path.Combine(mPersistent, "netbattlelog", token)));
            Assert.Equal(6, downloaded.players);
            // the server's log holds every turn it relayed: the client's, and those it sent until the client's report came
            Assert.InRange(downloaded.turns, local.turns, local.turns + 15);
            Assert.Equal(downloaded.turns - 1, downloaded.playback.SyncLogicContext.CurTurnData.TurnID);
            // Compared with the local replay, not the battle: both replays must end with the same
            // roles.
            var same = Last(local.frames, downloaded.frames);
            Assert.InRange(same.frame, 2 * (local.turns - 2), 2 * local.turns);
            Assert.Equal(same.one, same.other);
        }

        [Fact]
        public void A_replay_in_a_session_with_no_battle_shows_its_logs_map_and_Esc_Yes_leaves_it()
        {
            // a log of a battle on map 1 (BilliardsTable_1), written by the project's own writer: two roles, empty turns
            var cache = new ObjectCache();
            var users = new List<MMO_User>();
            foreach (var (id, faction, mine) in new[] { (1, Faction.Blue, true), (2, Faction.Red, false) })
            {
                var user = new MMO_User { IsMine = mine, DisplayName = "P" + id };
                user.setId(id);
                user.setFaction(faction);
                user.setDisplay(PlayerDisplay.Woman);
                // The roles stand at x 28 and 36, z 20.
                user.setX(20 + id * 8);
                user.setZ(20);
                user.setLifeLv(1);
                user.setPowerLv(1);
                user.setAttackLv(1);
                users.Add(user);
            }
            var proxy = new BattleLogWriterProxy();
            // The writer must be locked before Begin.
            Assert.True(proxy.LockForWrite(new SyncLogicContext(null)));
            // "mapone" becomes the log's name, the token typed in below; 1 is the map id.
            Assert.True(proxy.Writer.Begin("mapone", users, 1));
            for (short t = 0; t < 300; t++)
            {
                var turn = cache.CreateOrReuse<TurnData>();
                turn.TurnID = t;
                // Turn 0 leads to frame 2 and turn 299 to frame 600. With 300 turns, the playback
                // is still running after the ten frames below.
                turn.NextTurnLogicFrameID = (short)((t + 1) * 2);
                Assert.True(proxy.Writer.Append(turn, null));
            }
            Assert.True(proxy.Writer.End());

            // no battle in this session: the room agent holds no map (an earlier test's battle left its own)
            DALRITRO.Network.BattleRoomAgent.singleton.Config.Mapid = 0;
            Do("key F7");
            Do("click 回放");
            Do("type #" + ReplayControl("TextField") + " mapone");
            Do("click 播放本地战报");
            // Ten frames of 0.025 s for the playback to start and the map window to load.
            for (int i = 0; i < 10; i++) Engine.Frame(0.025f);
            Assert.True(Module.FindModule<BattlePlaybackModule>().IsInPlayback);
            GameObject terrain = Engine.RootObjects.SelectMany(r => r.GetComponentsInChildren<Image>(true))
                .Single(i => i.name == "img_terrain" && i.transform.parent.parent.parent.parent.name == "BattleMapWindow").gameObject;
            Assert.Equal("BilliardsTable_1_terrain", terrain.GetComponent<Image>().sprite.name);

            // Esc -> Yes: the playback ends at once, the start's flow comes back
            Do("key Escape");
            Do("click AlertWindow/btn_positive");
            // No frames beyond Do's two: the module is gone right after the confirm.
            Assert.Null(Module.FindModule<BattlePlaybackModule>());
        }
    }
}
