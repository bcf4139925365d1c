using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// The Unity player's part: the game's scenes registered by name, the engine run in fixed frames, and what
// the player, the phone and the physics engine give the game, as calls.
public static class Host
{
    // The scenes a first run passes through before the game is up.
    static readonly string[] s_start_scenes = { "Boot", "Loading" };
    // The machine's trigger volumes an item can lie in, and how long the physics engine goes on reporting after an
    // item was put in one.
    static readonly string[] s_volumes = { "PrizeBox", "PrizeStuckDetector", "ItemCatcher" };
    const float REPORT_SECONDS = 1f;

    // Starts the game with its data folder: Boot, then Loading, then the first scene it loads (at most 30 s).
    public static void start(string data_path)
    {
        boot(data_path);
        for (float t = 0f; t < 30f && !EngineHost.quit_requested; t += EngineHost.frame_time)
        {
            EngineHost.step();
            if (Array.IndexOf(s_start_scenes, Application.loadedLevelName) < 0)
            {
                break;
            }
        }
        EngineHost.run(1f);
    }

    // A fresh engine on the data folder with the game's scenes, "Boot" to be loaded by the next frame.
    public static void boot(string data_path)
    {
        EngineHost.reset(data_path);
        ScriptReload.reload();
        scene("Boot", MenuScenes.boot);
        scene("Loading", MenuScenes.loading);
        scene("Clawz_MainScreen", MenuScenes.main_screen);
        scene("Clawz_Arcade", () => MachineScene.build(0));
        scene("Clawz_Space", () => MachineScene.build(1));
        EngineHost.load_scene("Boot");
    }

    // A scene registered by name; its loading shows in the log.
    static void scene(string name, Action build)
    {
        EngineHost.register_scene(name, () =>
        {
            EngineHost.log("[Host] scene " + name);
            build();
        });
    }

    // True until the game or the player quits.
    public static bool running
    {
        get { return !EngineHost.quit_requested; }
    }

    public static void wait(float seconds)
    {
        EngineHost.run(seconds);
    }

    // A tap on the EZ GUI control of that name (a clone's by its prefab's name too), else a touch on the object
    // of that name in the scene: a screen texture (the cheat button) or an object in the machine (what the
    // tractor beam and toss powers wait for). False when neither is there.
    public static bool tap(string name)
    {
        if (EZGUIHost.send(name, POINTER_INFO.INPUT_EVENT.TAP, Vector3.zero, Vector3.zero)
            || EZGUIHost.send(name + "(Clone)", POINTER_INFO.INPUT_EVENT.TAP, Vector3.zero, Vector3.zero))
        {
            EngineHost.step();
            return true;
        }
        GameObject target = find(name);
        if (!target)
        {
            return false;
        }
        // A screen texture is touched at its middle, an object in the machine where the camera shows it.
        GUITexture texture = target.GetComponent<GUITexture>();
        Vector3 point = Vector3.zero;
        if (texture)
        {
            Rect inset = texture.pixelInset;
            Vector3 p = target.transform.position;
            point = new Vector3(p.x * Screen.width + inset.x + inset.width * 0.5f, p.y * Screen.height + inset.y + inset.height * 0.5f, 0f);
        }
        else if (Camera.main)
        {
            point = Camera.main.WorldToScreenPoint(target.transform.position);
        }
        Input.set_mouse(point, false);
        Input.set_touches(new Touch(0, point, Vector2.zero, TouchPhase.Began));
        EngineHost.step();
        Input.set_touches(new Touch(0, point, Vector2.zero, TouchPhase.Ended));
        EngineHost.step();
        Input.set_touches();
        return true;
    }

    // A swipe across the control of that name: pressed, then released dx world units away.
    public static bool swipe(string name, float dx)
    {
        bool pressed = EZGUIHost.send(name, POINTER_INFO.INPUT_EVENT.PRESS, Vector3.zero, Vector3.zero);
        bool released = pressed && EZGUIHost.send(name, POINTER_INFO.INPUT_EVENT.RELEASE, new Vector3(dx, 0f, 0f), new Vector3(dx, 0f, 0f));
        EngineHost.step();
        return released;
    }

