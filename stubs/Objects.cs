// Stand-in for the Unity engine's object model (not the engine): objects, game objects, components,
// transforms and behaviours, with only the members the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        [NonSerialized] internal readonly int id = ++nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>A destroyed object equals null and is false as a bool, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        /// <summary>
        /// Equals compares references only, so a destroyed object's Equals(null) is false here.
        /// Unity's Equals uses the same null check as ==, so it gives true.
        /// </summary>
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => id;
        public override string ToString() => name;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Host.Clone(original, null, true, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Host.Clone(original, parent, true, (position, rotation));

        /// <summary>Destroys at the end of the frame, or t seconds later; a component alone when one is passed.</summary>
        public static void Destroy(Object obj, float t = 0f) { if (obj) Host.destroyQueue.Add((obj, Time.time + t)); }

        public static T FindFirstObjectByType<T>() where T : Object => Host.SceneComponents<T>().FirstOrDefault();
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// The header text is dropped in this stub, and the tooltip and range attributes below drop
    /// their arguments too. In Unity each keeps them in public readonly fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isPrefab;
        public string tag = "Untagged";
        public int layer;
        bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Host.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>In the scene: not destroyed and not part of a prefab.</summary>
        internal bool InScene => !destroyed && !transform.root.gameObject.isPrefab;

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (!InScene || Host.loading || wasActive == activeInHierarchy) return;
            // Deactivation reaches the whole subtree (OnDisable only where OnEnable ran); activation
            // skips objects still hidden under an inactive parent.
            foreach (GameObject go in transform.Subtree().Select(t => t.gameObject))
                if (!value || go.activeInHierarchy)
                    foreach (Component c in go.components.ToList())
                        if (value) Host.Activate(c);
                        else Host.Deactivate(c, true);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (InScene && !Host.loading && activeInHierarchy) Host.Activate(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T GetComponentInChildren<T>() =>
            transform.Subtree().Where(t => t.gameObject.activeInHierarchy).Select(t => t.GetComponent<T>())
                .FirstOrDefault(c => c != null);
        /// <summary>
        /// A tag that is not defined just compares unequal here, unlike Unity, which reports an
        /// error for it.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws a UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Host.objects.FirstOrDefault(g => g.InScene && g.activeInHierarchy && g.tag == tag);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject { get => go; internal set => go = value; }
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public bool CompareTag(string t) => go.CompareTag(t);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool enabledFlag = true;
        [NonSerialized] internal bool awoken, onEnableCalled, started;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (value == enabledFlag) return;
                enabledFlag = value;
                if (!awoken || !go.activeInHierarchy || !go.InScene) return;
                if (value) Host.Activate(this);
                else Host.Deactivate(this, false);
            }
        }

        public bool isActiveAndEnabled => enabledFlag && go.activeInHierarchy && !destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// The coroutine starts even when the game object is inactive, unlike Unity, which logs an
        /// error and does not start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            Host.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine.done = true;

        public void Invoke(string methodName, float time) => Host.invokes.Add((this, methodName, Time.time + time));
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal float resumeTime;
        internal int resumeFrame;

        internal void Step()
        {
            if (!routine.MoveNext()) { done = true; return; }
            resumeFrame = Time.frameCount + 1;
            resumeTime = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }
    }

    public sealed class Transform : Component
    {
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 scale = Vector3.one;
        [NonSerialized] Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;
        public Transform root => parentTransform == null ? this : parentTransform.root;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => scale; set => scale = value; }

        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = p;
            rotation = r;
            Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
            scale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public bool IsChildOf(Transform t) => this == t || (parentTransform != null && parentTransform.IsChildOf(t));

        /// <summary>This transform and all below it, depth first.</summary>
        internal IEnumerable<Transform> Subtree() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Subtree()));
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        /// <summary>
        /// The context object is ignored here, while Unity links the message to it.
        /// </summary>
        public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + message);
    }

    /// <summary>Nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public Ray ViewportPointToRay(Vector3 p)
        {
            Resolution res = Screen.currentResolution;
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            // The ray starts at the camera position and takes its aspect from
            // Screen.currentResolution. Unity starts the ray on the near clip plane and uses the
            // camera's own aspect.
            var local = new Vector3((2f * p.x - 1f) * tan * res.width / res.height, (2f * p.y - 1f) * tan, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; } = true;
        /// <summary>Set by the host.</summary>
        public static Resolution[] resolutions { get; set; } = { new Resolution { width = 1920, height = 1080 } };
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080 };
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The current resolution changes at once and even for a windowed size here. In Unity,
            // currentResolution reports the desktop in windowed mode, and the switch happens when
            // the frame ends.
            currentResolution = new Resolution { width = width, height = height };
            fullScreen = fullscreen;
        }
    }

    public static class Application
    {
        public static bool isPlaying => true;
        /// <summary>Host side: whether Quit was called.</summary>
        public static bool quitRequested { get; internal set; }
        public static void Quit() => quitRequested = true;
    }

    /// <summary>Kept in memory only.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public static float GetFloat(string key, float defaultValue) => floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => floats[key] = value;
    }
}
