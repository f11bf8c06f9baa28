using System;
using System.Linq;
using System.Text.Json;
using DALRITRO.App;
using DALRITRO.Network.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // With StandAloneSyncLogicTest=false and the server stand-in (started here, on free ports) holding an account
    // past the tutorial, the start goes through loading and login to GameLobbyModule; the lobby's jobs run through the
    // launcher's clicks, each ending in what the code computes from the server's answer.
    [Collection("Engine")]
    public partial class LobbyTests : ServerGame
    {
        /// <summary>
        /// --start-score 250 and --start-rainbow 150 are the coins and rainbow that the first test
        /// reads back from txt_coin and txt_mark.
        /// </summary>
        public LobbyTests() : base("--start-tutorial-stage 5 --start-score 250 --start-rainbow 150 --battle-seconds 3 --match-wait 0",
            new[] { "StandAloneSyncLogicTest=false" }, lobby: true)
        {
        }

        [Fact]
        public void The_lobby_shows_the_profile_and_its_refresh_up_brings_the_servers_points_and_coins()
        {
            Transform lobby = Window("GameLobbyWindow");
            Assert.Equal(Account.Nickname, TextOf(lobby, "layer_user/txt_name"));
            // The trophy label shows the account's points, which are 0 at the start.
            Assert.Equal("0", TextOf(lobby, "layer_trophy/txt_trophy"));
            Assert.Equal("150", TextOf(lobby, "layer_resources/txt_mark"));
            Assert.Equal("250", TextOf(lobby, "layer_resources/txt_coin"));
            // the role tip: an upgrade the rainbow pays for, and the coins for a box
            Assert.Equal("2", TextOf(lobby, "layer_switch/btn_selectRole/img_tip/txt_tip"));

            // the account earned elsewhere: showing the map layer again asks "up"
            Account.Points = 120;
            // These changes are made on the server only, so the labels keep the old values until
            // the client asks again.
            Account.Score = 310;
            Do("click layer_switch/btn_selectRole");
            Do("click layer_switch/btn_matchMap");
            Assert.Equal("120", TextOf(lobby, "layer_trophy/txt_trophy"));
            Assert.Equal("310", TextOf(lobby, "layer_resources/txt_coin"));
        }

        [Fact]
        public void The_map_slots_show_the_gum_answer_and_the_second_slot_counts_down_to_its_opening()
        {
            Transform pos0 = Window("GameLobbyWindow").Find("layer_matchMap/layer_map/layer_mapPos/pos_0");
            Assert.Equal("Billiards Table", TextOf(pos0, "txt_mapName"));
            // The coin label reads the map's score over 300.
            Assert.Equal("0/300", TextOf(pos0, "txt_coin"));

            // coins won on the map: the next "gum" fills the bar
            Account.Maps[0].Score = 75;
            Do("click layer_switch/btn_selectRole");
            Do("click layer_switch/btn_matchMap");
            Assert.Equal("75/300", TextOf(pos0, "txt_coin"));
            // 75 of 300 puts the slider at 0.25, compared to three decimal places.
            Assert.Equal(0.25f, pos0.Find("sl_coin").GetComponent<Slider>().value, 3);

            Transform pos1 = Window("GameLobbyWindow").Find("layer_matchMap/layer_map/layer_mapPos/pos_1");
            Assert.True(pos1.Find("img_lock").gameObject.activeSelf);
            // The lock label is parsed as hh:mm:ss, and the time left must lie between 7.9 and 8
            // hours, a window of six minutes.
            TimeSpan left = TimeSpan.ParseExact(TextOf(pos1, "img_lock/txt_timeout"), @"hh\:mm\:ss", null);
            Assert.InRange(left, TimeSpan.FromHours(7.9), TimeSpan.FromHours(8));
        }

        [Fact]
        public void The_name_button_changes_the_nickname_through_cn_and_an_illegal_name_gets_the_alert()
        {
            Do("click layer_user/btn_bg");
            // The typed name goes through cn, and on success the server's account, the lobby label
            // and the closed window all reflect it.
            Do("type ChangeNicknameWindow/input_name Painter7");
            Do("click ChangeNicknameWindow/btn_ok");
            Assert.Equal("Painter7", Account.Nickname);
            Assert.Equal("Painter7", TextOf(Window("GameLobbyWindow"), "layer_user/txt_name"));
            Assert.Null(Window("ChangeNicknameWindow"));

            Do("click layer_user/btn_bg");
            // This name is refused: the alert opens, the server keeps Painter7, and the nickname
            // window stays open for another try.
            Do("type ChangeNicknameWindow/input_name bad name!");
            Do("click ChangeNicknameWindow/btn_ok");
            Assert.StartsWith("The name you entered contains an illegal character", TextOf(Window("AlertWindow"), "text_alert_content"));
            Assert.Equal("Painter7", Account.Nickname);
            Assert.NotNull(Window("ChangeNicknameWindow"));
        }

        [Fact]
        public void The_trophy_button_opens_the_rank_window_with_the_dan_list_and_the_gr_ranking()
        {
            // another player, with more trophies
            JsonElement login = JsonDocument.Parse("{\"deviceId\":\"other\"}").RootElement;
            // Handle answers the ul login for device other with an object whose uid string
            // identifies the new account in mAccounts.
            GameServer.Account other = mAccounts.Find(long.Parse((string)mAccounts.Handle("ul", login, "other")["uid"]));
            other.Nickname = "Top";
            other.Points = 400;

            Do("click layer_trophy/btn_bg");
            Transform rank = Window("RankWindow");
            Transform dans = rank.Find("client/table/dan/list/Viewport/Content");
            // The dan list holds exactly three entries, in this order.
            Assert.Equal(new[] { "dan_1", "dan_2", "dan_3" }, Enumerable.Range(0, dans.childCount).Select(i => dans.GetChild(i).name));
            Assert.Equal("100+", TextOf(dans, "dan_2/score"));

            Transform ranks = rank.Find("client/table/rank/list/Viewport/Content");
            // The ranking is ordered by points: Top with 400 comes above this account, whose rank
            // 2 also shows in the window's own rank field.
            Assert.Equal(new[] { "Top", Account.Nickname }, Enumerable.Range(0, ranks.childCount).Select(i => ranks.GetChild(i).name));
            Assert.Equal("2", TextOf(ranks, Account.Nickname + "/rank"));
            Assert.Equal("400", TextOf(ranks, "Top/Number"));
            Assert.Equal("2", TextOf(rank, "client/rank/Value"));

            Do("click RankWindow/client/close");
            // Closing the window also removes its RankModule.
            Assert.Null(Module.FindModule<Assets.Target.App.Game.Modules.RankModule>());

            // a second handler attached to the trophy button takes the place of the first
            bool clicked = false;
            Module.FindModule<UT_Modules.GameLobbyModule>().targetWindow.AttachButton("layer_trophy/btn_bg", (button, args) => clicked = true);
            Do("click layer_trophy/btn_bg");
            Assert.True(clicked);
            // No rank window opens, so the first handler no longer runs.
            Assert.Null(Window("RankWindow"));
        }

        [Fact]
        public void A_role_upgrade_through_rug_takes_its_cost_and_shows_the_new_level_one_not_affordable_is_not_offered()
        {
            // the role switch: Jack (profession 1), whom the account does not have, shows locked
            UT_Windows.GameLobbyWindow.LayerMatchMap match = Module.FindModule<UT_Modules.GameLobbyModule>().targetWindow.layerMatchMap;
            Transform roleLock = Window("GameLobbyWindow").Find("layer_matchMap/layer_role/rimg_role/img_lock");
            Do("click layer_role/btn_roleSwitch");
            // The first click shows profession 1 with the lock, and the second shows profession 2
            // without it, so the account holds profession 2.
            Assert.Equal(1, match.Profession);
            Assert.True(roleLock.gameObject.activeSelf);
            Do("click layer_role/btn_roleSwitch");
            Assert.Equal(2, match.Profession);
            Assert.False(roleLock.gameObject.activeSelf);

            Do("click layer_switch/btn_selectRole");
            Do("click sv_role/item_0/btn_bg");
            Transform up = Window("RoleUpgradeWindow");
            Do("click RoleUpgradeWindow/btn_health");
            // The health upgrade costs 100 rainbow.
            Assert.Equal("100", TextOf(up, "layer_up/btn_on/txt_num"));
            Do("click layer_up/btn_on");

            // After rug, 150 less 100 leaves 50 rainbow on the server, in the session and on the
            // lobby label, and the life level is now 2.
            Assert.Equal(2, Account.Roles[0].LifeLevel);
            Assert.Equal(50f, Account.Rainbow);
            Assert.Equal(50f, HttpClient.singleton.Session.Rainbow);
            Assert.Equal("Health level 2", TextOf(up, "layer_up/txt_tip_0"));
            Assert.Equal("50", TextOf(Window("GameLobbyWindow"), "layer_resources/txt_mark"));

            // 50 rainbow: the attack's level 2 costs 100; the window offers no upgrade, only its cost
            Do("click RoleUpgradeWindow/btn_attack");
            Assert.False(up.Find("layer_up/btn_on").gameObject.activeSelf);
            Assert.True(up.Find("layer_up/btn_off").gameObject.activeSelf);
            Assert.Equal("100", TextOf(up, "layer_up/btn_off/txt_num"));
            // The attack level stays at 1 because no upgrade was sent.
            Assert.Equal(1, Account.Roles[0].AttackLevel);
        }

        [Fact]
        public void A_box_opened_through_l_costs_100_coins_applies_what_it_gives_to_the_session_and_closes_on_the_mask()
        {
            Do("click layer_switch/btn_selectRole");
            Do("click layer_box/btn_exclamation");
            Assert.StartsWith("Open a box with your coins", TextOf(Window("BoxExplainWindow"), "txt_content"));
            // The explanation window is closed with its OK button before the box is opened.
            Do("click BoxExplainWindow/btn_ok");

            Do("click btn_unpack/btn_unlock");
            HttpSession session = HttpClient.singleton.Session;
            GameServer.Account account = Account;
            // what the server gave, the client has: coins (less the 100), rainbow, trophies or a role
            Assert.Equal(account.Score, session.Score);
            Assert.Equal(account.Rainbow, session.Rainbow);
            Assert.Equal(account.Points, session.Points);
            Assert.Equal(account.Roles.Count, session.UserRoles.Count);
            // The score must have moved off the starting 250.
            Assert.NotEqual(250f, session.Score);
            // The coin label is the session score as float.ToString formats it.
            Assert.Equal(session.Score.ToString(), TextOf(Window("GameLobbyWindow"), "layer_resources/txt_coin"));

            Do("click UnpackBoxWindow/btn_mask");
            Assert.Null(Window("UnpackBoxWindow"));
            // Clicking the mask closes the window and also removes UnpackBoxModule.
            Assert.Null(Module.FindModule<UT_Modules.UnpackBoxModule>());
        }

        [Fact]
        public void A_box_the_server_refuses_applies_nothing_and_the_window_closes()
        {
            // the coins went elsewhere: the server refuses the box the lobby still offers
            Account.Score = 40;
            Do("click layer_switch/btn_selectRole");
            Do("click btn_unpack/btn_unlock");
            // The refused box leaves the session's 250 coins as they were, and neither the unpack
            // window nor its module stays.
            Assert.Equal(250f, HttpClient.singleton.Session.Score);
            Assert.Null(Window("UnpackBoxWindow"));
            Assert.Null(Module.FindModule<UT_Modules.UnpackBoxModule>());
        }

        [Fact]
        public void The_FAQ_button_opens_the_FAQ_of_the_helpshift_sdk_the_plugin_setup_installed()
        {
            var calls = Helpshift.HelpshiftSdk.getInstance().Calls;
            // Calls records each SDK call with its method name and arguments, and an install with
            // the configured API key must already be there after startup.
            Assert.Contains(calls, c => c.Method == "install" && (string)c.Args[0] == Config.PluginConfig.HELPSHIFT_API_KEY);
            Do("click layer_user/btn_FAQ");
            // The FAQ click is the last call: showFAQs with a settings dictionary whose hs-tags
            // names GameLobbyModule.
            Helpshift.HelpshiftSdk.Call faq = calls.Last();
            Assert.Equal("showFAQs", faq.Method);
            Assert.Equal(new[] { "GameLobbyModule" }, ((System.Collections.Generic.Dictionary<string, object>)faq.Args[0])["hs-tags"]);
        }
    }
}
