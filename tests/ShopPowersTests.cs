using System;
using System.Collections.Generic;
using CoreTech;
using UnityEngine;
using Xunit;

// Shop items, in-app offers, collections and trade-in, energy, the nine powers, gems and boosts,
// puzzles; then the rules they rest on.
public class ShopPowersTests
{
    static readonly string[] POWERS = { "Bomb", "StrongClaw", "TractorBeam", "PhaseOut", "BlackHole", "TossAPrize", "LaserSight", "MagnetClaw", "AntiGravity" };

    // Starts the first machine with these saved values (key, int or float pairs) over the tips already seen, since
    // a tip stops game time until dismissed: the powers' unlocks, the first prize, the move and grab hints.
    static void start(GameRun run, params object[] saved)
    {
        Host.boot(run.m_data_path);
        foreach (string power in POWERS)
        {
            PlayerPrefs.SetInt("Bonus_item::scene_0::" + power + "unlocked_state", 1);
        }
        PlayerPrefs.SetInt("scene::m_has_displayed_prize_menu_help", 1);
        PlayerPrefs.SetInt("PrizeClawManager::times_moved", 1);
        PlayerPrefs.SetInt("PrizeClawManager::times_grabbed", 1);
        for (int i = 0; i < saved.Length; i += 2)
        {
            if (saved[i + 1] is float)
            {
                PlayerPrefs.SetFloat((string)saved[i], (float)saved[i + 1]);
            }
            else
            {
                PlayerPrefs.SetInt((string)saved[i], (int)saved[i + 1]);
            }
        }
        PlayerPrefs.Save();
        run.start();
    }

    // The items lying in the machine (not over the chute, where the claw leaves what it brings).
    static List<ItemBase> items()
    {
        List<ItemBase> lying = new List<ItemBase>();
        foreach (GameObject go in EngineHost.scene_objects())
        {
            ItemBase found = go.GetComponent<ItemBase>();
            if (go.active && found && go.transform.position.x > -0.9f)
            {
                lying.Add(found);
            }
        }
        return lying;
    }

    // The heaviest item of that type (any for ITEM_NONE) in the machine among those Host's commands reach by name
    // (the first of each name).
    static ItemBase item(ItemBase.ItemType type)
    {
        ItemBase heaviest = null;
        HashSet<string> named = new HashSet<string>();
        foreach (GameObject go in EngineHost.scene_objects())
        {
            ItemBase found = go.GetComponent<ItemBase>();
            if (go.active && found && named.Add(go.name) && go.transform.position.x > -0.9f
                && (type == ItemBase.ItemType.ITEM_NONE || found.get_item_type() == type)
                && (!heaviest || found.get_item_weight() > heaviest.get_item_weight()))
            {
                heaviest = found;
            }
        }
        return heaviest;
    }

    static string name(ItemBase found)
    {
        return found.name.Replace("(Clone)", "");
    }

    static int energy()
    {
        return BonusManager.get_instance().get_current_display_energy();
    }

    // Taps the power's button and checks its cost left the energy (the shown energy settles in 1.5 s; a point may
    // regenerate meanwhile).
    static void use(string power, int cost)
    {
        int before = energy();
        Assert.True(Host.tap(power + "Button"), power);
        Host.wait(1.5f);
        Assert.InRange(energy(), before - cost, before - cost + 1);
    }

    // Drops the claw from over the items and reports it touching the item on the way down.
    static void lower_onto(ItemBase target)
    {
        Host.drag(2000f, 2000f, 1f);
        Assert.True(Host.tap("GrabButton"));
        Host.wait(0.5f);
        Assert.True(Host.touch(name(target)));
    }

    // True once what is seen holds (looked at every 0.1 s), within the given seconds.
    static bool soon(Func<bool> seen, float seconds)
    {
        for (float t = 0f; !seen(); t += 0.1f)
        {
            if (t >= seconds)
            {
                return false;
            }
            Host.wait(0.1f);
        }
        return true;
    }

    // Bins the item until it is paid out, dismissing a mission's completion on the way (it stops game time).
    static bool paid_out(ItemBase target)
    {
        return soon(() =>
        {
            Host.tap("MissionCompleteOkButton");
            Host.bin(name(target));
            return !target || !target.gameObject.active;
        }, 8f);
    }

