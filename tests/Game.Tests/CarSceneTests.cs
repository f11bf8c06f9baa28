/*
 * Builds the car scene through Launcher.Scene and checks the UI windows, the car's transform and
 * the shared joystick input payload after scene commands and engine frames. InCarScene runs one
 * frame before handing the scene and the Canvas to a check. Afterwards it always unregisters
 * JMove, resets the static payload and resets the engine, so no input or registration leaks into
 * the next test. Run throws away the wait time each command reports.
 */
using System;
using System.IO;
using Assets.Target.Common.Controllers;
using Assets.Target.Common.Controllers.Joystick;
using com.selritor.moba;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The car screens in the scene the launcher builds for them (`--scene car`): the play button starts a round,
    // the JMove joystick answers a drag and the keyboard axes, and hands them to its MoveController.
    [Collection("Engine")]
    public class CarSceneTests
    {
        static void InCarScene(Action<Launcher.Scene, Transform> check)
        {
            // The engine is reset first as well, in case an earlier test in the collection left
            // state behind.
            Engine.Reset();
            try
            {
                Launcher.Scene scene = Launcher.Scene.StartCar(TextWriter.Null);
                Engine.Frame(0.025f);
                check(scene, GameObject.Find("Canvas").transform);
            }
            finally
            {
                // These resets are in finally so they run even when an assertion inside the check
                // throws.
                Joystick.Unregister("JMove");
                GSGameJoystickInputPayload.Instance.Payload.Reset();
                Engine.Reset();
            }
        }

        static void Run(Launcher.Scene scene, string line)
        {
            // The wait value a command reports is not needed by these tests.
            float wait;
            scene.Run(line, out wait);
        }

        [Fact]
        public void Play_shows_the_joystick_and_countdown_hides_the_loading_screen_and_puts_the_logic_back()
        {
            InCarScene((scene, canvas) =>
            {
                Assert.True(canvas.Find("LoadingWindow").gameObject.activeSelf);
                Assert.False(canvas.Find("JoystickWindow").gameObject.activeSelf);
                Assert.False(canvas.Find("OverWindow").gameObject.activeSelf);
                Transform car = GameObject.Find("GameLogic").transform.Find("Car");
                // The car is moved and turned first, so the asserts show that play puts it back at
                // (0, 0, -20) with no rotation.
                car.localPosition = new Vector3(5f, 0f, 12f);
                car.localRotation = Quaternion.Euler(0f, 90f, 0f);

                Run(scene, "click btn_play");

                Assert.True(canvas.Find("JoystickWindow").gameObject.activeSelf);
                Assert.True(canvas.Find("CountdownWindow").gameObject.activeSelf);
                Assert.False(canvas.Find("LoadingWindow").gameObject.activeSelf);
                Assert.Equal(new Vector3(0f, 0f, -20f), car.localPosition);
                Assert.Equal(Quaternion.identity, car.localRotation);
            });
        }

        [Fact]
        public void A_drag_past_the_radius_moves_the_knob_to_the_rim_and_gives_the_direction_to_the_controller()
        {
            InCarScene((scene, canvas) =>
            {
                Run(scene, "click btn_play");
                // The drag (300, 400) has length 500. The knob keeps that direction but stops at
                // length 100: 300/500*100 = 60 and 400/500*100 = 80. The payload receives the same
                // clamped values.
                Run(scene, "drag JMove 300 400");

                Transform jMove = canvas.Find("JoystickWindow/JMove");
                Vector2 knob = ((RectTransform)jMove.Find("touch")).anchoredPosition;
                Assert.Equal(60f, knob.x, 3);
                Assert.Equal(80f, knob.y, 3);
                Assert.True(jMove.Find("halo").gameObject.activeSelf);
                GSGameInputPayload payload = GSGameJoystickInputPayload.Instance.Payload;
                Assert.Equal(60f, payload.Horizontal, 3);
                Assert.Equal(80f, payload.Vertical, 3);
                // the finger is up again
                Assert.Equal(InputButtonState.None, payload.GetButtonState(InputButton.Move));
            });
        }

        [Fact]
        public void A_held_axis_moves_through_the_joystick_until_it_is_let_go()
        {
            InCarScene((scene, canvas) =>
            {
                GSGameInputPayload payload = GSGameJoystickInputPayload.Instance.Payload;
                // A held axis needs a frame to reach the payload; then Move reads Clicked and
                // Horizontal reads 1.
                Run(scene, "axis Horizontal 1");
                Engine.Frame(0.025f);
                Assert.Equal(InputButtonState.Clicked, payload.GetButtonState(InputButton.Move));
                Assert.Equal(1f, payload.Horizontal);

                // Setting the axis back to 0 and running a frame returns Move to None.
                Run(scene, "axis Horizontal 0");
                Engine.Frame(0.025f);
                Assert.Equal(InputButtonState.None, payload.GetButtonState(InputButton.Move));
            });
        }
    }
}
