/*
 * Plays the main menu through Host over several starts of the game in the test's own data folder.
 * A start and a quit come first, then saved PlayerPrefs are changed, then another start whose
 * screen text and saved values are checked. Saved times go through GameRun.save_time, which writes
 * a moment hours from now as two ints and saves every pending PlayerPrefs change with it, so a
 * count set just before it also reaches the next start. Store results follow the static
 * BillingStore.s_approve_purchases flag.
 */
using System.IO;
using CoreTech;
using UnityEngine;
using Xunit;

// The main menu's jobs (the start is in StartTests), then the rules they rest on.
public class MenuJobsTests
{
    // A first run (the first machine), then a later run: the main menu.
    static string start_at_menu(GameRun run)
    {
        run.start();
        Host.quit();
        return run.start();
    }

    [Fact]
    public void a_second_consecutive_day_pays_the_daily_bonus()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.quit();
            // Read after the quit, so this is the count the first run saved and the base the daily
            // bonus is added to.
            int coins = GameRun.saved("Player::bonus_currency");
            // The midnight after the last session passed an hour ago.
            run.save_time("midnight", -1);

            string screen = run.start();
            Assert.Contains("DailyBonusText: x 100", screen);
            Assert.Equal(coins + 100, GameRun.saved("Player::bonus_currency"));
            Assert.Equal(1, GameRun.saved("days_in_a_row"));
        }
    }

    [Fact]
    public void grabs_regenerate_while_away_and_on_resume_in_a_machine()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.quit();
            // Not saved on its own: the PlayerPrefs.Save inside save_time below writes it together
            // with the logoff time.
            PlayerPrefs.SetInt("scene0::m_current_consumable_count", 15);
            // Three offline intervals (15 minutes each) ago.
            run.save_time("scene0::last_logoff", -0.75);

            string screen = run.start();
            // Worked: 0.75 h back is 45 minutes, three 15-minute intervals, so 15 + 3 = 18, still
            // under the limit of 20 shown below.
            Assert.Equal(18, GameRun.saved("scene0::m_current_consumable_count"));
            Assert.Contains("ArcadeGrabsText: 18", screen);
            Assert.Contains("RegenMaxAmountText: 20 MAX", screen);

            // Back in the machine, the phone wakes the game after an interval: back to the menu, one grab more.
            Host.tap("PlayArcadeButton");
            // wait_for steps one frame more after the load, so the arcade's behaviours have
            // started before the pause.
            Assert.True(run.wait_for("Clawz_Arcade", 5f));
            Host.pause();
            // Written between the pause and the resume, so the resume finds a logoff 0.25 h (one
            // interval) back; 18 + 1 gives the 19 checked after the return to the menu.
            run.save_time("scene0::last_logoff", -0.25);
            Host.resume();
            Assert.True(run.wait_for("Clawz_MainScreen", 5f));
            Assert.Equal(19, GameRun.saved("scene0::m_current_consumable_count"));
        }
    }

    [Fact]
    public void a_swipe_switches_machines_and_play_loads_the_machine()
    {
        using (GameRun run = new GameRun())
        {
            start_at_menu(run);
            Assert.True(Host.swipe("PlayArcadeButton", -5f));
            Assert.Contains("SpacePanel", Host.screen());
            Assert.True(Host.swipe("PlaySpaceButton", 5f));
            Assert.Contains("ArcadePanel", Host.screen());

            Assert.True(Host.tap("PlayArcadeButton"));
            Assert.True(run.wait_for("Loading", 2f));
            Assert.True(run.wait_for("Clawz_Arcade", 2f));
        }
    }

    [Fact]
    public void buying_the_second_machine_is_refused_by_the_store()
    {
        using (GameRun run = new GameRun())
        {
            start_at_menu(run);
            string error = null;
            // error stays null unless the store reports a failure, which the purchase below must
            // do.
            IAPManager.Instance.on_purchase_failed_event += e => error = e;
            Host.swipe("PlayArcadeButton", -5f);
            Assert.True(Host.tap("BuySpaceButton"));
            Assert.Contains("SpacePurchaseText", Host.screen());

            Assert.True(Host.tap("BuySpaceMachineButton"));
            Assert.Contains("[BillingStore] purchase(machine_space)", run.m_log.ToString());
            Assert.NotNull(error);
            // saved gives -1 for a missing key, so 0 here means the unlock flag was written as 0,
            // not left unset.
            Assert.Equal(0, GameRun.saved("machine_two_unlocked"));
            Assert.Contains("SpaceLockedText: LOCKED UNTIL LEVEL", Host.screen());
        }
    }

    [Fact]
    public void the_back_key_toggles_the_quit_message_and_yes_quits()
    {
        using (GameRun run = new GameRun())
        {
            start_at_menu(run);
            Host.key(KeyCode.Escape);
            Assert.Contains("QuitGameMessage", Host.screen());
            Host.key(KeyCode.Escape);
            Assert.DoesNotContain("QuitGameMessage", Host.screen());
            Host.key(KeyCode.Menu);
            Assert.True(Host.tap("QuitYesButton"));
            Assert.False(Host.running);
            // Nothing runs after the quit: the quit interstitial's return neither cancels the reminders nor
            // starts a session.
            string log = run.m_log.ToString();
            // LastIndexOf gives -1 when no quit was logged and Substring then throws, so the test
            // also fails without a logged quit; only the log after the last quit is searched.
            Assert.DoesNotContain("SessionStart", log.Substring(log.LastIndexOf("Application.Quit")));
            // ReadAllLines throws if the file is missing, so the reminders must have been written
            // into the data folder.
            Assert.NotEmpty(File.ReadAllLines(Path.Combine(run.m_data_path, "local_notifications.txt")));
        }
    }

    [Fact]
    public void a_missed_day_resets_the_daily_streak_without_a_bonus()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.quit();
            int coins = GameRun.saved("Player::bonus_currency");
            PlayerPrefs.SetInt("days_in_a_row", 3);
            // 40 h back puts the last midnight more than a day ago, which breaks the streak: the 3
            // set above must be saved as 0 and no coins are added.
            run.save_time("midnight", -40);

            string screen = run.start();
            Assert.DoesNotContain("DailyBonusText", screen);
            Assert.Equal(0, GameRun.saved("days_in_a_row"));
            Assert.Equal(coins, GameRun.saved("Player::bonus_currency"));
        }
    }

    [Fact]
    public void offline_regeneration_stops_at_the_limit()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.quit();
            PlayerPrefs.SetInt("scene0::m_current_consumable_count", 15);
            // 3 h is twelve 15-minute intervals: 15 + 12 = 27, held at the limit of 20.
            run.save_time("scene0::last_logoff", -3);
            run.start();
            Assert.Equal(20, GameRun.saved("scene0::m_current_consumable_count"));
            Host.quit();

            // A count above the limit (from a bonus or a purchase) gets nothing.
            PlayerPrefs.SetInt("scene0::m_current_consumable_count", 25);
            run.save_time("scene0::last_logoff", -3);
            run.start();
            // 25 is over the limit, so the same 3 h adds nothing and the count is not cut down to
            // 20 either.
            Assert.Equal(25, GameRun.saved("scene0::m_current_consumable_count"));
        }
    }

    [Fact]
    public void an_approved_purchase_after_a_resume_with_grabs_due_pays_once()
    {
        using (GameRun run = new GameRun())
        {
            start_at_menu(run);
            // The phone wakes the menu after an interval: the menu runs its init again.
            Host.pause();
            run.save_time("scene0::last_logoff", -0.25);
            Host.resume();
            int coins = GameRun.saved("Player::bonus_currency");
            TimerManager.clear_timer("500_coins_Cooldown");
            // The static flag outlives the test, so it is turned on only around this purchase.
            BillingStore.s_approve_purchases = true;
            IAPManager.Instance.get_offer_by_name("500_coins").purchase();
            Host.wait(0.1f);
            BillingStore.s_approve_purchases = false;
            // Exactly 500 over the count read before the purchase, so it paid once.
            Assert.Equal(coins + 500, GameRun.saved("Player::bonus_currency"));
        }
    }

    [Fact]
    public void the_locked_second_machine_shows_its_message_until_an_approved_purchase_unlocks_it()
    {
        using (GameRun run = new GameRun())
        {
            start_at_menu(run);
            Host.swipe("PlayArcadeButton", -5f);
            Assert.Contains("SpaceGrabsText: ???", Host.screen());
            Host.tap("PlaySpaceButton");
            Assert.Contains("LockedMessage", Host.screen());
            // A locked machine loads nothing: wait_for runs 2 s of frames and the scene never
            // becomes Loading.
            Assert.False(run.wait_for("Loading", 2f));
            Host.tap("LockedOkButton");

            BillingStore.s_approve_purchases = true;
            Host.tap("BuySpaceButton");
            Host.tap("BuySpaceMachineButton");
            Assert.Equal(1, GameRun.saved("machine_two_unlocked"));
            string screen = Host.screen();
            Assert.DoesNotContain("SpaceLockedText", screen);
            Assert.Contains("SpaceGrabsText: 20", screen);
            // GameObject.Find gives null for an object not in the scene, and a null Unity object
            // converts to false, so the buy button must be gone.
            Assert.False(GameObject.Find("BuySpaceButton"));
            // The panel brought in again keeps its lock off.
            Host.swipe("PlaySpaceButton", 5f);
            Host.swipe("PlayArcadeButton", -5f);
            Assert.DoesNotContain("SpaceLockedText", Host.screen());
            Host.tap("PlaySpaceButton");
            Assert.True(run.wait_for("Clawz_Space", 3f));
        }
    }
}