    [Fact]
    public void shop_item_bought_costs_coins_is_saved_and_equipped()
    {
        using (GameRun run = new GameRun())
        {
            start(run, "scene0::m_current_level", 5, "Player::bonus_currency", 500);
            PrizeClawManager claw = PrizeClawManager.get_instance();
            Assert.True(Host.tap("ShopButton"));
            Assert.True(Host.tap("GoldClawItem"));
            Assert.Contains("GoldClaw?", Host.screen());
            Assert.True(Host.tap("ConfirmPurchaseButton"));
            Assert.Contains("PurchaseSuccessText: You have successfully purchased GoldClaw", Host.screen());
            Assert.Equal(400, Player.get_instance().get_current_bonus_currency());
            Assert.Equal(1 << 1, PlayerPrefs.GetInt("Store0::UNLOCK_CLAW::0"));
            Assert.Contains("GoldClawEquipText: ON", Host.screen());
            // The claw is changed in the machine.
            Assert.True(Host.tap("ShopBackButton"));
            Assert.True(soon(() => claw.get_current_prize_claw().name == "GoldClaw(Clone)", 3f));
            Assert.True(Host.tap("ShopButton"));
            Assert.True(Host.tap("DefaultClawEquip"));
            Assert.Contains("GoldClawEquipText: EQUIP", Host.screen());
            Assert.True(Host.tap("ShopBackButton"));
            Assert.True(soon(() => claw.get_current_prize_claw().name == "Claw", 3f));
        }
    }

    [Fact]
    public void offer_bought_is_credited_and_starts_its_cooldown()
    {
        using (GameRun run = new GameRun())
        {
            start(run);
            string[] offers = { "500_coins", "25_grabs", "space", "no_ads" };
            // The first run's cooldowns over.
            foreach (string offer in offers)
            {
                TimerManager.clear_timer(offer + "_Cooldown");
            }
            BillingStore.s_approve_purchases = true;
            Player player = Player.get_instance();
            Assert.True(Host.tap("ShopButton"));
            foreach (string offer in offers)
            {
                Assert.True(Host.tap("Offer_" + offer), offer);
            }
            Assert.Equal(530, player.get_current_bonus_currency());
            Assert.Equal(45, player.get_current_consumable_count());
            Assert.True(((GameClawz)GameBase.get_instance()).is_second_machine_unlocked());
            Assert.True(GameUIManager.get_instance().are_ads_permanently_removed());
            Host.wait(0.1f);
            string shown = Host.screen();
            foreach (string offer in offers)
            {
                Assert.Contains("Offer_" + offer + "Cooldown: 4m:59s", shown);
            }
        }
    }

    [Fact]
    public void full_set_raises_its_tier_and_trades_in_for_its_reward()
    {
        using (GameRun run = new GameRun())
        {
            start(run);
            Host.wait(2f);
            // Four prizes of the set already won; the fifth paid out from the machine completes it.
            ItemBase prize = item(ItemBase.ItemType.ITEM_PRIZE);
            for (int rarity = 0; rarity < 5; rarity++)
            {
                if (rarity != prize.get_item_identifier())
                {
                    CollectionSetManager.get_instance().increment_prize(0, (CollectionSetManager.RarityTypes)rarity, 1);
                }
            }
            Assert.True(paid_out(prize));
            // The completed line's tip, then its message, then the prizes panel at the set.
            Assert.True(soon(() => Host.tap("TipOkButton"), 5f));
            Assert.True(soon(() => Host.screen().Contains("Collection Bonus!"), 10f));
            Assert.True(soon(() => GameUIManager.get_instance().CurrentPanel.name == "PrizesPanel", 10f));
            Assert.Contains("TradeInLevel: Level 0/3", Host.screen());

            Assert.True(Host.tap("TradeInButton"));
            Assert.Contains("SellConfirmText: Trade in Toy Box for 100 currency?", Host.screen());
            int coins = Player.get_instance().get_current_bonus_currency();
            Assert.True(Host.tap("SellConfirmButton"));
            Assert.Equal(coins + 100, Player.get_instance().get_current_bonus_currency());
            Host.wait(2f);
            string after = Host.screen();
            Assert.Contains("RubberDuckCount: x0", after);
            Assert.Contains("TradeInLevel: Level 1/3", after);
            Assert.Contains("TradeInRank: Bronze (50%)", after);
            Host.quit();
            Assert.Equal(1, PlayerPrefs.GetInt("scene0::CS0::m_num_times_traded_in"));
        }
    }

