using System.Collections.Generic;
using UnityEngine;

// The machine scene's spawner, collections, powers, puzzles, missions, messages and effects, and the prefabs
// the code instantiates (items, gems, claws, bomb, messages, effects, link buttons), built outside the scene.
public static partial class MachineScene
{
    // The gems, then the gems of the timed boosts (no other path starts x2/x5, x2 energy or the gem boost).
    static readonly string[] GEM_NAMES = { "BlueGem", "RedGem", "PurpleGem", "GreenGem", "WhiteGem", "X2Gem", "X5Gem", "X2EnergyGem", "GemBoostGem" };
    static readonly BonusManager.BonusTypes[] GEM_BONUSES =
    {
        BonusManager.BonusTypes.BONUS_SPECIAL_ITEM_BLUE, BonusManager.BonusTypes.BONUS_SPECIAL_ITEM_RED,
        BonusManager.BonusTypes.BONUS_SPECIAL_ITEM_PURPLE, BonusManager.BonusTypes.BONUS_SPECIAL_ITEM_GREEN,
        BonusManager.BonusTypes.BONUS_SPECIAL_ITEM_WHITE, BonusManager.BonusTypes.BONUS_X2_MONEY_AND_XP,
        BonusManager.BonusTypes.BONUS_X5_MONEY_AND_XP, BonusManager.BonusTypes.BONUS_X2_ENERGY, BonusManager.BonusTypes.BONUS_GEM_BOOST
    };
    static readonly string[] PRIZE_NAMES = { "RubberDuck", "ToyCar", "TeddyBear", "Robot", "GoldTrophy" };
    const int PUZZLE_PIECES = 3;

    // The prefabs the spawner and the collection and puzzle screens share.
    static ItemBase[] s_coins;
    static ItemBase[] s_gems;
    static ItemBase[] s_prizes;
    static ItemBase[][] s_puzzle_pieces;
    // The one collection set (the shop checks its trade-in level, a mission counts its prizes).
    static CollectionSet s_toy_box;

    static GameObject prefab(string name)
    {
        return EngineHost.create_prefab(name);
    }

    // An item prefab: its type and identifiers, XP, weight, spawn weight and unlock level, a rigidbody and a box.
    static ItemBase item(string name, ItemBase.ItemType type, int collection, int id, int xp, ItemBase.ItemWeight weight, int chance, int level)
    {
        GameObject go = prefab(name);
        SceneKit.add<Rigidbody>(go);
        SceneKit.add<BoxCollider>(go, "size", new Vector3(0.2f, 0.2f, 0.2f));
        go.AddComponent<MeshRenderer>();
        return SceneKit.add<ItemBase>(go,
            "m_item_type", type, "m_collection_identifier", collection, "m_item_identifier", id, "m_xp_value", xp,
            "m_item_weight", weight, "m_percent_chance", chance, "m_level_unlocked", level);
    }

    // Coins of value 5, 10, 25 and 50 at indices 0-3 (the pools and the consolation coin rely on it), gems in
    // identifier order, a prize per rarity of the one collection, the puzzle pieces.
    static void build_item_prefabs()
    {
        int[] values = { 5, 10, 25, 50 };
        int[] chances = { 60, 25, 10, 5 };
        int[] levels = { 0, 0, 3, 6 };
        s_coins = new ItemBase[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            s_coins[i] = item("Coin" + values[i], ItemBase.ItemType.ITEM_COIN, -1, values[i], 1 + i, ItemBase.ItemWeight.LIGHT, chances[i], levels[i]);
        }
        s_gems = new ItemBase[GEM_NAMES.Length];
        for (int i = 0; i < GEM_NAMES.Length; i++)
        {
            s_gems[i] = item(GEM_NAMES[i], ItemBase.ItemType.ITEM_SPECIAL_ITEM, -1, i, 5, ItemBase.ItemWeight.LIGHT, 100, 0);
            SceneKit.add<BonusItem>(s_gems[i].gameObject, "m_bonus_type", GEM_BONUSES[i], "m_name", GEM_NAMES[i]);
        }
        s_prizes = new ItemBase[PRIZE_NAMES.Length];
        for (int i = 0; i < PRIZE_NAMES.Length; i++)
        {
            s_prizes[i] = item(PRIZE_NAMES[i], ItemBase.ItemType.ITEM_PRIZE, 0, i, 5 + 5 * i, (ItemBase.ItemWeight)i, 100, 0);
        }
        s_puzzle_pieces = new ItemBase[2][];
        for (int p = 0; p < 2; p++)
        {
            s_puzzle_pieces[p] = new ItemBase[PUZZLE_PIECES];
            for (int i = 0; i < PUZZLE_PIECES; i++)
            {
                s_puzzle_pieces[p][i] = item("PuzzlePiece" + p + "_" + i, ItemBase.ItemType.ITEM_PUZZLE, p, i, 10, ItemBase.ItemWeight.LIGHT, 100, 0);
            }
        }
    }

