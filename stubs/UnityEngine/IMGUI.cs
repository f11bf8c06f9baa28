// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIUtility, GUISkin). Nothing is drawn: each
// OnGUI pass records the controls it lays out (windows, labels, buttons, toggles, text fields, grid items),
// and the launcher or a test acts on them for the next pass: GUI.Click(label) makes the first clickable
// control with that label answer as clicked, GUI.Click(index) the control at that place in the pass,
// GUI.Type(index, text) types into the text field at that place. GUI.LastPass lists what the last pass drew.
// As in Unity, GUI.Window only registers a window: its function runs after OnGUI has returned.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>A control drawn in an IMGUI pass.</summary>
    public sealed class GUIControl
    {
        /// <summary>Its place in the pass, counting from 0.</summary>
        public int Index { get; internal set; }
        /// <summary>Window, Label, Button, Toggle, TextField or GridItem.</summary>
        public string Kind { get; internal set; }
        /// <summary>The label (window title, text of a label or button) as given, with any rich-text tags.</summary>
        public string Text { get; internal set; }
        /// <summary>The toggle state ("on"/"off"), the text of a text field, "selected" for the chosen grid item.</summary>
        public string Value { get; internal set; }

        public override string ToString()
        {
            string s = string.Format("#{0} {1} \"{2}\"", Index, Kind, Text);
            return Value != null ? s + " = " + Value : s;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static readonly List<string> s_PendingLabels = new List<string>();
        static readonly List<int> s_PendingIndexes = new List<int>();
        static readonly Dictionary<int, string> s_PendingTexts = new Dictionary<int, string>();
        static readonly List<(int id, WindowFunction func, string title)> s_Windows = new List<(int, WindowFunction, string)>();
        static List<string> s_Labels = new List<string>();
        static List<int> s_Indexes = new List<int>();
        static Dictionary<int, string> s_Texts = new Dictionary<int, string>();
        static List<GUIControl> s_Pass = new List<GUIControl>();
        static List<GUIControl> s_LastPass = new List<GUIControl>();

        static GUI()
        {
            Engine.GUIPassStarting += BeginPass;
            Engine.GUIPassEnded += EndPass;
        }

        public static Color color { get; set; } = Color.white;

        /// <summary>Clicks, in the next pass, the first button, toggle or grid item with this label (rich-text tags may be left out).</summary>
        public static void Click(string label) { s_PendingLabels.Add(label); }
        /// <summary>Clicks, in the next pass, the button, toggle or grid item at this place of the pass.</summary>
        public static void Click(int control) { s_PendingIndexes.Add(control); }
        /// <summary>Types text, in the next pass, into the text field at this place of the pass.</summary>
        public static void Type(int control, string text) { s_PendingTexts[control] = text ?? ""; }
        /// <summary>The controls drawn by the last IMGUI pass, in order.</summary>
        public static IReadOnlyList<GUIControl> LastPass { get { return s_LastPass; } }

        static void BeginPass()
        {
            s_Labels = new List<string>(s_PendingLabels);
            s_Indexes = new List<int>(s_PendingIndexes);
            s_Texts = new Dictionary<int, string>(s_PendingTexts);
            s_PendingLabels.Clear();
            s_PendingIndexes.Clear();
            s_PendingTexts.Clear();
            s_Pass = new List<GUIControl>();
        }

        static void EndPass()
        {
            // the windows registered during OnGUI lay out their content now, each with its title first
            foreach (var w in s_Windows)
            {
                Record("Window", w.title, null);
                try { w.func(w.id); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
            s_Windows.Clear();
            s_LastPass = s_Pass;
        }

        internal static GUIControl Record(string kind, string text, string value)
        {
            GUIControl c = new GUIControl { Index = s_Pass.Count, Kind = kind, Text = text ?? "", Value = value };
            s_Pass.Add(c);
            return c;
        }

        /// <summary>Records a clickable control; true when a pending click is for it (the click is used up).</summary>
        internal static bool Clicked(string kind, string text, string value)
        {
            GUIControl c = Record(kind, text, value);
            if (s_Indexes.Remove(c.Index)) return true;
            string plain = StripTags(c.Text);
            int at = s_Labels.FindIndex(l => l == c.Text || l == plain);
            if (at < 0) return false;
            s_Labels.RemoveAt(at);
            return true;
        }

        /// <summary>Records a text field; gives the typed text when typing is pending for it.</summary>
        internal static string Typed(string text)
        {
            GUIControl c = Record("TextField", "", text ?? "");
            string typed;
            if (!s_Texts.TryGetValue(c.Index, out typed)) return text;
            s_Texts.Remove(c.Index);
            c.Value = typed;
            return typed;
        }

        static string StripTags(string s)
        {
            return Regex.Replace(s, "</?(color|b|i|size)(=[^>]*)?>", "");
        }

        /// <summary>Registers a window: its function lays out its content after OnGUI has returned.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            s_Windows.Add((id, func, text));
            return clientRect;
        }

        public static void DragWindow(Rect position) { }
        public static void BringWindowToFront(int windowID) { }
        public static void FocusWindow(int windowID) { }
    }

    /// <summary>A layout option: nothing is laid out here.</summary>
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

        public static void Label(string text, params GUILayoutOption[] options) { GUI.Record("Label", text, null); }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clicked("Button", text, null); }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GUI.Clicked("Toggle", text, value ? "on" : "off") ? !value : value;
        }

        public static string TextField(string text, params GUILayoutOption[] options) { return GUI.Typed(text); }

        /// <summary>A grid of buttons; clicking one of them makes it the selected one.</summary>
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            int result = selected;
            for (int i = 0; i < texts.Length; i++)
                if (GUI.Clicked("GridItem", texts[i], i == selected ? "selected" : null)) result = i;
            return result;
        }

        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
    }

    public sealed class GUISkin : Object
    {
    }
}