    [Fact]
    public void energy_regenerates_to_its_max_and_powers_unlock_by_level()
    {
        using (GameRun run = new GameRun())
        {
            start(run, "scene0::m_current_level", 2, "BonusManager::scene_0::current_mana", 47, "Bonus_item::scene_0::StrongClawunlocked_state", 0);
            string first = Host.screen();
            Assert.Contains("EnergyCount: 47/50", first);
            Assert.Contains("TractorBeamUnlockLevel: 6", first);
            Assert.DoesNotContain("StrongClawUnlockLevel", first);
            // A point every 6 s, up to the max.
            Host.wait(13f);
            Assert.Contains("EnergyCount: 49/50", Host.screen());
            Host.wait(12f);
            Assert.Contains("EnergyCount: 50/50", Host.screen());
            Assert.Equal(0.5f, GameObject.Find("EnergyBar").GetComponent<UIProgressBar>().Value);
            // The newly unlocked power's tip, once.
            Assert.Contains("HelpTip_UNLOCKED_STRONG_ARM", Host.screen());
            Assert.True(Host.tap("TipOkButton"));
            Host.wait(3f);
            Assert.DoesNotContain("HelpTip_", Host.screen());
        }
    }

    [Fact]
    public void every_power_runs_and_spends_its_energy()
    {
        using (GameRun run = new GameRun())
        {
            start(run, "scene0::m_current_level", 10, "BonusManager::scene_0::current_mana", 300, "BonusManager::scene_0::maximum_mana", 300);
            PrizeClawManager claw = PrizeClawManager.get_instance();
            Host.wait(2f);

            // Bomb: placed under the claw (moved over the items), explodes after 2 s and pushes the items near it.
            Host.drag(2000f, 2000f, 1f);
            use("Bomb", 10);
            Assert.NotNull(GameObject.Find("HexBomb(Clone)"));
            Host.wait(1f);
            Assert.Null(GameObject.Find("HexBomb(Clone)"));
            Assert.Contains(items(), i => i.rigidbody.velocity != Vector3.zero);

            // Strong claw: the next grab carries even the heaviest prize to the chute.
            use("StrongClaw", 15);
            ItemBase prize = item(ItemBase.ItemType.ITEM_PRIZE);
            lower_onto(prize);
            Assert.True(soon(() => claw.transform.position.x < -0.95f && claw.get_current_prize_claw().get_held_item() == prize, 5f));
            Assert.True(paid_out(prize));

            // Laser: on until the claw lowers.
            use("LaserSight", 5);
            LineRenderer laser = GameObject.Find("Laser").GetComponent<LineRenderer>();
            Assert.True(laser.enabled);
            lower_onto(item(ItemBase.ItemType.ITEM_NONE));
            Assert.False(laser.enabled);
            Assert.True(soon(claw.can_activate_power, 5f));

            // Anti-gravity: the held item a weight lighter until the claw lets it go.
            use("AntiGravity", 10);
            prize = item(ItemBase.ItemType.ITEM_PRIZE);
            ItemBase.ItemWeight weight = prize.get_item_weight();
            lower_onto(prize);
            Assert.True(soon(() => prize.get_item_weight() == weight - 1, 2f));
            Assert.True(soon(() => prize.get_item_weight() == weight, 5f));
            Assert.True(soon(claw.can_activate_power, 5f));

            // Magnet: the items its hit box touched are pulled to the held one.
            use("MagnetClaw", 15);
            prize = item(ItemBase.ItemType.ITEM_PRIZE);
            lower_onto(prize);
            ItemBase pulled = item(ItemBase.ItemType.ITEM_COIN) ?? item(ItemBase.ItemType.ITEM_SPECIAL_ITEM);
            Assert.True(Host.magnet(name(pulled)));
            Assert.True(Host.magnet(name(items().Find(i => i != prize && i != pulled))));
            Assert.True(soon(() => !pulled.rigidbody.useGravity && pulled.rigidbody.velocity != Vector3.zero, 2f));
            Assert.True(soon(claw.can_activate_power, 5f));

            // Tractor beam: waits for a tap on an item, then pulls it up into the claw.
            use("TractorBeam", 25);
            Assert.True(Host.tap(name(item(ItemBase.ItemType.ITEM_NONE))));
            Assert.True(soon(() => claw.get_current_prize_claw().get_held_item() != null, 8f));
            Assert.True(soon(claw.can_activate_power, 5f));

            // Toss: waits for a tap on an item, then throws it over the chute.
            use("TossAPrize", 20);
            List<ItemBase> lying = items();
            Assert.True(Host.tap(name(item(ItemBase.ItemType.ITEM_PRIZE))));
            Host.wait(1.5f);
            Vector3 chute = GameObject.Find("TossDestination").transform.position;
            Assert.Contains(lying, i => Mathf.Abs(i.transform.position.x - chute.x) < 0.1f
                && Mathf.Abs(i.transform.position.z - chute.z) < 0.1f);

            // Phase out: the coins cleared and no spawns for 10 s, then the machine refilled.
            use("PhaseOut", 30);
            Host.wait(1f);
            Assert.DoesNotContain(items(), i => i.get_item_type() == ItemBase.ItemType.ITEM_COIN);
            Host.wait(9f);
            Assert.DoesNotContain(items(), i => i.get_item_type() == ItemBase.ItemType.ITEM_COIN);
            Host.wait(2f);
            Assert.Contains(items(), i => i.get_item_type() == ItemBase.ItemType.ITEM_COIN);

            // Black hole: the machine cleared, then refilled, though a puzzle piece (the cheat menu's) comes while the
            // one kept is dropped back in.
            Assert.True(Host.tap("CheatMenu"));
            Host.cheat("Next ->");
            Host.cheat("Spawn Puzzle Piece");
            prize = item(ItemBase.ItemType.ITEM_PRIZE);
            use("BlackHole", 40);
            Host.wait(1.2f);
            Host.cheat("Spawn Puzzle Piece");
            Host.wait(3f);
            Assert.True(prize == null);
            Assert.Contains(items(), i => i.get_item_type() == ItemBase.ItemType.ITEM_COIN);
            // Each power settled its cost once, so none is left to refund on the next start.
            Host.quit();
            Assert.Equal(0, GameRun.saved("BonusManager::scene_0::mana_to_spend"));
        }
    }