    // The spawner (tagged "Spawner", the items' parent), its spawn location and caps: 12 items in the machine
    // at once (3 prizes, 2 gems, the rest coins), 2 puzzle pieces besides.
    static Spawner build_spawner()
    {
        build_item_prefabs();
        GameObject go = root("Spawner", Vector3.zero);
        go.tag = "Spawner";
        ItemBase[] pieces = new ItemBase[2 * PUZZLE_PIECES];
        s_puzzle_pieces[0].CopyTo(pieces, 0);
        s_puzzle_pieces[1].CopyTo(pieces, PUZZLE_PIECES);
        return SceneKit.add<Spawner>(go,
            // On the floor: nothing falls in the stand-in engine, so items stay where they spawn (a bomb reaches them).
            "m_spawn_location", child(go, "SpawnLocation", new Vector3(0.2f, 0.15f, 0.2f)).transform,
            "m_prizes_normal", s_prizes, "m_prizes_low", s_prizes,
            "m_coins_normal", s_coins, "m_coins_low", s_coins,
            "m_puzzle_pieces_normal", pieces, "m_puzzle_pieces_low", pieces,
            "m_special_items", s_gems, "m_special_items_low", s_gems,
            "m_max_num_of_spawns_low", 14, "m_max_num_of_spawns_medium", 14, "m_max_num_of_spawns_high", 14,
            "m_max_num_of_puzzle_pieces", 2, "m_max_num_of_prizes", 3, "m_max_num_of_special_items", 2,
            "m_low_spec_max_divider", 1f);
    }

    // One collection set of five prizes (one per rarity, each with its item), its trade-in reward and the
    // trade-in ranks.
    static void build_collections()
    {
        GameObject go = root("CollectionSetManager", Vector3.zero);
        CollectionSetManager manager = SceneKit.add<CollectionSetManager>(go);
        SceneKit.set_items(manager, "m_trade_in_ranks",
            new object[] { "m_rank_name", "Bronze", "m_num_trade_in_tiers", 2, "m_roll_delta", 50f },
            new object[] { "m_rank_name", "Silver", "m_num_trade_in_tiers", 3, "m_roll_delta", 50f },
            new object[] { "m_rank_name", "Gold", "m_num_trade_in_tiers", 5, "m_roll_delta", 50f });
        GameObject set = child(go, "CollectionSet0", Vector3.zero);
        for (int i = 0; i < PRIZE_NAMES.Length; i++)
        {
            SceneKit.add<Prize>(child(set, PRIZE_NAMES[i] + "Prize", Vector3.zero),
                "m_item_base", s_prizes[i], "m_rarity", (CollectionSetManager.RarityTypes)i, "m_name", PRIZE_NAMES[i],
                "m_description", "A prize from the toy box");
        }
        s_toy_box = SceneKit.add<CollectionSet>(set, "m_name", "Toy Box", "m_variable_name", "ToyBox", "m_is_light_set", true,
            "m_prize_screen_arrangement_prefab", prefab("ToyBoxArrangement").transform);
    }

    // A generic reward bonus: its tiers (coins, grabs, XP, energy...) and their descriptions.
    static BonusItemWithGenericReward generic_reward(GameObject go, string name, params object[][] tiers)
    {
        BonusItemWithGenericReward reward = bonus<BonusItemWithGenericReward>(go, "m_bonus_type", BonusManager.BonusTypes.BONUS_GENERIC_REWARDS, "m_name", name);
        SceneKit.set_items(reward, "m_reward_tiers", tiers);
        string[] descriptions = new string[tiers.Length];
        for (int i = 0; i < tiers.Length; i++)
        {
            descriptions[i] = "for " + tiers[i][1] + " " + ((string)tiers[i][0]).Replace("m_", "").Replace("_amount", "");
        }
        SceneKit.set(reward, "m_custom_description", descriptions);
        return reward;
    }

