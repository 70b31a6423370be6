// Stand-in for the screen, mouse and keyboard of the Unity player: one text command a frame (see README).
// show | click NAME[#N] | type NAME TEXT | key KEY[+KEY] [SECONDS] | mouse BUTTON X Y | drag BUTTON X1 Y1 X2 Y2
// | scroll DELTA | wait SECONDS | quit. ';' puts commands on consecutive frames. Screen points have their origin bottom left.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class ConsoleDevice
    {
        static readonly ConcurrentQueue<string> s_Commands = new ConcurrentQueue<string>();
        static readonly Queue<Action> s_Steps = new Queue<Action>();
        static readonly List<GameObject> s_Hovered = new List<GameObject>();
        static GameObject s_Pressed;

        public static bool Idle { get { return s_Steps.Count == 0 && s_Commands.IsEmpty; } }

        public static void Enqueue(string line)
        {
            foreach (string part in line.Split(';'))
                if (part.Trim().Length > 0) s_Commands.Enqueue(part.Trim());
        }

        // Runs the commands frame by frame until the device is idle again (the tests drive it so).
        public static void Run(string commands)
        {
            Enqueue(commands);
            do Player.Step(); while (!Idle && !Player.QuitRequested);
        }

        internal static void Reset()
        {
            while (s_Commands.TryDequeue(out _)) { }
            s_Steps.Clear();
            s_Hovered.Clear();
            s_Pressed = null;
        }

        internal static void BeginFrame()
        {
            MoveTo(Input.s_MousePosition);
            if (s_Steps.Count == 0 && s_Commands.TryDequeue(out string command))
            {
                try { Expand(command); }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) { Debug.Log("Unknown command: " + command); }
            }
            if (s_Steps.Count > 0) s_Steps.Dequeue()();
        }

        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        static void Expand(string command)
        {
            string[] a = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (a[0])
            {
                case "show": s_Steps.Enqueue(() => Debug.Out.Write(Show())); break;
                case "quit": s_Steps.Enqueue(Application.Quit); break;
                case "click":
                    string name = command.Substring(5).Trim();
                    s_Steps.Enqueue(() => Click(name));
                    break;
                case "type":
                    string text = a.Length > 2 ? command.Substring(command.IndexOf(a[1], 4, StringComparison.Ordinal) + a[1].Length + 1) : "";
                    s_Steps.Enqueue(() => Type(a[1], text));
                    break;
                case "key":
                    List<KeyCode> keys = new List<KeyCode>();
                    foreach (string k in a[1].Split('+')) keys.Add((KeyCode)Enum.Parse(typeof(KeyCode), k, true));
                    s_Steps.Enqueue(() => { foreach (KeyCode k in keys) { Input.s_Down.Add(k); Input.s_Held.Add(k); } });
                    Action release = () => { foreach (KeyCode k in keys) { Input.s_Held.Remove(k); } };
                    if (a.Length > 2) Hold(F(a[2]), release);
                    else s_Steps.Enqueue(release);
                    break;
                case "mouse":
                    int button = int.Parse(a[1]);
                    Vector2 at = new Vector2(F(a[2]), F(a[3]));
                    s_Steps.Enqueue(() => MoveTo(at));
                    s_Steps.Enqueue(() => Press(button));
                    s_Steps.Enqueue(() => Release(button));
                    break;
                case "drag":
                    int b = int.Parse(a[1]);
                    Vector2 from = new Vector2(F(a[2]), F(a[3])), to = new Vector2(F(a[4]), F(a[5]));
                    s_Steps.Enqueue(() => MoveTo(from));
                    s_Steps.Enqueue(() => Press(b));
                    for (int i = 1; i <= 10; i++)
                    {
                        Vector2 p = from + (to - from) * (i / 10f);
                        s_Steps.Enqueue(() => { MoveTo(p); Drag(); });
                    }
                    s_Steps.Enqueue(() => Release(b));
                    break;
                case "scroll":
                    float delta = F(a[1]);
                    s_Steps.Enqueue(() => Input.s_Scroll = delta);
                    break;
                case "wait": Hold(F(a[1])); break;
                default: throw new FormatException();
            }
        }

        // Idles frame by frame until the time is over, then queues the step that follows (the queue holds nothing else).
        static void Hold(float seconds, Action then = null)
        {
            float end = -1f;
            Action step = null;
            step = () =>
            {
                if (end < 0f) end = Time.time + seconds;
                if (Time.time < end) s_Steps.Enqueue(step);
                else if (then != null) s_Steps.Enqueue(then);
            };
            s_Steps.Enqueue(step);
        }

        // --- pointer ---
        static void MoveTo(Vector2 position)
        {
            Input.s_MouseDelta += position - (Vector2)Input.s_MousePosition;
            Input.s_MousePosition = position;
            GameObject target = HitTest(position);
            EventSystem.s_PointerOverUI = target != null;
            List<GameObject> chain = new List<GameObject>();
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            PointerEventData data = Data();
            foreach (GameObject go in s_Hovered)
                if (!chain.Contains(go) && go != null) Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data), false);
            foreach (GameObject go in chain)
                if (!s_Hovered.Contains(go)) Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data), false);
            s_Hovered.Clear();
            s_Hovered.AddRange(chain);
        }

        static PointerEventData Data() { return new PointerEventData { position = Input.s_MousePosition }; }

        static void Press(int button)
        {
            Input.s_MouseDown[button] = true;
            Input.s_MouseHeld[button] = true;
            if (button != 0) return;
            s_Pressed = HitTest(Input.s_MousePosition);
            Selectable selectable = s_Pressed != null ? s_Pressed.GetComponentInParent<Selectable>() : null;
            EventSystem.Select(selectable != null ? selectable.gameObject : null);
            if (s_Pressed != null) Execute<IPointerDownHandler>(s_Pressed, h => h.OnPointerDown(Data()), true);
        }

        static void Drag()
        {
            if (s_Pressed != null && Input.s_MouseHeld[0]) Execute<IDragHandler>(s_Pressed, h => h.OnDrag(Data()), true);
        }

        static void Release(int button)
        {
            Input.s_MouseUp[button] = true;
            Input.s_MouseHeld[button] = false;
            if (button != 0 || s_Pressed == null) return;
            GameObject pressed = s_Pressed;
            s_Pressed = null;
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(Data()), true);
            GameObject over = HitTest(Input.s_MousePosition);
            if (over != null && Handler<IPointerClickHandler>(over) == Handler<IPointerClickHandler>(pressed))
                Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(Data()), true);
        }

        static void Click(string name)
        {
            GameObject target = Find(name);
            if (target == null) { Debug.Log("No active UI element named " + name); return; }
            MoveTo(((RectTransform)target.transform).ScreenCenter);
            Input.s_MouseDown[0] = true;
            Input.s_MouseUp[0] = true;
            EventSystem.s_PointerOverUI = true;
            Selectable selectable = target.GetComponentInParent<Selectable>();
            EventSystem.Select(selectable != null ? selectable.gameObject : null);
            Execute<IPointerDownHandler>(target, h => h.OnPointerDown(Data()), true);
            Execute<IPointerUpHandler>(target, h => h.OnPointerUp(Data()), true);
            Execute<IPointerClickHandler>(target, h => h.OnPointerClick(Data()), true);
        }

        static void Type(string name, string text)
        {
            GameObject target = Find(name);
            if (target == null) { Debug.Log("No active UI element named " + name); return; }
            TMP_Dropdown dropdown = target.GetComponent<TMP_Dropdown>();
            if (dropdown != null) { dropdown.value = int.Parse(text); return; }
            TMP_InputField field = target.GetComponent<TMP_InputField>();
            if (field == null || !field.interactable) return;
            EventSystem.Select(target);
            Guard(() => field.text = text);
        }

        static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (Component c in t.gameObject.m_Components)
                    if (c is T && (!(c is Behaviour b) || b.enabled)) return t.gameObject;
            return null;
        }

        static void Execute<T>(GameObject go, Action<T> call, bool bubble)
        {
            GameObject handler = bubble ? Handler<T>(go) : go;
            if (handler == null) return;
            foreach (Component c in handler.m_Components.ToArray())
                if (c is T h && (!(c is Behaviour b) || b.enabled)) Guard(() => call(h));
        }

        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // --- what is on the screen ---
        static List<GameObject> Elements()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Player.SceneObjects())
                if (go.transform.parent == null) Walk(go, list);
            return list;
        }

        static void Walk(GameObject go, List<GameObject> list)
        {
            if (!go.activeInHierarchy) return;
            Canvas canvas = go.GetComponentInParent<Canvas>();
            if (canvas != null && canvas.renderMode != RenderMode.WorldSpace && go.transform is RectTransform
                && (go.GetComponent<Graphic>() != null || go.GetComponent<Selectable>() != null)) list.Add(go);
            foreach (Transform child in go.transform.m_Children) Walk(child.gameObject, list);
        }

        static GameObject HitTest(Vector2 point)
        {
            GameObject top = null;
            foreach (GameObject go in Elements())
            {
                Graphic g = go.GetComponent<Graphic>();
                if (g != null && g.enabled && g.raycastTarget && ((RectTransform)go.transform).ScreenRect.Contains(point)) top = go;
            }
            return top;
        }

        static string Label(GameObject go)
        {
            TMP_Text text = go.GetComponentInChildren<TMP_Text>();
            return text != null ? text.text : "";
        }

        static GameObject Find(string name)
        {
            int index = 1, hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out index)) name = name.Substring(0, hash);
            else index = 1;
            // An element's own name wins over a label (a panel's first child label is not the panel's name).
            List<GameObject> found = Elements().FindAll(go => go.name == name);
            if (found.Count == 0) found = Elements().FindAll(go => go.GetComponent<TMP_Text>() == null && Label(go) == name);
            return index >= 1 && index <= found.Count ? found[index - 1] : null;
        }

        public static string Show()
        {
            StringBuilder sb = new StringBuilder();
            Camera cam = Camera.main;
            sb.AppendLine("Scene " + SceneManagement.SceneManager.GetActiveScene().name + (cam != null
                ? ", camera " + cam.name + " at " + cam.transform.position + " euler " + cam.transform.eulerAngles : ", no camera"));
            foreach (GameObject go in Elements())
            {
                string locked = go.GetComponent<Selectable>() is Selectable s && !s.interactable ? " (locked)" : "";
                if (go.GetComponent<Toggle>() is Toggle toggle) sb.AppendLine("  Toggle " + go.name + " " + (toggle.isOn ? "on" : "off") + locked);
                else if (go.GetComponent<TMP_InputField>() is TMP_InputField field) sb.AppendLine("  Input " + go.name + " \"" + field.text + "\"" + locked);
                else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dd) sb.AppendLine("  Dropdown " + go.name + " " + dd.value + " " + (dd.value < dd.options.Count ? dd.options[dd.value].text : "") + locked);
                else if (go.GetComponent<Button>() != null) sb.AppendLine("  Button " + go.name + " " + (Label(go) == "" && go.GetComponent<Image>() is Image face
                    ? ColorUtility.ToHtmlStringRGBA(face.color) : "\"" + Label(go) + "\"") + locked);
                else if (go.GetComponent<TMP_Text>() is TMP_Text t && go.GetComponentInParent<Selectable>() == null) sb.AppendLine("  Text " + go.name + " \"" + t.text + "\"");
                else if (go.GetComponent<Image>() is Image img && go.GetComponent<Selectable>() == null && go.GetComponentInParent<Selectable>() == null)
                    sb.AppendLine("  Image " + go.name + " " + ColorUtility.ToHtmlStringRGBA(img.color));
            }
            foreach (GameObject go in Player.SceneObjects())
            {
                if (go.transform.parent != null || !go.activeInHierarchy || go.GetComponent<Collider>() == null) continue;
                Renderer r = go.GetComponentInChildren<Renderer>();
                string colour = r != null && r.sharedMaterial != null ? " colour " + ColorUtility.ToHtmlStringRGBA(r.sharedMaterial.color) : "";
                Vector3 screen = cam != null ? cam.WorldToScreenPoint(go.transform.position) : Vector3.zero;
                sb.AppendLine("  Object " + go.name + " at " + go.transform.position + colour + " screen (" + Mathf.RoundToInt(screen.x) + ", " + Mathf.RoundToInt(screen.y) + ")");
            }
            return sb.ToString();
        }
    }
}
