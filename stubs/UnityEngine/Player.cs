// Stand-in for the Unity player (not Unity's code): runs frames in real time and takes the user's
// actions, one a line, from standard input in place of the screen, mouse and keyboard.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        public enum Phase { Update, EndOfFrame }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static bool quitRequested;
        internal static Texture2D screen;
        public static string clipboard = string.Empty;
        public static bool HasQuit { get; private set; }
        /// <summary>Files dropped on the window and the point, in window pixels from the top-left.</summary>
        public static event Action<List<string>, int, int> FilesDropped;

        static ConcurrentQueue<string> actions = new ConcurrentQueue<string>();
        static volatile bool inputEnded;
        static float waitUntil;
        static Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;

        [DllImport("Comdlg32.dll")] static extern void StubChooseFile(string path);

        /// <summary>Forgets the scene and all state, so a test can load the program anew.</summary>
        public static void Reset()
        {
            objects.Clear(); toDestroy.Clear();
            quitRequested = HasQuit = inputEnded = false;
            screen = null; clipboard = string.Empty; FilesDropped = null;
            actions = new ConcurrentQueue<string>();
            Time.time = Time.deltaTime = waitUntil = 0;
            clock = Stopwatch.StartNew(); lastFrame = 0;
            Input.EndFrame(); Input.mousePosition = Vector3.zero; Array.Clear(Input.held, 0, 3);
            PlayerPrefs.Forget();
            StubChooseFile(null);
        }

        /// <summary>The program's main loop: frames until the input ends or the program quits.</summary>
        public static int Run(TextReader input)
        {
            // Unity's standalone player opens a borderless window for -popupwindow; this stub only
            // prints a line saying so.
            if (Environment.GetCommandLineArgs().Contains("-popupwindow")) Console.WriteLine("window: popup (no border)");
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) actions.Enqueue(line);
                inputEnded = true;
            }) { IsBackground = true };
            reader.Start();
            while (!HasQuit)
            {
                Frame();
                int rest = 16 - (int)((clock.Elapsed.TotalSeconds - lastFrame) * 1000);
                if (rest > 0) Thread.Sleep(rest);
            }
            return 0;
        }

        /// <summary>Runs frames for the given real time.</summary>
        public static void RunFor(float seconds) => RunUntil(() => false, seconds);

        /// <summary>Runs frames until the condition holds or the time is up; says whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds && !HasQuit)
            {
                if (condition()) return true;
                Frame();
                Thread.Sleep(10);
            }
            return condition();
        }

        static IEnumerable<MonoBehaviour> Live() =>
            objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>().ToList()).Where(b => !b.destroyed && b.isActiveAndEnabled);

        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            // Each frame's step is capped at 0.1 s here, so game time falls behind real time after
            // a stall; Unity caps it with Time.maximumDeltaTime, a third of a second by default.
            Time.deltaTime = (float)Math.Min(now - lastFrame, 0.1);
            Time.time += Time.deltaTime;
            lastFrame = now;

            if (Time.time >= waitUntil)
            {
                if (actions.TryDequeue(out var action)) Do(action);
                else if (inputEnded) quitRequested = true;
            }
            foreach (var b in Live().Where(b => !b.started)) { b.started = true; b.Call("Start"); }
            foreach (var b in Live().Where(b => b.started)) b.Call("Update");
            Resume(Phase.Update);
            foreach (var b in Live().Where(b => b.started)) b.Call("LateUpdate");
            // OnPostRender runs right after LateUpdate for behaviours on camera objects, with
            // nothing drawn; in Unity it follows the camera's actual rendering.
            foreach (var b in Live().Where(b => b.GetComponent<Camera>() != null)) b.Call("OnPostRender");
            Resume(Phase.EndOfFrame);
            // Destroyed objects go only after OnPostRender and the end-of-frame coroutines here;
            // Unity finishes destruction after the Update loop and before rendering.
            foreach (var o in toDestroy.ToList())
            {
                if (o is GameObject go) go.DestroyNow();
                else if (o is Component c)
                {
                    if (c is MonoBehaviour mb) { mb.Disable(); mb.DestroyNow(); }
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                }
            }
            toDestroy.Clear();
            Input.EndFrame();
            if (quitRequested && !HasQuit) Shutdown();
        }

        static void Resume(Phase phase)
        {
            foreach (var b in Live())
            {
                foreach (var c in b.coroutines.ToList())
                    if (b.coroutines.Contains(c) && c.Due(phase)) c.Step(b, phase);
                if (phase == Phase.EndOfFrame) foreach (var c in b.coroutines) c.Promote();
            }
        }

        /// <summary>Closing the window: OnDisable and OnDestroy everywhere, then PlayerPrefs saved.</summary>
        static void Shutdown()
        {
            foreach (var o in objects.Where(o => o.transform.parent == null).ToList()) o.DestroyNow();
            PlayerPrefs.Save();
            HasQuit = true;
        }

        /// <summary>Takes an object out of the scene: a prefab, whose copies alone come alive.</summary>
        public static void MakeAsset(GameObject prefab) => Transform.MarkAsset(prefab);

        internal static void Report(Exception e) => Debug.LogError(e);

        /// <summary>Finds an object by its path below the object tagged "UI", or from a root object.</summary>
        public static GameObject Find(string path)
        {
            Transform ui = GameObject.FindGameObjectWithTag("UI")?.transform;
            Transform found = ui?.Find(path);
            if (found != null) return found.gameObject;
            string[] parts = path.Split(new[] { '/' }, 2);
            GameObject root = objects.FirstOrDefault(o => o.transform.parent == null && o.name == parts[0]);
            return parts.Length == 1 ? root : root?.transform.Find(parts[1])?.gameObject;
        }

        static void Handle<T>(GameObject target, Action<T> call)
        {
            foreach (var handler in target.components.OfType<T>().ToList()) call(handler);
        }

        /// <summary>Carries out one input action (see the README for the list).</summary>
        public static void Do(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            try
            {
                string argument = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : string.Empty;
                var pointer = new PointerEventData { position = Input.mousePosition, pressEventCamera = Camera.main };
                // Paths may hold spaces: a drag's path is all but its last four words, a typed
                // text follows the longest path that names an object.
                GameObject target = null;
                int numbers = words[0] == "drag" ? 4 : words[0] == "slide" ? 1 : 0;
                string path = numbers > 0 ? string.Join(" ", words.Skip(1).Take(words.Length - 1 - numbers)) : argument, typed = string.Empty;
                for (int n = words.Length - 1; words[0] == "type" && n > 1 && Find(path) == null; n--)
                    path = string.Join(" ", words.Skip(1).Take(n - 1));
                if (words[0] == "type" && argument.Length > path.Length) typed = argument.Substring(path.Length + 1);
                if (new[] { "click", "type", "clear", "endedit", "enter", "exit", "drag", "slide" }.Contains(words[0]))
                {
                    target = Find(path);
                    if (target == null || !target.activeInHierarchy) { Console.WriteLine("not shown: " + path); return; }
                }
                switch (words[0])
                {
                    case "click":
                        var button = target.GetComponent<Button>();
                        var toggle = target.GetComponent<Toggle>();
                        // A toggle click checks interactable but not the toggle's enabled flag,
                        // unlike the button line above and unlike Unity, whose Toggle ignores
                        // clicks while it is not active and enabled.
                        if (button != null && button.interactable && button.enabled) button.onClick.Invoke();
                        else if (toggle != null && toggle.interactable) toggle.Click();
                        else Console.WriteLine("not clickable: " + path);
                        break;
                    case "type":
                        var field = target.GetComponent<InputField>();
                        // Typed text is appended as one change, raising onValueChanged once;
                        // Unity's InputField adds typed input a character at a time and applies
                        // its validation and character limit.
                        if (field.interactable) field.text += typed.Replace("\\n", "\n");
                        break;
                    case "clear":
                        target.GetComponent<InputField>().text = string.Empty;
                        break;
                    case "slide":
                        target.GetComponent<Slider>().value = float.Parse(words[words.Length - 1]);
                        break;
                    case "endedit":
                        target.GetComponent<InputField>().onEndEdit.Invoke(target.GetComponent<InputField>().text);
                        break;
                    case "mouse":
                        Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0);
                        break;
                    case "down":
                    case "up":
                        int b = words.Length > 1 ? int.Parse(words[1]) : 0;
                        (words[0] == "down" ? Input.down : Input.up)[b] = true;
                        Input.held[b] = words[0] == "down";
                        break;
                    case "key":
                        Input.keysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                        break;
                    case "scroll":
                        Input.scroll = float.Parse(words[1]);
                        break;
                    case "enter":
                        Handle<IPointerEnterHandler>(target, h => h.OnPointerEnter(pointer));
                        break;
                    case "exit":
                        Handle<IPointerExitHandler>(target, h => h.OnPointerExit(pointer));
                        break;
                    case "drag":
                        int w = words.Length;
                        Vector2 from = new Vector2(float.Parse(words[w - 4]), float.Parse(words[w - 3])), to = new Vector2(float.Parse(words[w - 2]), float.Parse(words[w - 1]));
                        pointer.position = from;
                        Handle<IBeginDragHandler>(target, h => h.OnBeginDrag(pointer));
                        // A drag is sent within one frame as begin, four evenly spaced drag calls
                        // and end, with no pointer down or up; Unity spreads drag events over
                        // frames as the mouse moves and sends pointer down first.
                        for (int step = 1; step <= 4; step++)
                        {
                            pointer.position = from + new Vector2((to.x - from.x) * step / 4, (to.y - from.y) * step / 4);
                            Handle<IDragHandler>(target, h => h.OnDrag(pointer));
                        }
                        Handle<IEndDragHandler>(target, h => h.OnEndDrag(pointer));
                        Input.mousePosition = to;
                        break;
                    case "choose":
                        StubChooseFile(argument.Length > 0 ? argument : null);
                        break;
                    case "drop":
                        FilesDropped?.Invoke(words.Skip(3).ToList(), int.Parse(words[1]), int.Parse(words[2]));
                        break;
                    case "screen":
                        screen = new Texture2D(2, 2);
                        screen.LoadImage(File.ReadAllBytes(argument));
                        break;
                    case "wait":
                        waitUntil = Time.time + float.Parse(words[1]);
                        break;
                    case "show":
                        Show(GameObject.FindGameObjectWithTag("UI")?.transform, 0);
                        Console.WriteLine("clipboard: " + clipboard);
                        break;
                    case "quit":
                        quitRequested = true;
                        break;
                    default:
                        Console.WriteLine("unknown action: " + words[0]);
                        break;
                }
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        static void Show(Transform t, int depth)
        {
            if (t == null || !t.gameObject.activeInHierarchy) return;
            string detail = string.Empty;
            foreach (var c in t.gameObject.components)
            {
                if (c is Text text && text.text.Length > 0) detail += " \"" + text.text.Replace("\n", "\\n") + "\"";
                if (c is InputField field) detail += " [" + field.text.Replace("\n", "\\n") + "]" + (field.interactable ? "" : " (disabled)");
                if (c is Toggle toggle) detail += toggle.isOn ? " (on)" : " (off)";
                if (c is Button button && !button.interactable) detail += " (disabled)";
                if (c is Slider slider) detail += " value " + slider.value;
                if (c is Scrollbar bar) detail += " value " + bar.value.ToString("0.##");
            }
            Console.WriteLine(new string(' ', depth * 2) + t.name + detail);
            foreach (var child in t.children.ToList()) Show(child, depth + 1);
        }
    }
}
