using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Playing a machine through Host as a player would, then the rules these jobs rest on.
public class MachineJobsTests
{
    // The first item of that type in the machine, and the name the physics commands know it by.
    static ItemBase first(ItemBase.ItemType type)
    {
        return Spawner.get_instance().get_objects_by_type(type)[0];
    }

    static string name_of(ItemBase item)
    {
        return item.name.Replace("(Clone)", "");
    }

    static Prize prize_of(ItemBase item)
    {
        return CollectionSetManager.get_instance().find_collection_script_with_id(item.get_collection_identifier())
            .find_prize_with_rarity((CollectionSetManager.RarityTypes)item.get_item_identifier());
    }

    static ItemBase held()
    {
        return PrizeClawManager.get_instance().get_current_prize_claw().get_held_item();
    }

    static Vector3 claw()
    {
        return PrizeClawManager.get_instance().transform.position;
    }

    // A first run: the machine filled and its items touchable (they ignore the claw for 2 s after they spawn).
    static void play(GameRun run)
    {
        run.start();
        Host.wait(4f);
    }

    // A later run: the main menu, then the arcade machine from its play button.
    static void play_again(GameRun run)
    {
        run.start();
        Assert.True(Host.tap("PlayArcadeButton"));
        Host.wait(6f);
    }

    // The next grab's roll made certain by the game's first-grab modifiers: a large one holds any item, a
    // negative one makes the roll a miss.
    static void first_grab_modifier(float modifier)
    {
        SceneKit.set(PrizeClawManager.get_instance(), "m_first_grabs_modifiers", new float[] { modifier });
    }

    // The claw moved off the basket and dropped: its trigger touches the item on the way down.
    static void drop_on(string item, float drag_seconds)
    {
        Host.drag(300f, 200f, drag_seconds);
        Assert.True(Host.tap("GrabButton"));
        Host.wait(0.5f);
        Assert.True(Host.touch(item));
    }

    // The saved PlayerPrefs changed between two runs (after a quit).
    static void set_saved(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }

