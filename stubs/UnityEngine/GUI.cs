// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle): nothing is drawn on a
// screen. Each window and control drawn in a frame is written as a line into GUI.Drawn, and the
// input for a frame comes from the host: a pending click on the Nth control with a given text
// (a Button returns true, a Toggle flips), a pending value for the Nth slider or text field.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
        }

        /// <summary>
        /// Any string converts to a default style here, unlike Unity, which looks the name up in
        /// the current GUI skin.
        /// </summary>
        public static implicit operator GUIStyle(string str) { return new GUIStyle(); }
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        // このフレームで描かれたウィンドウとコントロール（1行ずつ）
        public static readonly List<string> Drawn = new List<string>();

        // 次のフレームへの入力
        public static readonly List<KeyValuePair<string, int>> PendingClicks = new List<KeyValuePair<string, int>>();
        public static readonly Dictionary<int, float> PendingSliders = new Dictionary<int, float>();
        public static readonly Dictionary<int, string> PendingTexts = new Dictionary<int, string>();

        static readonly Dictionary<string, int> hTextCount = new Dictionary<string, int>();
        static int nSliderCount;
        static int nTextFieldCount;

        public static void BeginFrame()
        {
            Drawn.Clear();
            hTextCount.Clear();
            nSliderCount = 0;
            nTextFieldCount = 0;
        }

        /// <summary>
        /// The style is ignored and the rect comes back unchanged, whereas in Unity the returned
        /// rect follows any drag by the user.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            Drawn.Add(string.Format("Window \"{0}\" {1}", text, clientRect));
            func(id);
            return clientRect;
        }

        /// <summary>
        /// Empty here; in Unity it lets the user drag the window with the mouse.
        /// </summary>
        public static void DragWindow() { }

        internal static bool Clicked(string kind, string text, bool? toggleValue)
        {
            int n;
            hTextCount.TryGetValue(text, out n);
            hTextCount[text] = ++n;
            int index = PendingClicks.FindIndex(p => p.Key == text && p.Value == n);
            if (index >= 0) PendingClicks.RemoveAt(index);
            string value = toggleValue.HasValue ? " = " + (toggleValue.Value ^ (index >= 0)) : "";
            Drawn.Add(string.Format("  {0} {1}{2}{3}", kind, text, n > 1 ? " [" + n + "]" : "", value));
            return index >= 0;
        }

        internal static float Slider(float value, float leftValue, float rightValue)
        {
            int n = ++nSliderCount;
            float input;
            if (PendingSliders.TryGetValue(n, out input))
            {
                PendingSliders.Remove(n);
                value = Math.Max(Math.Min(leftValue, rightValue), Math.Min(Math.Max(leftValue, rightValue), input));
            }
            Drawn.Add(string.Format("  Slider #{0} = {1:G5}", n, value));
            return value;
        }

        internal static string TextField(string text, int maxLength)
        {
            int n = ++nTextFieldCount;
            string input;
            if (PendingTexts.TryGetValue(n, out input))
            {
                PendingTexts.Remove(n);
                text = input.Length > maxLength ? input.Substring(0, maxLength) : input;
            }
            Drawn.Add(string.Format("  TextField #{0} = \"{1}\"", n, text));
            return text;
        }
    }

    public static class GUILayout
    {
        /// <summary>
        /// These options carry no value and no layout is computed here, while Unity sizes controls
        /// by them.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(); }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }

        /// <summary>
        /// Returns the scroll position unchanged, unlike Unity, where scrolling by the user changes
        /// it.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }

        public static void Label(string text, params GUILayoutOption[] options) { Label(text, null, options); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Drawn.Add("  Label " + text);
        }

        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clicked("Button", text, null); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Clicked("Button", text, null); }

        // 画像ボタンは "[image:幅x高さ]"（画像なしは "[image:none]"）の文字で表示・クリックする
        public static bool Button(Texture image, params GUILayoutOption[] options)
        {
            string text = image == null ? "[image:none]" : string.Format("[image:{0}x{1}]", image.width, image.height);
            return GUI.Clicked("Button", text, null);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GUI.Clicked("Toggle", text, value) ? !value : value;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return GUI.Slider(value, leftValue, rightValue);
        }

        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            return GUI.TextField(text, maxLength);
        }
    }
}
