// The car screens' scene (`--scene car`). Target.CarScripts.UI and Logic.GameLogic are scene scripts: nothing
// in the program creates them, a Unity scene holds them and wires their public fields. This puts into an
// empty scene what that scene holds for them, wired as the inspector would, and calls Joystick.Refresh each
// frame as Game.OnUpdate does. Nothing here plays: no car logic was shipped.
using System;
using System.IO;
using Assets.Target.Common.Controllers.Joystick;
using Target.CarScripts.Logic;
using Target.CarScripts.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Launcher
{
    public sealed partial class Scene
    {
        /// <summary>
        /// The scene: a camera tagged MainCamera; an overlay Canvas with LoadingWindow (btn_play), JoystickWindow
        /// (JMove: halo, touch with a CanvasGroup), CountdownWindow (inactive) and OverWindow (btn_ok); a GameLogic
        /// parent with the objects it puts back; and the object that refreshes the joysticks.
        /// </summary>
        public static Scene StartCar(TextWriter output = null)
        {
            GameObject camera = new GameObject("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";

            // as a scene loads: every object and field first, then Awake, OnEnable and Start
            GameObject logicRoot = new GameObject("GameLogic");
            logicRoot.SetActive(false);
            Child(logicRoot, "Car", new Vector3(0f, 0f, -20f));
            Child(logicRoot, "Goal", new Vector3(0f, 0f, 40f));
            GameLogic logic = logicRoot.AddComponent<GameLogic>();

            GameObject canvasRoot = new GameObject("Canvas", typeof(RectTransform));
            canvasRoot.SetActive(false);
            canvasRoot.transform.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            Canvas canvas = canvasRoot.AddComponent<Canvas>();

            LoadingWindow loading = Ui(canvasRoot, "LoadingWindow", Vector2.zero).AddComponent<LoadingWindow>();
            Ui(loading.gameObject, "btn_play", new Vector2(0f, -120f)).AddComponent<Button>();

            JoystickWindow joystickWindow = Ui(canvasRoot, "JoystickWindow", Vector2.zero).AddComponent<JoystickWindow>();
            GameObject jMove = Ui(joystickWindow.gameObject, "JMove", new Vector2(-440f, -200f));
            Ui(jMove, "halo", Vector2.zero);
            Ui(jMove, "touch", Vector2.zero).AddComponent<CanvasGroup>();

            CountdownWindow countdown = Ui(canvasRoot, "CountdownWindow", Vector2.zero).AddComponent<CountdownWindow>();
            countdown.gameObject.SetActive(false);

            OverWindow over = Ui(canvasRoot, "OverWindow", Vector2.zero).AddComponent<OverWindow>();
            Ui(over.gameObject, "btn_ok", new Vector2(0f, -120f)).AddComponent<Button>();

            loading.m_GameLogic = logic;
            loading.m_JoystickWindow = joystickWindow;
            loading.m_CountdownWindow = countdown;
            over.m_LoadingWindow = loading;
            joystickWindow.m_UICanvas = canvas;

            new GameObject("Joysticks", typeof(JoystickRefresh));
            logicRoot.SetActive(true);
            canvasRoot.SetActive(true);
            return new Scene(output ?? Console.Out);
        }

        static GameObject Child(GameObject parent, string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = position;
            return go;
        }

        // a UI object, its anchors at the centre of its parent (so its local position is its anchored one)
        static GameObject Ui(GameObject parent, string name, Vector2 position)
        {
            GameObject go = Child(parent, name, new Vector3(position.x, position.y, 0f));
            go.AddComponent<RectTransform>().anchoredPosition = position;
            return go;
        }

        /// <summary>Prints an object (active or not) by its path: active, local position and rotation, anchored position.</summary>
        void Where(string path)
        {
            string suffix = "/" + path.Trim('/');
            Transform found = null;
            foreach (GameObject root in Engine.RootObjects)
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                    if (found == null && ("/" + PathOf(t)).EndsWith(suffix, StringComparison.Ordinal)) found = t;
            if (found == null)
            {
                mOut.WriteLine("no such object: " + path);
                return;
            }
            RectTransform rect = found as RectTransform;
            mOut.WriteLine("{0}  {1} position {2} rotation {3}{4}", PathOf(found), found.gameObject.activeInHierarchy ? "active" : "inactive",
                found.localPosition, found.localRotation.eulerAngles, rect != null ? " anchored " + rect.anchoredPosition : "");
        }
    }

    /// <summary>Refreshes the joysticks each frame, as Game.OnUpdate does in the game's own scene.</summary>
    sealed class JoystickRefresh : MonoBehaviour
    {
        void Update()
        {
            Joystick.Refresh(Time.deltaTime, false);
        }
    }
}