    [Fact]
    public void gems_give_their_bonuses_and_start_the_timed_boosts()
    {
        using (GameRun run = new GameRun())
        {
            start(run, "scene0::m_current_level", 10);
            Player player = Player.get_instance();
            BonusManager bonuses = BonusManager.get_instance();
            // One of each gem in the machine (the spawner's own call, as the cheat menu's "Spawn Each Gem").
            ItemBase[] gems = new ItemBase[9];
            for (int i = 0; i < gems.Length; i++)
            {
                gems[i] = Spawner.get_instance().spawn_special_item(i, false).GetComponent<ItemBase>();
            }
            // Blue energy, red XP (besides the gem's own), purple grabs, green a shower of items.
            int before = energy();
            Assert.True(paid_out(gems[0]));
            Host.wait(1.5f);
            Assert.True(energy() >= before + 20);
            float xp = player.get_current_xp();
            Assert.True(paid_out(gems[1]));
            Assert.True(player.get_current_xp() >= xp + 25f);
            int grabs = player.get_current_consumable_count();
            Assert.True(paid_out(gems[2]));
            Assert.True(player.get_current_consumable_count() >= grabs + 4);
            int lying = items().Count;
            Assert.True(paid_out(gems[3]));
            Host.wait(3f);
            Assert.True(items().Count >= lying - 1 + 10);
            for (int i = 4; i < gems.Length; i++)
            {
                Assert.True(paid_out(gems[i]), gems[i].name);
            }
            // White a fast claw, and the timed boosts.
            string timers = Host.screen();
            foreach (string timer in new string[] { "Fast Claw", "x2 Coin/EXP", "x5 Coin/EXP", "x2 Energy", "Gem Boost" })
            {
                Assert.Contains(timer, timers);
            }
            Assert.Equal(7, bonuses.get_money_and_xp_multiplier());
            Assert.Equal(3f, bonuses.get_energy_regen_time());
        }
    }

