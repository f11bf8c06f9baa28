using System;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using selritor.sync.controllers.game.actors.role;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Stage = UT_Modules.TutorialModule.TutorialStage;

namespace Game.Tests
{
    // A new account (tutorial stage 0 on the server stand-in, started here) goes from the login into TutorialModule:
    // the move, paint and assault stages in the tutorial's own battle, each reported with "us", the tutorial result, then
    // FirstBattleWindow's Play, the match and the first battle in its room with robots, its result and the lobby.
    [Collection("Engine")]
    public class TutorialTests : ServerGame
    {
        /// <summary>
        /// The battle length is cut to 2 s here, so the first battle below ends well inside its 30
        /// s wait.
        /// </summary>
        public TutorialTests() : base("--battle-seconds 2", new[] { "StandAloneSyncLogicTest=false" })
        {
        }

        public override void Dispose()
        {
            // The collection runs its tests one after another on the same engine, so a stick left
            // held here would still be walking a role in the next test.
            mScene.Run("axis Horizontal 0", out _);
            mScene.Run("axis Vertical 0", out _);
            base.Dispose();
        }

        static UT_Modules.TutorialModule Tutorial
        {
            get { return Module.FindModule<UT_Modules.TutorialModule>(); }
        }

        static bool Shown(string path)
        {
            // Find gives null for a missing path, and activeInHierarchy is false under any
            // inactive parent, so a window hidden at its root counts as not shown.
            Transform t = Agent.windows.transform.Find(path);
            return t != null && t.gameObject.activeInHierarchy;
        }

        // frames of game time until done(); returns the game time it took. The answers to what the game sent then come
        // in with the game paused: the keys still held walk the role no further however long the server takes.
        static float Play(Func<bool> done, float most)
        {
            float time = 0f;
            // Fixed 0.025 s steps: a most of 30 allows about 1200 frames.
            while (!done() && time < most)
            {
                Engine.Frame(0.025f);
                time += 0.025f;
            }
            // The loop can end on time alone, so done() is checked once more.
            Assert.True(done(), "not reached within " + most + " s of game time");
            RunUntil(Idle, paused: true);
            return time;
        }

        [Fact]
        public void A_new_account_walks_through_the_tutorial_by_its_own_hand_and_its_first_battle_ends_in_the_lobby()
        {
            RunUntil(() => Tutorial != null && Tutorial.Stage == Stage.Move && LogicRole.Self != null);
            RunUntil(Idle, paused: true);
            // Account stage numbers run 2 for move, 3 for paint, 4 for assault and 5 after the
            // tutorial result.
            Assert.Equal(2, Account.TutorialStage);
            Assert.Equal("Drag the left stick to walk to the marked spot.", Window("TutorialDialogWindow/Anchor/layout_dialog/txt_dialog").GetComponent<Text>().text);

            // the keys walk the self role to each guide mark, well before the stage's 30 s timer walks it there; the hand
            // moves on them as soon as a stage is reached
            mScene.Run("axis Horizontal 0.58", out _);
            // The stick points down and right at nearly full tilt: 0.58² + 0.81² ≈ 0.99.
            mScene.Run("axis Vertical -0.81", out _);
            // Well under the 30 s timer, so it was the keys that walked the role there.
            Assert.InRange(Play(() => Tutorial.Stage == Stage.Paint, 30f), 3f, 15f);
            Assert.Equal(3, Account.TutorialStage);
            // Vertical is released first so the second walk goes straight right.
            mScene.Run("axis Vertical 0", out _);
            mScene.Run("axis Horizontal 1", out _);
            Assert.InRange(Play(() => Tutorial.Stage == Stage.Assault, 30f), 5f, 20f);
            // The stick is released before the assault so the role stays still during it.
            mScene.Run("axis Horizontal 0", out _);
            Assert.Equal(4, Account.TutorialStage);
            Assert.True(Shown("TutorialInGameWindow/Skill2/sneak"));

            // after the assault's 15 s, the tutorial result: the painted shares of both sides, then its back button
            Play(() => Shown("OverWindow/stage1/btn_back"), 20f);
            // InvariantCulture reads "57.3" the same under a comma-decimal culture.
            float mine = float.Parse(Window("OverWindow/stage1/txt_left").GetComponent<Text>().text.TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture);
            float theirs = float.Parse(Window("OverWindow/stage1/txt_right").GetComponent<Text>().text.TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture);
            // Equal to 2 decimal places, for example 57.3 + 42.7.
            Assert.Equal(100f, mine + theirs, 2);
            Assert.True(mine > 0f && theirs > 0f);

            Do("click OverWindow/stage1/btn_back");
            Assert.Equal(5, Account.TutorialStage);
            Assert.True(Shown("FirstBattleWindow/btn_play"));
            // The tutorial's own battle scene is gone once its result is left.
            Assert.Null(Agent.scenes.transform.Find("BilliardsTable_999"));

            // Play: the match window, the first battle in its room with robots, its result and the lobby
            mScene.Run("click FirstBattleWindow/btn_play", out _);
            Assert.True(Shown("MatchWindow"));
            // Play stays unclickable once the match has started.
            Assert.False(Window("FirstBattleWindow/btn_play").GetComponent<Button>().enabled);
            RunUntil(() => Shown("OverWindow/stage2/btn_back"), 30);
            RunUntil(Idle, paused: true);
            Assert.Equal(UT_Modules.TutorialModule.FINISH_STAGE, Account.TutorialStage);
            Assert.True(Account.Points > 0);

            Do("click OverWindow/stage2/btn_back");
            RunUntil(() => Module.FindModule<UT_Modules.GameLobbyModule>() != null && Idle(), 30);
            // The trophy label shows the points as a plain integer.
            Assert.Equal(Account.Points.ToString(), Window("GameLobbyWindow/layer_trophy/txt_trophy").GetComponent<Text>().text);
        }
    }
}
