// Stand-in for the Unity engine's player loop (Unity can't be had here): object lifecycle, messages, frames at a fixed
// frame time, coroutines, scene loading from builders the host registers, resources, Instantiate and Destroy.
// Engine itself is stand-in-only: the host and the tests drive the game through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static float FrameTime = 1f / 60f;

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static List<Action> _posted = new List<Action>();
        private static readonly List<(Object obj, double at)> _pendingDestroy = new List<(Object, double)>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<Object>> _resourceMakers = new Dictionary<string, Func<Object>>();
        private static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static int _assetDepth, _suspend;
        private static string _pendingScene;
        internal static string ActiveScene = "";
        internal static double _time, _fixedTime;
        internal static bool _inFixed, _inFrame;
        internal static int _frameCount;

        internal static bool BuildingAsset => _assetDepth > 0;

        public static void RegisterScene(string name, Action build) => _scenes[name] = build;
        public static void RegisterResource(string path, Func<Object> build) => _resourceMakers[path] = build;
        public static void Post(Action action) => _posted.Add(action);

        public static T BuildAsset<T>(Func<T> build)
        {
            _assetDepth++;
            try { return build(); }
            finally { _assetDepth--; }
        }

        internal static Object LoadResource(string path)
        {
            if (_resources.TryGetValue(path, out var cached)) return cached;
            if (!_resourceMakers.TryGetValue(path, out var make)) return null;
            return _resources[path] = BuildAsset(make);
        }

        public static void Reset()
        {
            foreach (var go in _objects)
            {
                foreach (var c in go._components) c._destroyed = true;
                go._destroyed = true;
            }
            _objects.Clear();
            _coroutines.Clear();
            _posted.Clear();
            _pendingDestroy.Clear();
            _resources.Clear();
            _pendingScene = null;
            ActiveScene = "";
            _time = _fixedTime = 0;
            _frameCount = 0;
            _inFixed = _inFrame = false;
            SceneManager.ClearHandlers();
            Input.Reset();
            Application.Reset();
            Screen.Reset();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            QualitySettings.Reset();
            AudioListener.volume = 1f;
            Physics.gravity = new Vector3(0, -9.81f, 0);
            PlayerPrefs.Reload();
            Random.InitState(1);
        }

        // One frame: posted callbacks, Start, fixed steps (FixedUpdate, bodies, WaitForFixedUpdate), Update and
        // coroutines, LateUpdate, WaitForEndOfFrame, then destruction and a pending scene load.
        public static void Frame()
        {
            _inFrame = true;
            try
            {
                _frameCount++;
                _time += FrameTime;
                Input.NextFrame();
                var posted = _posted;
                _posted = new List<Action>();
                foreach (var action in posted) Guard(action);
                RunStarts();
                while (_fixedTime + Time.fixedDeltaTime <= _time + 1e-6)
                {
                    _fixedTime += Time.fixedDeltaTime;
                    _inFixed = true;
                    CallAll("FixedUpdate");
                    foreach (var body in Find<Rigidbody>(false)) body.Step(Time.fixedDeltaTime);
                    Resume(Wait.Fixed);
                    _inFixed = false;
                    RunStarts();
                }
                CallAll("Update");
                Resume(Wait.Frame);
                CallAll("LateUpdate");
                Resume(Wait.EndOfFrame);
                foreach (var (obj, _) in _pendingDestroy.Where(d => d.at <= _time + 1e-6).ToList())
                {
                    _pendingDestroy.RemoveAll(d => ReferenceEquals(d.obj, obj));
                    DestroyNow(obj);
                }
                if (_pendingScene != null)
                {
                    var scene = _pendingScene;
                    _pendingScene = null;
                    LoadNow(scene);
                }
            }
            finally
            {
                _inFrame = _inFixed = false;
            }
        }

        public static void Run(float seconds)
        {
            var end = _time + seconds - 1e-6;
            while (_time < end) Frame();
        }

        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- objects and lifecycle ----

        internal static void Register(GameObject go) => _objects.Add(go);

        internal static Component Attach(GameObject go, Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = go;
            go._components.Add(component);
            return component;
        }

        private static bool Live(GameObject go) => !go._asset && _suspend == 0;

        internal static void Added(Component component)
        {
            if (component is Behaviour b && Live(b._gameObject) && b._gameObject.activeInHierarchy) Wake(b);
        }

        private static void Wake(Behaviour b)
        {
            if (b._destroyed) return;
            if (!b._awoken)
            {
                b._awoken = true;
                Call(b, "Awake");
            }
            if (b._enabled && !b._onEnabled && !b._destroyed && b._gameObject.activeInHierarchy)
            {
                b._onEnabled = true;
                Call(b, "OnEnable");
            }
        }

        private static void Sleep(Behaviour b)
        {
            if (!b._onEnabled) return;
            b._onEnabled = false;
            Call(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!Live(b._gameObject) || !b._gameObject.activeInHierarchy) return;
            if (b._enabled) Wake(b);
            else Sleep(b);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (!Live(go) || go._destroyed) return;
            var now = go.activeInHierarchy;
            if (!wasActive && now) Activate(go);
            else if (wasActive && !now) Deactivate(go);
        }

        private static void Activate(GameObject go)
        {
            if (go._destroyed || !go.activeInHierarchy) return;
            foreach (var b in go._components.OfType<Behaviour>().ToArray()) Wake(b);
            foreach (var child in go._transform._children.ToArray()) Activate(child.gameObject);
        }

        private static void Deactivate(GameObject go)
        {
            foreach (var b in go._components.OfType<Behaviour>().ToArray())
            {
                Sleep(b);
                if (b is MonoBehaviour mb) StopAllCoroutines(mb);
            }
            foreach (var child in go._transform._children.ToArray())
                if (child.gameObject._activeSelf) Deactivate(child.gameObject);
        }

        private static void RunStarts()
        {
            foreach (var go in _objects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                foreach (var b in go._components.OfType<MonoBehaviour>().ToArray())
                {
                    if (b._started || !b._awoken || !b._enabled || b._destroyed || !go.activeInHierarchy) continue;
                    b._started = true;
                    Call(b, "Start");
                }
            }
        }

        private static void CallAll(string message)
        {
            foreach (var go in _objects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                foreach (var b in go._components.OfType<MonoBehaviour>().ToArray())
                    if (b._started && b._enabled && !b._destroyed && go.activeInHierarchy) Call(b, message);
            }
        }

        private static MethodInfo Method(Type type, string name, int parameters)
        {
            if (_methods.TryGetValue((type, name, parameters), out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethod);
            return _methods[(type, name, parameters)] = found;
        }

        private static void Call(Behaviour b, string message)
        {
            var method = Method(b.GetType(), message, 0);
            if (method == null) return;
            var result = Invoke(b, method, null);
            if (result is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine);
        }

        internal static bool Message(MonoBehaviour b, string name, object value)
        {
            var method = Method(b.GetType(), name, 1);
            if (method != null && (value == null || method.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
            {
                Invoke(b, method, new[] { value });
                return true;
            }
            method = Method(b.GetType(), name, 0);
            if (method == null) return false;
            Invoke(b, method, null);
            return true;
        }

        private static object Invoke(object target, MethodInfo method, object[] args)
        {
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static IEnumerable<T> Find<T>(bool includeInactive)
        {
            foreach (var go in _objects.ToArray())
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T self) yield return self;
                foreach (var c in go._components.ToArray())
                    if (c is T match && !c._destroyed) yield return match;
            }
        }

        /// <summary>
        /// A child object marks its whole root as kept in this stub, whereas Unity only honours
        /// DontDestroyOnLoad on root objects or their components and warns for anything else.
        /// </summary>
        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?._gameObject;
            if (go != null) go._transform.root.gameObject._keep = true;
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj._destroyed) return;
            _pendingDestroy.Add((obj, _time + delay));
        }

        /// <summary>
        /// A Transform passed here is silently left alone, whereas Unity logs an error that
        /// destroying the transform component is not permitted.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && Live(go)) Deactivate(go);
                go._transform._parent?._children.Remove(go._transform);
                go._transform._parent = null;
                DestroyTree(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is Behaviour b)
                {
                    Sleep(b);
                    if (b is MonoBehaviour mb) StopAllCoroutines(mb);
                    if (b._awoken) Call(b, "OnDestroy");
                }
                c._gameObject._components.Remove(c);
                c._destroyed = true;
            }
            else if (!(obj is Component)) obj._destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                if (c is Behaviour b && b._awoken && !b._destroyed) Call(b, "OnDestroy");
                c._destroyed = true;
            }
            foreach (var child in go._transform._children.ToArray()) DestroyTree(child.gameObject);
            go._destroyed = true;
            _objects.Remove(go);
        }

        // ---- scenes ----

        internal static void LoadScene(string name)
        {
            if (_inFrame) _pendingScene = name;
            else LoadNow(name);
        }

        private static void LoadNow(string name)
        {
            if (!_scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            var old = SceneManager.GetActiveScene();
            foreach (var go in _objects.ToArray())
                if (go._transform._parent == null && !go._keep && !go._destroyed) DestroyNow(go);
            _pendingDestroy.RemoveAll(d => d.obj._destroyed);
            ActiveScene = name;
            var first = _objects.Count;
            _suspend++;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { _suspend--; }
            foreach (var go in _objects.Skip(first).ToArray())
                if (go._transform._parent == null) Activate(go);
            SceneManager.Loaded(old, SceneManager.GetActiveScene());
        }

        // ---- Instantiate ----

        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?._gameObject;
            // Assets that are neither GameObjects nor components get a shallow member-wise copy
            // that keeps the original's name, whereas Unity clones their serialized data and
            // appends (Clone) to the name.
            if (source == null) return (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            var map = new Dictionary<Object, Object>();
            _suspend++;
            GameObject copy;
            try
            {
                copy = Clone(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                copy.name = source.name + "(Clone)";
                if (position.HasValue)
                {
                    copy._transform.SetParent(parent, false);
                    copy._transform.position = position.Value;
                    copy._transform.rotation = rotation.Value;
                }
                else if (parent != null) copy._transform.SetParent(parent, worldPositionStays);
                else
                {
                    copy._transform.localPosition = source._transform.position;
                    copy._transform.localRotation = source._transform.rotation;
                }
            }
            finally { _suspend--; }
            if (Live(copy) && copy.activeInHierarchy) Activate(copy);
            return (T)map[original];
        }

        private static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source._transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0])
            {
                tag = source.tag,
                layer = source.layer,
                _activeSelf = source._activeSelf,
            };
            map[source] = copy;
            map[source._transform] = copy._transform;
            source._transform.CopyTo(copy._transform);
            foreach (var c in source._components)
            {
                if (c is Transform) continue;
                var made = Attach(copy, c.GetType());
                if (c is Behaviour b) ((Behaviour)made)._enabled = b._enabled;
                map[c] = made;
            }
            foreach (var child in source._transform._children)
            {
                var childCopy = Clone(child.gameObject, map);
                childCopy._transform._parent = copy._transform;
                copy._transform._children.Add(childCopy._transform);
            }
            return copy;
        }

        private static readonly Assembly StandIn = typeof(Engine).Assembly;

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute))) continue;
                    var ownCode = t.Assembly != StandIn;
                    if (ownCode && !(field.IsPublic || field.IsDefined(typeof(SerializeField))) || ownCode && !Serializable(field.FieldType)) continue;
                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        private static bool Serializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return Serializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(type.GetGenericArguments()[0]);
            if (type.Assembly == StandIn) return true;
            return type.IsDefined(typeof(SerializableAttribute)) && !type.IsGenericType;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Events.UnityEventBase e: return e.Copy(o => (Object)Remap(o, map));
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) array.SetValue(Remap(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(Remap(item, map));
                    return copy;
                default:
                    var type = value.GetType();
                    if (type.IsValueType && type.Assembly == StandIn && !type.IsPrimitive && !type.IsEnum)
                    {
                        foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                            if (typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(value, Remap(f.GetValue(value), map));
                        return value;
                    }
                    // A Serializable class from the game's code is copied member-wise only, so
                    // arrays, lists and nested objects inside it stay shared between the original
                    // and the clone, whereas Unity's clone copies the serialized fields in depth.
                    if (!type.IsValueType && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute)) && type.Assembly != StandIn)
                        return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
                    return value;
            }
        }

        // ---- coroutines ----

        internal enum Wait { Frame, Fixed, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { routine = routine, owner = owner };
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || co.done)
            {
                Finish(co);
                return;
            }
            co.frame = _frameCount;
            co.current = co.routine.Current;
            // Waits resume in the order they began, as Unity's delayed calls do.
            _coroutines.Remove(co);
            _coroutines.Add(co);
            if (co.current is WaitForSeconds w) co.until = _time + w.seconds - 1e-6;
            else if (co.current is IEnumerator nested) co.current = StartCoroutine(co.owner, nested);
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            _coroutines.Remove(co);
        }

        private static void Resume(Wait phase)
        {
            foreach (var co in _coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner._destroyed || !co.owner._gameObject.activeInHierarchy)
                {
                    Finish(co);
                    continue;
                }
                if (Ready(co, phase)) Step(co);
            }
        }

        private static bool Ready(Coroutine co, Wait phase)
        {
            switch (co.current)
            {
                case WaitForFixedUpdate _: return phase == Wait.Fixed;
                case WaitForEndOfFrame _: return phase == Wait.EndOfFrame;
            }
            if (phase != Wait.Frame) return false;
            switch (co.current)
            {
                case WaitForSeconds _: return co.frame < _frameCount && _time >= co.until;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine nested: return nested == null || nested.done;
                case AsyncOperation op: return co.frame < _frameCount && op.isDone;
                default: return co.frame < _frameCount;
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in _coroutines.Where(c => c.owner == owner && c.routine == routine).ToList()) Finish(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co)
        {
            if (co != null) Finish(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList()) Finish(co);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object current;
        internal double until;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => !_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> done = () => true;
        public bool isDone => done();
    }
}
