// Stand-in for the Unity player's inner loop: the object registry, lifecycle messages found by name,
// coroutines, invokes, end-of-frame destroys and scene loads. EngineHost drives it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class EngineCore
    {
        private sealed class InvokeEntry
        {
            public MonoBehaviour m_owner;
            public string m_method;
            public double m_due;
            public float m_rate;
            public bool m_cancelled;
        }

        private const BindingFlags METHODS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly object[] s_no_args = new object[0];

        internal static List<GameObject> s_objects = new List<GameObject>();
        private static List<Object> s_doomed = new List<Object>();
        private static List<Coroutine> s_coroutines = new List<Coroutine>();
        private static List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        private static Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        internal static List<string> s_scene_order = new List<string>();
        internal static string s_pending_scene;
        internal static float s_load_due;
        internal static int s_frame;
        // Counts the phases of the frames, so that a wait begun in a phase is not resumed by that same phase.
        private static int s_tick;

        internal static void clear()
        {
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components)
                {
                    c.m_destroyed = true;
                }
            }
            s_objects.Clear();
            s_doomed.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_scenes.Clear();
            s_scene_order.Clear();
            s_pending_scene = null;
            s_load_due = 0f;
            s_frame = 0;
            s_tick = 0;
        }

        internal static void register(GameObject go)
        {
            s_objects.Add(go);
        }

        // The scene's objects (not prefabs, not destroyed), in creation order.
        internal static List<GameObject> live_objects()
        {
            List<GameObject> list = new List<GameObject>(s_objects.Count);
            foreach (GameObject go in s_objects)
            {
                if (!go.m_destroyed && !go.is_prefab)
                {
                    list.Add(go);
                }
            }
            return list;
        }

        // ---- Activeness: Awake the first time an object is active in the hierarchy, OnEnable/OnDisable on change.

        internal static void refresh(GameObject go)
        {
            if (go.m_destroyed || go.is_prefab)
            {
                return;
            }
            foreach (Transform t in go.m_transform.all())
            {
                refresh_one(t.m_game_object);
            }
        }

        private static void refresh_one(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                wake(c);
            }
            if (!go.activeInHierarchy || go.m_destroyed)
            {
                foreach (Coroutine co in s_coroutines.ToArray())
                {
                    if (ReferenceEquals(co.m_owner.m_game_object, go))
                    {
                        stop(co);
                    }
                }
            }
        }

        // Awake (once) and OnEnable for a behaviour whose object is active in the scene; OnDisable otherwise.
        internal static void wake(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            GameObject go = c.m_game_object;
            if (mb == null || c.m_destroyed || go.is_prefab)
            {
                return;
            }
            if (go.activeInHierarchy && !go.m_destroyed && !mb.m_awoken)
            {
                mb.m_awoken = true;
                send(mb, "Awake");
            }
            set_live(mb, go.activeInHierarchy && !go.m_destroyed && mb.enabled && mb.m_awoken && !mb.m_destroyed);
        }

        internal static void refresh_enabled(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb != null && mb.m_awoken && !mb.m_destroyed)
            {
                set_live(mb, mb.enabled && mb.m_game_object.activeInHierarchy);
            }
        }

        private static void set_live(MonoBehaviour mb, bool live)
        {
            if (mb.m_live != live)
            {
                mb.m_live = live;
                send(mb, live ? "OnEnable" : "OnDisable");
            }
        }

        // ---- Messages: a method of that name, whatever its access, the most derived declaration first.

        private static MethodInfo find(Type type, string name, int argc)
        {
            (Type, string, int) key = (type, name, argc);
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo no_args = null;
                foreach (MethodInfo m in t.GetMethods(METHODS))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition)
                    {
                        int n = m.GetParameters().Length;
                        if (n == argc)
                        {
                            found = m;
                            break;
                        }
                        if (n == 0)
                        {
                            no_args = m;
                        }
                    }
                }
                found = found ?? no_args;
            }
            s_methods[key] = found;
            return found;
        }

        // Calls the method; an exception is logged with its stack and the frame goes on.
        internal static object call(MonoBehaviour mb, string name, object[] args, bool quiet)
        {
            MethodInfo m = find(mb.GetType(), name, args.Length);
            if (m == null)
            {
                if (!quiet)
                {
                    Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
                }
                return null;
            }
            try
            {
                return m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
            catch (ArgumentException e)
            {
                Debug.LogError(e.ToString());
            }
            return null;
        }

        // A lifecycle message; one written as a coroutine (IEnumerator Start) is started as one.
        internal static void send(MonoBehaviour mb, string name, params object[] args)
        {
            IEnumerator routine = call(mb, name, args, true) as IEnumerator;
            if (routine != null)
            {
                start_coroutine(mb, routine, null);
            }
        }

        // Sends the message to every running behaviour of the scene (Update, LateUpdate...).
        private static void broadcast(string name)
        {
            foreach (GameObject go in live_objects())
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_live && mb.m_started && !mb.m_destroyed)
                    {
                        send(mb, name);
                    }
                }
            }
        }

        // Sends the message to every awoken behaviour of active objects (OnApplicationPause, OnApplicationQuit).
        internal static void broadcast_all(List<GameObject> objects, string name, params object[] args)
        {
            foreach (GameObject go in objects)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_awoken && !mb.m_destroyed && go.activeInHierarchy)
                    {
                        send(mb, name, args);
                    }
                }
            }
        }

        private static void run_starts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (GameObject go in live_objects())
                {
                    foreach (Component c in go.m_components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb.m_live && !mb.m_started && !mb.m_destroyed)
                        {
                            mb.m_started = true;
                            any = true;
                            send(mb, "Start");
                        }
                    }
                }
            }
        }

        // ---- Coroutines.

        internal static Coroutine start_coroutine(MonoBehaviour mb, IEnumerator routine, string method)
        {
            if (mb.m_destroyed || !mb.m_game_object.activeInHierarchy || mb.m_game_object.is_prefab)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_owner = mb;
            co.m_routine = routine;
            co.m_method = method;
            s_coroutines.Add(co);
            advance(co);
            return co;
        }

        private static void advance(Coroutine co)
        {
            bool more;
            try
            {
                more = co.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                more = false;
            }
            if (co.m_done)
            {
                return;
            }
            if (!more)
            {
                stop(co);
                foreach (Coroutine waiter in co.m_waiters)
                {
                    if (!waiter.m_done && waiter.m_wait == Coroutine.Wait.Child)
                    {
                        advance(waiter);
                    }
                }
                return;
            }
            object y = co.m_routine.Current;
            co.m_frame = s_frame;
            co.m_tick = s_tick;
            co.m_wait = Coroutine.Wait.Frame;
            if (y is IEnumerator)
            {
                y = start_coroutine(co.m_owner, (IEnumerator)y, null);
            }
            if (y is WaitForSeconds)
            {
                co.m_wait = Coroutine.Wait.Seconds;
                co.m_until = Time.time + ((WaitForSeconds)y).m_seconds;
            }
            else if (y is WaitForFixedUpdate)
            {
                co.m_wait = Coroutine.Wait.Fixed;
            }
            else if (y is WaitForEndOfFrame)
            {
                co.m_wait = Coroutine.Wait.EndOfFrame;
            }
            else if (y is Coroutine && !((Coroutine)y).m_done)
            {
                co.m_wait = Coroutine.Wait.Child;
                ((Coroutine)y).m_waiters.Add(co);
            }
        }

        private static void stop(Coroutine co)
        {
            co.m_done = true;
            s_coroutines.Remove(co);
        }

        internal static void stop_coroutines(MonoBehaviour mb, string method)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (ReferenceEquals(co.m_owner, mb) && (method == null || co.m_method == method))
                {
                    stop(co);
                }
            }
        }

        // Resumes the coroutines waiting for this point of the frame: null and WaitForSeconds resume from the
        // next frame on; WaitForFixedUpdate and WaitForEndOfFrame at the next such phase.
        private static void resume(bool frame_phase, Coroutine.Wait wait)
        {
            s_tick++;
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done)
                {
                    continue;
                }
                bool due;
                if (frame_phase)
                {
                    due = co.m_frame < s_frame && (co.m_wait == Coroutine.Wait.Frame
                        || (co.m_wait == Coroutine.Wait.Seconds && Time.time + 1e-5f >= co.m_until));
                }
                else
                {
                    due = co.m_wait == wait && co.m_tick < s_tick;
                }
                if (due)
                {
                    advance(co);
                }
            }
        }

        // ---- Invoke by method name, with game time.

        internal static void add_invoke(MonoBehaviour mb, string method, float time, float rate)
        {
            InvokeEntry e = new InvokeEntry();
            e.m_owner = mb;
            e.m_method = method;
            e.m_due = Time.s_time + time;
            e.m_rate = rate;
            s_invokes.Add(e);
        }

        internal static void cancel_invokes(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (ReferenceEquals(e.m_owner, mb) && (method == null || e.m_method == method))
                {
                    e.m_cancelled = true;
                    s_invokes.Remove(e);
                }
            }
        }

        private static void run_invokes()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                while (!e.m_cancelled && Time.s_time + 1e-5 >= e.m_due)
                {
                    if (e.m_rate < 0f)
                    {
                        e.m_cancelled = true;
                        s_invokes.Remove(e);
                    }
                    else
                    {
                        e.m_due += e.m_rate;
                    }
                    call(e.m_owner, e.m_method, s_no_args, false);
                    if (e.m_rate <= 0f)
                    {
                        break;
                    }
                }
            }
        }

        // ---- Destroy: queued, applied at the end of the frame.

        internal static void queue_destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            if (!s_doomed.Contains(obj))
            {
                s_doomed.Add(obj);
            }
        }

        private static void apply_destroys()
        {
            while (s_doomed.Count > 0)
            {
                Object[] doomed = s_doomed.ToArray();
                s_doomed.Clear();
                foreach (Object obj in doomed)
                {
                    destroy_now(obj);
                }
            }
            s_objects.RemoveAll(go => go.m_destroyed);
        }

        internal static void destroy_now(Object obj)
        {
            if (obj.m_destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component c = obj as Component;
                if (c != null)
                {
                    end_component(c);
                    c.m_game_object.m_components.Remove(c);
                }
                obj.m_destroyed = true;
                return;
            }
            List<Transform> all = go.m_transform.all();
            foreach (Transform t in all)
            {
                foreach (Component c in t.m_game_object.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_destroyed)
                    {
                        set_live(mb, false);
                    }
                }
            }
            foreach (Transform t in all)
            {
                foreach (Component c in t.m_game_object.m_components.ToArray())
                {
                    end_component(c);
                }
                t.m_game_object.m_destroyed = true;
            }
            if (go.m_transform.m_parent != null)
            {
                go.m_transform.m_parent.m_children.Remove(go.m_transform);
            }
        }

        private static void end_component(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !mb.m_destroyed)
            {
                set_live(mb, false);
                if (mb.m_awoken)
                {
                    send(mb, "OnDestroy");
                }
                stop_coroutines(mb, null);
                cancel_invokes(mb, null);
            }
            c.m_destroyed = true;
        }

        // ---- Scenes.

        private static void apply_scene_load()
        {
            string name = s_pending_scene;
            s_pending_scene = null;
            Action build;
            if (!s_scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject go in live_objects())
            {
                if (go.m_transform.m_parent == null && !go.m_kept)
                {
                    destroy_now(go);
                }
            }
            apply_destroys();
            Application.s_loaded_level_name = name;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
            List<GameObject> kept = new List<GameObject>();
            foreach (GameObject go in live_objects())
            {
                if (go.m_transform.root_object().m_kept)
                {
                    kept.Add(go);
                }
            }
            broadcast_all(kept, "OnLevelWasLoaded", s_scene_order.IndexOf(name));
            // The load belongs to the end of a frame: what the new scene destroyed in Awake goes now.
            apply_destroys();
        }

        // ---- One frame.

        internal static void step(float frame_time)
        {
            if (s_pending_scene != null && Time.realtimeSinceStartup >= s_load_due)
            {
                apply_scene_load();
            }
            s_frame++;
            Time.advance(frame_time);
            run_starts();
            Time.s_fixed_pending += Time.deltaTime;
            while (Time.s_fixed_pending + 1e-5 >= Time.fixedDeltaTime)
            {
                Time.s_fixed_pending -= Time.fixedDeltaTime;
                Time.s_in_fixed = true;
                broadcast("FixedUpdate");
                resume(false, Coroutine.Wait.Fixed);
                Time.s_in_fixed = false;
            }
            broadcast("Update");
            run_invokes();
            resume(true, Coroutine.Wait.Frame);
            foreach (GameObject go in live_objects())
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.m_components.ToArray())
                    {
                        if (!(c is Behaviour) || ((Behaviour)c).enabled)
                        {
                            c.engine_update();
                        }
                    }
                }
            }
            broadcast("LateUpdate");
            // OnGUI is sent once per frame here, whereas Unity calls it at least twice per frame
            // (a layout and a repaint event) and again for each input event.
            broadcast("OnGUI");
            GUI.end_frame();
            resume(false, Coroutine.Wait.EndOfFrame);
            apply_destroys();
            if (s_pending_scene != null && Time.realtimeSinceStartup >= s_load_due)
            {
                apply_scene_load();
            }
            Input.end_frame();
        }
    }
}
