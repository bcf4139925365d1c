/*
 * Builds the machine scene's whole UI hierarchy in code and connects its components to each other
 * and to the claw, bonus and Main scripts. It does this by setting serialized fields by name
 * through SceneKit. build_ui is the entry point: it creates the GameUIManager root and its panels,
 * then fills them through helper builders for the prizes, help, shop, pop-ups, house ads and sub
 * HUD. Each builder returns the component it made so that the caller can pass it on as a field
 * value. All of these reach GameUIManager in one set_all call at the end, and only the few objects
 * Main needs are returned in a UIRefs.
 */
using UnityEngine;

// The machine scene's UI: GameUIManager with its panels ("MainPanel", "MenuPanel", "PrizesPanel",
// "PuzzlePanel", "HelpPanel", the shop panels) and the controls under the names the code uses, the HUD, the
// pop-up panels (help tips, mission screens), the sub HUD (hideable buttons, options), the out-of-grabs
// screen, the link buttons' manager.
public static partial class MachineScene
{
    // What the scene's Main object needs from the UI.
    class UIRefs
    {
        /// <summary>
        /// Set to the MainPanel object, the parent of the grab button, the camera arrows, the
        /// mission info button and the sub HUD.
        /// </summary>
        public GameObject main_panel;
        /// <summary>
        /// The HideableButtonsPanel inside the sub HUD, which holds the options button.
        /// </summary>
        public GameObject hideable_panel;
        /// <summary>
        /// The ForceDeactivate on the left arrow button's own object; rotate_right is its mirror
        /// for the right arrow.
        /// </summary>
        public ForceDeactivate rotate_left;
        public ForceDeactivate rotate_right;
        /// <summary>
        /// ForceDeactivate on each "Rotate" label, kept apart from the arrow button's so the label
        /// has its own switch.
        /// </summary>
        public ForceDeactivate rotate_left_text;
        public ForceDeactivate rotate_right_text;
        /// <summary>
        /// The four objects above, both arrows and both labels, gathered into one array by
        /// build_ui.
        /// </summary>
        public GameObject[] rotate_arrows_to_hide;
    }

    // A button bringing in (or, with no panel name, dismissing) a panel of that manager, and calling the
    // method on the script when given.
    static UIBtnChangePanel change_panel(GameObject parent, string name, UIPanelManager manager, string panel, MonoBehaviour script = null, string method = "")
    {
        // A null panel selects Dismiss and is written to the field as an empty string, while any
        // non-null name, even an empty one, selects BringIn. The other arguments go to
        // SceneKit.art as alternating field-name/value pairs, so with the defaults
        // scriptWithMethodToInvoke gets null and methodToInvoke an empty string.
        return SceneKit.art<UIBtnChangePanel>(parent, name, "panelManager", manager, "panel", panel ?? "",
            "changeType", panel == null ? UIBtnChangePanel.ChangeType.Dismiss : UIBtnChangePanel.ChangeType.BringIn,
            "scriptWithMethodToInvoke", script, "methodToInvoke", method);
    }

