// Stand-in for the Unity engine, which can't be had here: only the members that the game's code in src/ calls,
// and the engine work its jobs need (a scene of GameObjects, prefabs kept out of it, Instantiate, frames with
// Start, Update, Invoke, moving bodies, trigger contact and end-of-frame Destroy, Transform hierarchy, input, time).
// No rendering and no other physics. The host (example/) builds the scene and runs its frames through World.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public string name = "";

        public static void Destroy (GameObject go) {
            if (go != null) World.current.destroyQueue.Add(go);
        }

        public static GameObject Instantiate (GameObject original) {
            return World.current.Clone(original);
        }

        internal Object CloneShallow () {
            return (Object)this.MemberwiseClone();
        }
    }

    public class GameObject : Object {
        public string tag = "Untagged";
        public bool activeSelf = true;
        public Transform transform;
        internal bool isPrefab = false;
        internal bool destroyed = false;
        internal List<Component> components = new List<Component>();

        public GameObject (string n) {
            this.name = n;
            this.transform = this.AddComponent<Transform>();
            World.current.objects.Add(this);
        }

        /// <summary>
        /// This stub only sets the flag, while Unity also calls OnEnable or OnDisable on the
        /// object's behaviours.
        /// </summary>
        public void SetActive (bool b) {
            this.activeSelf = b;
        }

        public bool activeInHierarchy {
            get { return this.activeSelf && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy); }
        }

        internal bool InScene () {
            Transform root = this.transform;
            while (root.parent != null) root = root.parent;
            return !this.destroyed && !root.gameObject.isPrefab;
        }

        public T GetComponent<T> () where T : class {
            foreach (Component c in this.components) {
                if (c is T t) return t;
            }
            return null;
        }

        /// <summary>
        /// Unity calls Awake and OnEnable on an added behaviour at once; this stub calls neither,
        /// so Start in World.Step is the first callback.
        /// </summary>
        public T AddComponent<T> () where T : Component, new() {
            T c = new T();
            c.gameObject = this;
            this.components.Add(c);
            return c;
        }

        public T GetComponentInChildren<T> () where T : class {
            T[] all = this.GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T> () where T : class {
            List<T> found = new List<T>();
            this.Collect(found);
            return found.ToArray();
        }

        /// <summary>
        /// Inactive objects are collected too, so both GetComponentInChildren and
        /// GetComponentsInChildren include them here, while Unity's versions skip inactive objects
        /// unless includeInactive is passed.
        /// </summary>
        void Collect<T> (List<T> found) where T : class {
            foreach (Component c in this.components) {
                if (c is T t) found.Add(t);
            }
            foreach (Transform child in this.transform.children) child.gameObject.Collect(found);
        }

        /// <summary>
        /// An unused tag gives an empty array here, even one that was never defined, which Unity
        /// rejects with an exception.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag (string t) {
            return World.current.objects.FindAll(go => go.tag == t && go.InScene() && go.activeInHierarchy).ToArray();
        }
    }

    public class Component : Object {
        public GameObject gameObject;

        public Transform transform {
            get { return this.gameObject.transform; }
        }

        public T GetComponent<T> () where T : class {
            return this.gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component {
        public Vector3 localPosition = new Vector3(0, 0, 0);
        public Quaternion localRotation = Quaternion.identity;
        internal Transform parentTransform = null;
        internal List<Transform> children = new List<Transform>();

        public Transform parent {
            get { return this.parentTransform; }
        }

        public Vector3 position {
            get { return this.parentTransform == null ? this.localPosition : this.parentTransform.position + this.parentTransform.rotation * this.localPosition; }
            set { this.localPosition = this.parentTransform == null ? value : Quaternion.Inverse(this.parentTransform.rotation) * (value - this.parentTransform.position); }
        }

        public Quaternion rotation {
            get { return this.parentTransform == null ? this.localRotation : this.parentTransform.rotation * this.localRotation; }
            set { this.localRotation = this.parentTransform == null ? value : Quaternion.Inverse(this.parentTransform.rotation) * value; }
        }

        public Vector3 forward { get { return this.rotation * new Vector3(0, 0, 1); } }
        public Vector3 right { get { return this.rotation * new Vector3(1, 0, 0); } }
        public Vector3 up { get { return this.rotation * new Vector3(0, 1, 0); } }

        public int childCount {
            get { return this.children.Count; }
        }

        public Transform GetChild (int i) {
            return this.children[i];
        }

        /// <summary>
        /// Only a direct child's exact name matches here; Unity's Find also takes a slash-separated
        /// path to deeper descendants.
        /// </summary>
        public Transform Find (string n) {
            return this.children.Find(c => c.gameObject.name == n);
        }

        // Keeps the world position and rotation, as Unity does.
        public void SetParent (Transform p) {
            Vector3 pos = this.position;
            Quaternion rot = this.rotation;
            if (this.parentTransform != null) this.parentTransform.children.Remove(this);
            this.parentTransform = p;
            if (p != null) p.children.Add(this);
            this.position = pos;
            this.rotation = rot;
        }
    }

    public class MonoBehaviour : Component {
        internal bool started = false;

        public void Invoke (string methodName, float time) {
            World.current.invokes.Add((this, methodName, Time.time + time));
        }
    }

    /// <summary>
    /// This stub has no gravity or mass: World.Physics only adds velocity times dt to the position,
    /// while Unity's Rigidbody falls under gravity by default.
    /// </summary>
    public class Rigidbody : Component {
        public Vector3 velocity = new Vector3(0, 0, 0);
    }

    public class Collider : Component {
    }

    public class BoxCollider : Collider {
        public Vector3 center = new Vector3(0, 0, 0);
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public class AudioSource : Component {
        /// <summary>
        /// This stub only logs a line and plays no sound.
        /// </summary>
        public void Play () {
            Debug.Log("AudioSource " + this.gameObject.name + ": Play");
        }
    }

    public class Canvas : Component {
    }

    /// <summary>
    /// Only four keys exist here, far fewer than in Unity's KeyCode, so Game.Type can hold only e,
    /// j, k and r as keys.
    /// </summary>
    public enum KeyCode { E, J, K, R };

    public static class Input {
        public static bool GetKeyDown (KeyCode k) { return World.current.down.Contains(k.ToString()); }
        public static bool GetKeyUp (KeyCode k) { return World.current.up.Contains(k.ToString()); }
        public static bool GetButtonDown (string b) { return World.current.down.Contains(b); }
        public static bool GetButtonUp (string b) { return World.current.up.Contains(b); }

        /// <summary>
        /// Returns the host's value at once and 0 for an unknown name, while Unity smooths keyboard
        /// axes and throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis (string axis) {
            return World.current.axes.TryGetValue(axis, out float v) ? v : 0f;
        }
    }

    public static class Time {
        public static float deltaTime { get { return World.current.deltaTime; } }
        public static float time { get { return World.current.time; } }
    }

    public static class Random {
        /// <summary>
        /// NextSingle stays below 1, so max itself never comes back, while Unity's float Range can
        /// return max.
        /// </summary>
        public static float Range (float min, float max) {
            return min + System.Random.Shared.NextSingle() * (max - min);
        }
    }

    public static class Application {
        public static void Quit () {
            World.current.quitRequested = true;
        }
    }

    public static class Debug {
        public static void Log (object message) {
            Console.WriteLine(message);
        }
    }

    // The engine loop that Unity runs. A host makes a World (it becomes the current one), builds the scene in it,
    // sets the held keys and buttons and the axes for a frame, and calls Step once a frame.
    public class World {
        public static World current = null;

        public HashSet<string> held = new HashSet<string>();
        public Dictionary<string, float> axes = new Dictionary<string, float>();
        internal HashSet<string> down = new HashSet<string>();
        internal HashSet<string> up = new HashSet<string>();
        HashSet<string> heldBefore = new HashSet<string>();

        internal float deltaTime = 0f;
        internal float time = 0f;
        internal bool quitRequested = false;
        bool quit = false;
        internal List<GameObject> objects = new List<GameObject>();
        internal List<GameObject> destroyQueue = new List<GameObject>();
        internal List<(MonoBehaviour behaviour, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public World () {
            current = this;
        }

        // A prefab stays out of the scene (no Start or Update, no triggers, not found by tag) until Instantiate clones it.
        public static void MakePrefab (GameObject go) {
            go.isPrefab = true;
        }

        // Runs one frame; false once Application.Quit has been handled.
        public bool Step (float dt) {
            current = this;
            this.deltaTime = dt;
            this.time += dt;
            this.down = new HashSet<string>(this.held);
            this.down.ExceptWith(this.heldBefore);
            this.up = new HashSet<string>(this.heldBefore);
            this.up.ExceptWith(this.held);
            this.heldBefore = new HashSet<string>(this.held);

            List<MonoBehaviour> behaviours = this.Behaviours();
            foreach (MonoBehaviour b in behaviours) {
                if (!b.started && b.gameObject.activeInHierarchy) {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours) {
                if (b.gameObject.activeInHierarchy && !b.gameObject.destroyed) Call(b, "Update");
            }

            List<(MonoBehaviour behaviour, string method, float at)> due = this.invokes.FindAll(i => i.at <= this.time);
            this.invokes.RemoveAll(i => i.at <= this.time);
            foreach ((MonoBehaviour behaviour, string method, float at) i in due) {
                if (i.behaviour.gameObject.InScene()) Call(i.behaviour, i.method);
            }

            this.Physics(dt);

            foreach (GameObject go in this.destroyQueue) this.DestroyNow(go);
            this.destroyQueue.Clear();

            if (this.quitRequested && !this.quit) {
                this.quit = true;
                this.Broadcast("OnApplicationQuit");
            }
            return !this.quit;
        }

        // Calls a message such as OnApplicationPause on every behaviour in the scene.
        public void Broadcast (string method, params object[] args) {
            current = this;
            foreach (MonoBehaviour b in this.Behaviours()) Call(b, method, args);
        }

        List<MonoBehaviour> Behaviours () {
            List<MonoBehaviour> all = new List<MonoBehaviour>();
            foreach (GameObject go in this.objects) {
                if (go.InScene()) {
                    foreach (Component c in go.components) {
                        if (c is MonoBehaviour b) all.Add(b);
                    }
                }
            }
            return all;
        }

        // Calls a behaviour's method by name, private ones too; an exception is logged and the frame goes on.
        static void Call (MonoBehaviour b, string method, params object[] args) {
            Type[] types = Array.ConvertAll(args, a => a.GetType());
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
            if (m == null) return;
            try {
                m.Invoke(b, args);
            } catch (TargetInvocationException e) {
                Debug.Log("Exception in " + b.GetType().Name + "." + method + ": " + e.InnerException);
            }
        }

        // Rigidbodies move by their velocity; box colliders that start to overlap (over the whole move, so that a
        // fast body does not pass through another between two frames) call OnTriggerEnter on both sides.
        void Physics (float dt) {
            // This stub tests axis-aligned boxes, and any overlapping pair with a Rigidbody on
            // either side counts as a trigger. Unity sends OnTriggerEnter only when one of the
            // colliders is a trigger, and OnCollisionEnter otherwise.
            List<BoxCollider> colliders = new List<BoxCollider>();
            foreach (GameObject go in this.objects) {
                if (go.InScene() && go.activeInHierarchy) {
                    BoxCollider c = go.GetComponent<BoxCollider>();
                    if (c != null) colliders.Add(c);
                }
            }
            List<(Vector3 min, Vector3 max)> before = colliders.ConvertAll(Bounds);
            foreach (GameObject go in this.objects.ToArray()) {
                Rigidbody rb = go.GetComponent<Rigidbody>();
                if (rb != null && go.InScene() && go.activeInHierarchy) go.transform.position = go.transform.position + rb.velocity * dt;
            }

            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            List<(Vector3 min, Vector3 max)> swept = new List<(Vector3 min, Vector3 max)>();
            for (int i = 0; i < colliders.Count; i++) {
                (Vector3 min, Vector3 max) after = Bounds(colliders[i]);
                swept.Add((Vector3.Min(before[i].min, after.min), Vector3.Max(before[i].max, after.max)));
            }
            for (int i = 0; i < colliders.Count; i++) {
                for (int j = i + 1; j < colliders.Count; j++) {
                    BoxCollider a = colliders[i];
                    BoxCollider b = colliders[j];
                    bool moving = a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null;
                    if (!moving || !Overlap(swept[i], swept[j])) continue;
                    now.Add((a, b));
                    if (!this.touching.Contains((a, b))) {
                        this.Trigger(a, b);
                        this.Trigger(b, a);
                    }
                }
            }
            this.touching = now;
        }

        void Trigger (Collider self, Collider other) {
            foreach (Component c in self.gameObject.components.ToArray()) {
                if (c is MonoBehaviour b) Call(b, "OnTriggerEnter", other);
            }
        }

        static (Vector3 min, Vector3 max) Bounds (BoxCollider c) {
            Transform t = c.transform;
            Vector3 center = t.position + t.rotation * c.center;
            Vector3 r = t.right, u = t.up, f = t.forward;
            Vector3 h = c.size * 0.5f;
            Vector3 ext = new Vector3(
                Math.Abs(r.x) * h.x + Math.Abs(u.x) * h.y + Math.Abs(f.x) * h.z,
                Math.Abs(r.y) * h.x + Math.Abs(u.y) * h.y + Math.Abs(f.y) * h.z,
                Math.Abs(r.z) * h.x + Math.Abs(u.z) * h.y + Math.Abs(f.z) * h.z
            );
            return (center - ext, center + ext);
        }

        static bool Overlap ((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) {
            return a.min.x <= b.max.x && b.min.x <= a.max.x
                && a.min.y <= b.max.y && b.min.y <= a.max.y
                && a.min.z <= b.max.z && b.min.z <= a.max.z;
        }

        // Clones a prefab with its children and components, pointing the clone's references into the clone.
        internal GameObject Clone (GameObject original) {
            // The copies get no Awake call here, unlike the copies made by Unity's Instantiate.
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = this.CloneTree(original, null, map);
            foreach (Object o in map.Values) {
                if (!(o is Component c)) continue;
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType) {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        object v = f.GetValue(c);
                        if (v is Object uo && map.TryGetValue(uo, out Object mapped)) f.SetValue(c, mapped);
                    }
                }
            }
            return root;
        }

        GameObject CloneTree (GameObject src, Transform parent, Dictionary<Object, Object> map) {
            GameObject go = new GameObject(src.name);
            go.tag = src.tag;
            go.activeSelf = src.activeSelf;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            if (parent != null) {
                go.transform.parentTransform = parent;
                parent.children.Add(go.transform);
            }
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components) {
                if (c is Transform) continue;
                Component copy = (Component)c.CloneShallow();
                copy.gameObject = go;
                if (copy is MonoBehaviour b) b.started = false;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children) this.CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        void DestroyNow (GameObject go) {
            if (go.destroyed) return;
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            this.MarkDestroyed(go);
        }

        void MarkDestroyed (GameObject go) {
            go.destroyed = true;
            this.objects.Remove(go);
            foreach (Transform child in go.transform.children) this.MarkDestroyed(child.gameObject);
        }
    }
}

namespace UnityEngine.UI {
    public class Image : Component {
        public Color color = Color.white;
        /// <summary>
        /// Unity's Image starts with fillCenter true; this stub starts it false.
        /// </summary>
        public bool fillCenter = false;
    }

    public class Text : Component {
        public string text = "";
    }
}

// Present only so that the game's using lines compile.
namespace UnityEngine.SceneManagement {
    public class SceneManager {
    }
}

namespace UnityEngine.EventSystems {
    public class EventSystem {
    }
}
