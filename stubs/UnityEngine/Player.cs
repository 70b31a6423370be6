// Stand-in for the Unity player: the frame loop (lifecycle calls, coroutines, deferred Destroy, scene loading,
// a main-thread SynchronizationContext), Instantiate's cloning, and the player services (Time, Application,
// Debug, PlayerPrefs, SystemInfo, Resources, SceneManager, Screen, Cursor). The start registers scenes and layers here.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Stands in for the Unity player with shared static state. The startup code registers scenes,
    /// layers and prefabs. Start or Run clears everything and builds the first scene. Run reads
    /// console input on a background thread and calls Step until Quit; each Step paces one frame. A
    /// frame runs Start, Update, coroutines, posted continuations and LateUpdate, then deferred
    /// destroys and any requested scene load. Instantiate copies serialized fields by reflection
    /// and points references to the clone.
    /// </summary>
    public static class Player
    {
        public const float FrameSeconds = 0.01f;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
        static readonly MainThreadContext s_Context = new MainThreadContext();
        static readonly Dictionary<string, MethodInfo> s_Messages = new Dictionary<string, MethodInfo>();
        static int s_PendingScene = -1;
        static bool s_Loading;
        static double s_LastFrame;

        internal static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static int s_ActiveScene = -1;
        public static bool QuitRequested { get; private set; }

        // --- set-up by the start ---
        public static void AddScene(string name, Action build) { s_Scenes.Add(new KeyValuePair<string, Action>(name, build)); }
        public static void DefineLayer(int index, string name) { LayerMask.s_Names[index] = name; }

        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.m_Asset = true;
            return go;
        }

        // Begins at the given scene (0 = the first in build order) with the data folder given or from the setting.
        public static void Start(int scene = 0, string dataPath = null)
        {
            Reset(dataPath);
            LoadSceneNow(scene);
        }

        public static void Reset(string dataPath = null)
        {
            foreach (GameObject go in new List<GameObject>(s_Objects))
                if (go.m_Transform.m_Parent == null) DestroyNow(go);
            s_Objects.Clear();
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            s_Context.Clear();
            s_PendingScene = -1;
            s_ActiveScene = -1;
            QuitRequested = false;
            Application.s_DataPath = dataPath;
            PlayerPrefs.s_Values = null;
            Input.Reset();
            ConsoleDevice.Reset();
            EventSystems.EventSystem.ResetState();
            Time.s_FrameCount = 0;
            s_LastFrame = s_Clock.Elapsed.TotalSeconds;
            Time.s_Time = (float)s_LastFrame;
        }

        // Runs the player with the console device reading the given input until Application.Quit or the end of input.
        public static void Run(TextReader input, int scene = 0)
        {
            Start(scene);
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) ConsoleDevice.Enqueue(line);
                ConsoleDevice.Enqueue("quit");
            });
            reader.IsBackground = true;
            reader.Start();
            while (!QuitRequested) Step();
            foreach (MonoBehaviour mb in LiveBehaviours()) Send(mb, "OnApplicationQuit");
        }

        // One frame, paced to FrameSeconds of real time, on the main-thread SynchronizationContext.
        public static void Step()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try { Frame(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        /// <summary>
        /// Unity also calls FixedUpdate on its own fixed timestep. This loop never sends
        /// FixedUpdate.
        /// </summary>
        static void Frame()
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            double wait = s_LastFrame + FrameSeconds - now;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            now = s_Clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)Math.Min(now - s_LastFrame, 0.1);
            s_LastFrame = now;
            Time.s_Time = (float)now;
            Time.s_FrameCount++;

            ConsoleDevice.BeginFrame();
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour mb in live)
                if (!mb.m_Started && mb.m_OnEnabled && mb.m_GameObject.InScene) { mb.m_Started = true; Send(mb, "Start"); }
            foreach (MonoBehaviour mb in live)
                if (mb.m_Started && mb.m_OnEnabled && !mb.m_Destroyed) Send(mb, "Update");
            RunCoroutines();
            s_Context.Run();
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (mb.m_Started && mb.m_OnEnabled && !mb.m_Destroyed) Send(mb, "LateUpdate");
            EndOfFrame();
            Input.EndFrame();
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in SceneObjects())
                foreach (Component c in go.m_Components)
                    if (c is MonoBehaviour mb && mb.m_OnEnabled) list.Add(mb);
            return list;
        }

        internal static List<GameObject> SceneObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in s_Objects)
                if (go.InScene) list.Add(go);
            return list;
        }

        static void EndOfFrame()
        {
            while (s_DestroyQueue.Count > 0)
            {
                List<Object> batch = new List<Object>(s_DestroyQueue);
                s_DestroyQueue.Clear();
                foreach (Object o in batch)
                {
                    if (o is GameObject go) DestroyNow(go);
                    else if (o is Component c && !c.m_Destroyed && c.m_GameObject != null) DestroyComponent(c);
                    else if (!(o is Component)) o.m_Destroyed = true;
                }
            }
            if (s_PendingScene >= 0)
            {
                int scene = s_PendingScene;
                s_PendingScene = -1;
                foreach (GameObject go in new List<GameObject>(s_Objects))
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroy && !go.m_Asset) DestroyNow(go);
                LoadSceneNow(scene);
            }
        }

        static void LoadSceneNow(int index)
        {
            s_ActiveScene = index;
            s_Loading = true;
            try { s_Scenes[index].Value(); }
            finally { s_Loading = false; }
            foreach (GameObject go in new List<GameObject>(s_Objects))
                if (go.m_Transform.m_Parent == null) RefreshActivation(go);
        }

        internal static void RequestScene(int index)
        {
            if (index < 0 || index >= s_Scenes.Count) { Debug.LogError("Scene " + index + " couldn't be loaded: not in the build"); return; }
            s_PendingScene = index;
        }

        internal static void RequestScene(string name)
        {
            RequestScene(s_Scenes.FindIndex(s => s.Key == name));
        }

        internal static string SceneName(int index) { return index >= 0 && index < s_Scenes.Count ? s_Scenes[index].Key : ""; }

        internal static void Quit() { QuitRequested = true; }

        // --- objects and lifecycle ---
        internal static void Register(GameObject go) { s_Objects.Add(go); }

        internal static void ReplaceTransform(GameObject go, Transform replacement)
        {
            Transform old = go.m_Transform;
            replacement.m_LocalPosition = old.m_LocalPosition;
            replacement.m_LocalRotation = old.m_LocalRotation;
            replacement.m_LocalScale = old.m_LocalScale;
            go.m_Components[go.m_Components.IndexOf(old)] = replacement;
            replacement.m_GameObject = go;
            go.m_Transform = replacement;
            old.m_Destroyed = true;
            foreach (Transform child in old.m_Children) { child.m_Parent = replacement; replacement.m_Children.Add(child); }
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = replacement;
            replacement.m_Parent = old.m_Parent;
        }

        // Calls Awake/OnEnable/OnDisable so that each MonoBehaviour below go matches its active and enabled state.
        internal static void RefreshActivation(GameObject go, bool children = true)
        {
            if (s_Loading || !go.InScene) return;
            bool active = go.activeInHierarchy;
            foreach (Component c in new List<Component>(go.m_Components))
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                if (active && !mb.m_Awoken) { mb.m_Awoken = true; Send(mb, "Awake"); }
                if (mb.m_Destroyed || !go.InScene) continue;
                bool want = go.activeInHierarchy && mb.enabled;
                if (want && !mb.m_OnEnabled) { mb.m_OnEnabled = true; Send(mb, "OnEnable"); }
                else if (!want && mb.m_OnEnabled) { mb.m_OnEnabled = false; Send(mb, "OnDisable"); }
            }
            if (children)
                foreach (Transform child in new List<Transform>(go.m_Transform.m_Children))
                    RefreshActivation(child.gameObject);
        }

        internal static void Send(MonoBehaviour mb, string message)
        {
            Type type = mb.GetType();
            string key = type.FullName + "." + message;
            if (!s_Messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_Messages[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !obj.m_Destroyed && !s_DestroyQueue.Contains(obj)) s_DestroyQueue.Add(obj);
        }

        static void DestroyNow(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (Transform child in new List<Transform>(go.m_Transform.m_Children)) DestroyNow(child.gameObject);
            foreach (Component c in new List<Component>(go.m_Components)) DestroyComponent(c);
            go.m_Destroyed = true;
            Transform parent = go.m_Transform.m_Parent;
            if (parent != null) parent.m_Children.Remove(go.m_Transform);
            s_Objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Send(mb, "OnDisable"); }
                if (mb.m_Awoken) Send(mb, "OnDestroy");
            }
            c.m_Destroyed = true;
            if (!(c is Transform)) c.m_GameObject.m_Components.Remove(c);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.root.m_DontDestroy = true;
        }

        // --- Instantiate: clones the hierarchy and its serialized fields, references inside pointing at the clone ---
        internal static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool loading = s_Loading;
            s_Loading = true;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map)
                    if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
                if (parent != null) clone.m_Transform.SetParent(parent, false);
                if (placed) { clone.m_Transform.position = position; clone.m_Transform.rotation = rotation; }
            }
            finally { s_Loading = loading; }
            RefreshActivation(clone);
            return original is GameObject ? clone as T : (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            go.layer = source.layer;
            go.tag = source.tag;
            go.m_Active = source.m_Active;
            map[source] = go;
            foreach (Component c in source.m_Components)
            {
                Component copy;
                if (c is Transform)
                {
                    if (c is RectTransform) go.AddComponent(typeof(RectTransform));
                    copy = go.m_Transform;
                }
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.Attach(copy);
                }
                map[c] = copy;
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return go;
        }

        static readonly object Skip = new object();

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    object value = CopyValue(f.GetValue(source), f.FieldType, map);
                    if (value != Skip) f.SetValue(target, value);
                }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return ((f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false))
                   && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType);
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null || type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            // Unity copies a UnityEvent's persistent listeners to the clone. Here the clone gets a
            // new, empty event.
            if (value is Events.UnityEventBase) return Activator.CreateInstance(value.GetType(), true);
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), type.GetElementType(), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, type.GetGenericArguments()[0], map));
                return copy;
            }
            if (type.IsValueType) return value;
            if (!type.IsSerializable) return Skip;
            object clone = Activator.CreateInstance(type, true);
            CopyFields(value, clone, map);
            return clone;
        }

        // --- coroutines ---
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_Owner = owner };
            co.m_Stack.Push(routine);
            Advance(co);
            if (!co.m_Done) s_Coroutines.Add(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.m_Frame = Time.s_FrameCount;
            while (co.m_Stack.Count > 0)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.m_Done = true; return; }
                if (!more) { co.m_Stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = current;
                if (current is WaitForSeconds w) co.m_ResumeAt = Time.time + w.m_Seconds;
                return;
            }
            co.m_Done = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in new List<Coroutine>(s_Coroutines))
            {
                if (co.m_Done || co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy) { co.m_Done = true; continue; }
                if (co.m_Frame == Time.s_FrameCount) continue;
                object wait = co.m_Wait;
                bool ready = wait is WaitForSeconds ? Time.time >= co.m_ResumeAt
                    : wait is AsyncOperation op ? op.isDone
                    : wait is Coroutine inner ? inner.m_Done : true;
                if (ready) Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> m_Queue = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state) { m_Queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state)); }

            public void Run()
            {
                int count = m_Queue.Count;
                while (count-- > 0 && m_Queue.TryDequeue(out KeyValuePair<SendOrPostCallback, object> item))
                {
                    try { item.Key(item.Value); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            public void Clear() { while (m_Queue.TryDequeue(out _)) { } }
        }
    }

    public static class Time
    {
        internal static float s_Time;
        internal static int s_FrameCount;
        public static float time { get { return s_Time; } }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity reports the real window size. This stub always reports 1280×720.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        /// <summary>
        /// Unity locks and hides the system cursor through these. Here they only store values and
        /// have no effect.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        internal static string s_DataPath;

        // The setting BOARD_DATA_PATH points the save folder elsewhere.
        public static string persistentDataPath
        {
            get
            {
                // Unity builds this path from the company and product names. Here it comes from
                // Reset's argument or the setting, else a folder under local application data, and
                // is created on each read.
                string path = s_DataPath ?? Environment.GetEnvironmentVariable("BOARD_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Board");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() { Player.Quit(); }
        /// <summary>
        /// Unity opens the URL in the system browser. This stub only logs it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class Debug
    {
        /// <summary>
        /// Unity gives true only in the editor and development builds. This stub always gives true.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
        public static TextWriter Out = Console.Out;

        public static void Log(object message) { Out.WriteLine(message); }
        public static void LogWarning(object message) { Out.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Out.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Out.WriteLine("Exception: " + exception); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                // Unity reads a device identifier. Here it is a SHA-1 of the machine and user
                // names, so it differs per user account on one machine.
                byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    // Kept in persistentDataPath/playerprefs.txt (not a *.json: the save list reads every *.json there).
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> s_Values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) s_Values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                return s_Values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, value); }

        static void Set(string key, string value)
        {
            // Unity keeps newlines and writes to disk only on Save or quit. Here newlines become
            // spaces, and every Set rewrites the whole file at once.
            Values[key] = value.Replace('\n', ' ');
            Save();
        }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in Values) lines.Add(kv.Key + "\t" + kv.Value);
            File.WriteAllLines(FilePath, lines);
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        // Reads Resources/<path>.json or .txt beside the program.
        public static T Load<T>(string path) where T : Object
        {
            foreach (string ext in new[] { ".json", ".txt" })
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                // Unity loads any asset type from Resources folders in the build. Here only
                // TextAsset is loaded, from a .json or .txt file beside the program. Other types
                // give null.
                if (typeof(T) == typeof(TextAsset) && File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } as T;
            }
            return null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
        public string name { get { return Player.SceneName(buildIndex); } }
    }

    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) { Player.RequestScene(sceneBuildIndex); }
        public static void LoadScene(string sceneName) { Player.RequestScene(sceneName); }
        public static Scene GetActiveScene() { return new Scene { buildIndex = Player.s_ActiveScene }; }
    }
}
