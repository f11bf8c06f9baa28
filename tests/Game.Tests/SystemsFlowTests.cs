using System;
using System.Linq;
using System.Text.Json;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using selritor.sync.controllers.game.actors.role;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // With UseApp_System_Module_Arch=true the launcher's start goes LoginSystem -> GameLobbySystem -> BattleSystem
    // against the server stand-in (started here): the lobby, a nickname, Fight, the match, the head cards, the
    // countdown, the battle moved by the keyboard, the report and result, back to the lobby, and a second match.
    [Collection("Engine")]
    public class SystemsFlowTests : ServerGame
    {
        // the launcher's --endpoint reaches this flow's own HTTP client: the login goes to the stand-in
        public SystemsFlowTests() : base("--start-tutorial-stage 5 --start-score 250 --start-rainbow 150 --battle-seconds 3 --match-wait 1",
            new[] { "UseApp_System_Module_Arch=true" })
        {
        }

        [Fact]
        public void The_systems_flow_logs_in_shows_the_lobby_plays_a_match_reports_it_and_matches_again()
        {
            // Unlike Do, this runs the command with no frames and no waiting for answers; the wait
            // it returns is ignored.
            Action<string> run = command => { float wait; mScene.Run(command, out wait); };
            Engine.Frame(0.025f);
            RunUntil(() => Window("GameLobbyView") != null);
            string device = SystemInfo.deviceUniqueIdentifier;
            GameServer.Account account = mAccounts.Find(long.Parse((string)mAccounts.Handle("ul", JsonDocument.Parse("{\"deviceId\":\"" + device + "\"}").RootElement, device)["uid"]));

            Transform lobby = Window("GameLobbyView");
            Assert.Equal(account.Nickname, TextOf(lobby, "layer_user/txt_name"));
            Assert.Equal("150", TextOf(lobby, "layer_resources/txt_mark"));
            Assert.Equal("250", TextOf(lobby, "layer_resources/txt_coin"));
            // the account's one map slot (pos 0, map 1) is the first slot
            Assert.Equal("Billiards Table", TextOf(lobby, "layer_matchMap/layer_map/layer_mapPos/pos_0/txt_mapName"));
            Assert.Equal("0/300", TextOf(lobby, "layer_matchMap/layer_map/layer_mapPos/pos_0/txt_coin"));

            run("click layer_user/btn_username_bg");
            run("type ChangeNicknameWindow/input_name Painter18");
            run("click ChangeNicknameWindow/btn_ok");
            RunUntil(() => TextOf(lobby, "layer_user/txt_name") == "Painter18");
            Assert.Equal("Painter18", account.Nickname);
            Assert.Null(Window("ChangeNicknameWindow"));
            run("click layer_user/btn_username_bg");
            // A name with a space and "!" is refused with an alert, and the account keeps
            // Painter18.
            run("type ChangeNicknameWindow/input_name bad name!");
            run("click ChangeNicknameWindow/btn_ok");
            Assert.StartsWith("The name you entered contains an illegal character", TextOf(Window("AlertWindow"), "text_alert_content"));
            run("click AlertWindow/btn_positive");
            run("click ChangeNicknameWindow/btn_cancel");
            Engine.Frame(0.025f);
            Assert.Equal("Painter18", account.Nickname);

            run("click layer_matchMap/btn_fight");
            // "1/6": only this player is matched so far.
            RunUntil(() => Window("MatchWindow") != null && TextOf(Window("MatchWindow"), "txt_matchNum") == "1/6");
            Assert.Equal("Quick Matching", TextOf(Window("MatchWindow"), "txt_tip"));
            RunUntil(() => Window("BattlePrepareView") != null);
            Assert.Equal("Painter18", TextOf(Window("BattlePrepareView"), "PlayerHeadLineLeft1/Text"));
            Assert.Equal("Robot6", TextOf(Window("BattlePrepareView"), "PlayerHeadLineRight3/Text"));
            // the battle map of the match's map and self player
            RunUntil(() => Window("BattleStartCountDownWindow") != null && Window("BattleStartCountDownWindow").gameObject.activeSelf);
            Assert.Equal("BilliardsTable_1_build", Window("BattleMapWindow").GetComponentsInChildren<Image>(true).First(i => i.name == "img_build").sprite.name);

            // the battle: the HUD counts down, the keyboard moves the self role
            RunUntil(() => Joystick("JMove") != null && Joystick("JMove").IsOpened);
            RunUntil(() => TextOf(Window("InGameUIWindow"), "Panel/ImageTimerBg/Text").StartsWith("00:0"));
            float x = (float)LogicRole.Self.Position.x;
            run("axis Horizontal 1");
            // This polls rather than running a fixed number of frames, since the battle moves at
            // real time.
            RunUntil(() => (float)LogicRole.Self.Position.x > x + 0.5f);
            run("axis Horizontal 0");
            // while BattleSystem ticks the modules, they tick once a frame
            Ticks ticks = Module.RegisterModule<Ticks>();
            for (int i = 0; i < 10; i++) Engine.Frame(0.025f);
            Module.UnRegisterModule<Ticks>();
            Assert.Equal(10, ticks.Count);

            // battle over: the paint result goes to the room, whose result gives the account its points
            RunUntil(() => Window("BattleOverView") != null && account.Points > 0);
            run("click stage2/btn_back");
            RunUntil(() => Window("GameLobbyView") != null && Window("BattleOverView") == null);
            // Back in the lobby, the battle's scene is gone.
            Assert.Null(Agent.scenes.transform.Find("BilliardsTable_1"));

            // the same SFS client connects again
            run("click layer_matchMap/btn_fight");
            RunUntil(() => Window("MatchWindow") != null && TextOf(Window("MatchWindow"), "txt_matchNum") == "1/6");
            // The match is left before the test ends, so no second battle starts.
            run("click MatchWindow/btn_quit");
            RunUntil(() => Window("MatchWindow") == null);
        }

        class Ticks : Module
        {
            public int Count;

            protected override void OnUpdate(float deltaTime)
            {
                Count++;
            }
        }

        static Assets.Target.Common.Controllers.Joystick.Joystick Joystick(string name)
        {
            return Assets.Target.Common.Controllers.Joystick.Joystick.Find(name);
        }
    }
}
