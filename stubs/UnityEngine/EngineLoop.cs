// Stand-in for the Unity player's frame loop: scene registry, MonoBehaviour messages called by name, coroutines,
// Destroy, fixed-step time, focus and quit. Working replacement; the start (host/) and tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FRAME_TIME = 1f / 60f;

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Behaviour> s_live = new List<Behaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        static readonly List<Action> s_posted = new List<Action>();
        static float s_fixedAccumulator;
        static bool s_quitRequested;

        /// <summary>Errors and exceptions logged since the last Reset (Unity logs them and goes on).</summary>
        public static readonly List<string> Errors = new List<string>();

        public static int FrameCount { get; private set; }

        public static bool HasQuit { get; private set; }

        /// <summary>Clears the scene, the clock, input, the current language and the logged errors.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go, false);
                }
            }
            s_objects.Clear();
            s_live.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_posted.Clear();
            s_fixedAccumulator = 0f;
            s_quitRequested = false;
            HasQuit = false;
            FrameCount = 0;
            Time.ResetClock();
            Input.ResetState();
            I2.Loc.LocalizationManager.ResetState();
            Errors.Clear();
            Debug.Recent.Clear();
        }

        #region Registry

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
        }

        internal static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in s_objects)
            {
                if (!go.m_destroyed && go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        /// <summary>Every live component of type T in the scene, in creation order.</summary>
        public static List<T> FindAll<T>(bool includeInactive = false) where T : Component
        {
            List<T> list = new List<T>();
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.m_destroyed && (includeInactive || go.activeInHierarchy))
                {
                    list.AddRange(go.GetComponents<T>());
                }
            }
            return list;
        }

        #endregion

        #region Messages

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.FullName + ":" + name + ":" + argCount;
            if (s_methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            s_methods[key] = found;
            return found;
        }

        internal static object SendMessage(Component target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, args);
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

        /// <summary>Calls a message on every live, enabled behaviour, as the player does for application events.</summary>
        public static void Broadcast(string name, params object[] args)
        {
            foreach (Behaviour b in s_live.ToArray())
            {
                if (IsRunning(b))
                {
                    SendMessage(b, name, args);
                }
            }
        }

        static bool IsRunning(Behaviour b)
        {
            return !b.m_destroyed && b.m_enabled && b.m_gameObject != null && b.m_gameObject.activeInHierarchy;
        }

        internal static void Activate(Component c)
        {
            if (c is Behaviour b)
            {
                if (!s_live.Contains(b))
                {
                    s_live.Add(b);
                }
                if (!b.m_awoken)
                {
                    b.m_awoken = true;
                    SendMessage(b, "Awake");
                }
                if (!b.m_destroyed && b.m_enabled && !b.m_onEnableCalled && b.m_gameObject.activeInHierarchy)
                {
                    b.m_onEnableCalled = true;
                    SendMessage(b, "OnEnable");
                }
            }
        }

        static void Deactivate(Component c)
        {
            if (c is Behaviour b && b.m_onEnableCalled)
            {
                b.m_onEnableCalled = false;
                SendMessage(b, "OnDisable");
            }
        }

        internal static void SetEnabledState(Behaviour b, bool enabled)
        {
            if (enabled)
            {
                Activate(b);
            }
            else
            {
                Deactivate(b);
            }
        }

        /// <summary>Awake/OnEnable (or OnDisable) for a subtree whose active-in-hierarchy state just changed.</summary>
        internal static void OnHierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (go.m_activeSelf == false && nowActive)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed)
                {
                    continue;
                }
                if (nowActive)
                {
                    if (!go.activeInHierarchy)
                    {
                        return;
                    }
                    Activate(c);
                }
                else
                {
                    Deactivate(c);
                }
            }
            if (!nowActive)
            {
                StopCoroutines(go);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                if (child.m_gameObject.m_activeSelf)
                {
                    OnHierarchyActiveChanged(child.m_gameObject, nowActive);
                }
            }
        }

        #endregion

        #region Destroy

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            DestroyNow(obj, true);
        }

        static void DestroyNow(Object obj, bool callMessages)
        {
            if (Object.IsDead(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.m_transform.m_children.ToArray())
                {
                    DestroyNow(child.m_gameObject, callMessages);
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    DestroyComponent(c, callMessages);
                }
                if (go.m_transform.m_parent != null)
                {
                    go.m_transform.m_parent.m_children.Remove(go.m_transform);
                }
                go.m_destroyed = true;
                s_objects.Remove(go);
            }
            else if (obj is Transform t)
            {
                // Destroying a Transform destroys its whole game object here, whereas Unity
                // refuses and logs an error telling the caller to destroy the game object instead.
                DestroyNow(t.m_gameObject, callMessages);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, callMessages);
                c.m_gameObject.m_components.Remove(c);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        static void DestroyComponent(Component c, bool callMessages)
        {
            if (c.m_destroyed)
            {
                return;
            }
            if (callMessages)
            {
                Deactivate(c);
                if (c is Behaviour b && b.m_awoken)
                {
                    SendMessage(b, "OnDestroy");
                }
            }
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
            }
            c.m_destroyed = true;
            if (c is Behaviour live)
            {
                s_live.Remove(live);
            }
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_owner = owner;
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            // The first step runs at once, as in Unity, but one started during Update that yields
            // null is stepped again by this frame's RunCoroutines. Unity resumes it only on the
            // next frame.
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null)
            {
                co.m_done = true;
                s_coroutines.Remove(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_owner == (object)owner)
                {
                    StopCoroutine(co);
                }
            }
        }

        static void StopCoroutines(GameObject go)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_owner.m_gameObject == go)
                {
                    StopCoroutine(co);
                }
            }
        }

        static void Step(Coroutine co)
        {
            co.m_waitUntil = -1f;
            co.m_waitFor = null;
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(co);
                    return;
                }
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0)
                    {
                        StopCoroutine(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.m_stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait)
                {
                    co.m_waitUntil = Time.time + wait.m_seconds;
                }
                else if (current is Coroutine other)
                {
                    co.m_waitFor = other;
                }
                // Any other yielded value, such as WaitForEndOfFrame or WaitForFixedUpdate, acts
                // like null here and resumes on the next RunCoroutines after Update. Unity resumes
                // WaitForEndOfFrame at the end of the same frame and WaitForFixedUpdate after the
                // next FixedUpdate.
                return;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done)
                {
                    continue;
                }
                if (Object.IsDead(co.m_owner) || !co.m_owner.m_gameObject.activeInHierarchy)
                {
                    StopCoroutine(co);
                    continue;
                }
                if (co.m_waitFor != null && !co.m_waitFor.m_done)
                {
                    continue;
                }
                if (co.m_waitUntil >= 0f && Time.time < co.m_waitUntil)
                {
                    continue;
                }
                Step(co);
            }
        }

        #endregion

        #region Frame

        /// <summary>Runs one frame: Start, FixedUpdate with physics, Update, coroutines, LateUpdate, rendering callbacks, destroys.</summary>
        public static void Frame()
        {
            if (HasQuit)
            {
                return;
            }
            FrameCount++;
            // Each frame advances the clock by exactly FRAME_TIME, however long the frame really
            // took, where Unity measures the real time between frames.
            Time.Advance(FRAME_TIME);

            foreach (Behaviour b in s_live.ToArray())
            {
                if (!b.m_started && IsRunning(b))
                {
                    b.m_started = true;
                    SendMessage(b, "Start");
                }
            }

            s_fixedAccumulator += Time.deltaTime;
            // The catch-up loop has no cap, unlike Unity, which limits how many fixed steps one
            // frame may run through Time.maximumDeltaTime.
            while (s_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Call("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }

            Call("Update");
            RunPosted();
            RunCoroutines();
            Call("LateUpdate");

            foreach (Camera cam in FindAll<Camera>())
            {
                if (cam.enabled)
                {
                    foreach (MonoBehaviour mb in cam.GetComponents<MonoBehaviour>())
                    {
                        if (IsRunning(mb))
                        {
                            SendMessage(mb, "OnPostRender");
                        }
                    }
                }
            }

            foreach (KeyValuePair<Object, float> pending in s_destroyQueue.ToArray())
            {
                if (pending.Value <= Time.time)
                {
                    s_destroyQueue.Remove(pending);
                    DestroyNow(pending.Key, true);
                }
            }

            Input.EndFrame();

            if (s_quitRequested)
            {
                Broadcast("OnApplicationQuit");
                PlayerPrefs.Save();
                HasQuit = true;
            }
        }

        /// <summary>Runs an action on the next frame, after Update: how stand-ins for servers and SDKs call back.</summary>
        public static void Post(Action action)
        {
            s_posted.Add(action);
        }

        static void RunPosted()
        {
            Action[] due = s_posted.ToArray();
            s_posted.Clear();
            foreach (Action action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static void Call(string message)
        {
            foreach (Behaviour b in s_live.ToArray())
            {
                if (b.m_started && IsRunning(b))
                {
                    SendMessage(b, message);
                }
            }
        }

        /// <summary>Runs frames for the given seconds of unscaled time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.CeilToInt(seconds / FRAME_TIME);
            for (int i = 0; i < frames && !HasQuit; i++)
            {
                Frame();
            }
        }

        /// <summary>The app loses (false) or regains (true) focus, as on Android: pause and focus messages.</summary>
        public static void SetFocus(bool focus)
        {
            if (focus)
            {
                Broadcast("OnApplicationPause", false);
                Broadcast("OnApplicationFocus", true);
            }
            else
            {
                Broadcast("OnApplicationFocus", false);
                Broadcast("OnApplicationPause", true);
            }
        }

        internal static void RequestQuit()
        {
            s_quitRequested = true;
        }

        #endregion
    }
}
