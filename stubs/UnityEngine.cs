// Stand-in for the Unity engine (UnityEngine): the object tree, components, MonoBehaviour,
// coroutines, time, input, resources and the other members the game's scripts call.
// Written from the scripts' calls; the frame loop that drives it is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName = string.Empty;
        internal bool destroyed;

        public string name
        {
            get { return this is Component c && c.gameObject is not null ? c.gameObject.name : objectName; }
            set { if (this is Component c && c.gameObject is not null) c.gameObject.name = value; else objectName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other ? this == other : o is null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // A Transform passed here destroys its whole GameObject; Unity refuses to destroy a
            // Transform and logs an error instead.
            Engine.DestroyLater(obj is Transform t ? t.gameObject : obj);
        }

        public static void DestroyObject(Object obj) { Destroy(obj); }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // Marks the root of the hierarchy as kept; Unity keeps only root objects and only
            // warns when given a child.
            if (go != null) go.transform.Root.gameObject.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = Engine.Clone(source, null, true);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            Engine.Activate(copy);
            if (original is GameObject) return copy as T;
            return copy.GetComponent(original.GetType()) as T;
        }
    }

    public class Sprite : Object { }
    public class AudioClip : Object { }
    public class Font : Object { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<Type> assetScripts = new List<Type>();
        internal bool placeholder, keptOnLoad, isAsset;
        bool active = true;
        readonly RectTransform rectTransform;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            rectTransform = new RectTransform();
            rectTransform.gameObject = this;
            components.Add(rectTransform);
            isAsset = !inScene;
            if (inScene) Engine.Register(this);
        }

        public Transform transform { get { return rectTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && !isAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (value) Engine.Activate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)Engine.Attach(this, typeof(T), false); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            // On a placeholder object, a missing component is created and attached on demand;
            // Unity's GetComponent never adds one and returns null.
            if (placeholder && !type.IsAbstract && typeof(Component).IsAssignableFrom(type)) return Engine.Attach(this, type, true);
            return null;
        }

        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                MethodInfo m = Engine.FindMethod(c.GetType(), methodName);
                if (m == null) continue;
                received = true;
                m.Invoke(c, null);
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Engine.Log("warning: SendMessage " + methodName + " has no receiver on " + name);
        }

        public static GameObject Find(string name) { return Engine.Find(name); }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        internal GameObject owner;
        internal Component CloneComponent() { return (Component)MemberwiseClone(); }
        public GameObject gameObject { get { return owner; } internal set { owner = value; } }
        public Transform transform { get { return owner.transform; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public void SendMessage(string methodName) { owner.SendMessage(methodName); }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 euler;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Vector3 localEulerAngles
        {
            get { return euler; }
            set { euler = value; }
        }

        public Quaternion localRotation
        {
            get { return Quaternion.Euler(euler); }
            set { euler = value.eulerAngles; }
        }

        public Transform parent { get { return parentTransform; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        internal Transform Root { get { Transform t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }

        /// <summary>
        /// worldPositionStays is ignored and local values are kept, as Unity does only when it is
        /// false.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            else Engine.Unroot(gameObject);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            else Engine.Register(gameObject);
            Engine.Activate(gameObject);
        }

        public Transform FindChild(string childName)
        {
            foreach (Transform t in children)
                if (t.gameObject.name == childName && !t.destroyed && !t.gameObject.destroyed) return t;
            // With no matching child, a placeholder child is made and returned, where Unity's
            // FindChild returns null.
            GameObject child = new GameObject(childName, !gameObject.isAsset);
            child.placeholder = true;
            if (!gameObject.isAsset) Engine.Unroot(child);
            child.transform.parentTransform = this;
            children.Add(child.transform);
            return child.transform;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                Rect outer = parent is RectTransform p ? p.rect : new Rect(Screen.width, Screen.height);
                return new Rect(size.x != 0f ? size.x : outer.width, size.y != 0f ? size.y : outer.height);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started, awoken;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartRoutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { Engine.StopRoutine(this, routine); }
        public void StopAllCoroutines() { Engine.StopRoutines(this); }
        public void Invoke(string methodName, float time) { Engine.InvokeLater(this, methodName, time); }
        public static void print(object message) { Engine.Log(message == null ? "Null" : message.ToString()); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal Engine.Routine routine;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone { get { return done; } }
    }

    public static class Time
    {
        internal static float frameDelta = 0.02f, now, fixedDelta = 0.02f;
        internal static bool inFixedStep;
        public static float deltaTime { get { return inFixedStep ? fixedDelta : frameDelta; } }
        public static float time { get { return now; } }
        public static float fixedDeltaTime { get { return fixedDelta; } set { fixedDelta = value; } }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 720 by 1280, where Unity reports the real screen size.
        /// </summary>
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        internal static Touch[] current = new Touch[0];
        internal static bool escapeUp;
        public static int touchCount { get { return current.Length; } }
        public static Touch[] touches { get { return current; } }
        public static bool GetKeyUp(KeyCode key) { return key == KeyCode.Escape && escapeUp; }

        /// <summary>The host's part: the back key for one frame, a finger on the screen.</summary>
        public static void Press() { escapeUp = true; }
        public static void Touch(TouchPhase phase, Vector2 position) { current = new[] { new Touch { phase = phase, position = position } }; }
        public static void Release() { current = new Touch[0]; }
    }

    public enum RuntimePlatform { Android }
    public enum SystemLanguage { English }

    public static class Application
    {
        /// <summary>
        /// Platform, language and version are fixed values here, where Unity reports the running
        /// player's.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static string version { get { return "1.0.0"; } }
        /// <summary>
        /// Opening a URL and quitting only log the request and set a flag; Unity opens the link or
        /// closes the player.
        /// </summary>
        public static void OpenURL(string url) { Engine.Say("open url " + url); }
        public static void Quit() { Engine.Say("quit"); Engine.QuitAsked = true; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            // Any other type gives a new empty asset named by the path and never null, unlike
            // Unity, which gives null when nothing is found.
            if (typeof(T) == typeof(GameObject)) return Engine.LoadPrefab(path) as T;
            T asset = (T)Activator.CreateInstance(typeof(T));
            asset.name = path;
            return asset;
        }
    }

    public enum TextAnchor { MiddleLeft, MiddleCenter }

    public class Camera : Behaviour
    {
        public Color backgroundColor { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get { return playing; } }
        /// <summary>
        /// Nothing is heard; the clip's name is recorded in Engine.Sounds, an empty string when
        /// there is no clip.
        /// </summary>
        public void Play() { playing = true; Engine.Sounds.Add(clip == null ? string.Empty : clip.name); }
        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip oneShot) { Engine.Sounds.Add(oneShot == null ? string.Empty : oneShot.name); }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so each run draws the same numbers, where Unity seeds its generator
        /// differently at start.
        /// </summary>
        internal static System.Random source = new System.Random(0);
        public static int Range(int min, int max) { return max <= min ? min : source.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)source.NextDouble() * (max - min); }
    }

    public static class Mathf
    {
        public static float PingPong(float t, float length)
        {
            float cycle = t % (length * 2f);
            return cycle <= length ? cycle : length * 2f - cycle;
        }

        public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
    }
}