    // The bonus manager: one power of the right kind per power type with its button (cost and unlock level),
    // the collection set's trade-in reward, the gems' and boosts' bonuses, the energy bar.
    static BonusManager build_bonuses(PrizeClawManager claw_manager)
    {
        GameObject go = root("BonusManager", Vector3.zero);
        GameObject powers = child(go, "Powers", Vector3.zero);
        Transform claw_parent = (Transform)SceneKit.get(claw_manager, "m_claw_parent");

        BonusItemWithPrefab bomb = power<BonusItemWithPrefab>(powers, "Bomb", BonusManager.BonusTypes.BONUS_BOMB, 10, 1);
        GameObject bomb_prefab = prefab("HexBomb");
        SceneKit.add<BonusBomb>(bomb_prefab);
        bomb_prefab.AddComponent<MeshRenderer>();
        SceneKit.set_items(bomb, "m_bonus_prefabs", new object[] { "m_type", BonusItemWithPrefab.BonusPrefabTypes.BP_BOMB, "m_prefab", bomb_prefab });

        float_power(powers, "StrongClaw", BonusManager.BonusTypes.BONUS_STRONG_CLAW, 15, 2, BonusItemWithFloatModifier.BonusFloatModifierTypes.BFM_STRONG_ARM_MULTIPLIER, 2f);
        float_power(powers, "TractorBeam", BonusManager.BonusTypes.BONUS_TRACTOR_BEAM, 25, 6, BonusItemWithFloatModifier.BonusFloatModifierTypes.BFM_TRACTOR_STARTING_ACCURACY, 1f);
        float_power(powers, "PhaseOut", BonusManager.BonusTypes.BONUS_PHASE_OUT, 30, 8, BonusItemWithFloatModifier.BonusFloatModifierTypes.BFM_BONUS_DURATION, 10f);
        BonusItemWithFloatModifier black_hole = float_power(powers, "BlackHole", BonusManager.BonusTypes.BONUS_BLACK_HOLE, 40, 9, BonusItemWithFloatModifier.BonusFloatModifierTypes.BFM_BONUS_DURATION, 2f);
        child(black_hole.gameObject, "BlackHoleMesh", Vector3.zero).SetActive(false);

        GameObject toss_destination = root("TossDestination", new Vector3(-1f, 1.2f, -1f));
        object_power(powers, "TossAPrize", BonusManager.BonusTypes.BONUS_TOSS_A_PRIZE, 20, 5, BonusItemWithGameObject.BonusGameObjectTypes.BP_DESTINATION, toss_destination);
        GameObject laser = child(claw_parent.gameObject, "Laser", Vector3.zero);
        SceneKit.add<LineRenderer>(laser).enabled = false;
        SceneKit.add<Laser>(laser, "m_claw_transform", claw_parent);
        object_power(powers, "LaserSight", BonusManager.BonusTypes.BONUS_LASER_SIGHT, 5, 4, BonusItemWithGameObject.BonusGameObjectTypes.BP_LASER, laser);
        GameObject hit_box = child(claw_parent.gameObject, "MagnetHitBox", new Vector3(0f, -0.4f, 0f));
        hit_box.tag = "MagnetHitBox";
        SceneKit.add<BoxCollider>(hit_box, "size", new Vector3(0.8f, 0.4f, 0.8f));
        hit_box.SetActive(false);
        BonusItemWithGameObject magnet = object_power(powers, "MagnetClaw", BonusManager.BonusTypes.BONUS_MAGNET_CLAW, 15, 3, BonusItemWithGameObject.BonusGameObjectTypes.BP_MAGNET_HIT_BOX, hit_box);
        SceneKit.add<ParticleEmitter>(child(magnet.gameObject, "MagnetFX", Vector3.zero), "emit", false);
        power<BonusItem>(powers, "AntiGravity", BonusManager.BonusTypes.BONUS_ANTI_GRAVITY, 10, 7);

        GameObject trade_ins = child(go, "TradeIns", Vector3.zero);
        BonusItemWithGenericReward toy_box_reward = generic_reward(child(trade_ins, "ToyBoxReward", Vector3.zero), "Toy Box Reward",
            new object[] { "m_currency_amount", 100 },
            new object[] { "m_consumable_amount", 10 },
            new object[] { "m_xp_amount", 50f },
            new object[] { "m_max_energy_amount", 10 });
        SceneKit.set(s_toy_box, "m_associated_bonus", toy_box_reward);

        GameObject specials = child(go, "SpecialBonuses", Vector3.zero);
        BonusItem[] special_bonuses = new BonusItem[GEM_BONUSES.Length];
        for (int i = 0; i < GEM_BONUSES.Length; i++)
        {
            special_bonuses[i] = bonus<BonusItem>(child(specials, GEM_BONUSES[i].ToString(), Vector3.zero), "m_bonus_type", GEM_BONUSES[i]);
        }

        BonusItemWithGenericReward.RewardTypes[] rewards =
        {
            BonusItemWithGenericReward.RewardTypes.REWARD_CURRENCY, BonusItemWithGenericReward.RewardTypes.REWARD_CONSUMABLE,
            BonusItemWithGenericReward.RewardTypes.REWARD_EXPERIENCE, BonusItemWithGenericReward.RewardTypes.REWARD_MAX_ENERGY
        };
        object[][] icons = new object[rewards.Length][];
        for (int i = 0; i < rewards.Length; i++)
        {
            GameObject icon = prefab(rewards[i] + "Icon");
            SceneKit.add<PackedSprite>(icon);
            icon.AddComponent<MeshRenderer>();
            SceneKit.text(icon, rewards[i] + "Amount");
            icons[i] = new object[] { "m_trade_in_icon", icon.GetComponent<PackedSprite>(), "m_reward_type", rewards[i] };
        }
        BonusManager manager = SceneKit.add<BonusManager>(go,
            "m_power_bonus_parent", powers,
            "m_tradein_bonus_parent", trade_ins,
            "m_special_bonuses", special_bonuses,
            "m_starting_energy", 30,
            "m_max_energy", 50);
        SceneKit.set_items(manager, "m_tradein_reward_icon_map", icons);
        return manager;
    }

