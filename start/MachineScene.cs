using System.Collections.Generic;
using UnityEngine;

// A machine scene ("Clawz_Arcade" is scene number 0, "Clawz_Space" 1) as the Unity editor would hold it: Main
// and GameClawz on one object, every manager Main.Start looks up with the data the jobs need, the machine's
// trigger volumes, cameras and HUD; the art is blank. Objects the physics commands use: the items' names, the
// claw's trigger tagged "Claw" and the "PrizeBox" trigger.
public static partial class MachineScene
{
    // The claw carriage starts over the basket, at the near-left corner of its range.
    static readonly Vector3 CLAW_START = new Vector3(-0.98f, 2f, -0.98f);

    // Roots in creation order, which is also the order of their Start calls (Main's first).
    static List<GameObject> s_roots;
    static GameObject s_house_ads;

    public static void build(int scene_number)
    {
        s_roots = new List<GameObject>();
        // The house ads' banner is made first so that its Start (showing one ad) runs before Main's, which
        // removes the ads for a player who bought them off (GameUIManager.init); the UI builder places it.
        s_house_ads = SceneKit.make("AdBanner");
        GameObject main = root("Main", Vector3.zero);
        GameObject rotation_point = root("CameraRotationPoint", Vector3.zero);
        Camera main_camera = camera(rotation_point, "MainCamera", new Vector3(0f, 2.5f, -3.5f));
        main_camera.gameObject.tag = "MainCamera";
        Camera puzzle_camera = camera(rotation_point, "PuzzleCamera", new Vector3(0f, 10f, -3.5f));

        SceneKit.add<Player>(root("Player", Vector3.zero));
        build_level_manager();
        build_spawner();
        PrizeClawManager claw_manager = build_claw();
        JoystickManager joystick_manager = build_joystick();
        build_collections();
        BonusManager bonus_manager = build_bonuses(claw_manager);
        build_puzzles();
        build_messages();
        build_fx();
        build_small_managers();
        GameObject prize_box = build_machine();
        Main main_script = SceneKit.add<Main>(main, "m_scene_number", scene_number);
        UIRefs ui = build_ui(main_script, claw_manager, bonus_manager);
        build_missions(ui.main_panel, ui.hideable_panel);

        GameClawz game = SceneKit.add<GameClawz>(main,
            "m_game_name", scene_number == 0 ? "Arcade" : "Space",
            "m_consumable_name", "Grabs",
            "m_joystick_manager", joystick_manager,
            "m_cameras", new Camera[] { main_camera, puzzle_camera },
            "m_camera_rotation_point", rotation_point,
            "m_camera_rotation_objects_to_hide", ui.rotate_arrows_to_hide,
            "m_camera_rotation_left_object", ui.rotate_left,
            "m_camera_rotation_right_object", ui.rotate_right,
            "m_camera_rotation_left_text_object", ui.rotate_left_text,
            "m_camera_rotation_right_text_object", ui.rotate_right_text,
            "m_how_to_move_animation", how_to_move_hint(ui.main_panel),
            "m_prize_box_transform", prize_box.transform);
        SceneKit.set(game, "m_how_to_move_grab_transform", child(ui.main_panel, "HowToGrabPoint", new Vector3(0.6f, -0.8f, 0f)).transform);

        foreach (GameObject r in s_roots)
        {
            SceneKit.fill_all(r);
        }
        foreach (GameObject r in s_roots)
        {
            SceneKit.activate(r);
        }
    }

    // A scene root (inactive until the whole scene is built) at a position.
    static GameObject root(string name, Vector3 position)
    {
        GameObject go = SceneKit.make(name);
        go.transform.position = position;
        s_roots.Add(go);
        return go;
    }

    static GameObject child(GameObject parent, string name, Vector3 local_position)
    {
        GameObject go = SceneKit.make(name, parent);
        go.transform.localPosition = local_position;
        return go;
    }

    static Camera camera(GameObject parent, string name, Vector3 local_position)
    {
        return SceneKit.add<Camera>(child(parent, name, local_position));
    }

