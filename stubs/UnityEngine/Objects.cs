// Stand-in for the Unity engine (not Unity's code): the object tree (GameObject, Transform,
// RectTransform), components and the MonoBehaviour lifecycle that the player loop drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>Deferred to the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Player.toDestroy.Add(obj);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            var map = new Dictionary<object, object>();
            GameObject copy = GameObject.CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (parent == null || !parent.gameObject.asset) copy.Enter();
            return original is Component ? (T)(object)map[original] : (T)(object)copy;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
    }

    public class GameObject : Object
    {
        internal bool activeSelf = true;
        internal bool asset;
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; internal set; }
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Player.objects.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeInHierarchy => !destroyed && !asset && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was && !activeInHierarchy) foreach (var b in Behaviours(this, false)) b.Disable();
            else if (!was && activeInHierarchy) foreach (var b in Behaviours(this)) b.Wake();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            if (typeof(T) == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rect = new RectTransform { gameObject = this };
                rect.CopyFrom(transform);
                components[components.IndexOf(transform)] = rect;
                transform = rect;
                return (T)(Component)rect;
            }
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour mb && activeInHierarchy) mb.Wake();
            return component;
        }

        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed);

        public static GameObject FindGameObjectWithTag(string tag) =>
            Player.objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy);

        /// <summary>The behaviours of the subtree, parents first; only those of active objects.</summary>
        internal static IEnumerable<MonoBehaviour> Behaviours(GameObject root, bool activeOnly = true)
        {
            if (activeOnly && !root.activeInHierarchy) yield break;
            foreach (var b in root.components.OfType<MonoBehaviour>().ToList()) yield return b;
            foreach (var child in root.transform.children.ToList())
                foreach (var b in Behaviours(child.gameObject, activeOnly)) yield return b;
        }

        /// <summary>Brings a new subtree into the running scene: Awake and OnEnable where active.</summary>
        internal void Enter()
        {
            foreach (var b in Behaviours(this)) b.Wake();
        }

        internal static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = Copy(source, map);
            // Every UnityEvent field in the copy becomes a new empty event, so no listeners carry
            // over, while Unity's Instantiate keeps the persistent listeners serialized with the
            // original.
            foreach (var component in map.Values.OfType<Component>())
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(component);
                        if (value != null && map.TryGetValue(value, out var mapped)) field.SetValue(component, mapped);
                        else if (value is Events.UnityEventBase) field.SetValue(component, Activator.CreateInstance(value.GetType()));
                    }
            return copy;
        }

        static GameObject Copy(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, activeSelf = source.activeSelf };
            copy.components.Clear();
            map[source] = copy;
            foreach (var component in source.components.Where(c => !c.destroyed))
            {
                var clone = component.Clone(copy);
                copy.components.Add(clone);
                if (clone is Transform t) copy.transform = t;
                map[component] = clone;
            }
            foreach (var child in source.transform.children)
                Copy(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyNow();
            if (activeInHierarchy) foreach (var b in components.OfType<MonoBehaviour>()) b.Disable();
            foreach (var b in components.OfType<MonoBehaviour>()) b.DestroyNow();
            transform.SetParent(null, false);
            foreach (var c in components) c.destroyed = true;
            destroyed = true;
            Player.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal virtual Component Clone(GameObject owner)
        {
            // MemberwiseClone copies every field, private and unserialized ones included, and
            // shares the lists and other objects they hold, whereas Unity's Instantiate copies
            // only serialized fields, into new lists of their own.
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position, scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (newParent != null && newParent.gameObject.asset) MarkAsset(gameObject);
            if (worldPositionStays)
            {
                position = world;
                Vector3 p = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(scale.x / p.x, scale.y / p.y, scale.z / p.z);
            }
            if (was && !gameObject.activeInHierarchy) foreach (var b in GameObject.Behaviours(gameObject, false)) b.Disable();
        }

        internal static void MarkAsset(GameObject go)
        {
            go.asset = true;
            Player.objects.Remove(go);
            foreach (var child in go.transform.children) MarkAsset(child.gameObject);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>Finds a descendant by a slash-separated path of names, inactive ones included.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        /// <summary>
        /// Rotation plays no part here, whereas Unity's TransformPoint also applies the rotations
        /// along the hierarchy.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, d = p - position;
            return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
        }

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localScale = other.localScale;
            children = other.children;
            parentTransform = other.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(other)] = this;
        }

        internal override Component Clone(GameObject owner)
        {
            var copy = (Transform)base.Clone(owner);
            copy.children = new List<Transform>();
            copy.parentTransform = null;
            return copy;
        }
    }

    /// <summary>
    /// A rectangle in the layout units of the canvas. Anchors are not modelled: the anchored
    /// position is the local position, and a parent's rectangle is its size around its pivot.
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector3 anchoredPosition3D
        {
            get => localPosition;
            set => localPosition = value;
        }

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            Rect area = parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
            if (edge == Edge.Left || edge == Edge.Right)
            {
                sizeDelta.x = size;
                localPosition.x = edge == Edge.Left ? area.xMin + inset + size * pivot.x : area.xMax - inset - size * (1 - pivot.x);
            }
            else
            {
                sizeDelta.y = size;
                localPosition.y = edge == Edge.Bottom ? area.yMin + inset + size * pivot.y : area.yMax - inset - size * (1 - pivot.y);
            }
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r) { sizeDelta = r.sizeDelta; pivot = r.pivot; }
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy)
                {
                    if (value) mb.Wake(); else mb.Disable();
                }
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enabledCalled, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal void Call(string method)
        {
            var key = (GetType(), method);
            if (!methods.TryGetValue(key, out var info))
            {
                for (var type = GetType(); info == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = info;
            }
            if (info == null) return;
            try { info.Invoke(this, null); }
            catch (TargetInvocationException e) { Player.Report(e.InnerException); }
        }

        internal void Wake()
        {
            if (!awoken) { awoken = true; Call("Awake"); }
            if (enabled && !enabledCalled && gameObject.activeInHierarchy) { enabledCalled = true; Call("OnEnable"); }
        }

        internal void Disable()
        {
            // Coroutines stop here even when only enabled is set false, whereas Unity stops them
            // on deactivating the GameObject or destroying the behaviour, not on disabling it.
            coroutines.Clear();
            if (enabledCalled) { enabledCalled = false; Call("OnDisable"); }
        }

        internal void DestroyNow()
        {
            if (awoken) Call("OnDestroy");
            destroyed = true;
        }

        internal override Component Clone(GameObject owner)
        {
            var copy = (MonoBehaviour)base.Clone(owner);
            copy.awoken = copy.enabledCalled = copy.started = false;
            typeof(MonoBehaviour).GetField(nameof(coroutines), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, new List<Coroutine>());
            return copy;
        }

        /// <summary>Runs the routine to its first yield now; the player loop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Step(this, Player.Phase.Update);
            return coroutine;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float resumeAt;
        object waitingFor;
        internal bool done;

        internal Coroutine(IEnumerator routine) { stack.Push(routine); }

        /// <summary>Whether the routine waits to be resumed in the given phase of this frame.</summary>
        internal bool Due(Player.Phase phase)
        {
            if (waitingFor is WaitForEndOfFrame) return phase == Player.Phase.EndOfFrame;
            if (phase != Player.Phase.Update) return false;
            if (waitingFor is WWW www) return www.isDone;
            if (waitingFor is Coroutine other) return other.done;
            return Time.time >= resumeAt;
        }

        internal void Step(MonoBehaviour owner, Player.Phase phase)
        {
            waitingFor = null;
            while (stack.Count > 0)
            {
                bool more;
                try { more = stack.Peek().MoveNext(); }
                catch (Exception e) { Player.Report(e); more = false; stack.Clear(); break; }
                if (!more) { stack.Pop(); continue; }
                object current = stack.Peek().Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                waitingFor = current;
                // null and other objects resume on the next frame; WaitForSeconds after its time.
                resumeAt = current is WaitForSeconds wait ? Time.time + wait.seconds : Time.time + 1e-6f;
                if (current is WaitForEndOfFrame && phase == Player.Phase.EndOfFrame) waitingFor = new NextEndOfFrame();
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
        }

        sealed class NextEndOfFrame { }

        /// <summary>A WaitForEndOfFrame yielded at the end of a frame waits for the next one.</summary>
        internal void Promote()
        {
            if (waitingFor is NextEndOfFrame) waitingFor = new WaitForEndOfFrame();
        }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>Hits the nearest active box collider under the ray (rays run along +z).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            bool found = false;
            foreach (var o in Player.objects.ToList())
            {
                if (!o.activeInHierarchy) continue;
                foreach (var box in o.components.OfType<BoxCollider>())
                {
                    Vector3 c = box.transform.TransformPoint(box.center), s = Vector3.Scale(box.transform.lossyScale, box.size);
                    // The ray's direction is not read: a box is hit when the origin's x and y fall
                    // within it, with the plain z difference as distance, even behind the origin,
                    // whereas Unity casts along ray.direction, forward only, and hits other
                    // collider shapes too.
                    if (Math.Abs(ray.origin.x - c.x) > Math.Abs(s.x) / 2 || Math.Abs(ray.origin.y - c.y) > Math.Abs(s.y) / 2) continue;
                    float distance = c.z - ray.origin.z;
                    if (!found || distance <= hit.distance)
                        hit = new RaycastHit { collider = box, distance = distance, point = new Vector3(ray.origin.x, ray.origin.y, c.z) };
                    found = true;
                }
            }
            return found;
        }
    }

    /// <summary>An orthographic camera looking along +z: the screen's height is 100 world units.</summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// Only the tag and active state are checked here, whereas Unity's Camera.main also needs
        /// the camera component to be enabled.
        /// </summary>
        public static Camera main =>
            Player.objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        public const float WorldHeight = 100f;

        public static Vector3 ScreenToWorld(Vector2 p) =>
            new Vector3((p.x - Screen.width / 2f) * WorldHeight / Screen.height, (p.y - Screen.height / 2f) * WorldHeight / Screen.height, 0);

        public Ray ScreenPointToRay(Vector3 position)
        {
            // The camera's own position and settings are ignored, so every ray starts at z = -10
            // under the screen point and runs along +z, whereas Unity's ray comes from the camera.
            Vector3 world = ScreenToWorld(position);
            return new Ray(new Vector3(world.x, world.y, -10), new Vector3(0, 0, 1));
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // The camera argument and the rectangle's plane are ignored and the result is always
            // true, whereas Unity returns false when the screen point's ray misses the rectangle's
            // plane.
            worldPoint = Camera.ScreenToWorld(screenPoint);
            worldPoint.z = rect.position.z;
            return true;
        }
    }
}