    // A power of that kind under the powers parent, with its button (named after it) and cost and level.
    static T power<T>(GameObject parent, string name, BonusManager.BonusTypes type, int cost, int level) where T : BonusItem
    {
        GameObject go = child(parent, name, Vector3.zero);
        UIActionBtn button = SceneKit.art<UIActionBtn>(go, name + "Button");
        return bonus<T>(go, "m_button_script", button, "m_bonus_type", type, "m_cost", cost, "m_level_unlocked", level,
            "m_name", name, "m_bonus_description", name);
    }

    // A bonus item with its fields and the level-locked sign (hidden while unlocked) holding its level text.
    static T bonus<T>(GameObject go, params object[] fields) where T : BonusItem
    {
        GameObject locked = child(go, go.name + "Locked", Vector3.zero);
        T item = SceneKit.add<T>(go, fields);
        SceneKit.set_all(item, "m_level_locked_object", locked, "m_level_locked_button_text", SceneKit.text(locked, go.name + "UnlockLevel"));
        return item;
    }

    // A power with a float (duration, multiplier) and its particle effect.
    static BonusItemWithFloatModifier float_power(GameObject parent, string name, BonusManager.BonusTypes type, int cost, int level,
        BonusItemWithFloatModifier.BonusFloatModifierTypes modifier, float value)
    {
        BonusItemWithFloatModifier p = power<BonusItemWithFloatModifier>(parent, name, type, cost, level);
        SceneKit.set_items(p, "m_float_modifiers", new object[] { "m_type", modifier, "m_modifier", value });
        SceneKit.add<ParticleEmitter>(child(p.gameObject, name + "FX", Vector3.zero), "emit", false);
        return p;
    }

    // A power that uses a scene object (destination, laser, hit box).
    static BonusItemWithGameObject object_power(GameObject parent, string name, BonusManager.BonusTypes type, int cost, int level,
        BonusItemWithGameObject.BonusGameObjectTypes kind, GameObject target)
    {
        BonusItemWithGameObject p = power<BonusItemWithGameObject>(parent, name, type, cost, level);
        SceneKit.set_items(p, "m_bonus_game_object", new object[] { "m_game_object", target, "m_type", kind });
        return p;
    }