    // The UI root (GameUIManager and its panels, pop-ups, HUD, sub HUD), wired to the claw, bonus and Main.
    static UIRefs build_ui(Main main_script, PrizeClawManager claw_manager, BonusManager bonus_manager)
    {
        UIRefs refs = new UIRefs();
        // The root sits at z -2, the same depth as the link button root, and every panel and
        // screen built below hangs under it.
        GameObject go = root("GameUIManager", new Vector3(0f, 0f, -2f));
        // The manager is added before any panel so the change_panel calls below can name it; its
        // own fields are filled only at the end of this method.
        GameUIManager manager = SceneKit.add<GameUIManager>(go);
        // Panels are found by these name strings in the change_panel calls, so renaming a panel
        // here means renaming every matching panel argument too.
        GameObject main_panel = SceneKit.panel(go, "MainPanel");
        refs.main_panel = main_panel;
        GameObject menu_panel = SceneKit.panel(go, "MenuPanel");
        GameObject prizes_panel = SceneKit.panel(go, "PrizesPanel");
        GameObject puzzle_panel = SceneKit.panel(go, "PuzzlePanel");
        GameObject help_panel = SceneKit.panel(go, "HelpPanel");
        // Only created here; build_shop fills it later with the offers and coin items.
        GameObject shop_panel = SceneKit.panel(go, "ShopPanelIAP");
        // The tabs a mission's shop trip opens (BuyItemMission): back to the main panel, or on to the IAP panel that
        // holds every shop item.
        foreach (string name in new string[] { "ShopPanelFrames", "ShopPanelClaws", "ShopPanelJoysticks", "ShopPanelMachines" })
        {
            // The tab panels themselves are not kept; only their two buttons refer to them, and
            // the same button name repeats under each tab.
            GameObject tab = SceneKit.panel(go, name);
            change_panel(tab, name + "BackButton", manager, "MainPanel");
            change_panel(tab, "GoToIAPShopButton", manager, "ShopPanelIAP");
        }

        // The controls on the main panel: grab, shop, free grabs, help, prizes, puzzle, menu, the hideable
        // buttons' reveal, the camera arrows, the power buttons (with their bonus items).
        SceneKit.set(claw_manager, "m_grab_button", SceneKit.button<UIActionBtn>(main_panel, "GrabButton", claw_manager, "drop_claw"));
        // Calls bring_in_shop_panel on the manager instead of changing panel directly; the
        // cannot-afford screen's GetCoinsButton calls the same method.
        SceneKit.button<UIButton>(main_panel, "ShopButton", manager, "bring_in_shop_panel");
        // Kept because FreeGrabsAlert below needs this button's transform.
        UIButton free_grabs = SceneKit.button<UIButton>(main_panel, "FreeGrabsButton", manager, "show_tapjoy");
        // Kept so the sub HUD's help arrow entry can name this button as the object it pulses.
        UIBtnChangePanel help_button = change_panel(main_panel, "HelpButton", manager, "HelpPanel");
        change_panel(main_panel, "SwitchToPrizesButton", manager, "PrizesPanel");
        change_panel(main_panel, "PuzzleButton", manager, "PuzzlePanel");
        change_panel(main_panel, "MenuButton", manager, "MenuPanel");
        // Made with art, not button, so no target method is set here; it becomes
        // MainSubHUDManager's m_hud_reveal_button.
        UIButton hud_reveal = SceneKit.art<UIButton>(main_panel, "ButtonsButton");
        refs.rotate_left = rotate_arrow(main_panel, "RotateLeftButton", main_script, "rotate_camera_left");
        refs.rotate_right = rotate_arrow(main_panel, "RotateRightButton", main_script, "rotate_camera_right");
        // Each label is a plain text object that gets a ForceDeactivate, so it can be switched off
        // alongside its arrow.
        refs.rotate_left_text = SceneKit.add<ForceDeactivate>(SceneKit.text(main_panel, "RotateLeftText", "Rotate").gameObject);
        refs.rotate_right_text = SceneKit.add<ForceDeactivate>(SceneKit.text(main_panel, "RotateRightText", "Rotate").gameObject);
        refs.rotate_arrows_to_hide = new GameObject[]
        {
            refs.rotate_left.gameObject, refs.rotate_right.gameObject, refs.rotate_left_text.gameObject, refs.rotate_right_text.gameObject
        };
        ((GameObject)SceneKit.get(bonus_manager, "m_power_bonus_parent")).transform.parent = main_panel.transform;

        // The HUD that stays up over every panel: XP and level, mission, coins, energy, timers.
        GameObject hud = child(go, "HUD", Vector3.zero);
        // The energy bar and its top sprite are given to the bonus manager, not to GameUIManager;
        // only the EnergyCount text reaches the manager.
        UIProgressBar energy_bar = SceneKit.art<UIProgressBar>(hud, "EnergyBar");
        SceneKit.set_all(bonus_manager, "m_bonus_progress_bar", energy_bar, "m_bonus_progress_bar_top", SceneKit.art<PackedSprite>(hud, "EnergyBarTop"));
        GameObject level_hud = child(hud, "LevelUpHUD", Vector3.zero);
        // The bar and speed fields here are arrays, and each holds a single entry: the XPBar and a
        // speed of 1.
        LevelUpHUD level_up_hud = SceneKit.add<LevelUpHUD>(level_hud,
            "m_progress_bar", new UIProgressBar[] { SceneKit.art<UIProgressBar>(level_hud, "XPBar") },
            "m_progress_update_speed", new float[] { 1f },
            "m_level_icon", SceneKit.art<PackedSprite>(level_hud, "LevelIcon").gameObject,
            "m_level_icon_text_mesh", SceneKit.text(level_hud, "LevelText"),
            "m_bonus_icon", SceneKit.art<UIPanel>(level_hud, "LevelBonusIcon"));
        GameObject mission_hud_go = child(hud, "MissionHUD", Vector3.zero);
        // MissionHUD and MissionInfoScreen take the same kind of fields (bar, speed 1, mission
        // text, progress text), each with its own objects.
        MissionHUD mission_hud = SceneKit.add<MissionHUD>(mission_hud_go,
            "m_progress_bar", SceneKit.art<UIProgressBar>(mission_hud_go, "MissionBar"),
            "m_progress_update_speed", 1f,
            "m_mission_text_mesh", SceneKit.text(mission_hud_go, "MissionText"),
            "m_progress_text_mesh", SceneKit.text(mission_hud_go, "MissionProgress"),
            "m_new_mission_sprite", SceneKit.art<PackedSprite>(mission_hud_go, "NewMissionSprite"));
        // The timer text is created only after TimerSystem exists, because it is parented to the
        // timer's own gameObject.
        TimerSystem timers = SceneKit.add<TimerSystem>(child(hud, "Timers", Vector3.zero));
        SceneKit.set(timers, "m_text_mesh", SceneKit.text(timers.gameObject, "TimerText"));
        // The alert is placed on the main panel and gets the free grabs button's transform, which
        // is why free_grabs was kept.
        FreeGrabsAlert alert = SceneKit.add<FreeGrabsAlert>(child(main_panel, "FreeGrabsAlert", Vector3.zero),
            "m_free_grabs_button_transform", free_grabs.transform);

        // The pop-ups: help tips (the tip manager on the pop-up manager, every tip a panel of it), the mission
        // complete and mission info screens.
        GameObject pop_ups = child(go, "PopUpPanelManager", Vector3.zero);
        // PopUpPanelManager and HelpTipManager share one object; every pop-up panel below is a
        // child of it.
        PopUpPanelManager pop_up_manager = SceneKit.add<PopUpPanelManager>(pop_ups);
        HelpTipManager help_tips = SceneKit.add<HelpTipManager>(pop_ups);
        // The tip panels are created before the mission panels, so they come first among the
        // pop-up manager's children.
        build_help_tips(pop_ups, pop_up_manager);
        GameObject complete = SceneKit.panel(pop_ups, "MissionCompletePanel");
        SceneKit.text(complete, "MissionCompleteTitle", "Mission Complete!");
        // The OK button both dismisses (null panel) and calls on_panel_dismiss_with_ok on the
        // pop-up manager itself, the same pairing every help tip's OK button uses.
        MissionCompleteScreen mission_complete = SceneKit.add<MissionCompleteScreen>(complete,
            "m_ok_button", change_panel(complete, "MissionCompleteOkButton", pop_up_manager, null, pop_up_manager, "on_panel_dismiss_with_ok"),
            "m_current_rewards_group", rewards_group(complete, "MissionCompleteRewards"),
            "m_current_rewards_center", child(complete, "RewardsCenter", Vector3.zero).transform);
        GameObject info = SceneKit.panel(pop_ups, "MissionInfoPanel");
        // The info screen's bring-up button is created on the main panel, not on the info panel,
        // and opens MissionInfoPanel through the pop-up manager.
        MissionInfoScreen mission_info = SceneKit.add<MissionInfoScreen>(info,
            "m_progress_bar", SceneKit.art<UIProgressBar>(info, "MissionInfoBar"),
            "m_progress_update_speed", 1f,
            "m_mission_text_mesh", SceneKit.text(info, "MissionInfoText"),
            "m_progress_text_mesh", SceneKit.text(info, "MissionInfoProgress"),
            "m_rewards_group", rewards_group(info, "MissionInfoRewards"),
            "m_rewards_center", child(info, "RewardsCenter", Vector3.zero).transform,
            "m_bring_up_mission_info_panel", change_panel(main_panel, "MissionInfoButton", pop_up_manager, "MissionInfoPanel"));
        // Unlike the complete screen, this OK button calls on_dismiss on the info screen instead
        // of on the pop-up manager.
        change_panel(info, "MissionInfoOkButton", pop_up_manager, null, mission_info, "on_dismiss");

        // The out-of-grabs screen with its countdown.
        GameObject out_of_grabs = child(go, "OutOfGrabsScreen", Vector3.zero);
        // Made with child rather than panel, so this screen is not one of GameUIManager's
        // switchable panels.
        SceneKit.text(out_of_grabs, "OutOfGrabsTitle", "Out of grabs! Next grab in");
        OutOfConsumablesScreen out_of_grabs_screen = SceneKit.add<OutOfConsumablesScreen>(out_of_grabs,
            "m_free_consumables_button", SceneKit.art<UIButton>(out_of_grabs, "GetFreeGrabsButton"),
            "m_go_to_shop_button", SceneKit.art<UIButton>(out_of_grabs, "GoToShopButton"),
            "m_respawn_timer", SceneKit.text(out_of_grabs, "RespawnTimer"));

        // The menu panel: resume, quit to the main menu.
        SceneKit.text(menu_panel, "MenuTitle", "Paused");
        change_panel(menu_panel, "ResumeButton", manager, "MainPanel");
        // The only menu control that targets Main instead of a panel manager.
        SceneKit.button<UIButton>(menu_panel, "QuitButton", main_script, "quit_to_main");

        // Each builder returns its screen component so the final set_all can hand it to
        // GameUIManager.
        PrizesScreen prizes = build_prizes_screen(prizes_panel, manager, main_panel);
        // The completion texts array has two entries, Puzzle0Completed and Puzzle1Completed, one
        // per puzzle counter.
        PuzzleScreen puzzle = SceneKit.add<PuzzleScreen>(puzzle_panel,
            "m_swipe_catch_btn", SceneKit.art<UIButton>(puzzle_panel, "PuzzleSwipeCatcher"),
            "m_times_puzzle_completed_text_meshes", new TextMesh[] { SceneKit.text(puzzle_panel, "Puzzle0Completed"), SceneKit.text(puzzle_panel, "Puzzle1Completed") });
        change_panel(puzzle_panel, "PuzzleBackButton", manager, "MainPanel");
        HelpScreen help = build_help_screen(help_panel, manager);
        ShopScreen shop = build_shop(shop_panel, go, manager);

        // The sub HUD last, so that it is the last panel manager to start (UIPanelManager.instance, which the
        // pause closes the options with).
        GameObject sub_hud = child(main_panel, "MainSubHUD", Vector3.zero);
        // HideableButtonsPanel and OptionsPanel are panels under the sub HUD, so their buttons
        // name sub_hud_manager, not GameUIManager.
        GameObject hideable = SceneKit.panel(sub_hud, "HideableButtonsPanel");
        refs.hideable_panel = hideable;
        GameObject options = SceneKit.panel(sub_hud, "OptionsPanel");
        // m_hideable_hud takes the UIPanel read back from the hideable object, as the main panel's
        // UIPanel is read back later.
        MainSubHUDManager sub_hud_manager = SceneKit.add<MainSubHUDManager>(sub_hud,
            "m_hideable_hud", hideable.GetComponent<UIPanel>(),
            "m_hud_reveal_button", hud_reveal);
        // The tutorial arrow at the help button (MainSubHUDManager.show_menu), hidden until it is shown.
        ForceDeactivate help_arrow = SceneKit.add<ForceDeactivate>(SceneKit.text(main_panel, "HelpArrow", "Tap HELP").gameObject);
        // set_items takes a flat name/value list for one m_arrows entry: the arrow, the button it
        // pulses, its type, and whether it sits on the hideable HUD (false, since HelpButton is on
        // the main panel).
        SceneKit.set_items(sub_hud_manager, "m_arrows", new object[]
        {
            "m_arrow", help_arrow, "m_pulsating_object", help_button, "m_arrow_type", MainSubHUDManager.Arrows.Help, "m_is_on_hideable_hud", false
        });
        // Opens OptionsPanel through the sub HUD manager and also calls init_options_screen on
        // GameUIManager.
        change_panel(hideable, "OptionsButton", sub_hud_manager, "OptionsPanel", manager, "init_options_screen");
        // Each switch comes from toggle, so its states are "false" and "true".
        OptionsScreen options_screen = SceneKit.add<OptionsScreen>(options,
            "m_version_text_mesh", SceneKit.text(options, "VersionText"),
            "m_music_switch", toggle(options, "MusicToggle"),
            "m_sound_switch", toggle(options, "SoundToggle"),
            "m_notification_switch", toggle(options, "NotificationToggle"));
        // Closing dismisses through the sub HUD manager (null panel) and calls
        // deactivate_options_screen on the options screen itself.
        change_panel(options, "OptionsCloseButton", sub_hud_manager, null, options_screen, "deactivate_options_screen");

        // Every screen and HUD part built above reaches GameUIManager only here. initialPanel and
        // m_main_panel both take the main panel's UIPanel, and the EnergyCount and CoinCount texts
        // are created inline. build_house_ads runs while these arguments are evaluated, before the
        // fields are set.
        SceneKit.set_all(manager,
            "initialPanel", main_panel.GetComponent<UIPanel>(),
            "m_level_up_hud", level_up_hud,
            "m_mission_hud", mission_hud,
            "m_shop_screen", shop,
            "m_prizes_screen", prizes,
            "m_puzzle_screen", puzzle,
            "m_help_screen", help,
            "m_mission_info_screen", mission_info,
            "m_mission_complete_screen", mission_complete,
            "m_main_sub_hud_manager", sub_hud_manager,
            "m_pop_up_panel_manager", pop_up_manager,
            "m_help_tip_manager", help_tips,
            "m_options_screen", options_screen,
            "m_out_of_consumables_screen", out_of_grabs_screen,
            "m_main_panel", main_panel.GetComponent<UIPanel>(),
            "m_energy_count", SceneKit.text(hud, "EnergyCount"),
            "m_bonus_coin_count", SceneKit.text(hud, "CoinCount"),
            "m_timer_system", timers,
            "m_free_grabs_alert", alert,
            "m_ad_banner", build_house_ads(go));
        // Both of these are separate roots, built after the UI so the resize entries can point at
        // the finished HUD.
        build_link_buttons();
        build_resize(hud);
        return refs;
    }

