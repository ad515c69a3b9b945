// Stand-in for the Unity engine (not available here): the player loop, messages, object registry,
// Instantiate/Destroy, and the scene-data stand-in that fills serialized fields when a component is added.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        // How many blank children an array or list field of engine objects gets.
        public const int ArrayFillCount = 5;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        private static readonly List<Invocation> invocations = new List<Invocation>();
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Assembly engineAssembly = typeof(Engine).Assembly;
        private static readonly MainThreadContext context = new MainThreadContext();

        public static Thread MainThread { get; private set; }

        public static int FrameCount { get; private set; }

        public static bool QuitRequested { get; internal set; }

        private sealed class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float at;
            public float repeat;
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == MainThread) d(state);
                else
                {
                    using var done = new ManualResetEventSlim();
                    posted.Enqueue(() =>
                    {
                        try { d(state); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
            }
        }

        // Makes the calling thread the player's thread: awaits continue on it, as in Unity.
        public static void Init()
        {
            foreach (var go in Roots().ToArray()) DestroyNow(go);
            lock (invocations) invocations.Clear();
            lock (pendingDestroy) pendingDestroy.Clear();
            QuitRequested = false;
            MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Reset();
        }

        // Stand-in only: a prefab asset (not in the scene, never awake) that Instantiate copies; fields its
        // components leave null are filled in each copy, as the scene-data stand-in does.
        public static GameObject NewPrefab(string name) => new GameObject(name, true);

        // Queues an action to run on the player's thread in the next frame.
        public static void Post(Action action) => posted.Enqueue(action);

        internal static void Register(GameObject go)
        {
            lock (objects) objects.Add(go);
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            lock (objects) return objects.Where(o => !o.destroyed).ToArray();
        }

        internal static IEnumerable<GameObject> Roots() => AllObjects().Where(o => o.transform.parentField == null);

        internal static void Reparented(GameObject go)
        {
        }

        public static IEnumerable<T> Find<T>(bool includeInactive) where T : Object
        {
            foreach (var go in AllObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) yield return g;
                foreach (var c in go.components.ToArray())
                {
                    if (c is T t && !c.destroyed) yield return t;
                }
            }
        }

        internal static Transform TransformOf(Object o) => o is GameObject g ? g.transform : ((Component)o).transform;

        private static MethodInfo Method(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name);
                    if (m != null) break;
                }
                methodCache[(type, name)] = m;
                return m;
            }
        }

        // Sends a Unity message (Awake, Start, OnEnable...) to a component; exceptions are logged as Unity does.
        public static object Send(Component c, string message, object[] args = null)
        {
            var m = Method(c.GetType(), message);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                var callArgs = ps.Length == 0 ? null : args ?? new object[ps.Length];
                var result = m.Invoke(c, callArgs);
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type.IsAbstract) type = ConcreteType(type);
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = go;
            go.components.Add(c);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1 })
                {
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
                }
            }
            if (!go.isAsset) FillSerializedFields(c);
            if (c is MonoBehaviour mb && go.activeInHierarchy) Wake(mb);
            return c;
        }

        private static Type ConcreteType(Type type) =>
            type.Assembly.GetTypes().FirstOrDefault(t => type.IsAssignableFrom(t) && !t.IsAbstract && t.IsClass) ?? type;

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.owner.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour mb)) continue;
                if (active) Wake(mb);
                else
                {
                    if (mb.awoken && mb.enabled) Send(mb, "OnDisable");
                    mb.StopAllCoroutines();
                }
                if (active && !go.activeInHierarchy) return;
            }
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.owner.activeSelfField && !child.destroyed) ActiveChanged(child.owner, active);
            }
        }

        internal static void DontDestroy(Object target)
        {
            var t = TransformOf(target);
            t.root.owner.dontDestroy = true;
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null)) return;
            lock (pendingDestroy) pendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) ActiveChanged(go, false);
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.owner);
                foreach (var c in go.components.ToArray()) DestroyComponent(c, false);
                go.transform.parentField?.children.Remove(go.transform);
                go.destroyed = true;
                lock (objects) objects.Remove(go);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, true);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c, bool disable)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (disable && mb.awoken && mb.enabled && c.owner.activeInHierarchy) Send(mb, "OnDisable");
                mb.StopAllCoroutines();
                CancelInvoke(mb, null);
                if (mb.awoken) Send(mb, "OnDestroy");
            }
            c.destroyed = true;
            if (!(c is Transform)) c.owner.components.Remove(c);
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            lock (invocations) invocations.Add(new Invocation { target = target, method = method, at = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            lock (invocations) invocations.RemoveAll(i => i.target == target && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            lock (invocations) return invocations.Any(i => ReferenceEquals(i.target, target) && (method == null || i.method == method));
        }

        // One frame of the player loop: Start, Update, coroutines, Invoke, LateUpdate, then destruction and scene loads.
        public static void Tick()
        {
            FrameCount++;
            Time.Advance();
            Input.NextFrame();
            while (posted.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            var behaviours = Find<MonoBehaviour>(false).ToArray();
            foreach (var mb in behaviours)
            {
                if (!mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            foreach (var mb in behaviours)
            {
                if (mb.started && mb.isActiveAndEnabled) Send(mb, "Update");
            }
            foreach (var mb in Find<MonoBehaviour>(true).ToArray())
            {
                foreach (var co in mb.coroutines.ToArray()) co.Step();
            }
            Invocation[] due;
            lock (invocations) due = invocations.Where(i => i.at <= Time.time).ToArray();
            foreach (var inv in due)
            {
                if (inv.repeat >= 0) inv.at = Time.time + Math.Max(inv.repeat, 0.001f);
                else
                {
                    lock (invocations) invocations.Remove(inv);
                }
                if (inv.target.destroyed || inv.target.owner == null) continue;
                var m = Method(inv.target.GetType(), inv.method);
                if (m == null) Debug.LogError($"Trying to Invoke method: {inv.target.GetType().Name}.{inv.method} couldn't be called.");
                else Send(inv.target, inv.method);
            }
            foreach (var mb in behaviours)
            {
                if (mb.started && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
            }
            (Object obj, float at)[] dying;
            lock (pendingDestroy)
            {
                dying = pendingDestroy.Where(p => p.at <= Time.time).ToArray();
                pendingDestroy.RemoveAll(p => p.at <= Time.time);
            }
            foreach (var d in dying) DestroyNow(d.obj);
            SceneManagement.SceneManager.LoadPending();
        }

        // Sends OnApplicationQuit to every live behaviour, as Unity does when the player closes.
        public static void Quit()
        {
            foreach (var mb in Find<MonoBehaviour>(true).ToArray()) Send(mb, "OnApplicationQuit");
        }

        // Sends OnApplicationFocus to every active behaviour.
        public static void Focus(bool focus)
        {
            foreach (var mb in Find<MonoBehaviour>(false).ToArray()) Send(mb, "OnApplicationFocus", new object[] { focus });
        }

        // Destroys every scene object that is not kept with DontDestroyOnLoad.
        internal static void UnloadScene()
        {
            foreach (var root in Roots().ToArray())
            {
                if (!root.dontDestroy) DestroyNow(root);
            }
        }

        // ---- Scene data stand-in ----

        private static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) yield return f;
                }
            }
        }

        private static bool IsEngineObject(Type t) => typeof(Object).IsAssignableFrom(t);

        private static void FillSerializedFields(Component c)
        {
            foreach (var f in SerializedFields(c.GetType()))
            {
                if (f.GetValue(c) != null) continue;
                var ft = f.FieldType;
                try
                {
                    var value = FillValue(c, ft, f.Name);
                    if (value != null) f.SetValue(c, value);
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[Engine] could not fill {c.GetType().Name}.{f.Name}: {e.Message}");
                }
            }
        }

        private static object FillValue(Component c, Type ft, string fieldName)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray)
            {
                var et = ft.GetElementType();
                var items = FillItems(c, et, fieldName);
                var arr = Array.CreateInstance(et, items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = ft.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(ft);
                foreach (var item in FillItems(c, et, fieldName)) list.Add(item);
                return list;
            }
            if (IsEngineObject(ft)) return FillObject(c, ft, fieldName, true);
            if (ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null
                && !ft.Namespace?.StartsWith("System") == true)
            {
                return Activator.CreateInstance(ft);
            }
            return null;
        }

        private static List<object> FillItems(Component c, Type et, string fieldName)
        {
            var items = new List<object>();
            if (!IsEngineObject(et)) return items;
            for (int i = 0; i < ArrayFillCount; i++)
            {
                var item = FillObject(c, et, $"{fieldName}{i}", false);
                if (item == null) break;
                items.Add(item);
            }
            return items;
        }

        private static object FillObject(Component c, Type ft, string fieldName, bool reuse)
        {
            if (ft == typeof(GameObject)) return NewChild(c, fieldName);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                bool engineType = ft.Assembly == engineAssembly;
                if (!engineType && reuse)
                {
                    // Only the same scene's instance: a scene cannot reference the objects kept with DontDestroyOnLoad.
                    bool kept = c.transform.root.gameObject.dontDestroy;
                    var existing = Find<Component>(true).FirstOrDefault(x => ft.IsInstanceOfType(x) && x.transform.root.gameObject.dontDestroy == kept);
                    if (existing != null) return existing;
                }
                if (ft.IsAbstract)
                {
                    if (!engineType) return null;
                    ft = ConcreteType(ft);
                }
                var child = NewChild(c, fieldName);
                if (ft == typeof(Transform) || ft == typeof(RectTransform)) return child.transform;
                return child.AddComponent(ft);
            }
            if (ft.IsAbstract) return null;
            var asset = (Object)Activator.CreateInstance(ft, true);
            asset.name = fieldName;
            return asset;
        }

        private static GameObject NewChild(Component c, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(c.transform, false);
            return go;
        }

        // ---- Instantiate: a deep copy of the hierarchy with references inside it pointed at the copies ----

        internal static Object Clone(Object original, Transform parent, bool worldSpace)
        {
            if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyHierarchy(sourceGo, map);
            copy.activeSelfField = false;
            copy.name = sourceGo.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, worldSpace);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
            }
            foreach (var pair in map.ToArray())
            {
                if (pair.Value is Component dst && !(dst is Transform)) FillSerializedFields(dst);
            }
            copy.SetActive(sourceGo.activeSelfField);
            if (!copy.activeSelfField) copy.activeSelfField = false;
            return map[original];
        }

        private static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag };
            go.activeSelfField = src.activeSelfField;
            map[src] = go;
            map[src.transform] = go.transform;
            var st = (RectTransform)src.transform;
            var dt = (RectTransform)go.transform;
            dt.localPosition = st.localPosition;
            dt.localScale = st.localScale;
            dt.localRotation = st.localRotation;
            dt.sizeDelta = st.sizeDelta;
            dt.anchorMin = st.anchorMin;
            dt.anchorMax = st.anchorMax;
            dt.pivot = st.pivot;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.owner = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.children.ToArray())
            {
                if (child.destroyed) continue;
                var cc = CopyHierarchy(child.owner, map);
                cc.transform.parentField = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        private static IEnumerable<FieldInfo> CopiedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsLiteral || f.IsNotSerialized) continue;
                    if (t.Assembly == engineAssembly || IsSerialized(f)) yield return f;
                }
            }
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (var f in CopiedFields(src.GetType()))
            {
                var v = f.GetValue(src);
                f.SetValue(dst, Remap(v, map));
            }
            if (src is Behaviour sb && dst is Behaviour db && !sb.enabled) typeof(Behaviour).GetField("enabledField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(db, false);
        }

        private static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                    return na;
                case IList l when l.GetType().IsGenericType && l.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var item in l) nl.Add(Remap(item, map));
                    return nl;
                default:
                    return v;
            }
        }
    }
}
