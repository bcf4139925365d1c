using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Missions, achievements on the Amazon build, the A/B case study, metrics and ads, then the rules they rest on.
public class MissionsAdsTests
{
    static readonly string[] PRIZES = { "RubberDuck", "ToyCar", "TeddyBear", "Robot", "GoldTrophy" };

    // Bins the first item in the machine whose name holds one of the parts; false when there is none.
    static bool bin(params string[] parts)
    {
        string line = Regex.Match(Host.screen(), "items:(.*)").Groups[1].Value;
        foreach (string item in line.Split(' '))
        {
            foreach (string part in parts)
            {
                if (item.Length > 0 && item.Contains(part))
                {
                    return Host.bin(item);
                }
            }
        }
        return false;
    }

    // Does act (then half a second passes) until the screen or the log shows text, at most 20 times; the screen.
    static string until(GameRun run, string text, Func<bool> act)
    {
        for (int i = 0; i < 20 && !Host.screen().Contains(text) && !run.m_log.ToString().Contains(text); i++)
        {
            act();
            Host.wait(0.5f);
        }
        Assert.True(Host.screen().Contains(text) || run.m_log.ToString().Contains(text), text + " not seen");
        return Host.screen();
    }

    // Taps the help tips' and mission screens' OK buttons as they come up, for a few seconds; the screen.
    static string ok()
    {
        for (int i = 0; i < 12; i++)
        {
            if (!Host.tap("TipOkButton") && !Host.tap("MissionCompleteOkButton") && !Host.tap("MissionInfoOkButton"))
            {
                Host.wait(0.25f);
            }
        }
        return Host.screen();
    }

    // After a mission's complete screen: OK, then the next mission is on the HUD.
    static void next(string mission)
    {
        Assert.True(Host.tap("MissionCompleteOkButton"));
        Assert.Contains("MissionText: " + mission, ok());
    }

    // Starts the game as the Amazon build does (Platforms.IsAmazon set once the engine has booted) up to scene.
    static void start_amazon(GameRun run, string scene)
    {
        Host.boot(run.m_data_path);
        Platforms.IsAmazon = true;
        Assert.True(run.wait_for(scene, 30f));
    }

    // Counts the occurrences of text in the log from index on.
    static int count(GameRun run, string text, int from = 0)
    {
        return Regex.Matches(run.m_log.ToString().Substring(from), Regex.Escape(text)).Count;
    }

    [Fact]
    public void every_mission_type_runs_from_start_to_reward_and_the_next_mission()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.wait(6f);
            Assert.Contains("MissionText: Collect 25 coins", Host.screen());
            until(run, "MissionCompleteRewardsCoins: x20", () => bin("Coin"));
            Assert.Contains("CoinsEarned value=20 data={Type=MissionReward}", run.m_log.ToString());
            // The next mission comes up on the info screen and the HUD.
            Assert.True(Host.tap("MissionCompleteOkButton"));
            Host.wait(1f);
            Assert.Contains("MissionInfoProgress: 0/2", Host.screen());
            Assert.Contains("MissionText: Win 2 Toy Box prizes", ok());
            until(run, "MissionCompleteRewardsGrabs: x3", () => bin(PRIZES));
            Assert.Contains("GrabsEarned value=3 data={Type=MissionReward}", run.m_log.ToString());
            // Level 2 reached: the prerequisite mission comes before the loop's next one.
            next("Win a gem");

            // Quitting to the menu during it, then back: it resumes, and pays once when done (F4).
            Host.tap("MenuButton");
            Host.tap("QuitButton");
            Assert.True(run.wait_for("Clawz_MainScreen", 10f));
            Host.tap("PlayArcadeButton");
            Assert.True(run.wait_for("Clawz_Arcade", 10f));
            int back = run.m_log.Length;
            Assert.Contains("MissionText: Win a gem", ok());
            until(run, "MissionCompleteRewardsCoins: x30", () => bin("Gem"));
            Assert.Equal(1, count(run, "Progression:MissionCompleted", back));

            next("Open the shop and the help");
            Host.tap("ShopButton");
            ok();
            Host.tap("ShopBackButton");
            ok();
            until(run, "MissionCompleteRewardsCoins: x10", () => Host.tap("HelpButton"));
            Host.tap("HelpBackButton");