    // The layout for the phone's screen shape (AndroidResizeManager, on Awake): the HUD a little lower on
    // 480x800 screens, lower still on 480x854 ones.
    static void build_resize(GameObject hud)
    {
        // A root holding one child per screen shape; each resize call builds that child's subtree
        // and returns the AndroidResize on it.
        GameObject go = root("AndroidResizeManager", Vector3.zero);
        // Both entries target the same HUD object and differ only in the y offset, -0.1 for
        // 480x800 and -0.2 for 480x854.
        SceneKit.add<AndroidResizeManager>(go, "m_resize_list", new AndroidResize[]
        {
            resize(go, AndroidResize.AspectRatio.NexusOne_480x800, hud, new Vector3(0f, -0.1f, 0f)),
            resize(go, AndroidResize.AspectRatio.Droid_480x854, hud, new Vector3(0f, -0.2f, 0f))
        });
    }

    // One screen shape's entry: the target moved to that local position.
    static AndroidResize resize(GameObject parent, AndroidResize.AspectRatio ratio, GameObject target, Vector3 position)
    {
        // Named after the enum value, so each shape's entry gets a distinct child name.
        GameObject go = child(parent, ratio.ToString(), Vector3.zero);
        // The Change holds the type LocalPosition and the offset, for example (0, -0.1, 0) for the
        // 480x800 entry.
        Change change = SceneKit.add<Change>(child(go, "Change", Vector3.zero), "m_change_type", Change.ChangeType.LocalPosition, "m_change_values", position);
        // Named after the target and listing the single Change; the target is only referenced
        // here, not moved.
        AndroidResizeItem item = SceneKit.add<AndroidResizeItem>(child(go, target.name, Vector3.zero), "m_game_object", target, "m_change_list", new Change[] { change });
        return SceneKit.add<AndroidResize>(go, "m_aspect_ratio", ratio, "m_resize_item_list", new AndroidResizeItem[] { item });
    }

