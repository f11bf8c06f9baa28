/*
 * Opens three message boxes in turn inside StartTests.Boot. Frame by frame, it checks what the
 * OnGUI pass drew and what each button click did.
 */
using DALRITRO.View;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The debug console's message box: drawn by the render-window manager in the game's OnGUI pass, it shows its
    // message, and its buttons hide it and call back.
    [Collection("Engine")]
    public class MessageBoxTests
    {
        [Fact]
        public void The_box_shows_its_message_and_confirm_or_cancel_hide_it_and_call_back()
        {
            StartTests.Boot(() =>
            {
                int ok = 0, cancel = 0;
                // The message is formatted with the extra arguments: "clear {0} logs?" with 3
                // becomes "clear 3 logs?".
                MessageBox ask = MessageBox.Show(() => ok++, () => cancel++, "clear {0} logs?", 3);
                // A frame is needed for the OnGUI pass to draw the box before its label can be
                // found.
                Engine.Frame(0.02f);
                Assert.Contains(GUI.LastPass, c => c.Kind == "Label" && c.Text == "clear 3 logs?");
                GUI.Click("确定");
                // The click takes effect during the next frame's GUI pass.
                Engine.Frame(0.02f);
                Assert.Equal(1, ok);
                Assert.Equal(0, cancel);
                Assert.False(ask.Visible);

                MessageBox again = MessageBox.Show(() => ok++, () => cancel++, "again?");
                Engine.Frame(0.02f);
                GUI.Click("取消");
                Engine.Frame(0.02f);
                Assert.Equal(1, ok);
                Assert.Equal(1, cancel);
                Assert.False(again.Visible);

                // The message-only overload shows a single button and no callbacks.
                MessageBox info = MessageBox.Show("saved");
                Engine.Frame(0.02f);
                GUI.Click("确认");
                Engine.Frame(0.02f);
                Assert.False(info.Visible);
                Engine.Frame(0.02f);
                // One more frame after hiding, the pass draws no window at all.
                Assert.DoesNotContain(GUI.LastPass, c => c.Kind == "Window");
            });
        }
    }
}