    [Fact]
    public void puzzle_pieces_fly_to_their_slots_and_the_last_completes_the_puzzle()
    {
        using (GameRun run = new GameRun())
        {
            // The kitten puzzle's first piece already on the board.
            start(run, "scene0::m_current_level", 10, "s_0::PM::puzzles", 2, "PzlMgr::s_0::pzl0::has_puzzle_pieces-p0", 1,
                "PzlMgr::s_0::pzl0::is_spawnable-p0", 6, "PuzzleManager::has_collected_puzzle_piece", 1);
            PuzzleManager puzzles = PuzzleManager.get_instance();
            Player player = Player.get_instance();
            // What the machine's timed spawn calls.
            ItemBase piece = puzzles.spawn_puzzle_piece(true).GetComponent<ItemBase>();
            // It spirals down onto the machine's floor.
            Host.wait(5f);
            Assert.InRange(piece.transform.position.y, 0f, 0.5f);
            Assert.True(paid_out(piece));
            Assert.Equal("PuzzlePanel", GameUIManager.get_instance().CurrentPanel.name);
            Assert.True(soon(() => Host.screen().Contains(": 2/3"), 7f));
            Assert.True(Host.tap("PuzzleBackButton"));

            piece = puzzles.spawn_puzzle_piece(true).GetComponent<ItemBase>();
            int coins = player.get_current_bonus_currency();
            Assert.True(paid_out(piece));
            Assert.Equal(coins + 200, player.get_current_bonus_currency());
            Assert.True(soon(() => Host.screen().Contains("Puzzle Screen Complete!"), 7f));
            // A pause meanwhile saves, which resets the set early; each piece may spawn once again, not twice.
            Host.pause();
            Host.resume();
            Host.wait(10f);
            // The board shows the count and moves on to the next puzzle.
            Assert.True(soon(() => Host.screen().Contains("Puzzle0Completed: 1"), 11f));
            Assert.Equal(3, puzzles.get_puzzle_root_with_index(0).spawnable_puzzle_piece_indices.Count);
            Host.quit();
            Assert.Equal(1, PlayerPrefs.GetInt("PzlMgr::s_0::pzl0::times_completed"));
            Assert.Equal(1, PlayerPrefs.GetInt("PzlMgr::s_0::cur_pzl"));
        }
    }

    // The rules the jobs rest on.

    [Fact]
    public void shop_item_too_dear_level_locked_or_trade_locked_is_refused()
    {
        using (GameRun run = new GameRun())
        {
            start(run, "scene0::m_current_level", 3, "scene0::m_current_xp", 29f, "Player::bonus_currency", 120);
            Assert.True(Host.tap("ShopButton"));
            Assert.True(Host.tap("NeonFrameItem"));
            Assert.Contains("CannotAffordText: You need a higher level.", Host.screen());
            Assert.True(Host.tap("CannotAffordOkButton"));
            Assert.True(Host.tap("ProJoystickItem"));
            Assert.Contains("CannotAffordText: You need more coins.", Host.screen());
            Assert.True(Host.tap("CannotAffordOkButton"));
            Assert.True(Host.tap("ShopBackButton"));
            // A prize's XP brings level 4: the frame then waits for the prize line's trade-in.
            Assert.True(paid_out(item(ItemBase.ItemType.ITEM_PRIZE)));
            Assert.Equal(4, Player.get_instance().get_current_level());
            Assert.True(Host.tap("ShopButton"));
            Assert.True(Host.tap("NeonFrameItem"));
            Assert.Contains("CannotAffordText: Trade in a prize line first.", Host.screen());
            Assert.DoesNotContain("ConfirmPurchaseText", Host.screen());
        }
    }

    [Fact]
    public void offer_refused_by_the_store_or_without_network_credits_nothing()
    {
        using (GameRun run = new GameRun())
        {
            start(run);
            TimerManager.clear_timer("500_coins_Cooldown");
            Assert.True(Host.tap("ShopButton"));
            // The store answers unpaid.
            Assert.True(Host.tap("Offer_500_coins"));
            Assert.Contains("CommunicatingText: Purchase Failed.", Host.screen());
            Host.wait(3.5f);
            Host.net(false);
            Assert.True(Host.tap("Offer_500_coins"));
            Assert.Contains("CommunicatingText: Internet Connection Required.", Host.screen());
            Assert.Equal(30, Player.get_instance().get_current_bonus_currency());
            Assert.Equal(TimeSpan.Zero, TimerManager.get_time_remaining("500_coins_Cooldown"));
            // Without the network the store is not asked.
            Assert.Single(run.m_log.ToString().Split("[BillingStore] purchase(coins_500)")[1..]);
        }
    }