    // The IAP list's layout (IAPLayoutFormatter, when the shop first opens): the offers' titles and buttons
    // lined up, their cost backgrounds and the grabs offer's savings badge hidden.
    static void format_iap_list(GameObject shop_panel, ShopItem[] offers)
    {
        // Three parallel arrays, where index i holds offer i's title, button and cost background.
        Transform[] titles = new Transform[offers.Length];
        Transform[] buttons = new Transform[offers.Length];
        Transform[] backgrounds = new Transform[offers.Length];
        for (int i = 0; i < offers.Length; i++)
        {
            // Title and cost background are added to the offer's slot, the button's parent, rather
            // than inside the button.
            GameObject slot = offers[i].transform.parent.gameObject;
            // The title drops the first six characters of the object name and turns underscores
            // into spaces, so "Offer_500_coins" becomes "500 coins". A name shorter than six
            // characters would make Substring throw; every name from build_shop starts with
            // "Offer_".
            titles[i] = SceneKit.text(slot, offers[i].name + "Title", offers[i].name.Substring(6).Replace('_', ' ')).transform;
            buttons[i] = offers[i].transform;
            backgrounds[i] = SceneKit.art<PackedSprite>(slot, offers[i].name + "CostBackground").transform;
        }
        // Hangs on the first offer, which is "25_grabs" in build_shop's order; an empty offers
        // array would throw here.
        GameObject savings = SceneKit.text(offers[0].gameObject, "Savings", "SAVE 20%").gameObject;
        SceneKit.add<ForceDeactivate>(savings);
        // Passes the three arrays in offer order, plus the savings label's transform.
        SceneKit.add<IAPLayoutFormatter>(shop_panel, "m_iap_title", titles, "m_item_button", buttons, "m_cost_background", backgrounds,
            "m_1000_grabs_savings", savings.transform);
    }

