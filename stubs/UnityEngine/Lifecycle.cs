// Stand-in for Unity's script lifecycle: the messages Awake, OnEnable, Start, Update, LateUpdate,
// OnDisable and OnDestroy, found by reflection on public or private methods as Unity does.
// OnValidate is an editor message and is never sent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private sealed class Messages
        {
            /// <summary>
            /// Only these seven messages are looked up. FixedUpdate and OnApplicationQuit, which
            /// Unity sends, are never called in this stub.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
        }

        private static readonly Dictionary<Type, Messages> Cache = new();
        internal static readonly List<MonoBehaviour> PendingStarts = new();

        private static Messages For(Type type)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(type, out var m)) return m;
                return Cache[type] = new Messages
                {
                    Awake = Find(type, "Awake"), OnEnable = Find(type, "OnEnable"), Start = Find(type, "Start"),
                    Update = Find(type, "Update"), LateUpdate = Find(type, "LateUpdate"),
                    OnDisable = Find(type, "OnDisable"), OnDestroy = Find(type, "OnDestroy"),
                };
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) return method;
            }
            return null;
        }

        // Exceptions thrown by a message are logged and the frame goes on, as in Unity.
        private static object Send(MonoBehaviour mb, MethodInfo method)
        {
            if (method == null) return null;
            try
            {
                return method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // While a scene loads, Awake and OnEnable wait until every object of the scene exists.
        internal static List<MonoBehaviour> Loading;

        internal static void Activate(MonoBehaviour mb)
        {
            if (Loading != null)
            {
                if (!Loading.Contains(mb)) Loading.Add(mb);
                return;
            }
            var m = For(mb.GetType());
            if (!mb.Awoken)
            {
                mb.Awoken = true;
                Send(mb, m.Awake);
            }
            if (mb.enabled && !mb.OnEnableCalled && !mb.IsDestroyed && mb.gameObject.activeInHierarchy) Enable(mb, m);
        }

        private static void Enable(MonoBehaviour mb, Messages m)
        {
            mb.OnEnableCalled = true;
            Send(mb, m.OnEnable);
            if (!mb.Started && !mb.StartQueued)
            {
                mb.StartQueued = true;
                PendingStarts.Add(mb);
            }
        }

        internal static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.OnEnableCalled) return;
            mb.OnEnableCalled = false;
            Send(mb, For(mb.GetType()).OnDisable);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.Awoken || !mb.gameObject.activeInHierarchy || mb.IsDestroyed) return;
            if (mb.enabled && !mb.OnEnableCalled) Enable(mb, For(mb.GetType()));
            else if (!mb.enabled) Deactivate(mb);
        }

        // Walks the hierarchy under `root` after its activeSelf or parent changed.
        internal static void HierarchyActivityChanged(GameObject root, bool wasActiveInHierarchy)
        {
            bool isActive = root.activeInHierarchy;
            if (isActive == wasActiveInHierarchy) return;
            foreach (var go in Hierarchy(root).Where(g => g.activeSelf || g == root).ToList())
            {
                if (isActive && !go.activeInHierarchy) continue;
                foreach (var mb in go.Components.OfType<MonoBehaviour>().ToList())
                {
                    if (isActive) Activate(mb);
                    else
                    {
                        Deactivate(mb);
                        Coroutines.StopAll(mb);
                    }
                }
            }
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.Children.ToList())
                foreach (var go in Hierarchy(child.gameObject)) yield return go;
        }

        internal static void RunPendingStarts()
        {
            while (PendingStarts.Count > 0)
            {
                var batch = PendingStarts.ToList();
                PendingStarts.Clear();
                foreach (var mb in batch)
                {
                    mb.StartQueued = false;
                    if (mb.IsDestroyed || mb.Started || !mb.OnEnableCalled) continue;
                    mb.Started = true;
                    if (Send(mb, For(mb.GetType()).Start) is IEnumerator routine) mb.StartCoroutine(routine);
                }
            }
        }

        internal static void RunUpdate(bool late)
        {
            foreach (var go in PlayerLoopHost.SceneObjects.ToList())
            {
                if (go.IsDestroyed || !go.activeInHierarchy) continue;
                foreach (var mb in go.Components.OfType<MonoBehaviour>().ToList())
                {
                    var method = late ? For(mb.GetType()).LateUpdate : For(mb.GetType()).Update;
                    if (method != null && mb.Started && mb.OnEnableCalled && !mb.IsDestroyed) Send(mb, method);
                }
            }
        }

        // OnDisable then OnDestroy for a component that was once awake; a GameObject takes its
        // children and components with it.
        internal static void Destroy(Object obj)
        {
            // Teardown happens during this call, OnDisable and OnDestroy included. Unity's
            // Object.Destroy puts it off until after the current Update loop.
            if (obj.IsDestroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = Hierarchy(go).ToList();
                    foreach (var g in all)
                        foreach (var mb in g.Components.OfType<MonoBehaviour>().ToList())
                            Deactivate(mb);
                    foreach (var g in all)
                        foreach (var c in g.Components.ToList())
                            DestroyComponent(c);
                    go.transform.DetachFromParent();
                    foreach (var g in all)
                    {
                        g.IsDestroyed = true;
                        PlayerLoopHost.SceneObjects.Remove(g);
                    }
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m) Deactivate(m);
                    DestroyComponent(c);
                    c.gameObject.Components.Remove(c);
                    break;
                default:
                    obj.IsDestroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.IsDestroyed) return;
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                if (mb.Awoken) Send(mb, For(mb.GetType()).OnDestroy);
            }
            c.IsDestroyed = true;
        }
    }
}