            // The shop opens at the claws' tab, from which the claws are on the IAP panel.
            next("Buy a new claw");
            Host.tap("ShopButton");
            ok();
            Assert.Contains("ShopPanelClaws", Host.screen());
            Assert.True(Host.tap("GoToIAPShopButton"));
            Assert.True(Host.tap("GoldClawItem"));
            Assert.True(Host.tap("ConfirmPurchaseButton"));
            Assert.Contains("MissionCompleteRewardsXP: x30", until(run, "MissionCompleteTitle", () => Host.tap("ShopBackButton")));

            next("Use a bomb");
            until(run, "MissionCompleteRewardsGrabs: x2", () => Host.tap("BombButton"));
            next("Win the glowing prize");
            until(run, "MissionCompleteRewardsCoins: x50", () => bin(PRIZES));
            // The puzzle piece mission spawns its piece (F1).
            next("Find the kitten's last piece");
            Assert.Contains("PuzzlePiece0_2", Host.screen());
            until(run, "MissionCompleteRewardsXP: x10", () => bin("PuzzlePiece0_2") && Host.tap("PuzzleBackButton"));
            next("Collect 25 coins");
        }
    }

    [Fact]
    public void achievements_on_the_amazon_build_send_progress_load_the_icon_when_done_and_are_saved()
    {
        using (GameRun run = new GameRun())
        {
            start_amazon(run, "Clawz_Arcade");
            Assert.Contains("[GameCircle] init(False, False, True, False)", run.m_log.ToString());
            Host.wait(6f);
            until(run, "updateAchievementProgress(achievement_collector, 50)", () => bin(PRIZES));
            // The climber (level 5) counts the first session's levels from level 1: level 2 is 40%.
            until(run, "updateAchievementProgress(achievement_climber, 40)", () => bin(PRIZES));
            Assert.DoesNotContain("updateAchievementProgress(achievement_climber, 20)", run.m_log.ToString());
            Host.quit();

            start_amazon(run, "Clawz_MainScreen");
            Host.tap("PlayArcadeButton");
            Assert.True(run.wait_for("Clawz_Arcade", 10f));
            Host.wait(6f);
            until(run, "updateAchievementProgress(achievement_collector, 100)", () => bin(PRIZES));
            Assert.Equal(1, count(run, "updateAchievementProgress(achievement_collector, 50)"));
            Assert.Contains("[GameCircle] loadIcon(achievement_collector)", run.m_log.ToString());
        }
    }

    [Fact]
    public void the_case_study_draws_a_case_saves_it_tracks_it_and_adds_it_to_every_event()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Match drawn = Regex.Match(run.m_log.ToString(), @"track_event\(CUSTOM\) (\w+):ABFirstSession");
            Assert.True(drawn.Success);
            Assert.Equal(drawn.Groups[1].Value == "Control" ? 0 : 1, PlayerPrefs.GetInt("CaseStudy::first_session", -1));
            Assert.Contains("global={ABFirstSession=" + drawn.Groups[1].Value, run.m_log.ToString());
        }
    }

    [Fact]
    public void metrics_events_carry_the_balances_and_appsflyer_hears_the_session()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Assert.Contains("Performance:LoadTimes", run.m_log.ToString());
            Host.wait(6f);
            until(run, "Resources:CoinsEarned", () => bin("Coin"));
            Assert.Matches(@"Resources:CoinsEarned value=(\d+) data=\{Type=ItemCollection\} global=\{.*CoinBalance=\d+, GrabBalance=20\}", run.m_log.ToString());
            Host.tap("ShopButton");
            Assert.Contains("UI:ButtonPressed data={ScreenName=, ButtonName=ShopButton}", run.m_log.ToString());
            Host.quit();
            Assert.Contains("Progression:SessionEnd", run.m_log.ToString());
            Assert.Contains("Performance:AvgFPS", run.m_log.ToString());

            run.start();
            Assert.Contains("[AppsFlyer] track_event(SessionStart, 2)", run.m_log.ToString());
        }
    }

    [Fact]
    public void ads_show_the_banner_pay_a_rewarded_video_in_grabs_show_an_idle_interstitial_and_stop_for_no_ads()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Assert.Contains("[AdSystem] request_profile(PrizeClaw.GooglePlay)", run.m_log.ToString());
            Assert.Contains("[AdSystem] show_banner() default", run.m_log.ToString());
            Assert.Contains("GrabCount: 20", Host.screen());
            Host.tap("FreeGrabsButton");
            Assert.Contains("[AdSystem] show_incentivized(default_incentivized)", run.m_log.ToString());
            Host.wait(1f);
            Assert.Contains("GrabCount: 26", Host.screen());
            // Untouched for the idle time (90 s): an interstitial.
            Host.wait(91f);
            Assert.Contains("[AdSystem] show_interstitial(idle)", run.m_log.ToString());
            Host.quit();

            // No ads owned: the machine asks for the no-ads profile and hides the banners.
            PlayerPrefs.SetInt("ADS_DISABLED_PURCHASED", 1);
            PlayerPrefs.Save();
            run.start();
            Host.tap("PlayArcadeButton");
            int from = run.m_log.Length;
            Assert.True(run.wait_for("Clawz_Arcade", 10f));
            Host.wait(2f);
            Assert.Contains("request_profile(PrizeClaw.GooglePlay.NoAds)", run.m_log.ToString().Substring(from));
            Assert.Contains("show_banner() refused", run.m_log.ToString().Substring(from));
            Assert.Equal(0, count(run, "show_banner() default", from));
        }
    }

    [Fact]
    public void mission_progress_and_the_drawn_case_are_kept_over_a_reload()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.wait(6f);
            until(run, "MissionProgress: 5 / 25", () => bin("Coin5"));
            Host.quit();

            int from = run.m_log.Length;
            run.start();
            Assert.Equal(0, count(run, "track_event(CUSTOM)", from));
            Assert.Contains("global={ABFirstSession=", run.m_log.ToString().Substring(from));
            Host.tap("PlayArcadeButton");
            Assert.True(run.wait_for("Clawz_Arcade", 10f));
            Assert.Contains("MissionProgress: 5 / 25", Host.screen());
            // The resumed mission reports its type when it completes.
            Host.wait(6f);
            until(run, "Progression:MissionCompleted", () => bin("Coin"));
            Assert.Contains("Progression:MissionCompleted data={Type=ITEM_COIN}", run.m_log.ToString());
        }
    }

    [Fact]
    public void a_prerequisite_mission_met_meanwhile_comes_first_on_the_next_start()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.wait(6f);
            until(run, "LevelText: 2", () => bin(PRIZES));
            Assert.Contains("MissionText: Collect 25 coins", Host.screen());
            Host.quit();

            run.start();
            Host.tap("PlayArcadeButton");
            Assert.True(run.wait_for("Clawz_Arcade", 10f));
            Assert.Contains("MissionText: Win a gem", Host.screen());
        }
    }

    [Fact]
    public void an_interstitial_is_held_back_for_its_cooldown_and_past_the_session_cap()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            Host.quit();
            // The launch interstitial, then back from a machine within 120 s: none; after: the switch one, until the
            // session has shown its 4.
            run.start();
            Assert.Contains("show_interstitial(game_launch)", run.m_log.ToString());
            for (int i = 0; i < 5; i++)
            {
                Host.tap("PlayArcadeButton");
                Assert.True(run.wait_for("Clawz_Arcade", 10f));
                Host.tap("MenuButton");
                Host.tap("QuitButton");
                Assert.True(run.wait_for("Clawz_MainScreen", 10f));
                Assert.Equal(Mathf.Min(i, 3), count(run, "show_interstitial(switch_machine)"));
                Host.wait(120f);
            }
        }
    }

    [Fact]
    public void a_metrics_event_below_the_threshold_is_dropped()
    {
        using (GameRun run = new GameRun())
        {
            run.start();
            // The threshold as the A/B service would set it: events below LEVEL are dropped, the others sent.
            Singleton<Metrics>.Instance.MetricsLevel = MetricsLevel.LEVEL;
            int from = run.m_log.Length;
            Host.tap("ShopButton");
            Host.tap("ShopBackButton");
            Host.wait(6f);
            until(run, "Resources:CoinsEarned", () => bin("Coin"));
            Host.quit();
            Assert.Equal(0, count(run, "UI:ButtonPressed", from));
            Assert.Equal(0, count(run, "Progression:SessionEnd", from));
        }
    }
}