    // A camera-rotation arrow: a button kept off while the view cannot turn that way.
    static ForceDeactivate rotate_arrow(GameObject parent, string name, Main main, string method)
    {
        // The button targets the method on Main, and ForceDeactivate goes on the same object so
        // the whole button can be forced off.
        return SceneKit.add<ForceDeactivate>(SceneKit.button<UIButton>(parent, name, main, method).gameObject);
    }

    // An on/off switch whose states are named as the options screen sets them.
    static UIStateToggleBtn toggle(GameObject parent, string name)
    {
        // State index 0 is "false" and index 1 is "true".
        return SceneKit.art<UIStateToggleBtn>(parent, name, "states", new string[] { "false", "true" });
    }

    // The reward amounts a mission screen shows (coins, grabs, XP).
    static MissionRewardsGroup rewards_group(GameObject parent, string name)
    {
        // Text names are the group name plus Coins, Grabs or XP, so "MissionCompleteRewards"
        // yields MissionCompleteRewardsCoins and so on; the rewards are spaced 0.3 apart along x.
        GameObject go = child(parent, name, Vector3.zero);
        return SceneKit.add<MissionRewardsGroup>(go,
            "m_reward_currency_amount_text_mesh", SceneKit.text(go, name + "Coins"),
            "m_reward_consumable_amount_text_mesh", SceneKit.text(go, name + "Grabs"),
            "m_reward_experience_amount_text_mesh", SceneKit.text(go, name + "XP"),
            "m_rewards_spacing", new Vector2(0.3f, 0f));
    }

    // A help tip for every type: a pop-up panel with its text and the "TipOkButton" that dismisses it.
    static void build_help_tips(GameObject pop_ups, PopUpPanelManager pop_up_manager)
    {
        // Enum.GetValues yields every value of the enum, so each new value gets a tip panel here.
        foreach (HelpTipItem.HelpItemTypes type in System.Enum.GetValues(typeof(HelpTipItem.HelpItemTypes)))
        {
            // NONE and HELP_SIZE get no panel; every other value does.
            if (type == HelpTipItem.HelpItemTypes.NONE || type == HelpTipItem.HelpItemTypes.HELP_SIZE)
            {
                continue;
            }
            // For a value A_B, the panel is named HelpTip_A_B and its text reads "Tip: a b".
            GameObject tip = SceneKit.panel(pop_ups, "HelpTip_" + type);
            SceneKit.add<HelpTipItem>(tip, "m_type", type);
            SceneKit.text(tip, "HelpTipText", "Tip: " + type.ToString().ToLowerInvariant().Replace('_', ' '));
            change_panel(tip, "TipOkButton", pop_up_manager, null, pop_up_manager, "on_panel_dismiss_with_ok");
        }
    }

    // The banner of house ads (cycled, each opening its page), its black overlay, and the banner shown once
    // ads are bought off.
    static GameObject build_house_ads(GameObject parent)
    {
        // Takes the shared s_house_ads object instead of creating one: it is moved under parent at
        // its local origin and switched on.
        GameObject go = s_house_ads;
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        go.SetActive(true);
        // Two ads, each described by a flat name/value list that becomes one m_ad_descriptions
        // item.
        object[][] ads = new object[2][];
        for (int i = 0; i < ads.Length; i++)
        {
            // The ad objects are named HouseAd1 and HouseAd2 from the loop index plus one.
            UIBtnWWW ad = SceneKit.art<UIBtnWWW>(go, "HouseAd" + (i + 1));
            SceneKit.add<ForceDeactivate>(ad.gameObject);
            string url = "https://studio-page.example/game" + (i + 1);
            // The same address string fills both address fields of the entry.
            ads[i] = new object[] { "internal_ad_button", ad, "android_address", url, "amazon_address", url };
        }
        // The no-ads banner goes under parent rather than under the ad object, and gets a
        // ForceDeactivate.
        ForceDeactivate no_ads = SceneKit.add<ForceDeactivate>(SceneKit.text(parent, "NoAdsBanner", "Thanks for going ad-free!").gameObject);
        InternalAdSystem house_ads = SceneKit.add<InternalAdSystem>(go,
            "m_black_overlay", SceneKit.art<PackedSprite>(go, "BlackOverlay").gameObject, "m_no_ads_banner", no_ads);
        // The descriptions are set only after InternalAdSystem exists, since set_items writes to
        // its field.
        SceneKit.set_items(house_ads, "m_ad_descriptions", ads);
        // The returned object becomes GameUIManager's m_ad_banner.
        return go;
    }

    // The link buttons' manager: the buttons and where they slide from and to.
    static void build_link_buttons()
    {
        // Uses the same z as the UI root.
        GameObject go = root("LinkBtnManager", new Vector3(0f, 0f, -2f));
        // The start and end objects sit at local (3, 1, 0) and (2, 1, 0), one unit apart along x.
        SceneKit.add<LinkBtnManager>(go,
            "m_link_buttons", link_buttons(),
            "m_start_obj", child(go, "LinkStart", new Vector3(3f, 1f, 0f)),
            "m_end_obj", child(go, "LinkEnd", new Vector3(2f, 1f, 0f)));
    }