    // A box-shaped collider of the given size (a trigger when asked), for bounds and trigger reports.
    static BoxCollider box(GameObject go, Vector3 size, bool trigger)
    {
        BoxCollider c = SceneKit.add<BoxCollider>(go, "size", size);
        c.isTrigger = trigger;
        return c;
    }

    // The hand hint shown until the player has moved and grabbed: a sprite with its two animations.
    static PackedSprite how_to_move_hint(GameObject parent)
    {
        PackedSprite hint = SceneKit.art<PackedSprite>(parent, "HowToMoveHint");
        Animation animation = SceneKit.add<Animation>(hint.gameObject);
        // Both loop until the player has moved and grabbed (the update switches them on IsPlaying): an hour
        // stands for a looping clip.
        animation.AddClip("HandTapMove", 3600f);
        animation.AddClip("HandTapping", 3600f);
        SceneKit.text(hint.gameObject, "SwipeHint", "Swipe to move the claw");
        SceneKit.text(hint.gameObject, "TapHint", "Tap GRAB to drop the claw");
        return hint;
    }

    // Level costs and rewards: 50 levels (the second machine unlocks on reaching level 50), each costing
    // 10 XP more than the last, the rewards cycling through coins, grabs, energy, max energy, a prize and a
    // puzzle piece; the last is the cap.
    static void build_level_manager()
    {
        GameObject go = root("LevelManager", Vector3.zero);
        LevelManager manager = SceneKit.add<LevelManager>(go);
        LevelManager.LevelUpRewards[] cycle =
        {
            LevelManager.LevelUpRewards.COINS, LevelManager.LevelUpRewards.GRABS, LevelManager.LevelUpRewards.ENERGY,
            LevelManager.LevelUpRewards.MAX_ENERGY, LevelManager.LevelUpRewards.SPAWN_A_PRIZE,
            LevelManager.LevelUpRewards.SPAWN_A_PUZZLE_PIECE
        };
        int[] amounts = { 50, 5, 10, 5, 1, 1 };
        object[][] levels = new object[50][];
        for (int i = 0; i < levels.Length; i++)
        {
            LevelManager.LevelUpRewards reward = i == levels.Length - 1 ? LevelManager.LevelUpRewards.MAX_LEVEL : cycle[i % cycle.Length];
            levels[i] = new object[] { "level_reward_bonus", reward, "xp_to_next_level", 10f * (i + 1), "amount_gained_if_applicable", amounts[i % amounts.Length] };
        }
        SceneKit.set_items(manager, "m_level_up_info", levels);
        // Each reward's icon, the cap's too.
        object[][] icons = new object[cycle.Length + 1][];
        for (int i = 0; i < icons.Length; i++)
        {
            LevelManager.LevelUpRewards reward = i < cycle.Length ? cycle[i] : LevelManager.LevelUpRewards.MAX_LEVEL;
            icons[i] = new object[] { "level_reward_bonus", reward, "display_sprite", SceneKit.art<PackedSprite>(go, reward + "Icon") };
        }
        SceneKit.set_items(manager, "m_level_up_display_hookups", icons);
    }

    // The machine's volumes: the prize box the items fall into, the item catcher below the floor, the stuck
    // detector, the top covers the bomb closes, the floor.
    static GameObject build_machine()
    {
        GameObject machine = root("Machine", Vector3.zero);
        GameObject prize_box = child(machine, "PrizeBox", new Vector3(-1f, 0.4f, -1f));
        prize_box.tag = "PrizeBox";
        box(prize_box, new Vector3(0.4f, 0.4f, 0.4f), true);
        box(child(machine, "ItemCatcher", new Vector3(0f, -1f, 0f)), new Vector3(4f, 0.2f, 4f), true);
        GameObject stuck = child(machine, "PrizeStuckDetector", new Vector3(-1f, 0.9f, -1f));
        stuck.tag = "PrizeStuckDetector";
        box(stuck, new Vector3(0.5f, 0.2f, 0.5f), true);
        box(child(machine, "TopBack", new Vector3(0f, 2.4f, 1.2f)), new Vector3(2.4f, 0.1f, 0.4f), false).enabled = false;
        box(child(machine, "TopLeft", new Vector3(-1.2f, 2.4f, 0f)), new Vector3(0.4f, 0.1f, 2.4f), false).enabled = false;
        box(child(machine, "Top", new Vector3(0f, 2.5f, 0f)), new Vector3(2.4f, 0.1f, 2.4f), false).enabled = false;
        box(child(machine, "Floor", new Vector3(0f, 0f, 0f)), new Vector3(2.4f, 0.1f, 2.4f), false);
        return prize_box;
    }

