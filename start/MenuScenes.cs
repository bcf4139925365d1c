using UnityEngine;
using static SceneKit;

// The scenes before the machines: "Boot", "Loading" and the main menu "Clawz_MainScreen", with the game's
// components, the values the jobs need, and blanks for the art.
public static class MenuScenes
{
    // LoadScene, and what is kept for the whole run: the session and input managers, the interstitial rules and
    // the rewarded videos' payer, the A/B case study.
    public static void boot()
    {
        GameObject services = make("Services");
        add<SessionManager>(services);
        add<InputManager>(services);
        add<AdSystemForPrizeClaw>(services);
        add<IncentivizedRewards>(services);
        activate(services);
        GameObject root = make("LoadScene");
        add<LoadScene>(root);
        activate(root);
        case_study();
    }

    // One study of first-session players (every platform, Amazon too), two cases drawn half and half; the drawn
    // case is saved under "CaseStudy::first_session".
    static void case_study()
    {
        GameObject root = make("CaseStudyManager");
        GameObject study = make("FirstSessionStudy", root);
        add<CaseStudyPrizeClawFirstSession>(study, "m_case_study_name", "FirstSession", "m_metrics_key", "ABFirstSession",
            "m_player_pref_key", "CaseStudy::first_session", "m_affected_platforms", new Platform[0], "m_affects_amazon", true);
        add<Case>(make("Control", study), "m_playerpref_id", 0, "m_proc_chance", 50, "m_metrics_value", "Control");
        add<Case>(make("MoreGrabs", study), "m_playerpref_id", 1, "m_proc_chance", 50, "m_metrics_value", "MoreGrabs");
        add<CaseStudyManagerPrizeClaw>(root);
        activate(root);
    }

    // LoadingScreen with its hint and dots, the Notification prefab and a NetworkStateManager.
    public static void loading()
    {
        // The network state lives on an object of its own, which it keeps across scene loads.
        GameObject network = make("NetworkStateManager");
        GameObject root = make("LoadingScreen");
        LoadingScreen screen = add<LoadingScreen>(root,
            "m_initial_scene_to_load", "Clawz_Arcade",
            "m_default_scene_to_load", "Clawz_MainScreen",
            "m_hint_strings", new[] { "Use powers to grab the prizes you want!", "Complete a collection to trade it in for a reward." },
            // The dots tick every half second: the first tick shows one dot within the load's first second.
            "dot_text", new[] { ".", "..", "..." },
            "m_hint_text_mesh", text(root, "HintText"),
            "m_dotdotdot", text(root, "LoadingDots"),
            "m_notification_prefab", notification_prefab(),
            "m_network_state_manager", add<NetworkStateManager>(network));
        fill_blanks(screen);
        activate(network);
        activate(root);
    }

    // The notifications scheduled on pause: one of each kind; the next-day one pays coins.
    static Notification notification_prefab()
    {
        Notification notification = add<Notification>(EngineHost.create_prefab("Notification"));
        set_items(notification, "m_max_regen_event_info",
            new object[] { "alert_body", "Your {0} grabs are ready in the {1} machine!" });
        set_items(notification, "m_next_day_event_info",
            new object[] { "alert_body", "Free coins are waiting for you!", "notification_reward", 1, "reward_amount", 50,
                "sent_parameter", "NextDaySent", "success_parameter", "NextDayOpened" });
        set_items(notification, "m_third_day_event_info",
            new object[] { "alert_body", "The claw misses you! Come back and play." });
        return notification;
    }