    // A finger dragged dx, dy pixels across the screen over the given seconds, then lifted.
    public static void drag(float dx, float dy, float seconds)
    {
        Vector2 position = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        Input.set_touches(new Touch(0, position, Vector2.zero, TouchPhase.Began));
        EngineHost.step();
        int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / EngineHost.frame_time));
        Vector2 delta = new Vector2(dx / frames, dy / frames);
        for (int i = 0; i < frames; i++)
        {
            position += delta;
            Input.set_touches(new Touch(0, position, delta, TouchPhase.Moved));
            EngineHost.step();
        }
        Input.set_touches(new Touch(0, position, Vector2.zero, TouchPhase.Ended));
        EngineHost.step();
        Input.set_touches();
    }

    // The phone's Escape (back) or Menu key, pressed for one frame.
    public static void key(KeyCode code)
    {
        Input.set_key_down(code);
        EngineHost.step();
    }

    // The phone sends the game to the background (no frames run until resume or wait).
    public static void pause()
    {
        EngineHost.pause(true);
    }

    // The game comes back to the foreground and runs a frame.
    public static void resume()
    {
        EngineHost.pause(false);
        EngineHost.step();
    }

    // Quits as the phone would: OnApplicationQuit, then PlayerPrefs saved.
    public static void quit()
    {
        EngineHost.quit();
    }

    // The network on or off.
    public static void net(bool on)
    {
        Application.set_reachability(on ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable);
        EngineHost.step();
    }

    // A click on the cheat menu's button of that label.
    public static void cheat(string label)
    {
        GUI.click(label);
        EngineHost.step();
    }

    // The physics engine reporting the claw's trigger touching the item of that name.
    public static bool touch(string item_name)
    {
        return trigger(item_name, "Claw");
    }

    // The physics engine reporting the magnet power's hit box (under the claw, on while the power is) touching
    // the item of that name.
    public static bool magnet(string item_name)
    {
        return trigger(item_name, "MagnetHitBox");
    }

    // The physics engine reporting the item of that name falling into the prize box.
    public static bool bin(string item_name)
    {
        return lie_in(item_name, "PrizeBox", 0f);
    }

    // The physics engine reporting the item of that name falling out of the machine onto the item catcher.
    public static bool fall(string item_name)
    {
        return lie_in(item_name, "ItemCatcher", 0f);
    }

    // The physics engine reporting the item of that name lying in the prize stuck detector for that many seconds.
    public static bool stuck(string item_name, float seconds)
    {
        return lie_in(item_name, "PrizeStuckDetector", seconds);
    }

    // The item put in the trigger volume of that name, then the physics engine's reports each fixed frame for
    // seconds and REPORT_SECONDS more, or until the item leaves play: OnTriggerEnter as it comes into one of the
    // machine's volumes, OnTriggerStay while it stays there.
    static bool lie_in(string item_name, string volume, float seconds)
    {
        GameObject item = find(item_name);
        GameObject target = find(volume);
        if (!item || !target)
        {
            return false;
        }
        item.transform.position = target.transform.position;
        bool[] inside = new bool[s_volumes.Length];
        for (float t = 0f; t < seconds + REPORT_SECONDS && item && item.active; t += EngineHost.frame_time)
        {
            for (int i = 0; i < s_volumes.Length && item && item.active; i++)
            {
                Collider collider = find(s_volumes[i]).collider;
                Vector3 p = item.transform.position;
                Vector3 min = collider.bounds.min;
                Vector3 max = collider.bounds.max;
                bool was_inside = inside[i];
                inside[i] = p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
                if (inside[i])
                {
                    EngineHost.send_message(item, was_inside ? "OnTriggerStay" : "OnTriggerEnter", collider);
                }
            }
            EngineHost.step();
        }
        return true;
    }

    // OnTriggerEnter sent to the item with the active collider tagged tag.
    static bool trigger(string item_name, string tag)
    {
        GameObject item = find(item_name);
        Collider collider = null;
        foreach (GameObject go in EngineHost.scene_objects())
        {
            if (go.active && go.tag == tag && go.collider)
            {
                collider = go.collider;
                break;
            }
        }
        if (!item || !collider)
        {
            return false;
        }
        EngineHost.send_message(item, "OnTriggerEnter", collider);
        EngineHost.step();
        return true;
    }

    // The active scene object of that name (an item's clone by its prefab's name too).
    public static GameObject find(string name)
    {
        foreach (GameObject go in EngineHost.scene_objects())
        {
            if (go.active && (go.name == name || go.name == name + "(Clone)"))
            {
                return go;
            }
        }
        return null;
    }

    // What the player would see: the scene, the panels brought in, the visible texts, the items in the machine.
    public static string screen()
    {
        StringBuilder panels = new StringBuilder();
        StringBuilder texts = new StringBuilder();
        List<string> items = new List<string>();
        Dictionary<string, int> counts = new Dictionary<string, int>();
        foreach (GameObject go in EngineHost.scene_objects())
        {
            if (!go.active)
            {
                continue;
            }
            UIPanelManager manager = go.GetComponent<UIPanelManager>();
            if (manager && manager.CurrentPanel)
            {
                panels.Append(" ").Append(manager.CurrentPanel.name);
            }
            TextMesh text = go.GetComponent<TextMesh>();
            if (text && !string.IsNullOrEmpty(text.text) && (!go.renderer || go.renderer.enabled))
            {
                texts.Append("  ").Append(go.name).Append(": ").Append(text.text.Replace("\n", " ")).Append("\n");
            }
            // A switch shows its state.
            UIStateToggleBtn toggle = go.GetComponent<UIStateToggleBtn>();
            if (toggle)
            {
                texts.Append("  ").Append(go.name).Append(": ").Append(toggle.StateName).Append("\n");
            }
            if (go.GetComponent<ItemBase>())
            {
                string item = go.name.Replace("(Clone)", "");
                if (!counts.ContainsKey(item))
                {
                    items.Add(item);
                    counts[item] = 0;
                }
                counts[item]++;
            }
        }
        StringBuilder seen = new StringBuilder("scene: " + Application.loadedLevelName + "\npanels:" + panels + "\ntexts:\n" + texts + "items:");
        foreach (string item in items)
        {
            seen.Append(" ").Append(item).Append(counts[item] > 1 ? " x" + counts[item] : "");
        }
        return seen.Append("\n").ToString();
    }
}
