// Stand-in for the Unity engine (not the engine): the host side that the example and the tests drive.
// It loads a scene built in code, runs the frame loop, sends the messages and clones prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static bool loading;
        static float frameTime, fixedTime;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Destroys every object and returns the engine's static state to its start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList())
                try { DestroyNow(go); } catch (Exception) { }
            objects.Clear(); destroyQueue.Clear(); coroutines.Clear(); invokes.Clear();
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = frameTime = fixedTime = 0f;
            Time.frameCount = 0;
            Time.fixedDeltaTime = 0.02f;
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Physics.contacts.Clear();
            // Seeds with 0 on each reset, so runs repeat exactly. Unity seeds its generator itself
            // at startup, so its numbers differ between runs.
            Random.InitState(0);
            Input.Reset();
            PlayerPrefs.floats.Clear();
            Cursor.lockState = CursorLockMode.None;
            Screen.SetResolution(1920, 1080, true);
            SceneManager.log.Clear();
            Application.quitRequested = false;
        }

        /// <summary>
        /// Builds a scene as a scene file would: objects made in build get no messages until it returns, then
        /// each active component gets Awake and OnEnable in order.
        /// </summary>
        public static void Load(Action build)
        {
            loading = true;
            try { build(); }
            finally { loading = false; }
            ActivateAll(objects.ToList());
        }

        /// <summary>Awake and OnEnable for the components of those objects that are active in the scene.</summary>
        static void ActivateAll(IEnumerable<GameObject> gameObjects)
        {
            foreach (GameObject go in gameObjects)
                if (go.InScene && go.activeInHierarchy)
                    foreach (Component c in go.components.ToList()) Activate(c);
        }

        /// <summary>A game object kept out of the scene: it gets no messages until Instantiate copies it.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name) { isPrefab = true };

        /// <summary>Runs one frame of the given length.</summary>
        public static void Frame(float dt)
        {
            frameTime += dt;
            Time.unscaledDeltaTime = dt;
            // There is no cap on catch-up: a long dt runs every fixed step it covers, whereas
            // Unity stops at its maximum allowed timestep. The 1e-5 slack stops float drift from
            // dropping a step. For example, after six frames of 1/60 s the frame time is 0.1, and
            // the fifth 0.02 step still runs even if rounding leaves the sum slightly over.
            while (fixedTime + Time.fixedDeltaTime <= frameTime + 1e-5f)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.time = fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Phase("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            Time.time = frameTime;
            Time.deltaTime = dt;
            Phase("Update");
            foreach (Coroutine c in coroutines.ToList())
                if (!c.done && Time.frameCount >= c.resumeFrame && Time.time >= c.resumeTime) c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (var call in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(call);
                if (call.owner) Send(call.owner, call.method);
            }
            Phase("LateUpdate");
            foreach (var item in destroyQueue.Where(d => d.time <= Time.time).ToList())
            {
                destroyQueue.Remove(item);
                DestroyNow(item.obj);
            }
            Input.EndFrame();
            Time.frameCount++;
        }

        /// <summary>Runs frames of length dt for the given seconds of game time.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += dt) Frame(dt);
        }

        internal static List<T> SceneComponents<T>() =>
            objects.Where(g => g.InScene && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

        static void Phase(string message)
        {
            List<MonoBehaviour> behaviours = SceneComponents<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviours)
                if (!b.started && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
            foreach (MonoBehaviour b in behaviours)
                if (b.isActiveAndEnabled) Send(b, message);
        }

        internal static void Activate(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Deactivate(Component c, bool stopCoroutines)
        {
            if (!(c is Behaviour b)) return;
            if (b.onEnableCalled) { b.onEnableCalled = false; Send(b, "OnDisable"); }
            if (stopCoroutines) foreach (Coroutine co in coroutines.Where(co => co.owner == b)) co.done = true;
        }

        /// <summary>Calls the named message method, public or not, if the component's type has one.</summary>
        internal static void Send(Component c, string message, params object[] args)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
                methods[(type, message)] = m;
            }
            // An exception from a message reaches the caller and ends the rest of the frame. Unity
            // instead logs an exception from one script and goes on calling the others.
            m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        /// <summary>Sends the message to every MonoBehaviour of the object, enabled or not.</summary>
        internal static void SendToAll(GameObject go, string message, params object[] args)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                if (!b.destroyed) Send(b, message, args);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                List<Transform> tree = go.transform.Subtree().ToList();
                foreach (Transform t in tree)
                    foreach (Component c in t.gameObject.components.ToList()) Deactivate(c, true);
                go.transform.SetParent(null, false);
                foreach (Transform t in tree)
                {
                    t.gameObject.destroyed = true;
                    t.gameObject.components.ForEach(c => c.destroyed = true);
                    objects.Remove(t.gameObject);
                }
            }
            else if (obj is Component c)
            {
                Deactivate(c, true);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        internal static T Clone<T>(T original, Transform parent, bool setPose, (Vector3 position, Quaternion rotation)? pose) where T : Object
        {
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneObjects(source, map);
            foreach (var pair in map) CopyFields(pair.Key, pair.Value, map);
            root.name = source.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, false);
            if (setPose) root.transform.SetPositionAndRotation(pose.Value.position, pose.Value.rotation);
            if (!loading) ActivateAll(root.transform.Subtree().Select(t => t.gameObject).ToList());
            return (T)map[original];
        }

        static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
                CloneObjects(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        /// <summary>
        /// Copies what Unity serializes: public fields and [SerializeField] ones (all of the stand-in's own but
        /// [NonSerialized]), with references into the copied tree pointing at the copies.
        /// </summary>
        static void CopyFields(Object source, Object copy, Dictionary<Object, Object> map)
        {
            if (source is GameObject) return;
            for (Type t = source.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) &&
                        (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly))
                        f.SetValue(copy, Remap(f.GetValue(source), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object m) ? m : o;
                case Array a:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++) array.SetValue(Remap(a.GetValue(i), map), i);
                    return array;
                case IList l when value.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object x in l) list.Add(Remap(x, map));
                    return list;
                // Other objects, [Serializable] plain classes among them, end up shared between
                // original and copy. Unity's Instantiate gives the copy its own instances of
                // those.
                default:
                    return value;
            }
        }
    }
}