    // The claw: the carriage (PrizeClawManager) moving within far-right/near-left, the claw parent hanging
    // from the rope with its rigidbody and collider, the default claw with its grab position, its trigger
    // collider tagged "Claw" and its animation clips, and the grab button.
    static PrizeClawManager build_claw()
    {
        GameObject carriage = root("PrizeClawManager", CLAW_START);
        GameObject claw_parent = child(carriage, "ClawParent", new Vector3(0f, -0.2f, 0f));
        SceneKit.add<Rigidbody>(claw_parent).isKinematic = true;
        box(claw_parent, new Vector3(0.2f, 0.2f, 0.2f), false);
        PrizeClaw claw = default_claw(claw_parent);

        GameObject rope = child(carriage, "Rope", Vector3.zero);
        SceneKit.add<LineRenderer>(rope);
        GameObject joint = child(rope, "RopeJoint", Vector3.zero);
        SceneKit.add<Rigidbody>(joint).isKinematic = true;
        SceneKit.add<CharacterJoint>(joint);
        RopeDraw rope_draw = SceneKit.add<RopeDraw>(rope, "m_first_joint", joint.transform);

        GameObject bounds = root("ClawBounds", Vector3.zero);
        PrizeClawManager manager = SceneKit.add<PrizeClawManager>(carriage,
            "m_machine_default_claw", claw,
            "m_unlockable_prize_claws", unlockable_claws(),
            "m_rope", rope_draw,
            "m_far_right", child(bounds, "FarRight", new Vector3(1f, 2f, 1f)).transform,
            "m_near_left", child(bounds, "NearLeft", new Vector3(-1f, 2f, -1f)).transform,
            "m_over_basket", child(bounds, "OverBasket", new Vector3(-0.8f, 2f, -0.8f)).transform,
            "m_check_minus_one_zone", child(bounds, "CheckMinusOneZone", new Vector3(-0.8f, 2f, -0.8f)).transform,
            "m_claw_parent", claw_parent.transform,
            "m_first_grabs_modifiers", new float[0],
            "m_strength_rank_values", new float[] { 1000f, 1400f, 1800f },
            "m_coin_increase_rank_values", new float[] { 0f, 25f, 50f });
        return manager;
    }

    // The machine's own claw, a scene object (strength and coin rank 1).
    static PrizeClaw default_claw(GameObject parent)
    {
        GameObject go = child(parent, "Claw", new Vector3(0f, -0.1f, 0f));
        go.tag = "Claw";
        box(go, new Vector3(0.3f, 0.3f, 0.3f), true);
        return claw_parts(go, 0);
    }

    // What a claw holds: its grab position, rope attachment point, and the animation clips its states wait
    // on ("close" must outlast the 0.1 s the claw waits before picking the item it touches).
    static PrizeClaw claw_parts(GameObject go, int identifier)
    {
        Animation animation = SceneKit.add<Animation>(go);
        animation.AddClip("close", 0.5f);
        animation.AddClip("open", 0.5f);
        animation.AddClip("open_full", 0.5f);
        animation.AddClip("shut", 0.3f);
        go.AddComponent<MeshRenderer>();
        return SceneKit.add<PrizeClaw>(go,
            "m_identifier", identifier,
            "m_grab_position", child(go, "GrabPosition", new Vector3(0f, -0.2f, 0f)).transform,
            "m_rope_attachment_point", child(go, "RopeAttachment", new Vector3(0f, 0.15f, 0f)).transform,
            "m_animation", animation);
    }