    // The prizes screen: its scroll list (one entry per collection set, made from the template), the
    // trade-in confirmation panel and its button.
    static PrizesScreen build_prizes_screen(GameObject prizes_panel, GameUIManager manager, GameObject main_panel)
    {
        // The scroll list is 2 by 3 with 0.1 spacing; it is not kept here, and PrizesScreen gets
        // no reference to it from this method.
        SceneKit.art<UIScrollList>(prizes_panel, "PrizeList", "viewableArea", new Vector2(2f, 3f), "itemSpacing", 0.1f);
        // The sell confirmation has its own UIPanelManager under the prizes panel, separate from
        // GameUIManager.
        GameObject sell = child(prizes_panel, "SellConfirmManager", Vector3.zero);
        UIPanelManager sell_manager = SceneKit.add<UIPanelManager>(sell);
        GameObject sell_panel = SceneKit.panel(sell, "SellConfirmPanel");
        // Cancel and confirm both dismiss (null panel) through sell_manager; the confirm button is
        // also given to PrizesScreen as m_sell_collection_confirm_btn.
        change_panel(sell_panel, "SellCancelButton", sell_manager, null);
        change_panel(prizes_panel, "PrizesBackButton", manager, "MainPanel");

        // EmptySpace is built as a prefab object whose only added component is a UIListButton.
        GameObject empty_space = prefab("EmptySpace");
        SceneKit.add<UIListButton>(empty_space);
        // The blink count is 3, with 0.5, 0.2 and 0.5 for blink time, fade time and period, and
        // the puzzle title stays for 2.
        return SceneKit.add<PrizesScreen>(prizes_panel,
            "m_main_panel", main_panel.GetComponent<UIPanel>(),
            "m_sell_collection_confirmation_panel_mgr", sell_manager,
            "m_sell_collection_confirmation_panel", sell_panel.GetComponent<UIPanel>(),
            "m_sell_collection_confirm_btn", change_panel(sell_panel, "SellConfirmButton", sell_manager, null),
            "m_sell_collection_confirm_text", SceneKit.text(sell_panel, "SellConfirmText"),
            "m_collection_set_template", collection_set_template(),
            "m_empty_space_prefab", empty_space,
            "m_num_blink_times", 3, "m_arrow_blink_time", 0.5f, "m_arrow_blink_fade_time", 0.2f, "m_arrow_blink_period", 0.5f,
            "m_puzzle_title_stay_time", 2f);
    }

    // The entry of one collection set on the prizes screen: name, rank, trade-in level, a count per prize,
    // the trade-in buttons.
    static GameObject collection_set_template()
    {
        // One template object, sized 1.5 high and 2 wide as a list item container.
        GameObject go = prefab("CollectionSetTemplate");
        SceneKit.add<UIListItemContainer>(go, "height", 1.5f, "width", 2f);
        // counts and trade_buttons both have one slot per PRIZE_NAMES entry, and slot i belongs to
        // PRIZE_NAMES[i].
        TextMesh[] counts = new TextMesh[PRIZE_NAMES.Length];
        for (int i = 0; i < counts.Length; i++)
        {
            counts[i] = SceneKit.text(go, PRIZE_NAMES[i] + "Count");
        }
        PrizeTradeInButton[] trade_buttons = new PrizeTradeInButton[PRIZE_NAMES.Length];
        for (int i = 0; i < trade_buttons.Length; i++)
        {
            // The loop index is cast to RarityTypes, so entry 0 of PRIZE_NAMES gets rarity value
            // 0, entry 1 gets value 1, and so on.
            trade_buttons[i] = SceneKit.art<PrizeTradeInButton>(go, PRIZE_NAMES[i] + "SpawnButton", "m_prize_rarity", (CollectionSetManager.RarityTypes)i);
        }
        TextMesh level = SceneKit.text(go, "TradeInLevel");
        // The trade-in level text gets a ForceDeactivate, like the other hidden labels.
        SceneKit.add<ForceDeactivate>(level.gameObject);
        SceneKit.add<CollectionSetTemplate>(go,
            "m_name_text_mesh", SceneKit.text(go, "SetName"),
            "m_trade_in_rank_text_mesh", SceneKit.text(go, "TradeInRank"),
            "m_trade_in_level_text_mesh", level,
            "m_prize_count_text_meshes", counts,
            "m_prize_trade_buttons", trade_buttons,
            "m_trade_in_button", SceneKit.art<UIBtnChangePanel>(go, "TradeInButton"),
            "m_locked_trade_in_button", SceneKit.art<UIBtnChangePanel>(go, "TradeInLockedButton"),
            "m_arrangement_parent", child(go, "Arrangement", Vector3.zero));
        SceneKit.fill_all(go);
        return go;
    }

    // The help screen: the help pages between two spacers in its list, the page text, the arrows.
    static HelpScreen build_help_screen(GameObject help_panel, GameUIManager manager)
    {
        // A horizontal list with a 2 by 2 viewable area and 0.1 spacing.
        GameObject list = SceneKit.art<UIScrollList>(help_panel, "HelpList", "orientation", UIScrollList.ORIENTATION.HORIZONTAL,
            "viewableArea", new Vector2(2f, 2f), "itemSpacing", 0.1f).gameObject;
        string[] pages =
        {
            "Drag to move the claw.", "Tap GRAB to drop the claw and grab a prize.", "Drop prizes in the chute to win them."
        };
        // Two extra slots hold the spacers: with three pages the array has five items, a spacer at
        // 0, pages at 1 to 3, and a spacer at 4.
        GameObject[] items = new GameObject[pages.Length + 2];
        items[0] = SceneKit.art<UIListButton>(list, "HelpSpacerStart").gameObject;
        for (int i = 0; i < pages.Length; i++)
        {
            items[i + 1] = SceneKit.art<UIListButton>(list, "HelpPage" + (i + 1)).gameObject;
            // Each page's text is stored as an array of one string.
            SceneKit.add<HelpScreenItem>(items[i + 1], "m_help_text", new string[] { pages[i] });
        }
        items[items.Length - 1] = SceneKit.art<UIListButton>(list, "HelpSpacerEnd").gameObject;
        // The items are written to sceneItems in array order, so the list runs start spacer,
        // pages, end spacer.
        SceneKit.set(list.GetComponent<UIScrollList>(), "sceneItems", items);
        // The arrows and the words arrays are each ordered previous first, next second.
        HelpScreen help = SceneKit.add<HelpScreen>(help_panel,
            "m_text_mesh", SceneKit.text(help_panel, "HelpText"),
            "m_movement_arrows", new GameObject[] { child(help_panel, "PrevArrow", Vector3.zero), child(help_panel, "NextArrow", Vector3.zero) },
            "m_movement_words", new GameObject[] { SceneKit.text(help_panel, "PrevWord", "Back").gameObject, SceneKit.text(help_panel, "NextWord", "Next").gameObject });
        // Created after HelpScreen because these buttons target its prev and next methods.
        SceneKit.button<UIButton>(help_panel, "PrevHelpButton", help, "prev_help_item");
        SceneKit.button<UIButton>(help_panel, "NextHelpButton", help, "next_help_item");
        change_panel(help_panel, "HelpBackButton", manager, "MainPanel");
        return help;
    }

