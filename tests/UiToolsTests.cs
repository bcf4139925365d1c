/*
 * Drives the running game through the Host and EngineHost harness to check on-screen messages,
 * local notifications, link buttons, help and tips, the options panel, the HUD buttons, the cheat
 * menu, FPS and load-time metrics, and layout. Each test works inside a GameRun that its using
 * block disposes at the end. State carries between runs of one test through PlayerPrefs and the
 * notifications file in the run's data path. Helpers that change saved values do so after
 * Host.quit and call PlayerPrefs.Save before the next start, so the next run reads them when it
 * loads. The scene-scanning helpers read EngineHost.scene_objects on each call, so a later call
 * sees spawns and destroys that happened in between.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Messages, local notifications, link buttons, help, options, HUD, cheat menu, FPS and load times, layout
// helpers, then the rules they rest on.
public class UiToolsTests
{
    // The live scene object of that name, active or not.
    static GameObject named(string name)
    {
        // List.Find returns the first match in scene_objects order, or null when no object has
        // that name, so a caller reading a member of the result fails with a
        // NullReferenceException.
        return EngineHost.scene_objects().Find(go => go.name == name);
    }

    // The names of the items of that type in the machine.
    static List<string> items(ItemBase.ItemType type)
    {
        List<string> names = new List<string>();
        foreach (GameObject go in EngineHost.scene_objects())
        {
            // GetComponent gives null when the object has no ItemBase, and the Unity bool
            // conversion in the next check treats that as false.
            ItemBase found = go.GetComponent<ItemBase>();
            // Inactive items are skipped, so an item that is no longer shown is not counted.
            if (found && go.active && found.get_item_type() == type)
            {
                // Unity appends "(Clone)" to instantiated copies; removing it gives the plain
                // name, for example "RedGem(Clone)" becomes "RedGem".
                names.Add(go.name.Replace("(Clone)", ""));
            }
        }
        return names;
    }

    // A later run: the main menu, then the first machine.
    static string play_arcade(GameRun run)
    {
        run.start();
        Host.tap("PlayArcadeButton");
        // Steps one frame at a time for at most 5 s of game time and stops as soon as the machine
        // scene is loaded; if it never loads, the loop just ends and the helper goes on.
        for (float t = 0f; t < 5f && Application.loadedLevelName != "Clawz_Arcade"; t += EngineHost.frame_time)
        {
            EngineHost.step();
        }
        // The extra 2 s let the freshly loaded machine settle before its screen text is read and
        // returned.
        Host.wait(2f);
        return Host.screen();
    }

    // The claw moved off the basket and dropped, then back.
    static void grab()
    {
        // After the drag and the grab, the 9 s wait gives the claw time to drop and come back
        // before the caller checks the result.
        Host.drag(200f, 200f, 1f);
        Host.tap("GrabButton");
        Host.wait(9f);
    }

    // A machine at the edge of level 10 with one grab left, its tips dismissed: the prize to bin.
    static string play_at_level_9_with_one_grab(GameRun run)
    {
        // One start and quit comes first so the saved keys exist before they are overwritten;
        // values set while the game runs could be replaced by the game's own save.
        run.start();
        Host.quit();
        PlayerPrefs.SetInt("scene0::m_current_level", 9);
        PlayerPrefs.SetFloat("scene0::m_current_xp", 99.5f);
        PlayerPrefs.SetInt("scene0::m_current_consumable_count", 1);
        PlayerPrefs.Save();
        play_arcade(run);
        // The prize name is read before the waits, while it is still in the machine; indexing with
        // [0] throws when no prize is present.
        string prize = items(ItemBase.ItemType.ITEM_PRIZE)[0];
        Host.wait(4f);
        // Host.tap returns false once no tip button is shown, so this loop dismisses every stacked
        // tip, waiting 3 s after each one.
        while (Host.tap("TipOkButton"))
        {
            Host.wait(3f);
        }
        return prize;
    }

    // The notifications the phone holds: (fire date, text).
    static List<KeyValuePair<DateTime, string>> notifications(GameRun run)
    {
        List<KeyValuePair<DateTime, string>> found = new List<KeyValuePair<DateTime, string>>();
        foreach (string line in File.ReadAllLines(Path.Combine(run.m_data_path, "local_notifications.txt")))
        {
            // Each line holds tab-separated fields: the fire date in ticks, a field this helper
            // ignores, and the escaped text.
            string[] fields = line.Split('\t');
            DateTime fire_date = new DateTime(long.Parse(fields[0]));
            // Uri.UnescapeDataString turns escapes back into characters, for example
            // "Free%20coins" becomes "Free coins". The list keeps the file's order.
            found.Add(new KeyValuePair<DateTime, string>(fire_date, Uri.UnescapeDataString(fields[2])));
        }
        return found;
    }

    // Every notification the phone holds fires hours from now.
    static void fire_notifications(GameRun run, double hours)
    {
        string path = Path.Combine(run.m_data_path, "local_notifications.txt");
        string[] lines = File.ReadAllLines(path);
        for (int i = 0; i < lines.Length; i++)
        {
            // Everything before the first tab is replaced with the new fire date, and the tab and
            // the rest of the line are kept. A negative argument moves the date into the past, for
            // example -0.5 gives a notification that fired 30 minutes ago.
            lines[i] = DateTime.Now.AddHours(hours).Ticks + lines[i].Substring(lines[i].IndexOf('\t'));
        }
        File.WriteAllLines(path, lines);
    }

    [Fact]
    public void a_message_shows_at_its_location_lives_its_lifetime_and_goes()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            string prize = items(ItemBase.ItemType.ITEM_PRIZE)[0];
            Host.wait(2f);
            Assert.True(Host.bin(prize));
            // It pops up from 3/4 of its size: past 1.2 times it three frames after it shows.
            GameObject message = Host.find("Message_PRIZE_COLLECTED");
            while (!message.renderer.enabled)
            {
                EngineHost.step();
            }
            Host.wait(0.06f);
            Assert.InRange(message.transform.localScale.x, 1.2f, 1.5f);
            Host.wait(0.5f);
            Assert.Contains("Message_PRIZE_COLLECTED(Clone): Prize Collected!", Host.screen());
            Assert.Equal("top_message_location", message.transform.parent.name);
            // The time on another panel does not count against its lifetime.
            Host.tap("HelpButton");
            Host.wait(3f);
            Host.tap("HelpBackButton");
            Host.wait(1f);
            Assert.Contains("Message_PRIZE_COLLECTED(Clone): Prize Collected!", Host.screen());
            Host.wait(2f);
            Assert.Null(Host.find("Message_PRIZE_COLLECTED"));
        }
    }

    [Fact]
    public void a_message_waits_until_its_location_is_free()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            // Two prizes won at once: two messages for the top.
            List<string> prizes = items(ItemBase.ItemType.ITEM_PRIZE);
            Host.wait(2f);
            Assert.True(Host.bin(prizes[0]) && Host.bin(prizes[1]));
            Host.wait(0.5f);
            // ConvertAll maps every scene object to its MessageItem or to null, and the `m &&`
            // check drops the nulls before get_message_type is called. The list follows
            // scene_objects order, which decides which message is taken as the first.
            List<MessageItem> messages = EngineHost.scene_objects().ConvertAll(go => go.GetComponent<MessageItem>())
                .FindAll(m => m && m.get_message_type() == MessageManager.MessageTypes.MSG_PRIZE_COLLECTED);
            Assert.Equal(2, messages.Count);
            Assert.Equal("top_message_location", messages[0].transform.parent.name);
            // A message with no parent has not been placed yet and is waiting for the location.
            Assert.Null(messages[1].transform.parent);
            Host.wait(2.5f);
            // The first prize's help tip came over them 2 s after it; the time under it does not count.
            Host.tap("TipOkButton");
            Host.wait(1f);
            // The Unity bool conversion is false for a destroyed object, so this asserts that the
            // first message is gone.
            Assert.False(messages[0]);
            Assert.Equal("top_message_location", messages[1].transform.parent.name);
        }
    }

    [Fact]
    public void quit_schedules_reminders_and_a_coins_one_fired_within_the_hour_pays()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.quit();
            // A full machine needs no refill reminder: tomorrow's free coins and the third day's reminder.
            List<KeyValuePair<DateTime, string>> scheduled = notifications(run);
            Assert.Equal(2, scheduled.Count);
            Assert.Equal("Free coins are waiting for you!", scheduled[0].Value);
            Assert.Equal("The claw misses you! Come back and play.", scheduled[1].Value);

            // Setting the date back half an hour puts the coins notification inside its one-hour
            // window, so the next start pays 50. The saved grab count of 19 makes the following
            // quit one grab short of 20.
            int coins = GameRun.saved("Player::bonus_currency");
            fire_notifications(run, -0.5);
            PlayerPrefs.SetInt("scene0::m_current_consumable_count", 19);
            PlayerPrefs.Save();
            run.start();
            Assert.Equal(coins + 50, GameRun.saved("Player::bonus_currency"));

            // One grab short: the refill reminder fires after one offline interval (15 minutes).
            Host.quit();
            scheduled = notifications(run);
            Assert.Equal("Your 20 grabs are ready in the Arcade machine!", scheduled[0].Value);
            // The 14.5 to 15.5 minute window allows for the time the run takes between quitting
            // and this check.
            Assert.InRange((scheduled[0].Key - DateTime.Now).TotalMinutes, 14.5, 15.5);
        }
    }

    [Fact]
    public void a_coins_notification_fired_over_an_hour_ago_pays_nothing()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.quit();
            int coins = GameRun.saved("Player::bonus_currency");
            // Two hours back is outside the one-hour window, so the start that follows must leave
            // the coin count unchanged.
            fire_notifications(run, -2);
            run.start();
            Assert.Equal(coins, GameRun.saved("Player::bonus_currency"));
        }
    }

    [Fact]
    public void the_rate_button_slides_in_at_level_10_and_rewards_the_rating()
    {
        using (GameRun run = new GameRun())
        {
            string prize = play_at_level_9_with_one_grab(run);
            // Out of grabs, the like button comes; at level 10 the rate button waits behind it until two rewarded
            // videos (12 grabs) hide the like button.
            grab();
            Assert.True(Host.bin(prize));
            Host.wait(3f);
            Assert.Contains("FacebookLinkBtn(Clone)", Host.screen());
            Host.tap("FreeGrabsButton");
            Host.wait(2f);
            Host.tap("FreeGrabsButton");
            Host.wait(4f);
            Assert.Contains("MarketLinkBtn(Clone): Rate us: 3 free grabs!", Host.screen());

            // The count is read just before the tap, so the rating reward is checked as exactly 3
            // grabs added.
            int grabs = GameRun.saved("scene0::m_current_consumable_count");
            Assert.True(Host.tap("MarketLinkBtn"));
            Assert.Contains("askForReviewNow", run.m_log.ToString());
            Assert.Equal(grabs + 3, GameRun.saved("scene0::m_current_consumable_count"));
            Assert.DoesNotContain("MarketLinkBtn", Host.screen());
        }
    }

    [Fact]
    public void offline_one_link_button_waits_and_a_used_one_makes_way_for_the_next()
    {
        using (GameRun run = new GameRun())
        {
            string prize = play_at_level_9_with_one_grab(run);
            // Offline, out of grabs (the like button) and at level 10 (the rate button): one copy comes online.
            Host.net(false);
            grab();
            Assert.True(Host.bin(prize));
            Host.wait(3f);
            Host.tap("TipOkButton");
            Host.net(true);
            Host.wait(8f);
            // Regex.Matches counts every occurrence in the screen text, so a second copy of the
            // like button would fail this check.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(Host.screen(), "FacebookLinkBtn"));
            Assert.True(Host.tap("FacebookLinkBtn"));
            Host.wait(3f);
            Assert.Contains("MarketLinkBtn(Clone): Rate us: 3 free grabs!", Host.screen());
        }
    }

    [Fact]
    public void a_link_button_is_used_only_once()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.quit();
            // With a single grab saved, one grab empties the machine and brings the like button.
            PlayerPrefs.SetInt("scene0::m_current_consumable_count", 1);
            PlayerPrefs.Save();
            play_arcade(run);
            // Out of grabs: the like button slides in; used, it opens the page and gives 5 grabs.
            grab();
            Assert.Contains("FacebookLinkBtn(Clone): Like us: 5 free grabs!", Host.screen());
            Assert.True(Host.tap("FacebookLinkBtn"));
            Assert.Contains("OpenURL: https://studio-page.example/like-us", run.m_log.ToString());
            Host.quit();

            // The second run starts from one grab again; the button already used must not come
            // back, and no grabs are given.
            PlayerPrefs.SetInt("scene0::m_current_consumable_count", 1);
            PlayerPrefs.Save();
            play_arcade(run);
            grab();
            Assert.Equal(0, GameRun.saved("scene0::m_current_consumable_count"));
            Assert.DoesNotContain("FacebookLinkBtn", Host.screen());
        }
    }

    [Fact]
    public void help_pages_turn_and_the_first_prize_brings_the_help_tip_then_its_arrow()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            string prize = items(ItemBase.ItemType.ITEM_PRIZE)[0];
            // The help panel opens on its first page; next and previous move one page each, with 2
            // s allowed for each turn.
            Assert.True(Host.tap("HelpButton"));
            Assert.Contains("HelpText: Drag to move the claw.", Host.screen());
            Host.tap("NextHelpButton");
            Host.wait(2f);
            Assert.Contains("HelpText: Tap GRAB to drop the claw and grab a prize.", Host.screen());
            Host.tap("PrevHelpButton");
            Host.wait(2f);
            Assert.Contains("HelpText: Drag to move the claw.", Host.screen());
            Host.tap("HelpBackButton");

            // The game's clock stood still on the help panel: the prize counts 2.5 s after it spawned.
            Host.wait(2.5f);
            Assert.True(Host.bin(prize));
            Host.wait(2.5f);
            string screen = Host.screen();
            Assert.Contains("HelpTip_HELP_SCREEN", screen);
            Assert.DoesNotContain("HelpArrow", screen);
            Host.tap("TipOkButton");
            Host.wait(3f);
            Assert.Contains("HelpArrow: Tap HELP", Host.screen());
        }
    }

    [Fact]
    public void a_tip_is_shown_only_once()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            // Not moved in 30 s: the tip, until dismissed.
            Host.wait(31f);
            Assert.Contains("HelpTip_NOT_MOVED", Host.screen());
            Host.tap("TipOkButton");
            Host.quit();

            play_arcade(run);
            Host.wait(31f);
            Assert.DoesNotContain("HelpTip_NOT_MOVED", Host.screen());
        }
    }

    [Fact]
    public void options_toggles_apply_are_saved_and_read_back()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            // The options button sits on the hideable panel, so that panel is opened first.
            Host.tap("ButtonsButton");
            Assert.True(Host.tap("OptionsButton"));
            string screen = Host.screen();
            Assert.Contains("VersionText: v1.0.0", screen);
            Assert.Contains("MusicToggle: true", screen);
            Assert.Contains("NotificationToggle: true", screen);
            Host.tap("MusicToggle");
            Host.tap("NotificationToggle");
            Assert.True(Host.tap("OptionsCloseButton"));
            // Notifications off: quitting schedules none.
            Host.quit();
            // With notifications switched off, quitting leaves the notifications file empty.
            Assert.Empty(notifications(run));

            play_arcade(run);
            Host.tap("ButtonsButton");
            Host.tap("OptionsButton");
            screen = Host.screen();
            Assert.Contains("MusicToggle: false", screen);
            Assert.Contains("SoundToggle: true", screen);
            Assert.Contains("NotificationToggle: false", screen);
        }
    }

    [Fact]
    public void the_hidden_buttons_come_and_go_and_the_free_grabs_button_pulses_at_5_grabs()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Assert.True(Host.tap("ButtonsButton"));
            Assert.Contains("HideableButtonsPanel", Host.screen());
            // Left alone, the opened panel hides itself within 5.5 s.
            Host.wait(5.5f);
            Assert.DoesNotContain("HideableButtonsPanel", Host.screen());
            // Hidden, they stay so across a visit to another panel.
            Host.tap("HelpButton");
            Host.tap("HelpBackButton");
            // The tap returns false because the hidden panel's button is not shown.
            Assert.False(Host.tap("OptionsButton"));
            // At the default grab count the free grabs button keeps its normal scale and does not
            // pulse.
            Assert.Equal(Vector3.one, Host.find("FreeGrabsButton").transform.localScale);
            Host.quit();

            PlayerPrefs.SetInt("scene0::m_current_consumable_count", 5);
            PlayerPrefs.Save();
            Assert.Contains("GrabCount: 5", play_arcade(run));
            Transform free_grabs = Host.find("FreeGrabsButton").transform;
            // The scale changes within 0.1 s but stays between 1 and 1.1, which shows a small
            // pulse and not a jump.
            float scale = free_grabs.localScale.x;
            Host.wait(0.1f);
            Assert.NotEqual(scale, free_grabs.localScale.x);
            Assert.InRange(free_grabs.localScale.x, 1f, 1.1f);
        }
    }

    [Fact]
    public void the_cheat_button_opens_the_menu_and_its_buttons_cheat()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Assert.Contains("CoinCount: 30", Host.screen());
            // Closed, the menu draws no buttons.
            Host.cheat("+100 Coins");
            Assert.True(Host.tap("CheatMenu"));
            Host.cheat("+100 Coins");
            // The cheat menu shows its buttons in pages; each "Next ->" moves one page on.
            Host.cheat("Next ->");
            Host.cheat("Spawn Each Gem");
            Host.wait(3f);
            string screen = Host.screen();
            Assert.Contains("CoinCount: 130", screen);
            Assert.Contains("RedGem PurpleGem GreenGem", screen);
        }
    }

    [Fact]
    public void the_fps_text_and_the_load_time_and_fps_metrics()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Assert.Contains("Performance:LoadTimes value=", run.m_log.ToString());
            Host.tap("CheatMenu");
            Host.cheat("Next ->");
            // The FPS toggle is two pages on from the first page.
            Host.cheat("Next ->");
            Host.cheat("Show/Hide FPS");
            Host.wait(1.5f);
            Assert.Contains("FPS:  AVG FPS: 50.00", Host.screen());
            // Pausing is what logs the average FPS metric checked next.
            Host.pause();
            Assert.Contains("Performance:AvgFPS value=50", run.m_log.ToString());
        }
    }

    [Fact]
    public void the_layout_fits_the_screen_and_the_iap_list_is_formatted()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            // A 480x800 screen: its entry moves the HUD, the 480x854 one does not; the drag threshold is 0.05 inch.
            Assert.Equal(-0.1f, Host.find("HUD").transform.localPosition.y);
            Assert.Equal(0.05f * Screen.dpi, Host.find("UIManager").GetComponent<UIManager>().dragThreshold);

            Assert.True(Host.tap("ShopButton"));
            Host.wait(0.5f);
            Assert.Equal(-0.03736f, named("Offer_25_grabsTitle").transform.localPosition.x);
            Assert.Equal(-0.1172102f, named("Offer_spaceTitle").transform.localPosition.x);
            Assert.Equal(0.1370762f, named("Offer_no_ads").transform.localPosition.x);
            // The no-ads offer shows no cost background, and the savings label is not active.
            Assert.False(named("Offer_no_adsCostBackground").active);
            Assert.False(named("Savings").active);
            // Drawn in the UI's depth.
            Assert.Equal((int)DepthManager.DepthValues.DEPTH_UI2, named("Offer_no_ads").renderer.material.renderQueue);
        }
    }
}