    // Two puzzles (the code reads the second while the first is unfinished), three pieces each (item id =
    // piece index, collection id = puzzle index), their spawn points, completion rewards and the floor.
    static void build_puzzles()
    {
        GameObject go = root("PuzzleManager", new Vector3(0f, 20f, 0f));
        object[][] roots = new object[2][];
        for (int p = 0; p < 2; p++)
        {
            GameObject puzzle = child(go, "Puzzle" + p, Vector3.zero);
            for (int i = 0; i < PUZZLE_PIECES; i++)
            {
                GameObject piece = child(puzzle, "Piece" + i, new Vector3(i * 0.5f, 0f, 0f));
                MeshRenderer renderer = piece.AddComponent<MeshRenderer>();
                SceneKit.add<PuzzlePiece>(piece, "m_item_base", s_puzzle_pieces[p][i], "m_renderer", renderer);
            }
            generic_reward(puzzle, "Puzzle" + p + "Reward",
                new object[] { "m_currency_amount", 200 },
                new object[] { "m_consumable_amount", 15 });
            roots[p] = new object[]
            {
                "puzzle_root", puzzle, "index", p, "puzzle_name", p == 0 ? "Kitten" : "Rocket",
                "puzzle_spawn_point", child(go, "PuzzleSpawnPoint" + p, new Vector3(0f, -1f, 0f)).transform,
                "show_all_puzzle_pieces_button", SceneKit.art<UIButton>(go, "ShowAllPiecesButton" + p).gameObject
            };
        }
        PuzzleManager manager = SceneKit.add<PuzzleManager>(go,
            // The machine's floor (level with "Floor"): a spawned piece spirals down onto it.
            "m_floor_collider", SceneKit.add<BoxCollider>(child(go, "PuzzleFloor", new Vector3(0f, -20f, 0f)), "size", new Vector3(2.4f, 0.1f, 2.4f)),
            "m_switch_puzzles_button", SceneKit.art<UIButton>(go, "SwitchPuzzlesButton"));
        SceneKit.set_items(manager, "m_puzzle_roots", roots);
    }

    // The mission system and its loop: one list with a mission of each type (ids, targets, rewards): collect
    // coins, win prizes of the Toy Box, press the shop and help buttons, buy a claw, use the bomb, put a given
    // prize in the bin, find a puzzle piece (spawned for it). The buy and power missions point at their indicators
    // on the hideable buttons.
    static void build_missions(GameObject main_panel, GameObject hideable_panel)
    {
        GameObject go = root("MissionSystem", Vector3.zero);
        GameObject list = child(go, "MissionList0", Vector3.zero);
        MissionBase[] missions =
        {
            mission<CollectItemMission>(list, "CollectCoins", 0, 25, "Collect \\total coins", "m_xp_value", 10, "m_coin_value", 20,
                "m_collection_item_type", ItemBase.ItemType.ITEM_COIN),
            mission<CollectItemMission>(list, "CollectPrizes", 1, 2, "Win \\total Toy Box prizes", "m_xp_value", 20, "m_grab_value", 3,
                "m_collection_item_type", ItemBase.ItemType.ITEM_PRIZE, "m_collection_set", s_toy_box),
            mission<PressButtonsMission>(list, "PressButtons", 2, 2, "Open the shop and the help", "m_coin_value", 10,
                "m_buttons_to_press", new UIButton[] { control<UIButton>(main_panel, "ShopButton"), control<UIButton>(main_panel, "HelpButton") }),
            mission<BuyItemMission>(list, "BuyClaw", 3, 1, "Buy a new claw", "m_xp_value", 30, "m_energy_value", 10,
                "m_shop_item_bought", ShopItemUnlocked.UnlockTypes.UNLOCK_CLAW, "m_mission_indicator", indicator(hideable_panel, "ShopMissionIndicator")),
            mission<UsePowerMission>(list, "UseBomb", 4, 1, "Use a bomb", "m_grab_value", 2,
                "m_power_to_use", BonusManager.BonusTypes.BONUS_BOMB, "m_mission_indicator", indicator(hideable_panel, "PowerMissionIndicator")),
            mission<PrizeInBinMission>(list, "PrizeInBin", 5, 1, "Win the glowing prize", "m_coin_value", 50),
            mission<CollectItemMission>(list, "FindPiece", 6, 1, "Find the kitten's last piece", "m_xp_value", 10,
                "m_collection_item_type", ItemBase.ItemType.ITEM_PUZZLE, "m_puzzle_piece_prefab", s_puzzle_pieces[0][2])
        };
        SceneKit.add<MissionList>(list, "m_mission_list_id", 0, "m_mission_list", missions);

        // The prerequisite list (behaviour PREREQUISITES): from level 2 its one mission, winning a gem (the
        // machine spawns one for it), comes before the loop's next mission, once.
        GameObject prerequisites = child(go, "PrerequisiteMissions", Vector3.zero);
        CollectItemMission win_gem = mission<CollectItemMission>(prerequisites, "WinGem", 0, 1, "Win a gem", "m_coin_value", 30,
            "m_collection_item_type", ItemBase.ItemType.ITEM_SPECIAL_ITEM);
        SceneKit.set(win_gem, "m_prerequisite_list", new MissionPrerequisite[] { SceneKit.add<LevelPrerequisite>(win_gem.gameObject, "m_level_prerequisite", 2) });
        SceneKit.add<MissionList>(prerequisites, "m_mission_list_id", 1, "m_mission_behavior", 3, "m_mission_list", new MissionBase[] { win_gem });
        SceneKit.add<MissionSystemPrizeClaw>(go, "m_mission_loop", new MissionList[] { list.GetComponent<MissionList>() },
            "m_prerequisite_missions", prerequisites.GetComponent<MissionList>());
    }