    // The shop: the screen on its IAP panel holding every shop item (offers for real money with their product
    // ids, and coin items with their unlock buttons: claws, joysticks, machine and puzzle frames), the
    // confirm, cannot-afford and success screens, the offers' cooldowns.
    static ShopScreen build_shop(GameObject shop_panel, GameObject ui_root, GameUIManager manager)
    {
        change_panel(shop_panel, "ShopBackButton", manager, "MainPanel");
        // Placed under the UI root, not under the shop panel.
        GameObject communicating = child(ui_root, "CommunicatingSprite", Vector3.zero);
        CommunicatingSprite communicating_sprite = SceneKit.add<CommunicatingSprite>(communicating,
            "m_communicating_text", SceneKit.text(communicating, "CommunicatingText"));

        // offers, products and kinds are parallel arrays read by the same index: entry 1 is
        // "500_coins" with product id "coins_500" and type IAP_COINS. This order also fixes the
        // indexes used for ShopScreen below, 2 for the second machine and 3 for no ads.
        string[] offers = { "25_grabs", "500_coins", "space", "no_ads" };
        string[] products = { "grabs_25", "coins_500", "machine_space", "no_ads" };
        ShopItem.IAP_purchase_type[] kinds =
        {
            ShopItem.IAP_purchase_type.IAP_GRABS, ShopItem.IAP_purchase_type.IAP_COINS,
            ShopItem.IAP_purchase_type.IAP_SECOND_MACHINE, ShopItem.IAP_purchase_type.IAP_REMOVE_ADS
        };
        ShopItem[] iap_items = new ShopItem[offers.Length];
        object[][] cooldowns = new object[offers.Length][];
        for (int i = 0; i < offers.Length; i++)
        {
            // For example, "Offer_no_adsSlot"; the slot becomes the button's parent, which
            // format_iap_list relies on.
            GameObject slot = child(shop_panel, "Offer_" + offers[i] + "Slot", Vector3.zero);
            // Real-money offers have coin cost 0 and level 0, and the one product id string fills
            // all three product id fields.
            iap_items[i] = shop_item(slot, "Offer_" + offers[i], 0, 0, "m_storekit_button", true,
                "m_product_id_string_android", products[i], "m_product_id_string_amazon", products[i],
                "m_product_id_string_amazon_unlocked", products[i], "m_iap_purchase_type", kinds[i]);
            // The dimmer sits in the slot beside the button and holds the cooldown text.
            GameObject dimmer = child(slot, "Offer_" + offers[i] + "Dimmer", Vector3.zero);
            // One cooldown entry per offer, naming the offer, its cooldown text, the dimmer and
            // the buy button's object.
            cooldowns[i] = new object[]
            {
                "m_offer_name", offers[i], "m_cooldown_text", SceneKit.text(dimmer, "Offer_" + offers[i] + "Cooldown"),
                "m_dimmer_object", dimmer, "m_buy_button_object", iap_items[i].gameObject
            };
        }
        SceneKit.set_items(SceneKit.add<IAPCooldownHandler>(shop_panel), "m_iap_values", cooldowns);
        // Needs the slots made above as the buttons' parents, and names starting with "Offer_".
        format_iap_list(shop_panel, iap_items);

        // Arguments after the unlockable name are coin cost then level, so GoldClaw costs 100 at
        // level 2, next to a DefaultClaw item.
        unlock_items(shop_panel, "Claw", ShopItemUnlocked.UnlockTypes.UNLOCK_CLAW, "GoldClaw", 100, 2);
        unlock_items(shop_panel, "Joystick", ShopItemUnlocked.UnlockTypes.UNLOCK_JOYSTICK, "ProJoystick", 150, 3);
        // The extra pair adds a trade-in requirement to NeonFrameItem: collection set s_toy_box at
        // trade-in level 2.
        unlock_items(shop_panel, "Frame", ShopItemUnlocked.UnlockTypes.UNLOCK_MACHINE_FRAMES, "NeonFrame", 200, 4,
            "m_collection_set_to_check_trade_in_level_of", s_toy_box, "m_trade_in_level_item_unlocks", 2);
        // A null default name gives this kind only its unlockable item, WoodPuzzleFrameItem for 50
        // at level 1.
        unlock_items(shop_panel, null, ShopItemUnlocked.UnlockTypes.UNLOCK_BACKGROUND, "WoodPuzzleFrame", 50, 1);

        // The three result screens hang under the UI root and are switched off at the end of this
        // method.
        GameObject confirm = child(ui_root, "ConfirmPurchaseScreen", Vector3.zero);
        GameObject cannot_afford = child(ui_root, "CannotAffordScreen", Vector3.zero);
        GameObject success = child(ui_root, "PurchaseSuccessScreen", Vector3.zero);
        // iap_items[3] and iap_items[2] follow the offers array order: "no_ads" and "space".
        ShopScreen shop = SceneKit.add<ShopScreen>(shop_panel,
            "m_communicating_sprite", communicating_sprite,
            "m_remove_ads_item", iap_items[3],
            "m_unlock_second_machine_item", iap_items[2],
            "m_confirm_purchase_item_screen", confirm,
            "m_item_description_text_mesh", SceneKit.text(confirm, "ConfirmPurchaseText"),
            "m_cannot_afford_item_screen", cannot_afford,
            "m_cannot_afford_textmesh", SceneKit.text(cannot_afford, "CannotAffordText"),
            "m_cannot_afford_messages", new string[] { "You need more coins.", "You need a higher level.", "Trade in a prize line first." },
            "m_purchase_successful_screen", success,
            "m_purchase_successful_text_mesh", SceneKit.text(success, "PurchaseSuccessText"),
            "m_store_level_count", new TextMesh[] { SceneKit.text(shop_panel, "ShopLevel") },
            "m_store_coin_count", new TextMesh[] { SceneKit.text(shop_panel, "ShopCoins") },
            "m_store_grab_count", new TextMesh[] { SceneKit.text(shop_panel, "ShopGrabs") },
            "m_item_purchased_prefab", badge("PurchasedBadge", "Purchased"),
            "m_item_unlocked_prefab", badge("UnlockedBadge", "Unlocked"));
        SceneKit.button<UIButton>(confirm, "ConfirmPurchaseButton", shop, "confirm_purchase_item");
        SceneKit.button<UIButton>(confirm, "CancelPurchaseButton", shop, "cancel_purchase_item");
        SceneKit.button<UIButton>(cannot_afford, "CannotAffordOkButton", shop, "deactivate_cannot_afford_screen");
        // Calls the same manager method as the main panel's ShopButton.
        SceneKit.button<UIButton>(cannot_afford, "GetCoinsButton", manager, "bring_in_shop_panel");
        // Switched off only after all their texts and buttons exist under them, so they start
        // hidden.
        confirm.SetActive(false);
        cannot_afford.SetActive(false);
        success.SetActive(false);
        return shop;
    }

