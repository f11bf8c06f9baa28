using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // F7 opens the debug console (EngineWindow) in the game's OnGUI; a button of it opens its window, which the
    // render-window manager draws from the next pass on, and the console's own log window shows no error from it.
    [Collection("Engine")]
    public class ConsoleTests
    {
        [Fact]
        public void F7_opens_the_console_and_its_buttons_open_the_module_and_log_windows_without_an_error()
        {
            StartTests.Boot(() =>
            {
                // A press and release before one frame is how the console's OnGUI sees F7 go down.
                Input.Press(KeyCode.F7);
                Input.Release(KeyCode.F7);
                Engine.Frame(0.025f);
                Assert.Contains(GUI.LastPass, c => c.Kind == "Window" && c.Text == "引擎窗体");

                GUI.Click("模块");
                // The first frame handles the click. The render-window manager draws the new
                // window only from the next pass, hence the two frames.
                Engine.Frame(0.025f);
                Engine.Frame(0.025f);
                // Opening a window from a button closes the console.
                Assert.DoesNotContain(GUI.LastPass, c => c.Kind == "Window" && c.Text == "引擎窗体");
                Assert.Contains(GUI.LastPass, c => c.Kind == "Window" && c.Text == "模块状态");
                Assert.Contains(GUI.LastPass, c => c.Kind == "Label" && c.Text.StartsWith("UT_Modules.GameModule"));

                // The console closed when the module window opened, so F7 opens it again for the
                // log button.
                Input.Press(KeyCode.F7);
                Input.Release(KeyCode.F7);
                Engine.Frame(0.025f);
                GUI.Click("日志");
                Engine.Frame(0.025f);
                Engine.Frame(0.025f);
                Assert.Contains(GUI.LastPass, c => c.Kind == "Window" && c.Text == "日志显示器");
                // Opening windows during a pass must raise no enumeration error in the log.
                Assert.DoesNotContain(GUI.LastPass, c => c.Text.Contains("Collection was modified"));
            });
        }
    }
}
