// Stand-in for the Unity player's side of the engine: what the start program and the tests call to run the
// game. Host-facing API (all of it):
//   EngineHost.frame_time                 seconds per frame (default 0.02); Time.fixedDeltaTime is the same
//   EngineHost.reset(data_path)           fresh run: destroys every object (prefabs and kept ones too) without
//                                         messages, clears scenes, coroutines, invokes, input and GUI clicks,
//                                         time 0, timeScale 1, Random.seed 0, network reachable, persistentDataPath
//                                         = data_path (created), PlayerPrefs read from there
//   EngineHost.register_scene(name, build) build() creates the scene's objects (roots may be created inactive
//                                         and activated once filled in: Awake runs when an object first becomes
//                                         active in the hierarchy)
//   EngineHost.load_scene(name)           the scene loaded at once: applied at the start of the next step
//                                         if requested between steps, else at the end of the current frame;
//                                         Application.LoadLevelAsync waits EngineHost.load_seconds (1 s) first
//   EngineHost.step()                     one frame: pending scene load, time advanced, Start of behaviours not
//                                         started yet, FixedUpdate + WaitForFixedUpdate coroutines (once per
//                                         fixed step of scaled time), Update, Invokes, coroutines waiting on
//                                         null/WaitForSeconds, animation and audio, LateUpdate, OnGUI,
//                                         WaitForEndOfFrame coroutines, Destroys, a scene load requested in the
//                                         frame, then one-frame input (keys, mouse button up) cleared; once a
//                                         quit is requested no frame runs
//   EngineHost.run(seconds)               steps for that many seconds of frames (frame_time each), or until quit
//   EngineHost.quit_requested             set by quit() / Application.Quit
//   EngineHost.pause(paused)              OnApplicationPause(paused) to every awoken behaviour of active objects
//   EngineHost.quit()                     OnApplicationQuit likewise, PlayerPrefs saved, quit_requested set
//   EngineHost.send_message(go, method, arg) calls that method by name on every MonoBehaviour of go (with arg,
//                                         or without arguments if the method takes none), e.g. OnTriggerEnter
//   EngineHost.create_prefab(name)        a GameObject outside the scene: never updated nor awoken, not found
//                                         by Find, kept by scene loads; Instantiate of it gives a scene object
//   EngineHost.scene_objects()            every live scene object, children included (kept ones too), in creation order
//   EngineHost.log                        sink of Debug.Log/LogWarning/LogError ("Warning: "/"Error: " prefixes)
//   Input.set_touches() / set_touches(Touch first, params Touch[] more), Input.set_key_down(KeyCode) (one frame),
//   Input.set_mouse(Vector3 position, bool button_up) (button up for one frame);
//   new Touch(fingerId, position, deltaPosition, phase).
//   Application.set_reachability(NetworkReachability); Random.seed settable.
//   GUI.click(label): the GUI.Button with that label drawn in the next frame returns true, once.
//   Animation.AddClip(name, length); new AudioClip(name, length); new Texture(width, height);
//   Collider.size (the box, local units); Camera.orthographicSize and Camera.WorldToScreenPoint
//   (see Camera.cs for the projection).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static bool s_quit_requested;

        public static float frame_time = 0.02f;
        // Seconds of frames a level loaded by Application.LoadLevelAsync takes before it replaces the scene.
        public static float load_seconds = 1f;
        public static Action<string> log = Console.WriteLine;

        public static bool quit_requested
        {
            get { return s_quit_requested; }
        }

        public static void reset(string data_path)
        {
            EngineCore.clear();
            Time.reset();
            Input.reset();
            GUI.reset();
            Random.seed = 0;
            s_quit_requested = false;
            Application.s_loaded_level_name = "";
            Application.set_reachability(NetworkReachability.ReachableViaLocalAreaNetwork);
            Directory.CreateDirectory(data_path);
            Application.s_persistent_data_path = data_path;
            PlayerPrefs.load();
        }

        public static void register_scene(string name, Action build)
        {
            if (!EngineCore.s_scenes.ContainsKey(name))
            {
                EngineCore.s_scene_order.Add(name);
            }
            EngineCore.s_scenes[name] = build;
        }

        public static void load_scene(string name)
        {
            Application.LoadLevelAsync(name);
            EngineCore.s_load_due = 0f;
        }

        public static void step()
        {
            if (s_quit_requested)
            {
                return;
            }
            EngineCore.step(frame_time);
        }

        public static void run(float seconds)
        {
            int frames = (int)Math.Round(seconds / frame_time);
            for (int i = 0; i < frames && !s_quit_requested; i++)
            {
                step();
            }
        }

        public static void pause(bool paused)
        {
            EngineCore.broadcast_all(EngineCore.live_objects(), "OnApplicationPause", paused);
        }

        public static void quit()
        {
            EngineCore.broadcast_all(EngineCore.live_objects(), "OnApplicationQuit");
            PlayerPrefs.Save();
            s_quit_requested = true;
        }

        public static void send_message(GameObject target, string method, object arg)
        {
            foreach (Component c in target.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_destroyed)
                {
                    EngineCore.call(mb, method, new object[] { arg }, true);
                }
            }
        }

        public static GameObject create_prefab(string name)
        {
            GameObject go = new GameObject(name);
            go.m_prefab = true;
            return go;
        }

        public static List<GameObject> scene_objects()
        {
            return EngineCore.live_objects();
        }
    }
}