    // A mission of that type: its id, target and description (in which \total stands for the target), its
    // rewards and own fields.
    static T mission<T>(GameObject list, string name, int id, int target, string description, params object[] fields) where T : MissionBase
    {
        T m = SceneKit.add<T>(child(list, name, Vector3.zero), fields);
        SceneKit.set_all(m, "m_mission_id", id, "m_completion_amount", target, "m_mission_description", description);
        return m;
    }

    // The "!" a mission shows on the control it asks for (kept off by its panel until its mission starts).
    static MissionIndicator indicator(GameObject parent, string name)
    {
        return SceneKit.add<MissionIndicator>(SceneKit.text(parent, name, "!").gameObject);
    }

    // The control of that name under parent (a button the UI builder made), given a collider for its taps'
    // hit reports.
    static T control<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = parent.transform.Find(name).gameObject;
        if (!go.collider)
        {
            SceneKit.add<BoxCollider>(go, "size", new Vector3(0.3f, 0.3f, 0.05f));
        }
        return go.GetComponent<T>();
    }

    // The message manager: its ten locations and a message prefab for every message type.
    static void build_messages()
    {
        GameObject go = root("MessageManager", new Vector3(0f, 0f, -1f));
        MessageManager.MessageTypes[] types = (MessageManager.MessageTypes[])System.Enum.GetValues(typeof(MessageManager.MessageTypes));
        List<MessageItem> messages = new List<MessageItem>();
        foreach (MessageManager.MessageTypes type in types)
        {
            if (type == MessageManager.MessageTypes.MSG_NONE || type == MessageManager.MessageTypes.MSG_SIZE)
            {
                continue;
            }
            GameObject message = prefab("Message_" + type.ToString().Substring(4));
            SceneKit.add<TextMesh>(message, "text", message_text(type));
            message.AddComponent<MeshRenderer>();
            // The puzzle's messages show on the puzzle screen, below the board (the others wait for the main panel).
            bool puzzle = type.ToString().Contains("PUZZLE");
            messages.Add(SceneKit.add<MessageItem>(message, "m_message_type", type, "m_can_pop_up_outside_main", puzzle,
                "m_message_locations", puzzle ? MessageManager.MessageLocations.LOC_BOTTOM
                    : type == MessageManager.MessageTypes.MSG_PRIZE_COLLECTED ? MessageManager.MessageLocations.LOC_TOP : MessageManager.MessageLocations.LOC_CENTER));
        }
        string[] locations = { "top", "center", "bottom", "left", "right", "top_left", "top_right", "bottom_left", "bottom_right", "center_rotated" };
        object[] fields = new object[2 * locations.Length + 2];
        for (int i = 0; i < locations.Length; i++)
        {
            fields[2 * i] = "m_" + locations[i] + "_message_location";
            fields[2 * i + 1] = child(go, locations[i] + "_message_location", Vector3.zero).transform;
        }
        fields[2 * locations.Length] = "m_display_messages";
        fields[2 * locations.Length + 1] = messages.ToArray();
        SceneKit.add<MessageManager>(go, fields);
    }

    // A message's words: its type name, e.g. MSG_EXTRA_COINS reads "Extra Coins!".
    static string message_text(MessageManager.MessageTypes type)
    {
        string[] words = type.ToString().Substring(4).ToLowerInvariant().Split('_');
        for (int i = 0; i < words.Length; i++)
        {
            words[i] = char.ToUpperInvariant(words[i][0]) + words[i].Substring(1);
        }
        return string.Join(" ", words) + "!";
    }

    // The effects manager's eight particle effects and its two positions.
    static void build_fx()
    {
        GameObject go = root("FXManager", Vector3.zero);
        string[] fields = { "m_puzzle_fx", "m_level_fx", "m_item_collected_fx", "m_coin_collected_fx", "m_special_item_fx", "m_explosion_fx", "m_heavy_pickup_fx", "m_very_heavy_pickup_fx" };
        object[] values = new object[2 * fields.Length + 4];
        for (int i = 0; i < fields.Length; i++)
        {
            GameObject fx = child(go, fields[i].Substring(2).Replace("_fx", "") + "FX", Vector3.zero);
            SceneKit.add<ParticleEmitter>(fx, "emit", false, "maxEnergy", 1f, "minEmission", 20f, "maxEmission", 40f);
            values[2 * i] = fields[i];
            values[2 * i + 1] = fx;
        }
        values[2 * fields.Length] = "m_center_position";
        values[2 * fields.Length + 1] = child(go, "CenterPosition", new Vector3(0f, 1f, 0f)).transform;
        values[2 * fields.Length + 2] = "m_item_collected_position";
        values[2 * fields.Length + 3] = child(go, "ItemCollectedPosition", new Vector3(-1f, 0.4f, -1f)).transform;
        SceneKit.add<FXManager>(go, values);
    }

    // The shop's unlockables: a claw (strength and coin rank 2), a joystick, a machine frame, a puzzle frame.
    static PrizeClaw[] unlockable_claws()
    {
        GameObject go = prefab("GoldClaw");
        go.tag = "Claw";
        box(go, new Vector3(0.3f, 0.3f, 0.3f), true);
        PrizeClaw claw = claw_parts(go, 1);
        SceneKit.set_all(claw, "m_strength_rank", 2, "m_coin_increase_rank", 2);
        return new PrizeClaw[] { claw };
    }

    static JoystickParent[] unlockable_joysticks()
    {
        GameObject go = prefab("ProJoystick");
        Joystick stick = SceneKit.art<Joystick>(go, "Joystick", "m_accuracy_rank", 2, "m_xp_increase_rank", 2, "m_energy_regen_rank", 2);
        SceneKit.set(stick, "m_consumable_count", SceneKit.text(stick.gameObject, "GrabCount"));
        SceneKit.fill_all(go);
        return new JoystickParent[] { SceneKit.add<JoystickParent>(go, "m_child_joystick", stick) };
    }

    static MachineFrame[] unlockable_frames()
    {
        GameObject go = prefab("NeonFrame");
        go.AddComponent<MeshRenderer>();
        return new MachineFrame[] { SceneKit.add<MachineFrame>(go, "m_machine_frame_name", "Neon") };
    }

    static GameObject[] puzzle_frame_prefabs()
    {
        GameObject go = prefab("WoodPuzzleFrame");
        go.AddComponent<MeshRenderer>();
        return new GameObject[] { go };
    }

    // The link buttons that slide in: Facebook (enabled at zero grabs, rewards grabs) and Market (level 10).
    static LinkBtn[] link_buttons()
    {
        LinkBtn[] buttons = new LinkBtn[2];
        string[] ids = { "FacebookLinkBtn", "MarketLinkBtn" };
        string[] texts = { "Like us: 5 free grabs!", "Rate us: 3 free grabs!" };
        for (int i = 0; i < ids.Length; i++)
        {
            GameObject go = prefab(ids[i]);
            SceneKit.add<UIButton>(go);
            SceneKit.add<TextMesh>(go, "text", texts[i]);
            go.AddComponent<MeshRenderer>();
            buttons[i] = SceneKit.add<LinkBtn>(go, "m_identifier", ids[i],
                "m_behavior", i == 0 ? LinkBtn.LinkBtnBehavior.LIKE_US : LinkBtn.LinkBtnBehavior.RATE_US,
                "m_priority", (float)(2 - i), "m_consumables_rewarded", i == 0 ? 5 : 3);
        }
        return buttons;
    }
}