    // The joystick: the default stick under its parent, showing the grab count, and the rank values.
    static JoystickManager build_joystick()
    {
        GameObject go = root("JoystickManager", new Vector3(0f, -1.2f, 0f));
        GameObject parent = child(go, "DefaultJoystick", Vector3.zero);
        Joystick stick = SceneKit.art<Joystick>(parent, "Joystick");
        SceneKit.set(stick, "m_consumable_count", SceneKit.text(stick.gameObject, "GrabCount"));
        SceneKit.add<JoystickParent>(parent, "m_child_joystick", stick);
        return SceneKit.add<JoystickManager>(go,
            "m_default_joystick", stick,
            "m_unlockable_joysticks", unlockable_joysticks(),
            "m_accuracy_rank_values", new float[] { 1f, 1.1f, 1.2f },
            "m_xp_increase_rank_values", new float[] { 0f, 25f, 50f },
            "m_energy_regen_rank_values", new float[] { 6f, 5f, 4f });
    }

    // The managers with little data: sound, machine frames (the default one and the shop's), puzzle frames (the
    // shop's and their slot), EZ GUI's input manager with its drag threshold per DPI, the cheat menu's starter
    // (debug builds), achievements (the Amazon build's).
    static void build_small_managers()
    {
        SceneKit.add<SoundManager>(root("SoundManager", Vector3.zero));
        GameObject frames = root("MachineFrameManager", Vector3.zero);
        MachineFrame frame = SceneKit.art<MachineFrame>(frames, "DefaultMachineFrame", "m_machine_frame_name", "Classic");
        SceneKit.add<MachineFrameManager>(frames, "m_default_machine_frame", frame, "m_unlockable_machine_frames", unlockable_frames());
        GameObject puzzle_frames = root("PuzzleFrameManager", Vector3.zero);
        SceneKit.add<PuzzleFrameManager>(puzzle_frames,
            "m_puzzle_frames", puzzle_frame_prefabs(),
            "m_puzzle_frame_parents", new Transform[] { child(puzzle_frames, "PuzzleFrameSlot", Vector3.zero).transform });
        GameObject ui_manager = root("UIManager", Vector3.zero);
        SceneKit.add<UIManager>(ui_manager);
        SceneKit.add<DragThresholdPerDpi>(ui_manager);
        GameObject cheat_menu = prefab("CheatMenu");
        SceneKit.add<GUITexture>(cheat_menu).texture = new Texture(64, 64);
        FPSDisplay fps = SceneKit.art<FPSDisplay>(cheat_menu, "FPS");
        fps.gameObject.SetActive(false);
        SceneKit.add<CheatMenu>(cheat_menu, "m_fps_display", fps);
        SceneKit.add<CheatButton>(cheat_menu, "m_cheat_texture", cheat_menu.GetComponent<GUITexture>());
        SceneKit.add<CheatStarter>(root("CheatStarter", Vector3.zero), "m_cheat_menu", cheat_menu);
        GameObject achievements = root("AchievementSystem", Vector3.zero);
        SceneKit.add<AchievementSystem>(achievements);
        achievement<BuyShopItemAchievement>(achievements, "Shopper", 1, "m_shop_item_type_to_buy", ShopItemUnlocked.UnlockTypes.UNLOCK_CLAW);
        achievement<ItemCollectionAchievement>(achievements, "Collector", 2, "m_item_type", ItemBase.ItemType.ITEM_PRIZE);
        achievement<MissionCompleteAchievement>(achievements, "Missionary", 3);
        achievement<PlayerLevelUpAchievement>(achievements, "Climber", 5);
        achievement<PuzzleCompletionAchievement>(achievements, "Puzzler", 1, "m_puzzle_index", 0);
        achievement<UsePowerAchievement>(achievements, "Bomber", 5, "m_bonus_type", BonusManager.BonusTypes.BONUS_BOMB);
    }

    // An achievement of the Amazon build (its GameCircle id, target and what it counts).
    static void achievement<T>(GameObject parent, string name, int target, params object[] fields) where T : CounterAchievement
    {
        T a = SceneKit.add<T>(child(parent, name, Vector3.zero), fields);
        SceneKit.set_all(a, "m_name", name, "m_game_circle_id", "achievement_" + name.ToLowerInvariant(), "m_target_progress", target,
            "m_locked_description", name + ": not yet", "m_unlocked_description", name + ": done");
    }
}
