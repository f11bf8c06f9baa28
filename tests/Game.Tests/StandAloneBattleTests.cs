using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Target.App.Game.Modules;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using selritor.sync.controllers.game.actors.role;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // With the default toggles the launcher's start runs SyncLogicTestModule's stand-alone battle: the battle
    // windows, the scene and the two heroes load from their bundles, the self role moves by the keyboard and paints,
    // the HUD shows, and at the room's own time-up the room logs the result it computes and writes its battle log.
    [Collection("Engine")]
    public class StandAloneBattleTests
    {
        static Transform Window(string name)
        {
            return Agent.windows.transform.Find(name);
        }

        [Fact]
        public void The_standalone_battle_runs_from_room_ready_to_battle_over_and_writes_its_log()
        {
            List<string> log = new List<string>();
            // logMessageReceivedThreaded may call from other threads, so the list is locked here
            // and when read below.
            Application.LogCallback keep = (condition, stack, type) => { lock (log) log.Add(condition); };
            // A second of slack, so a log written right at the start still counts as written since
            // then.
            DateTime started = DateTime.Now.AddSeconds(-1);
            Application.logMessageReceivedThreaded += keep;
            try
            {
                StartTests.Boot(scene =>
                {
                    // 120 frames of 0.025 s give the loads 3 s of game time.
                    for (int i = 0; i < 120; i++) Engine.Frame(0.025f);
                    Assert.NotNull(Agent.scenes.transform.Find("TestScene_1"));
                    Assert.NotNull(Agent.roles.transform.Cast<Transform>().FirstOrDefault(t => t.name.StartsWith("Role_Self_")).Find("body").GetComponent<Animator>());
                    string[] huds = Window("SyncLogicHudWindow").GetComponentsInChildren<Text>().Where(t => t.name == "txt_title").Select(t => t.text).ToArray();
                    Assert.Equal(new[] { "Enemy", "Self" }, huds.OrderBy(t => t));
                    Assert.Equal("0 P", Window("InGameUIWindow/Panel/ImageScoreBg/Text").GetComponent<Text>().text);
                    // the result window waits for the battle's end
                    Assert.False(Window("OverWindow").gameObject.activeSelf);

                    // the keyboard moves the self role, which paints on its way
                    int mySide, otherSide, total;
                    PaintManagerModule paint = Module.FindModule<PaintManagerModule>();
                    Assert.True(paint.GetBattleResult(out mySide, out otherSide, out total));
                    int painted = mySide;
                    float x = (float)LogicRole.Self.Position.x;
                    scene.Run("axis Horizontal 1", out _);
                    for (int i = 0; i < 40; i++) Engine.Frame(0.025f);
                    scene.Run("axis Horizontal 0", out _);
                    // 40 frames of 0.025 s hold the axis for 1 s of game time; the role moves 1 to
                    // 2 units.
                    Assert.InRange((float)LogicRole.Self.Position.x - x, 1f, 2f);

                    paint.GetBattleResult(out mySide, out otherSide, out total);
                    Assert.True(mySide > painted, painted + " -> " + mySide);

                    // BattleRoom's own length: 1000 s of logic time
                    for (int i = 0; i < 42000 && Module.FindModule<UT_Modules.InGameUIModule>() != null; i++) Engine.Frame(0.025f);
                    Assert.Null(Module.FindModule<UT_Modules.InGameUIModule>());
                    Assert.True(Window("OverWindow/stage1").gameObject.activeInHierarchy);
                    lock (log)
                    {
                        Assert.Contains(log, l => l.StartsWith("比赛结果本地原始 myside = "));
                        Assert.Contains(log, l => l.StartsWith("比赛结果百分比数据 myside = "));
                    }
                    string folder = Path.Combine(Application.persistentDataPath, "battlelog");
                    // The battlelog folder is shared by starts, so only a file written since this
                    // start counts.
                    Assert.Contains(Directory.GetFiles(folder, "test.standalone*"), f => File.GetLastWriteTime(f) >= started);

                    // leaving the battle takes its scene away
                    Module.UnRegisterModule<SyncLogicTestModule>();
                    // One frame is enough for the scene to go.
                    Engine.Frame(0.025f);
                    Assert.Null(Agent.scenes.transform.Find("TestScene_1"));
                });
            }
            finally
            {
                // Unhooked even when an assert fails, so later tests do not keep logging into this
                // list.
                Application.logMessageReceivedThreaded -= keep;
            }
        }
    }
}
