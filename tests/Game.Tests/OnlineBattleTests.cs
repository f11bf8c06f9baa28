using System.Collections.Generic;
using System.Linq;
using Assets.Target.App.Game.AI.Actions;
using Assets.Target.App.Game.Modules;
using DALRITRO.App;
using selritor.sync.controllers.game.actors.role;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the lobby of an account past the tutorial (the server stand-in in the test process, a 3 s
    // battle, no match wait), Fight matches into a room the server fills with robots that this client drives;
    // the online battle runs its lockstep turns to the server's result, and back in the lobby `up` shows the
    // points the server gave.
    public partial class LobbyTests
    {
        [Fact]
        public void Fight_plays_the_online_battle_with_the_robots_to_the_servers_result_and_back_to_the_lobby()
        {
            Do("click layer_matchMap/btn_fight");
            // The robot module appears only once the match is made.
            RunUntil(() => Module.FindModule<RobotControllerModule>() != null);
            Assert.Null(Window("GameLobbyWindow"));
            // The six seats less the player's.
            Assert.Equal(5, Module.FindModule<RobotControllerModule>().GetRobots().Count);
            // the prepare view had a head card for each of the six: the player first, its side left
            Transform prepare = Window("BattlePrepareView");
            Assert.Equal(new[] { Account.Nickname, "Robot2", "Robot3", "Robot4", "Robot5", "Robot6" },
                new[] { "Left1", "Left2", "Left3", "Right1", "Right2", "Right3" }.Select(s => TextOf(prepare, "PlayerHeadLine" + s + "/Text")));

            // the player's finger on the move joystick, pushed up: the self role walks north
            LogicRole self = LogicRole.Self;
            // The role's 2D position: its y is the scene's z, the map's north.
            float startZ = (float)self.Position.y;
            float wait;
            mScene.Run("drag JMove 0 80 1", out wait);
            RunUntil(() => (float)self.Position.y > startZ + 0.5f);

            // the robots act (their AI actions) and move, until the battle is over
            var actions = new HashSet<AIActionType>();
            // Taken now, while the module exists; it can be gone when the battle ends.
            var robotRoles = Module.FindModule<RobotControllerModule>().GetRobots().Select(r => r.GetRole()).ToList();
            RunUntil(() =>
            {
                var module = Module.FindModule<RobotControllerModule>();
                // Sampled every frame, so a short action is seen too; the module can already be
                // gone.
                if (module != null) foreach (AIPlayer robot in module.GetRobots()) actions.Add(robot.CurrentActionType);
                // The window can appear before its stage 1 text is set.
                return Window("OverWindow") != null && TextOf(Window("OverWindow"), "stage1/txt_left") != "";
            });
            mScene.Run("wait 0", out wait);
            Assert.Contains(actions, a => a == AIActionType.Wander || a == AIActionType.PaintTo || a == AIActionType.Seek);
            // Each robot has moved off where it started.
            Assert.All(robotRoles, r => Assert.NotEqual(r.AbilitySystem.InitPosition, r.Position));

            // stage 1, the painted shares; the server's result gives the points
            Transform over = Window("OverWindow");
            float mine = float.Parse(TextOf(over, "stage1/txt_left").TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture);
            float theirs = float.Parse(TextOf(over, "stage1/txt_right").TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture);
            // The two shares add to 100 at one decimal place.
            Assert.Equal(100f, mine + theirs, 1);
            // The points come from the server after the result shows, so the wait lasts until the
            // trophy text has them.
            RunUntil(() => Account.Points > 0 && TextOf(over, "stage2/layer_trophy/Text") == Account.Points.ToString());
            // 30 for a win, 10 otherwise; a tie is not a win.
            Assert.Equal(mine > theirs ? 30 : 10, Account.Points);

            // stage 2 (both teams, trophy and coin) at a tap
            Engine.Frame(0.025f);
            Do("click stage1/btn_mask");
            Assert.True(over.Find("stage2").gameObject.activeSelf);
            Do("click stage2/btn_back");
            RunUntil(() => Window("GameLobbyWindow") != null && Idle());
            Assert.Equal(Account.Points.ToString(), TextOf(Window("GameLobbyWindow"), "layer_trophy/txt_trophy"));
            // The coin line shows the points out of 300.
            Assert.Equal(Account.Points + "/300", TextOf(Window("GameLobbyWindow"), "layer_matchMap/layer_map/layer_mapPos/pos_0/txt_coin"));
        }
    }
}
