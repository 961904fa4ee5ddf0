// Stand-in for the Unity engine's player loop: the frame loop the host drives, the scene's
// objects, MonoBehaviour lifecycles, coroutines and Invoke, scene loading, and the blank
// placeholders that take the place of the missing scenes and prefabs (DESIGN.md), plus the
// screen print the host's `show` command gives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator root;
            internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            internal object wait;
            internal int waitFrame, resumeFrame, fixedStep;
            internal float until;
            internal bool finished;
        }

        sealed class InvokeCall
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float at;
            internal int frame;
        }

        const int PlaceholderArrayLength = 40;
        static readonly string[] fieldPrefixes = { "go", "cg", "img", "txt" };

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly HashSet<string> goneNames = new HashSet<string>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static HashSet<string> neverMade;
        static string sceneToLoad;
        static AsyncOperation loadOperation, finishedLoad;
        static float fixedTime;
        static int fixedSteps;
        static bool inEndOfFrame;
        static MonoBehaviour running;

        /// <summary>Builds the named scene; set by the host (the Unity player's part).</summary>
        public static Action<string> SceneBuilder;
        public static TextWriter Out = Console.Out;
        public static TextWriter Errors = Console.Error;
        public static readonly List<string> ErrorsSeen = new List<string>();
        public static readonly List<string> Sounds = new List<string>();
        public static bool QuitAsked;
        static int Frame { get; set; }
        public static string PrefabFolder = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Prefabs");
        public static string SceneFolder = Path.Combine(AppContext.BaseDirectory, "Assets", "Scenes");
        /// <summary>The scene being built; set by the host.</summary>
        public static string SceneName;

        /// <summary>Starts a new, empty world: no objects, time zero, fresh stand-ins.</summary>
        public static void Reset(int seed = 0)
        {
            roots.Clear(); behaviours.Clear(); pendingStart.Clear(); routines.Clear(); invokes.Clear();
            toDestroy.Clear(); goneNames.Clear(); prefabs.Clear(); ErrorsSeen.Clear(); Sounds.Clear();
            sceneToLoad = null; loadOperation = finishedLoad = null; fixedTime = 0f; fixedSteps = 0; Frame = 0;
            Time.now = 0f; Time.fixedDelta = 0.02f; QuitAsked = false;
            Input.current = new Touch[0]; Input.escapeUp = false;
            Random.source = new System.Random(seed);
            UnityEngine.EventSystems.EventSystem.current = new UnityEngine.EventSystems.EventSystem();
            PlayerPrefs.Load();
            UnityEngine.Advertisements.Advertisement.Reset();
            UnityEngine.Purchasing.Store.Pays = false;
            GoogleMobileAds.Api.AdLog.Entries.Clear();
        }

        /// <summary>Attaches a script the way the host places a scene's controller.</summary>
        public static MonoBehaviour AttachByHost(GameObject go, Type type) { return (MonoBehaviour)Attach(go, type, true); }

        /// <summary>The live scripts, in the order they were attached.</summary>
        public static IEnumerable<MonoBehaviour> Scripts { get { return behaviours.Where(b => !b.destroyed); } }

        /// <summary>Runs a call as the engine runs the scripts: an exception is reported, and play goes on.</summary>
        public static void Guarded(Action action) { Guard(action); }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / Time.frameDelta);
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Runs one frame: fixed steps, Start, Update, Invoke, coroutines, end of frame.</summary>
        public static void Step()
        {
            Frame++;
            Time.now += Time.frameDelta;
            if (finishedLoad != null) { finishedLoad.done = true; finishedLoad = null; }
            FlushStarts();
            fixedTime += Time.frameDelta;
            while (fixedTime >= Time.fixedDelta - 1e-5f)
            {
                fixedTime -= Time.fixedDelta;
                fixedSteps++;
                Time.inFixedStep = true;
                CallAll("FixedUpdate");
                Time.inFixedStep = false;
                Resume(r => r.wait is WaitForFixedUpdate && r.fixedStep < fixedSteps);
            }
            FlushStarts();
            // Only FixedUpdate and Update are called by name each frame. LateUpdate, which Unity
            // calls after Update and after the coroutines that yielded null, is never called by
            // this stub, so a script's LateUpdate does not run.
            CallAll("Update");
            foreach (InvokeCall call in invokes.Where(c => c.frame < Frame && Time.now >= c.at - 1e-5f).ToList())
            {
                invokes.Remove(call);
                if (call.owner == null) continue;
                MethodInfo m = FindMethod(call.owner.GetType(), call.method);
                if (m == null) Log("warning: Invoke " + call.method + " has no receiver");
                else RunAs(call.owner, () => m.Invoke(call.owner, null));
            }
            Resume(Ready);
            FlushStarts();
            inEndOfFrame = true;
            Resume(r => r.wait is WaitForEndOfFrame && r.resumeFrame <= Frame);
            inEndOfFrame = false;
            foreach (Object obj in toDestroy.ToList()) DestroyNow(obj);
            toDestroy.Clear();
            if (sceneToLoad != null) LoadScene();
            Input.escapeUp = false;
        }

        static bool Ready(Routine r)
        {
            switch (r.wait)
            {
                case WaitForEndOfFrame _: case WaitForFixedUpdate _: return false;
                case WaitForSeconds _: return r.waitFrame < Frame && Time.now >= r.until - 1e-5f;
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.routine == null || c.routine.finished;
                default: return r.waitFrame < Frame;
            }
        }

        static void Resume(Func<Routine, bool> ready)
        {
            foreach (Routine r in routines.ToList())
            {
                if (r.finished) continue;
                if (r.owner == null) { r.finished = true; continue; }
                if (ready(r)) Advance(r);
            }
            routines.RemoveAll(r => r.finished);
        }

        static void Advance(Routine r)
        {
            while (!r.finished)
            {
                IEnumerator top = r.stack.Peek();
                bool more = false;
                RunAs(r.owner, () => more = top.MoveNext(), () => r.finished = true);
                if (r.finished) return;
                if (!more)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) { r.finished = true; return; }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.wait = yielded;
                r.waitFrame = Frame;
                r.resumeFrame = inEndOfFrame ? Frame + 1 : Frame;
                r.fixedStep = fixedSteps;
                if (yielded is WaitForSeconds w) r.until = Time.now + w.seconds;
                return;
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator e)
        {
            Routine r = new Routine { owner = owner, root = e };
            r.stack.Push(e);
            routines.Add(r);
            Advance(r);
            return new Coroutine { routine = r };
        }

        internal static void StopRoutine(MonoBehaviour owner, IEnumerator e)
        {
            foreach (Routine r in routines) if (r.owner == owner && r.root == e) r.finished = true;
        }

        internal static void StopRoutines(MonoBehaviour owner)
        {
            foreach (Routine r in routines) if (ReferenceEquals(r.owner, owner)) r.finished = true;
        }

        internal static void InvokeLater(MonoBehaviour owner, string method, float time)
        {
            invokes.Add(new InvokeCall { owner = owner, method = method, at = Time.now + time, frame = Frame });
        }

        static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (mb.destroyed || !mb.started || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                MethodInfo m = FindMethod(mb.GetType(), method);
                if (m != null) RunAs(mb, () => m.Invoke(mb, null));
            }
        }

        static void FlushStarts()
        {
            while (true)
            {
                MonoBehaviour mb = pendingStart.FirstOrDefault(b => b.destroyed || (b.enabled && b.gameObject.activeInHierarchy));
                if (mb == null) return;
                pendingStart.Remove(mb);
                if (mb.destroyed) continue;
                mb.started = true;
                Call(mb, "Start");
            }
        }

        static void Call(MonoBehaviour mb, string method)
        {
            MethodInfo m = FindMethod(mb.GetType(), method);
            if (m == null) return;
            RunAs(mb, () =>
            {
                object result = m.Invoke(mb, null);
                if (result is IEnumerator e) StartRoutine(mb, e);
            });
        }

        static void RunAs(MonoBehaviour script, Action action, Action onError = null)
        {
            MonoBehaviour outer = running;
            running = script;
            try { Guard(action, onError); }
            finally { running = outer; }
        }

        static void Guard(Action action, Action onError = null)
        {
            try { action(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                string message = inner.GetType().Name + ": " + inner.Message + "\n" + inner.StackTrace;
                ErrorsSeen.Add(message);
                Log("error: " + message);
                onError?.Invoke();
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
            methods[key] = found;
            return found;
        }

        public static void Log(string message) { Errors.WriteLine(message); }
        public static void Say(string message) { Out.WriteLine(message); }

        // ---- the object tree ----

        internal static void Register(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void Unroot(GameObject go) { roots.Remove(go); }

        static IEnumerable<GameObject> All()
        {
            Stack<Transform> stack = new Stack<Transform>();
            for (int i = roots.Count - 1; i >= 0; i--) stack.Push(roots[i].transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (t.gameObject.destroyed) continue;
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        internal static Component Attach(GameObject go, Type type, bool fill, bool awakeNow = true)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = go;
            go.components.Add(c);
            if (c is UnityEngine.UI.Image image && go.placeholder) image.sprite = new Sprite { name = go.name.Replace("(Clone)", string.Empty) };
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (fill || go.placeholder) FillFields(mb);
                if (awakeNow && go.activeInHierarchy) Awake(mb);
            }
            return c;
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            pendingStart.Add(mb);
            Call(mb, "Awake");
        }

        /// <summary>
        /// Activation here only runs Awake on scripts not yet awoken and queues their Start. Unity
        /// also calls OnEnable each time an object becomes active, which this stub does not do.
        /// </summary>
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(go.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!t.gameObject.activeSelf || t.gameObject.destroyed) continue;
                foreach (Component c in t.gameObject.components.ToList())
                    if (c is MonoBehaviour mb && !mb.destroyed) Awake(mb);
                foreach (Transform child in t.children.ToList()) stack.Push(child);
            }
        }

        /// <summary>The object of that name, or path of names ("StoryModeLine1/Button05"), the shown
        /// one first; null where there is none (none is made).</summary>
        public static GameObject Named(string path)
        {
            return All().Where(go => HasPath(go.transform, path)).OrderBy(go => go.activeInHierarchy ? 0 : 1).FirstOrDefault();
        }

        static bool HasPath(Transform t, string path)
        {
            int slash = path.LastIndexOf('/');
            if (t == null || t.gameObject.name != path.Substring(slash + 1)) return false;
            return slash < 0 || HasPath(t.parent, path.Substring(0, slash));
        }

        /// <summary>Why a player cannot press the named button (not shown: inactive, or under a canvas
        /// group that takes no touches; or its Button disabled or not interactable); null where it can be pressed.</summary>
        public static string WhyNotPressable(string name)
        {
            GameObject go = Named(name);
            if (go == null || !go.activeInHierarchy) return name + " is not shown";
            for (Transform t = go.transform; t != null; t = t.parent)
                if (OffScreen(t.gameObject) || t.gameObject.components.Any(c => c is CanvasGroup g && !c.destroyed && !g.blocksRaycasts)) return name + " is not shown";
            UnityEngine.UI.Button button = (UnityEngine.UI.Button)go.components.FirstOrDefault(c => c is UnityEngine.UI.Button && !c.destroyed);
            if (button != null && (!button.enabled || !button.interactable)) return name + " is disabled";
            return null;
        }

        internal static GameObject Find(string name)
        {
            GameObject match = null;
            bool exists = false;
            foreach (GameObject go in All())
            {
                if (go.name != name) continue;
                exists = true;
                if (go.activeInHierarchy) match = go;
            }
            if (match != null || exists || goneNames.Contains(name) || NeverMade().Contains(name)) return match;
            // a part of the same placeholder as the script that asks for it, else a part of the scene
            if (running != null && !running.destroyed && running.gameObject.placeholder) return running.transform.FindChild(name).gameObject;
            // Where no object of the name exists, none of that name was destroyed in this scene,
            // and the name is not a prefab or inspector field, a blank placeholder of that name is
            // made and returned. In Unity, finding a name with no object gives null.
            GameObject made = new GameObject(name);
            made.placeholder = true;
            return made;
        }

        /// <summary>Names Find never makes: the prefabs, the objects a prefab holds, and the
        /// objects the inspector hands a script's fields (they exist once that script does).</summary>
        static HashSet<string> NeverMade()
        {
            if (neverMade != null) return neverMade;
            neverMade = new HashSet<string>();
            foreach (KeyValuePair<string, List<string[]>> prefab in PrefabFiles())
            {
                neverMade.Add(prefab.Key);
                foreach (string[] part in prefab.Value) neverMade.Add(part[0]);
            }
            foreach (Type t in GameScripts())
                foreach (FieldInfo f in SerializedFields(t))
                {
                    Type ft = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                    if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) neverMade.Add(ObjectName(f.Name));
                }
            return neverMade;
        }

        static IEnumerable<Type> GameScripts()
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a == typeof(Engine).Assembly || a.IsDynamic) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types) if (typeof(MonoBehaviour).IsAssignableFrom(t)) yield return t;
            }
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
        }

        static string ObjectName(string field)
        {
            foreach (string p in fieldPrefixes)
                if (field.Length > p.Length && field.StartsWith(p, StringComparison.Ordinal) && char.IsUpper(field[p.Length]))
                {
                    field = field.Substring(p.Length);
                    break;
                }
            return char.ToUpperInvariant(field[0]) + field.Substring(1);
        }

        /// <summary>What the scene's inspector would have given a script (DESIGN.md, rule 4).</summary>
        static void FillFields(MonoBehaviour mb)
        {
            foreach (FieldInfo f in SerializedFields(mb.GetType()))
            {
                object current = f.GetValue(mb);
                if (current != null && !(current is Object o && o == null)) continue;
                object value = Placeholder(mb, f.Name, f.FieldType);
                if (value != null) f.SetValue(mb, value);
            }
        }

        static object Placeholder(MonoBehaviour mb, string field, Type type)
        {
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                if (!IsEngineObject(element)) return null;
                Array array = Array.CreateInstance(element, PlaceholderArrayLength);
                for (int i = 0; i < array.Length; i++) array.SetValue(Placeholder(mb, field + i, element), i);
                return array;
            }
            if (!IsEngineObject(type)) return null;
            if (type == typeof(Sprite) || type == typeof(AudioClip) || type == typeof(Font))
            {
                Object asset = (Object)Activator.CreateInstance(type);
                asset.name = field;
                return asset;
            }
            string objectName = ObjectName(field);
            if (typeof(MonoBehaviour).IsAssignableFrom(type))
            {
                if (PrefabScripts().Contains(type)) return null;
                MonoBehaviour existing = behaviours.LastOrDefault(b => b.GetType() == type && !b.destroyed);
                if (existing != null) return existing;
            }
            for (Transform t = mb.transform; t != null; t = t.parent)
                if (t.gameObject.name.Replace("(Clone)", string.Empty) == objectName)
                    return type == typeof(GameObject) ? t.gameObject : (object)t.gameObject.GetComponent(type);
            GameObject holder = new GameObject(objectName + "Holder");
            holder.placeholder = true;
            Unroot(holder);
            holder.transform.parentTransform = mb.transform;
            mb.transform.children.Add(holder.transform);
            GameObject go = new GameObject(objectName);
            go.placeholder = true;
            Unroot(go);
            go.transform.parentTransform = holder.transform;
            holder.transform.children.Add(go.transform);
            if (type == typeof(GameObject)) { go.SetActive(ShownFromStart(objectName)); return go; }
            return go.GetComponent(type);
        }

        static readonly Dictionary<string, HashSet<string>> sceneFiles = new Dictionary<string, HashSet<string>>();

        /// <summary>Whether the scene's placeholder file lists the object as shown from the scene's start
        /// (each file read once, as the prefab files are).</summary>
        static bool ShownFromStart(string objectName)
        {
            if (!sceneFiles.TryGetValue(SceneName, out HashSet<string> shown))
            {
                string file = Path.Combine(SceneFolder, SceneName + ".unity");
                shown = File.Exists(file) ? new HashSet<string>(File.ReadAllLines(file).Select(line => line.Trim())) : new HashSet<string>();
                sceneFiles[SceneName] = shown;
            }
            return shown.Contains(objectName);
        }

        static bool IsEngineObject(Type type) { return typeof(Object).IsAssignableFrom(type) && !type.IsAbstract; }

        static HashSet<Type> prefabScripts;

        static HashSet<Type> PrefabScripts()
        {
            if (prefabScripts != null) return prefabScripts;
            prefabScripts = new HashSet<Type>();
            foreach (List<string[]> parts in PrefabFiles().Values)
                foreach (string[] part in parts)
                    if (part.Length > 1 && ScriptType(part[1]) is Type t) prefabScripts.Add(t);
            return prefabScripts;
        }

        static Dictionary<string, List<string[]>> prefabFiles;

        /// <summary>Each prefab placeholder file: the objects it holds, each with the script it carries
        /// or the width it has.</summary>
        static Dictionary<string, List<string[]>> PrefabFiles()
        {
            if (prefabFiles != null) return prefabFiles;
            prefabFiles = new Dictionary<string, List<string[]>>();
            if (Directory.Exists(PrefabFolder))
                foreach (string file in Directory.GetFiles(PrefabFolder, "*.prefab"))
                    prefabFiles[Path.GetFileNameWithoutExtension(file)] = File.ReadAllLines(file)
                        .Where(line => line.Trim().Length > 0).Select(line => line.Trim().Split(' ')).ToList();
            return prefabFiles;
        }

        static Type ScriptType(string name) { return GameScripts().FirstOrDefault(t => t.Name == name); }

        // ---- prefabs, clones, destruction, scenes ----

        internal static GameObject LoadPrefab(string path)
        {
            if (prefabs.TryGetValue(path, out GameObject cached)) return cached;
            if (!path.StartsWith("Prefabs/", StringComparison.Ordinal) || !PrefabFiles().TryGetValue(Path.GetFileName(path), out List<string[]> parts)) return null;
            GameObject asset = new GameObject(Path.GetFileName(path), false) { placeholder = true };
            foreach (string[] part in parts)
            {
                Transform child = asset.transform.FindChild(part[0]);
                foreach (string word in part.Skip(1))
                    if (word.StartsWith("width=", StringComparison.Ordinal)) ((RectTransform)child).sizeDelta = new Vector2(float.Parse(word.Substring(6), CultureInfo.InvariantCulture), 0f);
                    else child.gameObject.assetScripts.Add(ScriptType(word));
            }
            prefabs[path] = asset;
            return asset;
        }

        internal static GameObject Clone(GameObject source, Transform parent, bool root)
        {
            GameObject copy = new GameObject(source.name);
            if (parent != null)
            {
                Unroot(copy);
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            copy.placeholder = source.placeholder;
            if (!source.activeSelf) copy.SetActive(false);
            RectTransform from = (RectTransform)source.transform, to = (RectTransform)copy.transform;
            to.localPosition = from.localPosition; to.localScale = from.localScale;
            to.localEulerAngles = from.localEulerAngles; to.sizeDelta = from.sizeDelta;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                if (c is MonoBehaviour mb)
                {
                    MonoBehaviour nb = (MonoBehaviour)Attach(copy, c.GetType(), false, false);
                    foreach (FieldInfo f in SerializedFields(c.GetType())) f.SetValue(nb, f.GetValue(mb));
                    nb.enabled = mb.enabled;
                }
                else
                {
                    Component nc = c.CloneComponent();
                    nc.gameObject = copy;
                    copy.components.Add(nc);
                }
            }
            foreach (Transform child in source.transform.children.ToList()) Clone(child.gameObject, copy.transform, false);
            foreach (Type script in source.assetScripts) Attach(copy, script, true, false);
            return copy;
        }

        internal static void DestroyLater(Object obj) { if (!toDestroy.Contains(obj)) toDestroy.Add(obj); }

        /// <summary>
        /// Removes the object, stops its scripts' coroutines and drops their pending Invokes
        /// without calling OnDisable or OnDestroy, which Unity calls on a script that is destroyed.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                Transform parent = go.transform.parent;
                if (parent != null) parent.children.Remove(go.transform);
                else roots.Remove(go);
                goneNames.Add(go.name);
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour mb) Forget(mb);
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) Forget(mb);
            }
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        static void Forget(MonoBehaviour mb)
        {
            behaviours.Remove(mb);
            pendingStart.Remove(mb);
            StopRoutines(mb);
            invokes.RemoveAll(i => ReferenceEquals(i.owner, mb));
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            sceneToLoad = name;
            loadOperation = new AsyncOperation();
            return loadOperation;
        }

        static void LoadScene()
        {
            string name = sceneToLoad;
            sceneToLoad = null;
            foreach (GameObject go in roots.ToList())
                if (!go.keptOnLoad) { roots.Remove(go); MarkDestroyed(go); }
            goneNames.Clear();
            finishedLoad = loadOperation;
            SceneBuilder?.Invoke(name);
        }

        // ---- the screen ----

        /// <summary>The active, on-screen objects with what they show, indented by parent (a bare
        /// placeholder is printed by its name alone, as the scene's blank art would show it).</summary>
        public static string Show()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject go in roots.ToList()) Show(go, 0, sb);
            return sb.ToString();
        }

        /// <summary>Moved off the screen, as the scripts hide a panel by its position.</summary>
        static bool OffScreen(GameObject go)
        {
            Vector3 p = go.transform.localPosition;
            return Math.Abs(p.x) >= Screen.width || Math.Abs(p.y) >= Screen.height;
        }

        static bool Show(GameObject go, int depth, StringBuilder sb)
        {
            if (go.destroyed || !go.activeSelf) return false;
            if (OffScreen(go)) return false;
            CanvasGroup group = (CanvasGroup)go.components.FirstOrDefault(c => c is CanvasGroup);
            if (group != null && group.alpha <= 0f) return false;
            List<string> what = new List<string>();
            foreach (Component c in go.components)
            {
                if (c is UnityEngine.UI.Text text && !string.IsNullOrEmpty(text.text)) what.Add("\"" + text.text.Replace("\n", "\\n") + "\"");
                if (c is UnityEngine.UI.Image image && image.sprite != null) what.Add("[" + image.sprite.name + "]" + (image.color.a < 1f ? " alpha " + image.color.a.ToString("0.##") : string.Empty));
                if (c is UnityEngine.UI.Toggle toggle) what.Add(toggle.isOn ? "(on)" : "(off)");
                if (c is UnityEngine.UI.Slider slider) what.Add("(value " + slider.value + ")");
            }
            if (group != null && group.alpha < 1f) what.Add("alpha " + group.alpha.ToString("0.##"));
            StringBuilder inner = new StringBuilder();
            bool childShown = false;
            foreach (Transform child in go.transform.children.ToList()) childShown |= Show(child.gameObject, depth + 1, inner);
            bool bare = go.placeholder && go.transform.childCount == 0 && !go.components.Any(c => c is UnityEngine.UI.Graphic)
                && (group != null || !go.components.Any(c => c is MonoBehaviour));
            if (what.Count == 0 && !childShown && !bare) return false;
            sb.Append(new string(' ', depth * 2)).Append(go.name);
            if (what.Count > 0) sb.Append(' ').Append(string.Join(" ", what));
            sb.Append('\n').Append(inner);
            return true;
        }
    }
}