    // A shop item: its button (the object's UIButton), cost and level, its cost and description texts.
    static ShopItem shop_item(GameObject parent, string name, int cost, int level, params object[] fields)
    {
        // The button is created first under the item's name; ShopItem then goes on that same
        // object, with the passed fields set as it is added.
        UIButton shop_button = SceneKit.art<UIButton>(parent, name);
        GameObject go = shop_button.gameObject;
        ShopItem item = SceneKit.add<ShopItem>(go, fields);
        // These are set after the passed fields, so they win over any same-named pair in fields.
        // The name drops "Item", so "GoldClawItem" gives "GoldClaw", while "Offer_" names keep
        // their full text. The cost is stored as a float.
        SceneKit.set_all(item, "m_product_name", name.Replace("Item", ""), "m_currency_cost", (float)cost, "m_level_item_unlocks", level,
            "m_item_description", new string[] { name.Replace("Item", "") },
            "m_cost_text_mesh", SceneKit.text(go, name + "Cost"), "m_description_text_mesh", SceneKit.text(go, name + "Description"));
        return item;
    }

    // The items of one kind bought once with coins: the default one (owned, equipped) when the kind has one,
    // and the unlockable one (with more fields when given, e.g. a prize line's trade-in level it needs); each
    // with its equip toggle ("<name>Equip").
    static void unlock_items(GameObject parent, string default_name, ShopItemUnlocked.UnlockTypes type, string unlockable, int cost, int level, params object[] more)
    {
        if (default_name != null)
        {
            // The default item costs 0 at level 0, and its equip toggle has id 0, unlock index -1
            // and the default flag set.
            shop_item(parent, "Default" + default_name + "Item", 0, 0, "m_unlocks_once", true,
                "m_unlocked_button", equip(parent, "Default" + default_name, type, 0, -1, true));
        }
        // The unlockable item's equip toggle has id 1, unlock index 0 and no default flag.
        ShopItem item = shop_item(parent, unlockable + "Item", cost, level, "m_unlocks_once", true,
            "m_unlocked_button", equip(parent, unlockable, type, 1, 0, false));
        // The extra pairs are set on the unlockable item only.
        SceneKit.set_all(item, more);
    }

    /// <summary>
    /// The equip toggle for one shop item: a ShopItemUnlocked named "&lt;name&gt;Equip" with states
    /// Off and On, plus its id, unlock index, kind and default flag, and a "&lt;name&gt;EquipText"
    /// text added under it afterwards.
    /// </summary>
    static ShopItemUnlocked equip(GameObject parent, string name, ShopItemUnlocked.UnlockTypes type, int id, int index, bool default_item)
    {
        ShopItemUnlocked toggle = SceneKit.art<ShopItemUnlocked>(parent, name + "Equip",
            "m_shop_item_id", id, "m_unlock_index", index, "m_unlock_type", type, "m_default_item_in_set", default_item,
            "states", new string[] { "Off", "On" });
        SceneKit.set(toggle, "m_equip_text", SceneKit.text(toggle.gameObject, name + "EquipText"));
        return toggle;
    }

    // A badge the shop puts on an item bought for real money.
    static GameObject badge(string name, string text)
    {
        GameObject go = prefab(name);
        // The TextMesh carries the label, and the MeshRenderer added next is what draws a TextMesh
        // in Unity.
        SceneKit.add<TextMesh>(go, "text", text);
        go.AddComponent<MeshRenderer>();
        return go;
    }
}