    // The main menu: the arcade and space panels, their play buttons, the space lock, the daily bonus and the
    // quit and locked messages.
    public static void main_screen()
    {
        GameObject root = make("MainMenu");
        MainMenu menu = add<MainMenu>(root);

        GameObject popups = make("PopUpPanels", root);
        UIPanelManager popup_manager = add<UIPanelManager>(popups);
        GameObject quit_message = panel(popups, "QuitGameMessage");
        text(quit_message, "QuitText", "Quit the game?");
        button<UIButton>(quit_message, "QuitYesButton", menu, "quit_game");
        button<UIButton>(quit_message, "QuitNoButton", popup_manager, "Dismiss");
        GameObject locked_message = panel(popups, "LockedMessage");
        text(locked_message, "LockedText", "The Space machine is locked.");
        button<UIButton>(locked_message, "LockedOkButton", popup_manager, "Dismiss");

        GameObject machines = make("MachinePanels", root);
        UIPanelManager machine_manager = add<UIPanelManager>(machines);
        GameObject arcade = panel(machines, "ArcadePanel");
        GameObject space = panel(machines, "SpacePanel");
        set(machine_manager, "initialPanel", arcade.GetComponent<UIPanel>());
        // The machine panels keep what the menu locks or unlocks on them.
        set(arcade.GetComponent<UIPanel>(), "deactivateAllOnDismiss", false);
        set(space.GetComponent<UIPanel>(), "deactivateAllOnDismiss", false);
        GameObject space_locked = make("SpaceLockedObjects", space);
        button<UIButton>(space_locked, "BuySpaceButton", menu, "display_space_machine_purchase_popup");

        GameObject purchase_popup = make("SpacePurchasePopup", root);
        text(purchase_popup, "SpacePurchaseText", "Unlock the Space machine now?");
        button<UIButton>(purchase_popup, "BuySpaceMachineButton", menu, "try_purchase_second_machine");
        button<UIButton>(purchase_popup, "CancelPurchaseButton", menu, "dismiss_space_machine_purchase_popup");
        purchase_popup.SetActive(false);

        set_all(menu,
            "m_loading_scene", "Loading",
            "m_scene_one", "Clawz_Arcade",
            "m_scene_two", "Clawz_Space",
            "m_uipanel_manager", popup_manager,
            "m_machine_panel_manager", machine_manager,
            "m_arcade_panel", arcade,
            "m_space_panel", space,
            "m_play_arcade_button", button<UIButton>(arcade, "PlayArcadeButton", menu, "load_scene_one"),
            "m_play_space_button", button<UIButton>(space, "PlaySpaceButton", menu, "load_scene_two"),
            "m_switch_to_space_button", button<UIButton>(arcade, "SwitchToSpaceButton", null, ""),
            "m_switch_to_arcade_button", button<UIButton>(space, "SwitchToArcadeButton", null, ""),
            "m_level_text_mesh_arcade", text(arcade, "ArcadeLevelText"),
            "m_current_grabs_text_mesh_arcade", text(arcade, "ArcadeGrabsText"),
            "m_level_text_mesh_space", text(space, "SpaceLevelText"),
            "m_current_grabs_text_mesh_space", text(space, "SpaceGrabsText"),
            "m_space_locked_objects", space_locked,
            "m_space_locked_text_mesh", text(space_locked, "SpaceLockedText"),
            "m_space_unlocked_objects", make("SpaceUnlockedObjects", space),
            "m_space_machine_purchase_popup", purchase_popup,
            "m_daily_bonus_manager", daily_bonus(root),
            "m_grab_regen_max_machine_title_text", text(root, "RegenMaxTitleText"),
            "m_grab_regen_max_amount_text", text(root, "RegenMaxAmountText"),
            "m_grab_regen_rate_offline_text", text(root, "RegenOfflineText"),
            "m_grab_regen_rate_online_text", text(root, "RegenOnlineText"),
            "m_initial_black_screen", hidden(root, "InitialBlackScreen"),
            "m_darkened_exit_screen", hidden(root, "DarkenedExitScreen"));
        // The pieces collected of each machine's own puzzle (the machine scenes' puzzles have 3 pieces).
        set_items(menu, "m_puzzle_descriptions",
            new object[] { "m_puzzle_pieces_collected_text_mesh", text(arcade, "ArcadePuzzleText"), "m_scene_id", 0,
                "m_puzzle_id", 0, "m_total_pieces", 3 },
            new object[] { "m_puzzle_pieces_collected_text_mesh", text(space, "SpacePuzzleText"), "m_scene_id", 1,
                "m_puzzle_id", 1, "m_total_pieces", 3 });
        fill_blanks(menu, "m_iab_prefab", "m_crosspromo_prefab");
        activate(root);
    }

    // The daily bonus popup (hidden) and its rewards: coins, grabs, then experience on the following days.
    static DailyBonusManager daily_bonus(GameObject root)
    {
        GameObject go = make("DailyBonus", root);
        GameObject screen = make("DailyBonusScreen", go);
        text(screen, "DailyBonusTitle", "Daily bonus!");
        DailyBonusManager manager = add<DailyBonusManager>(go,
            "m_daily_bonus_screen", screen,
            "m_daily_bonus_text_mesh", text(screen, "DailyBonusText"),
            "m_icon_coins", art<PackedSprite>(screen, "CoinsIcon"),
            "m_icon_grabs", art<PackedSprite>(screen, "GrabsIcon"),
            "m_icon_xp", art<PackedSprite>(screen, "XPIcon"));
        button<UIButton>(screen, "DailyBonusOkButton", manager, "hide_daily_bonus_manager");
        set_items(manager, "m_daily_bonus_items",
            new object[] { "m_bonus_type", DailyBonusManager.DailyBonusType.Coins, "m_amount", 100 },
            new object[] { "m_bonus_type", DailyBonusManager.DailyBonusType.Grabs, "m_amount", 10 },
            new object[] { "m_bonus_type", DailyBonusManager.DailyBonusType.Experience, "m_amount", 50 });
        set_items(manager, "m_secondary_repeating_items",
            new object[] { "m_bonus_type", DailyBonusManager.DailyBonusType.Coins, "m_amount", 200 });
        screen.SetActive(false);
        return manager;
    }

    // An object that starts hidden.
    static GameObject hidden(GameObject parent, string name)
    {
        GameObject go = make(name, parent);
        go.SetActive(false);
        return go;
    }
}
