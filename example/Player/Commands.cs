// The player's commands: a phone's touches and native callbacks, typed as text, and `screen`, what is shown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using com.selsatix.phonics.DataBase;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Commands
    {
        /// <summary>
        /// All command output goes here; assigning another TextWriter redirects it.
        /// </summary>
        public static TextWriter Out = Console.Out;
        // Real seconds of frames run after each touch or callback, so tweens and replies settle.
        public static float SettleSeconds = 0.5f;

        // Runs one command line; false on `quit`.
        public static bool Run(string line)
        {
            line = line.Trim();
            // Blank lines and lines starting with # do nothing and skip the settle wait.
            if (line.Length == 0 || line.StartsWith("#")) return true;
            int sp = line.IndexOf(' ');
            // cmd is the first word and rest is the trimmed remainder, so "hold Panel/Ok 2" gives
            // hold and "Panel/Ok 2".
            string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            try
            {
                switch (cmd)
                {
                    // quit, screen and wait return before the settle wait at the end, as do
                    // unknown commands; every other command falls through to it.
                    case "quit": return false;
                    case "screen": Out.Write(Screen()); return true;
                    case "wait": EngineHost.Wait(float.Parse(rest, CultureInfo.InvariantCulture)); return true;
                    case "msg": Out.WriteLine("answer: " + (Msg(rest) ?? "(null)")); break;
                    // The split makes at most three parts, so the argument may contain spaces;
                    // fewer than two words throw IndexOutOfRangeException, which is reported as an
                    // error.
                    case "send": { var a = rest.Split(' ', 3); Send(a[0], a[1], a.Length > 2 ? a[2] : null); break; }
                    case "web": Web(rest); break;
                    case "webclose": WebClose(); break;
                    default:
                        var (go, arg) = Target(rest);
                        // A touch may name its screen point: "@X,Y" at the end.
                        int at = arg.LastIndexOf('@');
                        Vector2? point = null;
                        // type is excluded so that typed text may contain @.
                        if (at >= 0 && cmd != "type")
                        {
                            var xy = arg.Substring(at + 1).Split(',');
                            point = new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                            arg = arg.Substring(0, at).Trim();
                        }
                        switch (cmd)
                        {
                            case "click": Click(go, arg == "" ? null : arg, point); break;
                            // The default of 1.5 seconds is longer than LongPressEventTrigger's
                            // one-second threshold.
                            case "hold": Hold(go, arg == "" ? 1.5f : float.Parse(arg, CultureInfo.InvariantCulture)); break;
                            case "type": Type(go, arg); break;
                            // Any word other than on, including no word, turns the toggle off.
                            case "toggle": Toggle(go, arg == "on"); break;
                            case "drag":
                                var d = arg.Split(' ');
                                Drag(go, float.Parse(d[0], CultureInfo.InvariantCulture), d.Length > 1 ? float.Parse(d[1], CultureInfo.InvariantCulture) : 0);
                                break;
                            default: Out.WriteLine("unknown command: " + cmd); return true;
                        }
                        break;
                }
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                Out.WriteLine("error: " + e.Message);
            }
            EngineHost.Wait(SettleSeconds);
            return true;
        }

        #region Finding objects by the paths `screen` prints

        // A path names a root and its children; a name shared by siblings takes #2, #3... after the first.
        static string NameOf(Transform t)
        {
            // The siblings of a root are the scene roots from EngineHost.Roots; the siblings of
            // any other object are its parent's children.
            IEnumerable<Transform> sibs = t.parent == null ? EngineHost.Roots().Select(g => g.transform) : t.parent.Cast<Transform>();
            // k counts the earlier siblings with the same name, so the third Item among its
            // siblings gives k = 2 and the name Item#3.
            int k = sibs.TakeWhile(s => s != t).Count(s => s.name == t.name);
            return k == 0 ? t.name : t.name + "#" + (k + 1);
        }

        public static GameObject Find(string path)
        {
            Transform cur = null;
            foreach (var part in path.Split('/'))
            {
                // Each path part is matched against the current level with NameOf, so the #N
                // suffixes that Screen prints lead back to the same object; the first part that
                // matches nothing makes the result null.
                IEnumerable<Transform> kids = cur == null ? EngineHost.Roots().Select(g => g.transform) : cur.Cast<Transform>();
                cur = kids.FirstOrDefault(k => NameOf(k) == part);
                if (cur == null) return null;
            }
            return cur?.gameObject;
        }

        // Splits "PATH ARG": the longest leading words that name an object are the path (paths may hold spaces).
        static (GameObject, string) Target(string rest)
        {
            var words = rest.Split(' ');
            // The longest prefix is tried first, so a path with spaces wins over a shorter one.
            // For example, "Menu/Start Game @10,20" fails with all three words, then finds
            // Menu/Start Game and leaves @10,20 as the argument.
            for (int n = words.Length; n > 0; n--)
            {
                var go = Find(string.Join(" ", words.Take(n)));
                if (go != null) return (go, string.Join(" ", words.Skip(n)));
            }
            throw new ArgumentException("no object at " + rest);
        }

        #endregion

        #region screen

        public static string Screen()
        {
            var sb = new StringBuilder();
            // Roots come in the order EngineHost.Roots gives them, and each is described depth
            // first; GUI.LastLabel is appended when it is set.
            foreach (var root in EngineHost.Roots()) Describe(root.transform, NameOf(root.transform), sb);
            if (GUI.LastLabel != null) sb.AppendLine("GUI label: " + GUI.LastLabel);
            return sb.ToString();
        }

        static void Describe(Transform t, string path, StringBuilder sb)
        {
            var go = t.gameObject;
            // An inactive object hides its whole subtree, since its children are never visited.
            if (!go.activeSelf) return;
            var parts = new List<string>();
            // Each recognised component adds one part, in component order. The first matching case
            // wins, so an AudioSource that is not playing adds nothing.
            foreach (var c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case InputField f: parts.Add("input=\"" + Esc(f.text) + "\""); break;
                    case Text x: parts.Add("\"" + Esc(x.text) + "\""); break;
                    case Toggle g: parts.Add("toggle=" + (g.isOn ? "on" : "off")); break;
                    case Slider s: parts.Add("slider=" + s.value.ToString("0.00", CultureInfo.InvariantCulture)); break;
                    case Button b: parts.Add(b.interactable ? "button" : "button(disabled)"); break;
                    case Image i: parts.Add(i.sprite != null ? "img(" + i.sprite.name + ")" : "img"); break;
                    case RawImage r: parts.Add(r.texture == null ? "raw(-)" : "raw(" + (r.texture.name != "" ? r.texture.name : r.texture.width + "x" + r.texture.height) + ")"); break;
                    case AudioSource a when a.isPlaying: parts.Add("sound(" + (a.clip != null ? a.clip.name : "-") + ")"); break;
                    case UniWebView w: parts.Add("web(" + (w.IsShown ? "shown " : "hidden ") + w.Url + ")"); break;
                    // Any other MonoBehaviour from outside the assembly that defines GameObject
                    // shows as its type name, plus its anchoredPosition unless that is zero.
                    case MonoBehaviour m when m.GetType().Assembly != typeof(GameObject).Assembly && !(m is UniWebView):
                        // The cast needs a RectTransform; on a plain Transform it throws
                        // InvalidCastException, which Run prints as an error.
                        var p = ((RectTransform)t).anchoredPosition;
                        parts.Add("{" + m.GetType().Name + (p == Vector2.zero ? "" : " @" + p.x.ToString("0", CultureInfo.InvariantCulture) + "," + p.y.ToString("0", CultureInfo.InvariantCulture)) + "}");
                        break;
                }
            }
            // Objects with no listed parts print no line, but their children are still described.
            if (parts.Count > 0) sb.Append(path).Append("  ").AppendLine(string.Join(" ", parts));
            foreach (Transform child in t) Describe(child, path + "/" + NameOf(child), sb);
        }

        /// <summary>
        /// Newlines become a literal \n so that each object stays on one line.
        /// </summary>
        static string Esc(string s) => (s ?? "").Replace("\r", "").Replace("\n", "\\n");

        #endregion

        #region Touches

        static bool Touchable(GameObject go)
        {
            if (!go.activeInHierarchy) { Out.WriteLine("(not shown: " + go.name + ")"); return false; }
            var pub = com.selsatix.train.Public.Instance;
            // Touches are refused while Public.Instance exists and its Clickable is false.
            if (pub != null && !pub.Clickable) { Out.WriteLine("(touch blocked: Public/ClickMask is up)"); return false; }
            return true;
        }

        // The screen point at the middle of the object, or of LINKTEXT's characters in a HyperlinkText.
        static Vector2 PointOf(GameObject go, string linkText)
        {
            var rt = (RectTransform)go.transform;
            Vector2 local = rt.rect.center;
            // With link text, the point moves from the rect's centre to that text inside the Text
            // component; if GetComponent returns null there, the call throws.
            if (linkText != null) local = LinkPoint(go.GetComponent<Text>(), linkText);
            // Canvases are screen-space overlays: world space is screen space.
            return rt.TransformPoint(local);
        }

        // Local point of the middle of the first character of `linkText` as the text lays it out.
        static Vector2 LinkPoint(Text text, string linkText)
        {
            // Removes the <a> tags so the search and the layout both use the shown text; a
            // HyperlinkText's text already comes without them.
            var shown = System.Text.RegularExpressions.Regex.Replace(text.text, "</?a[^>]*>", "");
            int i = shown.IndexOf(linkText, StringComparison.Ordinal);
            if (i < 0) throw new ArgumentException("no link text \"" + linkText + "\" in " + text.name);
            var gen = text.cachedTextGenerator;
            gen.Populate(shown, text.GetGenerationSettings(text.rectTransform.rect.size));
            var ch = gen.characters[i];
            // The character's line is the last one starting at or before i; the point is the
            // middle of the character's width and of that line's height.
            var line = gen.lines.Last(l => l.startCharIdx <= i);
            return new Vector2(ch.cursorPos.x + ch.charWidth / 2, line.topY - line.height / 2f);
        }

        static PointerEventData Pointer(Vector2 at) => new PointerEventData(EventSystem.current)
        { position = at, pressPosition = at, button = PointerEventData.InputButton.Left, clickCount = 1 };

        public static void Click(GameObject go, string linkText = null, Vector2? at = null)
        {
            if (!Touchable(go)) return;
            var e = Pointer(at ?? PointOf(go, linkText));
            // As the input module does, the object that handles pointer down up the hierarchy
            // takes the press; if there is none, the click handler takes it.
            var press = ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            e.pointerPress = press;
            // A frame runs between down and up, so handlers driven by Update see the held pointer.
            EngineHost.Frame();
            if (press == null) { Out.WriteLine("(nothing takes a touch at " + go.name + ")"); return; }
            ExecuteEvents.Execute(press, e, ExecuteEvents.pointerUpHandler);
            // The click goes only to an object that both took the press and handles clicks for go.
            if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) == press) ExecuteEvents.Execute(press, e, ExecuteEvents.pointerClickHandler);
        }

        // Long press: down, frames for `seconds`, up and the click the input module sends on release.
        public static void Hold(GameObject go, float seconds = 1.5f)
        {
            if (!Touchable(go)) return;
            var e = Pointer(PointOf(go, null));
            // Unlike Click, there is no fallback to the click handler, so an object with no
            // pointer-down handler only gets the wait.
            var press = ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler);
            e.pointerPress = press;
            EngineHost.Wait(seconds);
            if (press == null) return;
            ExecuteEvents.Execute(press, e, ExecuteEvents.pointerUpHandler);
            if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) == press) ExecuteEvents.Execute(press, e, ExecuteEvents.pointerClickHandler);
        }

        // A finger moving (dx, dy) screen pixels over ten frames, as the input module delivers it.
        public static void Drag(GameObject go, float dx, float dy = 0)
        {
            if (!Touchable(go)) return;
            var e = Pointer(PointOf(go, null));
            var press = ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            var drag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            e.pointerPress = press;
            if (drag != null) ExecuteEvents.Execute(drag, e, ExecuteEvents.initializePotentialDrag);
            bool eligibleForClick = true, dragging = false;
            // The move is split into ten equal steps, so dx 100 moves the pointer 10 pixels per
            // frame.
            var step = new Vector2(dx, dy) / 10;
            for (int i = 0; i < 10; i++)
            {
                EngineHost.Frame();
                e.delta = step;
                e.position += step;
                if (drag == null) continue;
                if (!dragging)
                {
                    ExecuteEvents.Execute(drag, e, ExecuteEvents.beginDragHandler);
                    dragging = true;
                    // When the drag handler is a different object, the press ends at once with
                    // pointer up, and no click follows.
                    if (press != drag)
                    {
                        if (press != null) ExecuteEvents.Execute(press, e, ExecuteEvents.pointerUpHandler);
                        eligibleForClick = false;
                    }
                }
                ExecuteEvents.Execute(drag, e, ExecuteEvents.dragHandler);
            }
            EngineHost.Frame();
            // A click ends the gesture only when the press was never handed to a separate drag
            // handler; endDrag comes after that click.
            if (eligibleForClick && press != null)
            {
                ExecuteEvents.Execute(press, e, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.Execute(press, e, ExecuteEvents.pointerClickHandler);
            }
            if (drag != null) ExecuteEvents.Execute(drag, e, ExecuteEvents.endDragHandler);
        }

        // Typing into a field: the field's text setter raises onValueChanged (its filters run there), then editing ends.
        public static void Type(GameObject go, string text)
        {
            if (!Touchable(go)) return;
            var f = go.GetComponent<InputField>();
            // Assigning text raises onValueChanged, and onEndEdit then gets the text after the
            // field has applied its rules. A missing InputField makes this line throw
            // NullReferenceException.
            f.text = text;
            f.onEndEdit.Invoke(f.text);
        }

        public static void Toggle(GameObject go, bool on)
        {
            if (!Touchable(go)) return;
            // Setting isOn raises onValueChanged only when the value changes.
            go.GetComponent<Toggle>().isOn = on;
        }

        #endregion

        #region Native callbacks

        // A native or lesson message to the app's message API; returns its answer.
        public static string Msg(string message) => MessageReceiver.Instance.onUnityMessage(message);

        // Native UnitySendMessage: the named object's components receive METHOD(ARG).
        public static void Send(string objectName, string method, string arg)
        {
            // GameObject.Find matches by name among active objects, and SendMessage calls METHOD
            // on every component of that object that has it.
            var go = GameObject.Find(objectName) ?? throw new ArgumentException("no object named " + objectName);
            go.SendMessage(method, arg);
        }

        /// <summary>
        /// This returns the first UniWebView found; web and webclose act on it and end in an error
        /// when none exists.
        /// </summary>
        static UniWebView WebView() =>
            UnityEngine.Object.FindObjectOfType<UniWebView>() ?? throw new InvalidOperationException("no web view is open");

        // A page message (u3dscheme://path?args) from the open web view.
        public static void Web(string message) => WebView().ReceiveMessage(message);

        // The web view's close (back) button.
        public static void WebClose() => WebView().InternalOnShouldClose();

        #endregion
    }
}
