/*
 * Two tests cover the window framework and its strings. The first, inside StartTests.Boot, opens
 * AlertWindow through UIView.Create, finds it by name under the window root, checks its text and
 * buttons, then clicks with UIInput.Click and expects the callback to get the button and the
 * window to unload; a second alert repeats this with one button. The second test points the
 * streaming assets at the repository's folder, loads English, and checks lookups by generated id,
 * number and key. It then switches to German and back to English in finally.
 */
using System.Collections.Generic;
using System.IO;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Localization;
using DALRITRO.View;
using Target.App.Game.SCGenerated;
using Target.App.Game.Views;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The window framework: a view opens from its bundle through UIView.Create under the window root, and the
    // strings come from the Lang file of the current language.
    [Collection("Engine")]
    public class WindowTests
    {
        [Fact]
        public void An_alert_opens_from_its_bundle_shows_its_text_and_a_button_click_calls_back_and_closes_it()
        {
            StartTests.Boot(() =>
            {
                // Each click's button is appended in order, so the first alert fills index 0 and
                // the second alert's click lands at index 1.
                List<AlertWindow.AlertButton> clicked = new List<AlertWindow.AlertButton>();
                AlertWindow alert = UIView.Create<AlertWindow>();
                alert.SetButtonText(AlertWindow.AlertButton.Positive, "Yes");
                alert.SetButtonText(AlertWindow.AlertButton.Nagetive, "Cancel");
                alert.ShowAlert("Do you really want to leave?", clicked.Add);

                Transform root = Agent.windows.transform.Find("AlertWindow");
                Assert.True(root.gameObject.activeInHierarchy);
                Assert.Equal("Do you really want to leave?", root.Find("text_alert_content").GetComponent<Text>().text);
                Assert.Equal("Yes", root.Find("btn_positive/Text").GetComponent<Text>().text);
                Assert.True(root.Find("btn_negative").gameObject.activeSelf);

                // Click reports whether the click reached a target; the assert requires that it
                // did before checking the callback.
                Assert.True(UIInput.Click(root.Find("btn_positive").gameObject));
                Assert.Equal(new[] { AlertWindow.AlertButton.Positive }, clicked);
                Assert.True(alert.IsUnloaded);
                Assert.Null(Agent.windows.transform.Find("AlertWindow"));

                // one button only: the other is hidden; a click on the label reaches its button
                AlertWindow info = UIView.Create<AlertWindow>();
                info.SetButtonText(AlertWindow.AlertButton.Nagetive, "Close");
                info.ShowAlert("Saved", clicked.Add);
                // The first alert was unloaded and removed from the root, so this Find returns the
                // second alert's object.
                root = Agent.windows.transform.Find("AlertWindow");
                Assert.False(root.Find("btn_positive").gameObject.activeSelf);
                UIInput.Click(root.Find("btn_negative/Text").gameObject);
                Assert.Equal(AlertWindow.AlertButton.Nagetive, clicked[1]);
                Assert.True(info.IsUnloaded);
            });
        }

        [Fact]
        public void Strings_come_from_the_Lang_file_English_stands_in_for_a_language_without_one_and_a_missing_key_is_null()
        {
            // This runs before Load so that the Lang file is read from the repository's
            // StreamingAssets.
            StartTests.UseStreamingAssets(Path.Combine(StartTests.RepoAssets(), "StreamingAssets"));
            LocalizationService strings = LocalizationService.Instance;
            try
            {
                strings.CurrentLanguage = SystemLanguage.English;
                strings.Load();
                Assert.Equal("Drag the left stick to walk to the marked spot.", Strings.ID_5);
                Assert.Equal("It is painting time! Your team is waiting for you.", Strings.GetString(13));
                // The expected text ends in the 3 passed here, so this key's string takes that
                // argument.
                Assert.Equal("Health level 3", strings.GetStringByKey("39", 3));
                Assert.Null(Strings.GetString("no such key"));
                Assert.Null(strings.GetStringByKey("no such key", 3));

                // no de.ini: the English strings, loaded first, stay
                strings.CurrentLanguage = SystemLanguage.German;
                strings.Load();
                Assert.Equal("Attack", Strings.ID_22);
            }
            finally
            {
                // This runs even when an assert fails, so later tests in the Engine collection
                // start with English strings loaded.
                strings.CurrentLanguage = SystemLanguage.English;
                strings.Load();
            }
        }
    }
}