    [Fact]
    public void the_machine_starts_filled_with_its_hud_set()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            string seen = Host.screen();
            Assert.Contains("panels: MainPanel", seen);
            Assert.Contains("GrabCount: 20", seen);
            Assert.Contains("CoinCount: 30", seen);
            Assert.Contains("LevelText: 1", seen);
            Assert.Contains("EnergyCount: 30/50", seen);
            // Filled to the spawner's cap: 3 prizes, 2 gems, the rest coins.
            Spawner spawner = Spawner.get_instance();
            Assert.Equal(12, spawner.get_number_of_spawns());
            Assert.Equal(3, spawner.get_objects_by_type(ItemBase.ItemType.ITEM_PRIZE).Count);
            Assert.Equal(2, spawner.get_objects_by_type(ItemBase.ItemType.ITEM_SPECIAL_ITEM).Count);
            Assert.DoesNotContain("Error:", run.m_log.ToString());
        }
    }

    [Fact]
    public void a_drag_moves_the_claw_within_its_range_only_on_the_main_panel()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            Vector3 start = claw();
            Host.drag(300f, 0f, 1f);
            Assert.True(claw().x > start.x + 0.2f);
            Assert.Equal(start.z, claw().z, 3);
            // The hint turns from swiping to tapping GRAB.
            Assert.Contains("TapHint", Host.screen());
            Assert.DoesNotContain("SwipeHint", Host.screen());
            // A long drag stops at the far-right corner.
            Host.drag(300f, 300f, 10f);
            Assert.Equal(new Vector3(1f, start.y, 1f), claw());
            // The grab tip comes up 45 s in; a pause and resume take it down and the claw moves again.
            Host.wait(32f);
            Host.pause();
            Host.resume();
            Host.drag(-300f, 0f, 1f);
            Vector3 moved = claw();
            Assert.True(moved.x < 0.8f);
            // Behind the menu the claw stays.
            Host.tap("MenuButton");
            Host.drag(-300f, -300f, 1f);
            Assert.Equal(moved, claw());
            Host.quit();
            Assert.Equal(3, PlayerPrefs.GetInt("PrizeClawManager::times_moved", 0));
        }
    }

    [Fact]
    public void the_grab_button_drops_the_claw_which_lifts_the_touched_item_and_releases_it_over_the_basket()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            first_grab_modifier(10f);
            float top = claw().y;
            ItemBase prize = first(ItemBase.ItemType.ITEM_PRIZE);
            drop_on(name_of(prize), 1f);
            Assert.Contains("GrabCount: 19", Host.screen());
            Assert.True(claw().y < top - 0.3f);
            Host.wait(0.5f);
            Assert.Equal(prize, held());
            Assert.Equal("object_container", prize.transform.parent.name);
            Host.wait(5f);
            // Back up over the basket, the prize let go there.
            Vector3 over_basket = claw();
            Assert.Equal(top, over_basket.y, 3);
            Assert.True(over_basket.x < -0.8f && over_basket.z < -0.8f);
            Assert.Null(held());
            Assert.Equal("Spawner", prize.transform.parent.name);
            Assert.False(prize.rigidbody.isKinematic);
            Assert.True(Mathf.Abs(prize.transform.position.x - over_basket.x) < 0.1f);
            // With nothing touched a 5 coin is attached.
            Host.drag(300f, 200f, 1f);
            Host.tap("GrabButton");
            Host.wait(2.5f);
            Assert.Equal("Coin5(Clone)", held().name);
            Assert.Equal("object_container", held().transform.parent.name);
        }
    }

    [Fact]
    public void items_in_the_prize_box_pay_out_and_leave_and_five_of_them_refill_the_machine()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            // Spawned under 2 s ago, a prize ignores the box's first report but pays out as it stays there.
            ItemBase prize = first(ItemBase.ItemType.ITEM_PRIZE);
            Prize kind = prize_of(prize);
            Assert.True(Host.bin(name_of(prize)));
            Assert.Equal(1, kind.get_num_collected());
            Host.wait(4f);
            Spawner spawner = Spawner.get_instance();
            List<ItemBase> coins = spawner.get_objects_by_type(ItemBase.ItemType.ITEM_COIN);
            int paid = 0;
            for (int i = 0; i < 5; i++)
            {
                paid += coins[i].get_item_identifier();
                Assert.True(Host.bin(coins[i].name.Replace("(Clone)", "")));
            }
            // Their coins and more (the XP they give ends the first level, their coins the first mission).
            Assert.True(Player.get_instance().get_current_bonus_currency() >= 30 + paid);
            Assert.Equal(7, spawner.get_number_of_spawns());
            Host.wait(4f);
            Assert.Equal(12, spawner.get_number_of_spawns());
            // One fallen out of the machine is put back at the spawn point; one stuck at the chute is carried
            // into the box after 5 s.
            ItemBase coin = first(ItemBase.ItemType.ITEM_COIN);
            Assert.True(Host.fall(name_of(coin)));
            Assert.Equal(Host.find("SpawnLocation").transform.position.y, coin.transform.position.y, 3);
            Assert.Contains(coin, spawner.get_objects_by_type(ItemBase.ItemType.ITEM_COIN));
            prize = first(ItemBase.ItemType.ITEM_PRIZE);
            kind = prize_of(prize);
            int collected = kind.get_num_collected();
            Assert.True(Host.stuck(name_of(prize), 3f));
            Assert.Equal(collected, kind.get_num_collected());
            Assert.True(Host.stuck(name_of(prize), 6f));
            Assert.Equal(collected + 1, kind.get_num_collected());
        }
    }

    [Fact]
    public void xp_from_prizes_reaches_level_two_with_its_coins_shown_and_saved()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            // Prizes are worth 5 XP or more (no coins); level 1 costs 10 and pays 50 coins.
            Player player = Player.get_instance();
            foreach (ItemBase prize in Spawner.get_instance().get_objects_by_type(ItemBase.ItemType.ITEM_PRIZE))
            {
                if (player.get_current_level() == 1)
                {
                    Assert.True(Host.bin(name_of(prize)));
                }
            }
            Assert.Equal(2, player.get_current_level());
            Assert.Equal(80, player.get_current_bonus_currency());
            Host.wait(4f);
            string seen = Host.screen();
            Assert.Contains("LevelText: 2", seen);
            Assert.Contains("CoinCount: 80", seen);
            Assert.Equal(2, PlayerPrefs.GetInt("scene0::m_current_level", 0));
            Assert.Equal(player.get_current_xp(), PlayerPrefs.GetFloat("scene0::m_current_xp", 0f));

            // Once the bar has emptied, a gem and at once a prize that levels up (5 + 5 + 15 of 20): the bar fills
            // up before the level up empties it.
            Host.wait(2f);
            Assert.True(Host.bin(name_of(first(ItemBase.ItemType.ITEM_SPECIAL_ITEM))));
            Assert.True(Host.bin(name_of(Spawner.get_instance().get_objects_by_type(ItemBase.ItemType.ITEM_PRIZE).Find(item => item.get_xp_value() == 15))));
            Assert.Equal(3, player.get_current_level());
            Host.wait(1f);
            Assert.Equal(1f, Host.find("XPBar").GetComponent<UIProgressBar>().Value);
        }
    }

    [Fact]
    public void a_grab_is_spent_and_at_zero_the_out_of_grabs_screen_counts_down_to_the_next()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            Host.quit();
            set_saved("scene0::m_current_consumable_count", 1);
            play_again(run);
            Host.drag(300f, 200f, 1f);
            Host.tap("GrabButton");
            Assert.Contains("GrabCount: 0", Host.screen());
            // Back over the basket the screen shows (the menu's launch interstitial holds the out-of-grabs one back).
            Host.wait(7f);
            string seen = Host.screen();
            Assert.Contains("OutOfGrabsTitle", seen);
            Assert.Matches("RespawnTimer: 0:[0-5][0-9]", seen);
            // One grab every 50 s while playing closes the screen.
            Host.wait(40f);
            seen = Host.screen();
            Assert.Contains("GrabCount: 1", seen);
            Assert.DoesNotContain("OutOfGrabsTitle", seen);
        }
    }

    [Fact]
    public void a_paused_game_killed_and_started_again_has_its_progress_back()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            first_grab_modifier(10f);
            ItemBase prize = first(ItemBase.ItemType.ITEM_PRIZE);
            Prize kind = prize_of(prize);
            drop_on(name_of(prize), 1f);
            Host.wait(5f);
            Assert.True(Host.bin(name_of(prize)));
            Host.wait(4f);
            Player player = Player.get_instance();
            string before = player.get_current_consumable_count() + " " + player.get_current_bonus_currency() + " "
                + player.get_current_level() + " " + player.get_current_xp() + " " + kind.get_num_collected();
            Assert.StartsWith("19 ", before);
            Host.pause();

            play_again(run);
            player = Player.get_instance();
            kind = prize_of(prize);
            Assert.Equal(before, player.get_current_consumable_count() + " " + player.get_current_bonus_currency() + " "
                + player.get_current_level() + " " + player.get_current_xp() + " " + kind.get_num_collected());
        }
    }

    [Fact]
    public void the_arrows_turn_the_view_and_the_drag_turns_with_it()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            // The arrows pulse 5 s after the start.
            float biggest = 0f;
            for (int i = 0; i < 120; i++)
            {
                Host.wait(0.05f);
                biggest = Mathf.Max(biggest, Host.find("RotateLeftButton").transform.localScale.x);
            }
            Assert.True(biggest > 1.1f);
            Assert.True(Host.tap("RotateLeftButton"));
            Host.wait(1.5f);
            Transform view = Host.find("CameraRotationPoint").transform;
            Assert.Equal(90f, view.localRotation.eulerAngles.y, 1);
            Assert.Null(Host.find("RotateLeftButton"));
            // Turned left, a drag up moves the claw right instead of back.
            Vector3 start = claw();
            Host.drag(0f, 300f, 1f);
            Assert.True(claw().x > start.x + 0.2f);
            Assert.Equal(start.z, claw().z, 3);
            Assert.True(Host.tap("RotateRightButton"));
            Host.wait(1.5f);
            Assert.Equal(0f, view.localRotation.eulerAngles.y, 1);
        }
    }

    [Fact]
    public void escape_twice_opens_the_menu_then_saves_and_loads_the_main_screen()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            Host.key(KeyCode.Escape);
            Assert.Contains("panels: MenuPanel", Host.screen());
            Host.key(KeyCode.Escape);
            Assert.Equal(1, PlayerPrefs.GetInt("Main::coming_from_machine", 0));
            Assert.True(File.Exists(Path.Combine(run.m_data_path, "save0.dat")));
            List<string> scenes = new List<string>();
            for (int i = 0; i < 200; i++)
            {
                Host.wait(0.02f);
                if (Application.loadedLevelName != "Clawz_Arcade" && !scenes.Contains(Application.loadedLevelName))
                {
                    scenes.Add(Application.loadedLevelName);
                }
            }
            Assert.Equal(new List<string> { "Loading", "Clawz_MainScreen" }, scenes);
        }
    }

    [Fact]
    public void a_drop_is_refused_over_the_basket_and_without_grabs()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            float top = claw().y;
            Host.tap("GrabButton");
            Host.wait(1f);
            Assert.Equal(top, claw().y, 3);
            Assert.Contains("GrabCount: 20", Host.screen());
            Host.quit();

            set_saved("scene0::m_current_consumable_count", 0);
            play_again(run);
            Host.drag(300f, 200f, 1f);
            Host.tap("GrabButton");
            Host.wait(1f);
            Assert.Equal(top, claw().y, 3);
            string seen = Host.screen();
            Assert.Contains("GrabCount: 0", seen);
            Assert.Contains("OutOfGrabsTitle", seen);
        }
    }

    [Fact]
    public void a_failed_grab_roll_drops_the_item_before_the_basket()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            first_grab_modifier(-1f);
            ItemBase prize = first(ItemBase.ItemType.ITEM_PRIZE);
            drop_on(name_of(prize), 3f);
            Host.wait(0.5f);
            Assert.Equal(prize, held());
            Host.wait(6f);
            // Let go on the way: the claw stops there, away from the basket.
            Assert.Null(held());
            Assert.Equal("Spawner", prize.transform.parent.name);
            Assert.True(prize.transform.position.x > -0.8f || prize.transform.position.z > -0.8f);
            Assert.Equal(prize.transform.position.x, claw().x, 1);
            Assert.Contains("Name=" + name_of(prize) + ", Type=Prize, Weight=", run.m_log.ToString());
            Assert.Contains(", Status=False}", run.m_log.ToString());
        }
    }

    [Fact]
    public void each_item_type_pays_its_own_way()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            // A puzzle piece and a blue gem dropped in (a piece is touchable once its spiral down has ended).
            PuzzleManager puzzles = PuzzleManager.get_instance();
            string piece = name_of(puzzles.spawn_puzzle_piece(true).GetComponent<ItemBase>());
            Assert.Equal("BlueGem(Clone)", Spawner.get_instance().spawn_special_item(0, false).name);
            Host.wait(5f);
            Player player = Player.get_instance();
            ItemBase coin = first(ItemBase.ItemType.ITEM_COIN);
            Assert.True(Host.bin(name_of(coin)));
            Assert.Equal(30 + coin.get_item_identifier(), player.get_current_bonus_currency());
            BonusManager bonuses = BonusManager.get_instance();
            int energy = (int)SceneKit.get(bonuses, "m_current_energy");
            Assert.True(Host.bin("BlueGem"));
            Assert.Equal(energy + 20, (int)SceneKit.get(bonuses, "m_current_energy"));
            Assert.True(Host.bin(piece));
            Assert.Equal(1, puzzles.get_total_num_pieces_collected());
            ItemBase prize = first(ItemBase.ItemType.ITEM_PRIZE);
            Assert.True(Host.bin(name_of(prize)));
            Assert.Equal(1, prize_of(prize).get_num_collected());
        }
    }

    [Fact]
    public void a_level_threshold_pays_its_reward_and_level_fifty_unlocks_the_second_machine()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            Player player = Player.get_instance();
            player.gain_xp(9f, false);
            Assert.Equal(1, player.get_current_level());
            player.gain_xp(1f, false);
            Assert.Equal(2, player.get_current_level());
            Assert.Equal(80, player.get_current_bonus_currency());
            // Level 2 costs 20 and pays 5 grabs.
            player.gain_xp(20f, false);
            Assert.Equal(3, player.get_current_level());
            Assert.Equal(25, player.get_current_consumable_count());
            Assert.Equal(0, PlayerPrefs.GetInt("machine_two_unlocked", 0));
            // Levels 3 to 49 cost 30, 40 ... 490.
            player.gain_xp(12220f, false);
            Assert.Equal(50, player.get_current_level());
            Assert.Equal(1, PlayerPrefs.GetInt("machine_two_unlocked", 0));
        }
    }

    [Fact]
    public void grabs_regenerate_while_playing_up_to_the_limit()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            Host.drag(300f, 200f, 1f);
            Host.tap("GrabButton");
            Assert.Equal(19, Player.get_instance().get_current_consumable_count());
            Host.wait(110f);
            Assert.Equal(20, Player.get_instance().get_current_consumable_count());
        }
    }

    [Fact]
    public void the_machine_layout_comes_back_on_the_next_load()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            List<string> before = layout();
            Host.quit();
            run.start();
            Host.tap("PlayArcadeButton");
            Host.wait(3f);
            Assert.Equal(before, layout());
        }
    }

    // The items in the machine: name and position, sorted.
    static List<string> layout()
    {
        List<string> items = new List<string>();
        foreach (ItemBase item in Spawner.get_instance().get_instantiated_objects())
        {
            Vector3 p = item.transform.position;
            items.Add(item.name + " " + p.x.ToString("F3") + " " + p.y.ToString("F3") + " " + p.z.ToString("F3"));
        }
        items.Sort();
        return items;
    }

    [Fact]
    public void quitting_to_the_menu_saves_once()
    {
        using (GameRun run = new GameRun())
        {
            play(run);
            string save = Path.Combine(run.m_data_path, "save0.dat");
            Host.tap("MenuButton");
            Host.tap("QuitButton");
            Assert.True(File.Exists(save));
            File.Delete(save);
            // A second quit while the menu is still up: the back key, the button again.
            Host.key(KeyCode.Escape);
            Host.tap("QuitButton");
            Host.wait(3f);
            Assert.False(File.Exists(save));
            Assert.Equal("Clawz_MainScreen", Application.loadedLevelName);
        }
    }
}