    [Fact]
    public void set_at_tier_zero_is_refused_and_a_full_one_at_the_top_level_pays_its_last_tier()
    {
        using (GameRun run = new GameRun())
        {
            // The Toy Box at its top trade-in level, no prize won.
            start(run, "scene0::CS0::m_trade_in_bonus_level", 3);
            Assert.True(Host.tap("SwitchToPrizesButton"));
            Assert.True(Host.tap("TradeInLockedButton"));
            Assert.Contains("SellConfirmText: Can't trade in Toy Box", Host.screen());
            Host.tap("SellConfirmButton");
            Assert.Equal(50, BonusManager.get_instance().get_max_display_energy());

            // A full set pays the last tier (10 more max energy) and the level stays at the top.
            for (int rarity = 0; rarity < 5; rarity++)
            {
                CollectionSetManager.get_instance().increment_prize(0, (CollectionSetManager.RarityTypes)rarity, 1);
            }
            Host.wait(0.1f);
            Assert.True(Host.tap("TradeInButton"));
            Assert.True(Host.tap("SellConfirmButton"));
            Assert.Equal(60, BonusManager.get_instance().get_max_display_energy());
            Assert.Equal(3, GameObject.Find("CollectionSet0").GetComponent<CollectionSet>().current_trade_in_level());
        }
    }

    [Fact]
    public void power_is_refused_for_want_of_energy_or_level()
    {
        using (GameRun run = new GameRun())
        {
            // Level 1 with 5 energy: the bomb costs 10, the strong claw needs level 2.
            start(run, "BonusManager::scene_0::current_mana", 5);
            Assert.True(Host.tap("BombButton"));
            Host.wait(0.5f);
            Assert.Null(GameObject.Find("HexBomb(Clone)"));
            Assert.False(Host.tap("StrongClawButton"));
            Assert.Contains("StrongClawUnlockLevel: 2", Host.screen());
            Assert.Equal(5, energy());
        }
    }

    [Fact]
    public void timed_boosts_end_when_their_time_runs_out()
    {
        using (GameRun run = new GameRun())
        {
            // Each boost saved with a second left.
            start(run, "BonusManager::scene_0::x2_money_and_xp_timer", 1f, "BonusManager::scene_0::x5_money_and_xp_timer", 1f,
                "BonusManager::scene_0::x2_mana_timer", 1f, "BonusManager::scene_0::gem_boost_timer", 1f);
            BonusManager bonuses = BonusManager.get_instance();
            Assert.Equal(7, bonuses.get_money_and_xp_multiplier());
            Assert.Equal(3f, bonuses.get_energy_regen_time());
            Host.wait(2f);
            Assert.Equal(1, bonuses.get_money_and_xp_multiplier());
            Assert.Equal(6f, bonuses.get_energy_regen_time());
            Assert.DoesNotContain("TimerText", Host.screen());
        }
    }

    [Fact]
    public void save_from_before_1_3_with_fewer_pieces_and_none_spawnable_loads_and_is_repaired()
    {
        using (GameRun run = new GameRun())
        {
            // The kitten puzzle saved with two pieces, none collected and none left to spawn, old flags too.
            start(run, "game_version", 1.0f, "PzlMgr::s_0::pzl0::ppc", 2, "PzlMgr::s_0::pzl0::has_puzzle_pieces-p0", 0,
                "PzlMgr::s_0::pzl0::is_spawnable-p0", 0, "is_spawnable_0-p0", 0);
            Assert.Contains("MissionText: Collect 25 coins", Host.screen());
            // Every piece may spawn, each once, and the old flags are set spawnable.
            Assert.Equal(3, PuzzleManager.get_instance().get_puzzle_root_with_index(0).spawnable_puzzle_piece_indices.Count);
            Assert.Equal(-1, PlayerPrefs.GetInt("is_spawnable_0-p0"));
        }
    }
}
