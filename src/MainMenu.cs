/*
 * Runs the main menu for two claw machines, arcade at index 0 and space at index 1. Start reads
 * the saved unlock state and then calls init, which fills the text meshes, works out each
 * machine's grabs, handles the daily bonus and ads, and subscribes to purchase events. Regenerated
 * and bonus grabs are gathered in m_pending_grab_regeneration and then counted up on screen by
 * award_pending_grabs for whichever machine panel is showing. Swipes on any child button switch
 * panels, and the transition callback flips m_current_machine_panel. Scene loads, purchases and
 * the quit prompt are reached through the public methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Inspector data for one puzzle's progress label, keyed by scene id and puzzle id.
    /// </summary>
    [Serializable]
    private class PuzzleDescription
    {
        public TextMesh m_puzzle_pieces_collected_text_mesh;

        public int m_scene_id;

        public int m_puzzle_id;

        public int m_total_pieces;

        /// <summary>
        /// Never given a value in this class.
        /// </summary>
        [NonSerialized]
        public TextMesh m_completed_text_mesh;
    }

    private const string REGEN_MAX_TITLE_ARCADE = "ARCADE REGEN";

    private const string REGEN_MAX_TITLE_SPACE = "SPACE REGEN";

    private const string REGEN_MAX_SUFFIX = " MAX";

    /// <summary>
    /// Not read by any code shown here.
    /// </summary>
    private const int BUFFER_HOURS = 12;

    private const int SECONDS_PER_DAY = 86400;

    private const float BUTTON_PULSE_DURATION = 1.4f;

    /// <summary>
    /// Equals 1 / BUTTON_PULSE_DURATION, so each frame multiplies instead of dividing.
    /// </summary>
    private const float BUTTON_PULSE_DURATION_INVERSE = 0.71428573f;

    private const float ARROW_TRANSLATE_DURATION = 0.62f;

    /// <summary>
    /// Equals 1 / ARROW_TRANSLATE_DURATION (1 / 0.62).
    /// </summary>
    private const float ARROW_TRANSLATE_DURATION_INVERSE = 1.6129032f;

    private const float REGEN_TEXT_ANIM_DURATION = 2.4f;

    private const float REGEN_TEXT_ANIM_DURATION_INVERSE = 0.41666666f;

    private const float GRAB_INCREMENT_TICK_TIME = 0.17f;

    private const float PLAY_BUTTON_PULSATE_SCALE_MODIFIER = 1.24f;

    private const float ARROW_ANIM_X_OFFSET = 1f;

    /// <summary>
    /// These ids are used both as array indexes and inside save keys such as
    /// "scene0::max_consumables".
    /// </summary>
    private const uint ARCADE_SCENE_ID = 0u;

    private const uint SPACE_SCENE_ID = 1u;

    private const uint TOTAL_SCENES = 2u;

    private const int BEDROOM_PUZZLE_ID = 0;

    private const int GALAXY_PUZZLE_ID = 1;

    [SerializeField]
    private PuzzleDescription[] m_puzzle_descriptions;

    [SerializeField]
    private TextMesh m_level_text_mesh_arcade;

    [SerializeField]
    private TextMesh m_level_text_mesh_space;

    [SerializeField]
    private TextMesh m_current_grabs_text_mesh_arcade;

    [SerializeField]
    private TextMesh m_current_grabs_text_mesh_space;

    [SerializeField]
    private TextMesh m_grab_regen_max_amount_text;

    [SerializeField]
    private TextMesh m_grab_regen_max_machine_title_text;

    [SerializeField]
    private TextMesh m_grab_regen_rate_offline_text;

    [SerializeField]
    private TextMesh m_grab_regen_rate_online_text;

    [SerializeField]
    private GameObject m_initial_black_screen;

    [SerializeField]
    private GameObject m_darkened_exit_screen;

    [SerializeField]
    private DailyBonusManager m_daily_bonus_manager;

    [SerializeField]
    private GameObject m_iab_prefab;

    [SerializeField]
    private GameObject m_crosspromo_prefab;

    [SerializeField]
    private GameObject m_switch_to_space_button;

    [SerializeField]
    private GameObject m_switch_to_arcade_button;

    [SerializeField]
    private GameObject m_play_arcade_button;

    [SerializeField]
    private GameObject m_play_space_button;

    [SerializeField]
    private GameObject m_space_locked_objects;

    [SerializeField]
    private TextMesh m_space_locked_text_mesh;

    [SerializeField]
    private GameObject m_space_unlocked_objects;

    [SerializeField]
    private GameObject m_space_machine_purchase_popup;

    [SerializeField]
    private UIPanelManager m_uipanel_manager;

    [SerializeField]
    private UIPanelManager m_machine_panel_manager;

    [SerializeField]
    private UIPanel m_arcade_panel;

    [SerializeField]
    private UIPanel m_space_panel;

    [SerializeField]
    private GameObject m_zoo_puzzle_locked_icon;

    [SerializeField]
    private GameObject m_ocean_puzzle_locked_icon;

    [SerializeField]
    private GameObject m_galaxy_puzzle_locked_icon;

    [SerializeField]
    private GameObject m_station_puzzle_locked_icon;

    /// <summary>
    /// Assigned in Start to complete_panel_transition and handed to the incoming panel in
    /// begin_panel_transition.
    /// </summary>
    private UIPanelBase.TransitionCompleteDelegate m_panel_transition_delegate;

    /// <summary>
    /// 0 while the arcade panel shows and 1 while the space panel shows. It indexes the per-machine
    /// arrays below.
    /// </summary>
    private uint m_current_machine_panel;

    [SerializeField]
    private string m_loading_scene = string.Empty;

    [SerializeField]
    private string m_scene_one = string.Empty;

    [SerializeField]
    private string m_scene_two = string.Empty;

    /// <summary>
    /// Not read by the code shown here. The regen maximum comes from the save system, with
    /// ABVariables.STARTING_GRAB_LIMIT as its fallback.
    /// </summary>
    [SerializeField]
    private int m_default_grab_regen_max = 20;

    [SerializeField]
    private float m_quit_timeout_value = 3f;

    /// <summary>
    /// Compared against the distance between press and release hit points, so it is in world units.
    /// </summary>
    [SerializeField]
    private float m_min_swipe_distance = 3f;

    /// <summary>
    /// Grab count shown for each machine before pending grabs are added.
    /// </summary>
    private int[] m_current_grabs = new int[TOTAL_SCENES];

    private int[] m_max_grab_regen = new int[TOTAL_SCENES];

    /// <summary>
    /// Grabs that are earned but not yet counted up on screen. award_pending_grabs drains the entry
    /// for the current panel.
    /// </summary>
    private int[] m_pending_grab_regeneration = new int[TOTAL_SCENES];

    /// <summary>
    /// Set by load_loading_screen so that a second tap cannot start another scene load.
    /// </summary>
    private bool m_loading_started;

    private bool m_space_machine_unlocked = true;

    private Vector3 m_touch_start = Vector3.zero;

    private Vector3 m_touch_end = Vector3.zero;

    private bool m_quitting_popup;

    /// <summary>
    /// The save system is set up in Awake so that it is ready before Start and init read from it.
    /// </summary>
    private void Awake()
    {
        SaveSystem.initialize();
    }

    private void Start()
    {
        for (uint scene_index = 0u; scene_index < TOTAL_SCENES; scene_index++)
        {
            m_current_grabs[scene_index] = 0;
            m_max_grab_regen[scene_index] = 0;
            m_pending_grab_regeneration[scene_index] = 0;
        }
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToLandscapeLeft = false;
        // A saved value of 0, or no saved value, means the space machine is locked. This runs
        // before init so that the grab loops know whether to include machine 1.
        set_space_machine_lock(SaveSystem.get_int("machine_two_unlocked", 0) == 0, first_time_unlocked: false);
        // Passing false marks this as the launch call, which is the only path where init shows
        // interstitial ads.
        init(check_regen_grabs: false);
        m_panel_transition_delegate = complete_panel_transition;
        // Only the arcade play button starts pulsing here. The space button starts in
        // set_space_machine_lock once it is unlocked.
        StartCoroutine(pulsate_play_button(m_play_arcade_button.gameObject));
        StartCoroutine(animate_menu_swap_arrow(0u));
        StartCoroutine(animate_menu_swap_arrow(1u));
        PerformanceMonitor.end_load_timer();
        PerformanceMonitor.log_load_time(PerformanceMonitor.SceneChangeEvents.MACHINE_TO_MAIN);
        Debug.Log("----- Main Menu init finished -----");
    }

    /// <summary>
    /// Called from Start with false and from OnApplicationPause on resume with true, so every step
    /// here must tolerate running more than once.
    /// </summary>
    private void init(bool check_regen_grabs)
    {
        setup_text_meshes();
        calculate_and_display_grabs();
        // The flag is read and then reset to 0 at once, so it only affects the first menu load
        // after returning from a machine.
        int coming_from_machine = PlayerPrefs.GetInt("Main::coming_from_machine", 0);
        PlayerPrefs.SetInt("Main::coming_from_machine", 0);
        // The bonus and black-screen branch runs on a fresh launch, or on a resume when GameBase
        // reports regeneration for scene 0.
        if (coming_from_machine == 0 || (check_regen_grabs && GameBase.check_regen_consumables(0)))
        {
            if ((bool)m_daily_bonus_manager)
            {
                int days_in_a_row = 0;
                // process_logon_update updates the stored streak and says whether today continues
                // it. The bonus manager is initialised with the streak either way.
                bool consecutive_day = process_logon_update(out days_in_a_row);
                m_daily_bonus_manager.init(days_in_a_row);
                if (consecutive_day)
                {
                    DailyBonusItem daily_bonus_item = m_daily_bonus_manager.get_daily_bonus_item();
                    if (daily_bonus_item != null && daily_bonus_item.get_bonus_type() == DailyBonusManager.DailyBonusType.Grabs)
                    {
                        int amount = daily_bonus_item.get_amount();
                        // Bonus grabs are queued as pending, so award_pending_grabs shows them
                        // counting up. The space machine gets the same amount only if it is
                        // unlocked.
                        m_pending_grab_regeneration[0] += amount;
                        if (m_space_machine_unlocked)
                        {
                            m_pending_grab_regeneration[1] += amount;
                        }
                    }
                    m_daily_bonus_manager.give_daily_bonus(m_space_machine_unlocked);
                }
            }
            if ((bool)m_initial_black_screen)
            {
                m_initial_black_screen.active = true;
                // Invoke finds the method by its string name, so renaming dismiss_black_screen
                // would stop the black screen from being hidden.
                Invoke("dismiss_black_screen", 0.1f);
            }
        }
        else if (SaveSystem.get_int("ADS_DISABLED_PURCHASED", 0) == 0 && PlayerPrefs.GetInt("GameBase::number_of_runs", 0) > 1)
        {
            Notification.set_ignore_pause(ignore: true);
            StartCoroutine(black_screen_coroutine(m_quit_timeout_value));
        }
        if (!check_regen_grabs)
        {
            if (coming_from_machine == 0)
            {
                AppsFlyer.track_event("SessionStart", SessionManager.num_sessions_played);
                AdSystemForPrizeClaw.show_interstitial(AdSystemForPrizeClaw.InterstitialPlacements.GameLaunch);
            }
            else
            {
                AdSystemForPrizeClaw.show_interstitial(AdSystemForPrizeClaw.InterstitialPlacements.SwitchMachines);
            }
        }
        hide_banner_ads();
        // init can run again on resume, so the listeners are removed before they are added, and
        // each is subscribed once.
        IAPManager.Instance.on_purchase_successful_event -= on_purchase_successful_listener;
        IAPManager.Instance.on_purchase_failed_event -= on_purchase_failed_listener;
        IAPManager.Instance.on_purchase_successful_event += on_purchase_successful_listener;
        IAPManager.Instance.on_purchase_failed_event += on_purchase_failed_listener;
        // Runs on every init call, including resumes.
        register_all_buttons_with_swipe_delegate();
        // Counts up the pending grabs for the panel that is showing now. The other machine's
        // pending grabs wait until a panel transition completes.
        StartCoroutine(award_pending_grabs());
    }

    private void Update()
    {
        // On Android the back button reports as Escape, so this opens or closes the quit flow.
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Menu))
        {
            ask_to_quit();
        }
    }

    /// <summary>
    /// On pause, each unlocked machine records its log-off time. On resume, banners and the
    /// darkened screen are hidden, and init runs again only if GameBase reports regeneration for
    /// scene 0.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            reset_after_pause(pause);
            return;
        }
        hide_banner_ads();
        if ((bool)m_darkened_exit_screen)
        {
            m_darkened_exit_screen.active = false;
        }
        if (GameBase.check_regen_consumables(0))
        {
            init(check_regen_grabs: true);
        }
    }

    public void quit_game()
    {
        // When the GameQuit interstitial can be shown, it is shown and Application.Quit is not
        // called here.
        if (AdSystemForPrizeClaw.can_show_interstitial(AdSystemForPrizeClaw.InterstitialPlacements.GameQuit))
        {
            AdSystemForPrizeClaw.show_interstitial(AdSystemForPrizeClaw.InterstitialPlacements.GameQuit);
        }
        else
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// The delegate goes on the panel being brought in. While the arcade shows (0), the space panel
    /// gets it, and the reverse otherwise.
    /// </summary>
    private void begin_panel_transition()
    {
        if (m_current_machine_panel == 0)
        {
            m_space_panel.AddTempTransitionDelegate(m_panel_transition_delegate);
        }
        else
        {
            m_arcade_panel.AddTempTransitionDelegate(m_panel_transition_delegate);
        }
    }

    private void complete_panel_transition(UIPanelBase ui_panel_base, EZTransition ez_transition)
    {
        // Flips 0 to 1 and 1 to 0, then refreshes the regen label and counts up any grabs pending
        // for the panel that is now showing.
        m_current_machine_panel = ((m_current_machine_panel != 0) ? 0u : 1u);
        update_regen_max_text();
        StartCoroutine(award_pending_grabs());
    }

    private void dismiss_black_screen()
    {
        if ((bool)m_initial_black_screen)
        {
            m_initial_black_screen.active = false;
        }
    }

    /// <summary>
    /// Fills the level numbers and puzzle progress labels, shows lock icons for puzzles that were
    /// never completed, and then fills the regen texts.
    /// </summary>
    private void setup_text_meshes()
    {
        if ((bool)m_level_text_mesh_arcade)
        {
            m_level_text_mesh_arcade.text = SaveSystem.get_int("scene0::m_current_level", 1).ToString();
        }
        if ((bool)m_level_text_mesh_space)
        {
            m_level_text_mesh_space.text = SaveSystem.get_int("scene1::m_current_level", 1).ToString();
        }
        foreach (PuzzleDescription puzzleDescription in m_puzzle_descriptions)
        {
            // A description with no label or with zero total pieces is skipped entirely, including
            // its lock icons.
            if (!puzzleDescription.m_puzzle_pieces_collected_text_mesh || puzzleDescription.m_total_pieces == 0)
            {
                continue;
            }
            int pieces_collected = SaveSystem.get_int("PzlMgr::s_" + puzzleDescription.m_scene_id + "::pzl" + puzzleDescription.m_puzzle_id + "::pcs_collected", -1);
            // When the per-puzzle key is absent (-1), the per-scene count is used, but only for a
            // puzzle whose id equals its scene id. For example, scene 1, puzzle 1 reads
            // "scene_1::puzzle_pieces_collected", while scene 0, puzzle 1 shows 0.
            if (pieces_collected < 0)
            {
                pieces_collected = ((puzzleDescription.m_puzzle_id == puzzleDescription.m_scene_id) ? SaveSystem.get_int("scene_" + puzzleDescription.m_scene_id + "::puzzle_pieces_collected", 0) : 0);
            }
            puzzleDescription.m_puzzle_pieces_collected_text_mesh.text = pieces_collected + "/" + puzzleDescription.m_total_pieces;
            int times_completed = SaveSystem.get_int("PzlMgr::s_" + puzzleDescription.m_scene_id + "::pzl" + puzzleDescription.m_puzzle_id + "::times_completed", 0);
            // A puzzle completed at least once leaves its lock icons in whatever state they
            // already had.
            if (times_completed > 0)
            {
                continue;
            }
            if (puzzleDescription.m_puzzle_id == 0)
            {
                if ((bool)m_zoo_puzzle_locked_icon)
                {
                    m_zoo_puzzle_locked_icon.active = true;
                }
                if ((bool)m_ocean_puzzle_locked_icon)
                {
                    m_ocean_puzzle_locked_icon.active = true;
                }
            }
            else if (puzzleDescription.m_puzzle_id == 1)
            {
                // The galaxy icon is shown only while the space machine is locked.
                // set_space_machine_lock hides it in every case.
                if (!m_space_machine_unlocked && (bool)m_galaxy_puzzle_locked_icon)
                {
                    m_galaxy_puzzle_locked_icon.active = true;
                }
                if ((bool)m_station_puzzle_locked_icon)
                {
                    m_station_puzzle_locked_icon.active = true;
                }
            }
        }
        setup_regen_text();
    }

    /// <summary>
    /// The scene name is stored in PlayerPrefs for the loading scene to read. Purchase listeners
    /// are then removed, because this menu is about to be replaced.
    /// </summary>
    public void load_scene_one()
    {
        if (!m_loading_started)
        {
            set_scene_to_load(m_scene_one);
            load_loading_screen();
            unload_main_menu();
        }
    }

    /// <summary>
    /// While the space machine is locked, the LockedMessage panel is shown instead of loading.
    /// </summary>
    public void load_scene_two()
    {
        if (m_loading_started)
        {
            return;
        }
        if (m_space_machine_unlocked)
        {
            set_scene_to_load(m_scene_two);
            load_loading_screen();
            unload_main_menu();
        }
        else if ((bool)m_uipanel_manager)
        {
            m_uipanel_manager.BringIn("LockedMessage");
        }
    }

    private void unload_main_menu()
    {
        IAPManager.Instance.on_purchase_successful_event -= on_purchase_successful_listener;
        IAPManager.Instance.on_purchase_failed_event -= on_purchase_failed_listener;
    }

    /// <summary>
    /// An A/B flag decides between showing a confirmation popup first or going straight to
    /// purchase.
    /// </summary>
    public void display_space_machine_purchase_popup()
    {
        if ((bool)m_space_machine_purchase_popup && ABVariables.SPACE_PURCHASE_BUTTON_PROMPT_ENABLED.Value)
        {
            m_space_machine_purchase_popup.SetActiveRecursively(state: true);
        }
        else
        {
            try_purchase_second_machine();
        }
    }

    public void dismiss_space_machine_purchase_popup()
    {
        if ((bool)m_space_machine_purchase_popup)
        {
            m_space_machine_purchase_popup.SetActiveRecursively(state: false);
        }
    }

    public void try_purchase_second_machine()
    {
        dismiss_space_machine_purchase_popup();
        // The purchase result arrives later through on_purchase_successful_listener or
        // on_purchase_failed_listener, which init subscribed.
        IAPOffer offer_by_name = IAPManager.Instance.get_offer_by_name("space");
        Singleton<CentralMetricsHandler>.Instance.refresh_global_game_data();
        offer_by_name.purchase(null);
    }

    /// <summary>
    /// Only one consumable is applied per offer: if "Coins" is present, any "Grabs" entry is
    /// ignored. Likewise "NoAds" is checked only when there is no "Machine" entitlement key.
    /// </summary>
    private void on_purchase_successful_listener(IAPOffer offer)
    {
        Dictionary<string, int> consumable_info = offer.consumable_info;
        int value = 0;
        if (consumable_info.TryGetValue("Coins", out value))
        {
            increment_player_coins(value);
        }
        else if (consumable_info.TryGetValue("Grabs", out value))
        {
            increment_premium_grabs(value);
        }
        if (offer.has_entitlements())
        {
            Dictionary<string, List<string>> entitlement_info = offer.entitlement_info;
            List<string> value2 = null;
            if (entitlement_info.TryGetValue("Machine", out value2))
            {
                // Unlocking from a purchase passes first_time_unlocked, which sets the space grab
                // count to the starting amount.
                if (value2.Contains("Space"))
                {
                    set_space_machine_lock(is_locked: false, first_time_unlocked: true);
                }
            }
            else if (entitlement_info.ContainsKey("NoAds"))
            {
                SaveSystem.set_int("ADS_DISABLED_PURCHASED", 1);
            }
        }
        Singleton<CentralMetricsHandler>.Instance.refresh_global_game_data();
    }

    private void on_purchase_failed_listener(string error)
    {
        Singleton<CentralMetricsHandler>.Instance.refresh_global_game_data();
    }

    private void increment_player_coins(int amount)
    {
        int current_coins = SaveSystem.get_int("Player::bonus_currency", 0);
        SaveSystem.set_int("Player::bonus_currency", current_coins + amount);
        Singleton<CentralMetricsHandler>.Instance.on_currency_earned_listener(amount, "IAP");
    }

    /// <summary>
    /// Grabs go to the scene saved under "LstScn" and are added to both the current and the premium
    /// counts. For example, current 3, premium 1 and amount 10 give 13 and 11.
    /// </summary>
    private void increment_premium_grabs(int amount)
    {
        int idx = SaveSystem.get_int("LstScn", 0);
        int current_count = SaveSystem.get_int("scene" + idx + "::m_current_consumable_count", 0);
        int premium_count = SaveSystem.get_int("scene" + idx + "::m_premium_consumable_count", 0);
        SaveSystem.set_int("scene" + idx + "::m_current_consumable_count", current_count + amount);
        SaveSystem.set_int("scene" + idx + "::m_premium_consumable_count", premium_count + amount);
        Singleton<CentralMetricsHandler>.Instance.on_grabs_gained_listener(amount, Player.GrabRewardType.IAP);
    }

    /// <summary>
    /// Saves the lock flag (1 means unlocked) and swaps the locked and unlocked object groups. The
    /// two groups are changed only when both references are set.
    /// </summary>
    public void set_space_machine_lock(bool is_locked, bool first_time_unlocked)
    {
        SaveSystem.set_int("machine_two_unlocked", is_locked ? 0 : 1);
        m_space_machine_unlocked = !is_locked;
        if ((bool)m_galaxy_puzzle_locked_icon)
        {
            m_galaxy_puzzle_locked_icon.active = false;
        }
        if ((bool)m_space_locked_objects && (bool)m_space_unlocked_objects)
        {
            m_space_locked_objects.SetActiveRecursively(is_locked);
            m_space_unlocked_objects.SetActiveRecursively(!is_locked);
        }
        if (m_space_locked_text_mesh != null && is_locked)
        {
            // The text is shown only while locked. Unlocking does not clear it, but its object
            // group is deactivated.
            m_space_locked_text_mesh.text = "LOCKED UNTIL LEVEL " + ABVariables.SPACE_MACHINE_UNLOCK_LEVEL.Value;
        }
        if (!is_locked)
        {
            StartCoroutine(pulsate_play_button(m_play_space_button.gameObject));
        }
        if (first_time_unlocked)
        {
            // The shown space count is overwritten directly, without going through the pending
            // count-up.
            m_current_grabs[1] = ABVariables.STARTING_GRAB_AMOUNT.Value;
            if ((bool)m_current_grabs_text_mesh_space)
            {
                m_current_grabs_text_mesh_space.text = m_current_grabs[1].ToString();
            }
        }
    }

    private void set_scene_to_load(string scene)
    {
        PlayerPrefs.SetString("LoadingScreen::SceneToLoad", scene);
    }

    /// <summary>
    /// Loads the intermediate loading scene asynchronously. That scene is expected to read the name
    /// stored by set_scene_to_load.
    /// </summary>
    private void load_loading_screen()
    {
        m_loading_started = true;
        Application.LoadLevelAsync(m_loading_scene);
    }

    /// <summary>
    /// Compares now with the "midnight tomorrow" value saved at the last counted logon. The time is
    /// kept in two PlayerPrefs ints, and both being zero means nothing has been saved yet.
    /// </summary>
    private bool process_logon_update(out int days_in_a_row)
    {
        TimeHelper.TimeStruct time_struct = default(TimeHelper.TimeStruct);
        TimeHelper.TimeStruct midnight_tomorrow = TimeHelper.get_midnight_tomorrow();
        days_in_a_row = 0;
        time_struct.top_half = PlayerPrefs.GetInt("midnight_top");
        time_struct.bottom_half = PlayerPrefs.GetInt("midnight_bot");
        // On the first logon, the next midnight and a streak of 0 are saved, and no bonus is
        // given.
        if (time_struct.bottom_half == 0 && time_struct.top_half == 0)
        {
            PlayerPrefs.SetInt("midnight_top", midnight_tomorrow.top_half);
            PlayerPrefs.SetInt("midnight_bot", midnight_tomorrow.bottom_half);
            PlayerPrefs.SetInt("days_in_a_row", 0);
            process_days_since_first_log_on();
            return false;
        }
        int time_difference_in_seconds = TimeHelper.get_time_difference_in_seconds(time_struct);
        // A difference from 0 to 36 hours counts as a consecutive day. For example, a stored
        // streak of 5 becomes 6, and the next midnight is saved.
        if (time_difference_in_seconds >= 0 && time_difference_in_seconds <= MathHelper.hours_to_seconds(36f))
        {
            days_in_a_row = PlayerPrefs.GetInt("days_in_a_row", 0) + 1;
            PlayerPrefs.SetInt("midnight_top", midnight_tomorrow.top_half);
            PlayerPrefs.SetInt("midnight_bot", midnight_tomorrow.bottom_half);
            PlayerPrefs.SetInt("days_in_a_row", days_in_a_row);
            process_days_since_first_log_on();
            return true;
        }
        // A difference over 36 hours resets the streak to 0 and moves the saved midnight forward.
        // A negative difference changes nothing and returns false.
        if (time_difference_in_seconds > MathHelper.hours_to_seconds(12f))
        {
            PlayerPrefs.SetInt("midnight_top", midnight_tomorrow.top_half);
            PlayerPrefs.SetInt("midnight_bot", midnight_tomorrow.bottom_half);
            PlayerPrefs.SetInt("days_in_a_row", 0);
            process_days_since_first_log_on();
        }
        return false;
    }

    /// <summary>
    /// For every offer with a positive A/B cooldown, the "&lt;Name&gt;_Cooldown" timer is cleared
    /// and restarted to end cooldown seconds after now in UTC, and it is saved.
    /// </summary>
    public static void process_first_log_on()
    {
        process_days_since_first_log_on();
        List<string> all_offer_ids = IAPManager.Instance.all_offer_ids;
        foreach (string item in all_offer_ids)
        {
            if (string.IsNullOrEmpty(item))
            {
                continue;
            }
            IAPOffer offer_by_offer_id = IAPManager.Instance.get_offer_by_offer_id(item);
            if (!(offer_by_offer_id == null))
            {
                float iap_cooldown = ABVariables.get_iap_cooldown(offer_by_offer_id.Name);
                if (iap_cooldown > 0f)
                {
                    CoreTech.TimerManager.clear_timer(offer_by_offer_id.Name + "_Cooldown");
                    CoreTech.TimerManager.add_date_timer(offer_by_offer_id.Name + "_Cooldown", DateTime.UtcNow.AddSeconds(iap_cooldown), save_timer: true);
                }
            }
        }
    }

    /// <summary>
    /// Sets two one-time values: a random GUI variant and the first-logon time. Each is written
    /// only if it has no saved value.
    /// </summary>
    private static void process_days_since_first_log_on()
    {
        TimeHelper.TimeStruct time_struct = default(TimeHelper.TimeStruct);
        time_struct.top_half = PlayerPrefs.GetInt("first_top", 0);
        time_struct.bottom_half = PlayerPrefs.GetInt("first_bot", 0);
        int gui_version = SaveSystem.get_int("GUIVer", -1);
        if (gui_version < 0)
        {
            // Random.Range(0, 100) gives 0 to 99, and only 51 to 99 pass the check, so 49 out of
            // 100 players get variant 1.
            gui_version = ((UnityEngine.Random.Range(0, 100) > 50) ? 1 : 0);
            SaveSystem.set_int("GUIVer", gui_version);
        }
        if (time_struct.top_half == 0 && time_struct.bottom_half == 0)
        {
            TimeHelper.TimeStruct current_time_struct = TimeHelper.get_current_time_struct();
            PlayerPrefs.SetInt("first_top", current_time_struct.top_half);
            PlayerPrefs.SetInt("first_bot", current_time_struct.bottom_half);
        }
    }

    /// <summary>
    /// Moves a switch arrow back and forth by ARROW_ANIM_X_OFFSET along x, forever. The arrow on
    /// the arcade panel moves right (+1) and the arrow on the space panel moves left (-1).
    /// </summary>
    private IEnumerator animate_menu_swap_arrow(uint panel_ID)
    {
        GameObject arrow_button = null;
        Transform parent_transform = null;
        float translation_delta = 0f;
        if (panel_ID == 0)
        {
            arrow_button = m_switch_to_space_button;
            parent_transform = m_arcade_panel.transform;
            translation_delta = ARROW_ANIM_X_OFFSET;
        }
        else if (panel_ID == 1)
        {
            arrow_button = m_switch_to_arcade_button;
            parent_transform = m_space_panel.transform;
            translation_delta = -ARROW_ANIM_X_OFFSET;
        }
        if (arrow_button == null)
        {
            yield break;
        }
        Vector3 next_position = Vector3.zero;
        Vector3 start_position = arrow_button.transform.position;
        // The offset is stored relative to the parent panel, so the arrow keeps following its
        // panel while the panel slides.
        Vector3 offset_from_parent = -parent_transform.position;
        offset_from_parent += start_position;
        float alpha = 0f;
        bool moving_inward = true;
        while (true)
        {
            float t = 0f;
            while (t < 1f)
            {
                // Moving out eases in with t squared, and moving back eases out with the square
                // root of t. Both reach 1 at the end of a leg.
                alpha = ((!moving_inward) ? Mathf.Sqrt(t) : (t * t));
                next_position = parent_transform.position + offset_from_parent;
                next_position.x += alpha * translation_delta;
                arrow_button.transform.position = next_position;
                yield return new WaitForFixedUpdate();
                // Time.deltaTime is used after a fixed-update wait. ARROW_TRANSLATE_DURATION_INVERSE
                // is 1/0.62.
                t += Time.deltaTime * ARROW_TRANSLATE_DURATION_INVERSE;
            }
            moving_inward = !moving_inward;
            // The base moves to the end of the leg and the direction flips, so the arrow swings
            // between its start position and start plus the offset.
            offset_from_parent.x += translation_delta;
            translation_delta = 0f - translation_delta;
        }
    }

    private IEnumerator pulsate_play_button(GameObject play_button)
    {
        if (play_button == null)
        {
            yield break;
        }
        Vector3 initial_scale = play_button.transform.localScale;
        // The button grows to 1.24 times its original scale and then shrinks back.
        Vector3 target_scale = initial_scale * PLAY_BUTTON_PULSATE_SCALE_MODIFIER;
        while (true)
        {
            float t = 0f;
            while (t < 1f)
            {
                play_button.transform.localScale = Vector3.Lerp(initial_scale, target_scale, t);
                yield return new WaitForFixedUpdate();
                // BUTTON_PULSE_DURATION_INVERSE is 1/1.4, so each grow or shrink takes about 1.4
                // seconds. Swapping the scales makes the button pulse back and forth forever.
                t += Time.deltaTime * BUTTON_PULSE_DURATION_INVERSE;
            }
            Vector3 temp = initial_scale;
            initial_scale = target_scale;
            target_scale = temp;
        }
    }

    /// <summary>
    /// Shows the darkened screen, waits the given seconds of scaled time, and then hides it again.
    /// </summary>
    private IEnumerator black_screen_coroutine(float time_to_darken)
    {
        if ((bool)m_darkened_exit_screen)
        {
            m_darkened_exit_screen.active = true;
        }
        yield return new WaitForSeconds(time_to_darken);
        if ((bool)m_darkened_exit_screen)
        {
            m_darkened_exit_screen.active = false;
        }
    }

    /// <summary>
    /// Handles the back key in order: close the purchase popup, otherwise let the daily bonus hide
    /// itself, otherwise open or close the quit panel. Returns at once while m_quitting_popup is
    /// true.
    /// </summary>
    public void ask_to_quit()
    {
        if (m_quitting_popup)
        {
            return;
        }
        if ((bool)m_space_machine_purchase_popup && m_space_machine_purchase_popup.active)
        {
            dismiss_space_machine_purchase_popup();
        }
        else if (!m_daily_bonus_manager || !m_daily_bonus_manager.hide_daily_bonus_manager())
        {
            if ((bool)m_uipanel_manager)
            {
                // The current panel's name is checked by substring, so a second back press
                // dismisses the quit message.
                if ((bool)m_uipanel_manager.CurrentPanel && m_uipanel_manager.CurrentPanel.ToString().Contains("QuitGameMessage"))
                {
                    m_uipanel_manager.Dismiss();
                }
                else
                {
                    m_uipanel_manager.BringIn("QuitGameMessage");
                }
            }
            else
            {
                Debug.LogError("Could not find panel manager!");
            }
        }
    }

    private void reset_after_pause(bool pause)
    {
        if (pause)
        {
            // Loops once while the space machine is locked and twice when it is unlocked.
            for (int i = 0; i < ((!m_space_machine_unlocked) ? 1 : 2); i++)
            {
                Player.set_log_off_time(i);
            }
        }
        else
        {
            calculate_and_display_grabs();
        }
    }

    /// <summary>
    /// GameBase returns the total grabs and how many of them just regenerated. The regenerated part
    /// is moved into pending so that it can be counted up. For example, 15 total with 5 regenerated
    /// shows 10 and queues 5.
    /// </summary>
    private void calculate_and_display_grabs()
    {
        int regenerated = 0;
        for (int i = 0; i < ((!m_space_machine_unlocked) ? 1 : 2); i++)
        {
            int grabs = GameBase.regen_consumables(null, i, out regenerated);
            // Negative totals from GameBase are clamped to 0 before the regenerated part is
            // subtracted.
            grabs = Mathf.Max(grabs, 0);
            m_pending_grab_regeneration[i] += regenerated;
            m_current_grabs[i] = grabs - regenerated;
        }
        if ((bool)m_current_grabs_text_mesh_arcade)
        {
            m_current_grabs_text_mesh_arcade.text = m_current_grabs[0].ToString();
        }
        if ((bool)m_current_grabs_text_mesh_space)
        {
            if (m_space_machine_unlocked)
            {
                m_current_grabs_text_mesh_space.text = m_current_grabs[1].ToString();
            }
            else
            {
                // A locked space machine shows "???" instead of a number.
                m_current_grabs_text_mesh_space.text = "???";
            }
        }
    }

    /// <summary>
    /// Shows the regen maximum for the visible machine, for example "ARCADE REGEN" with "20 MAX".
    /// </summary>
    private void update_regen_max_text()
    {
        if ((bool)m_grab_regen_max_machine_title_text && (bool)m_grab_regen_max_amount_text)
        {
            if (m_current_machine_panel == 0)
            {
                m_grab_regen_max_machine_title_text.text = REGEN_MAX_TITLE_ARCADE;
                m_grab_regen_max_amount_text.text = m_max_grab_regen[0] + REGEN_MAX_SUFFIX;
            }
            else if (m_current_machine_panel == 1)
            {
                m_grab_regen_max_machine_title_text.text = REGEN_MAX_TITLE_SPACE;
                m_grab_regen_max_amount_text.text = m_max_grab_regen[1] + REGEN_MAX_SUFFIX;
            }
        }
    }

    private void setup_regen_text()
    {
        m_grab_regen_rate_offline_text.text = compose_regen_display_string(isOnline: false);
        m_grab_regen_rate_online_text.text = compose_regen_display_string(isOnline: true);
        // A missing saved maximum falls back to the A/B starting grab limit.
        m_max_grab_regen[0] = SaveSystem.get_int("scene" + ARCADE_SCENE_ID + "::max_consumables", ABVariables.STARTING_GRAB_LIMIT.Value);
        m_max_grab_regen[1] = SaveSystem.get_int("scene" + SPACE_SCENE_ID + "::max_consumables", ABVariables.STARTING_GRAB_LIMIT.Value);
        update_regen_max_text();
    }

    /// <summary>
    /// Builds strings like "Online: 1 grab every 2 hours". The rate moves up one time unit for each
    /// division by 60 until it is 60 or less, or the unit reaches hour. For example, 7200 seconds
    /// becomes 120 and then 2 in the unit two steps up.
    /// </summary>
    private string compose_regen_display_string(bool isOnline)
    {
        float rate = 0f;
        string text = string.Empty;
        GameBase.TimeUnits timeUnits = GameBase.TimeUnits.second;
        if (isOnline)
        {
            text += "On";
            timeUnits = GameBase.get_online_time_unit();
            rate = ABVariables.ONLINE_REGEN_RATE.Value;
        }
        else
        {
            text += "Off";
            timeUnits = GameBase.get_offline_time_unit();
            rate = ABVariables.OFFLINE_REGEN_RATE.Value;
        }
        while (60f < rate)
        {
            if (timeUnits >= GameBase.TimeUnits.hour)
            {
                break;
            }
            rate /= 60f;
            timeUnits++;
        }
        // The rate is floored, and a plural "s" is added only when it is above 1. For example, 90
        // seconds becomes 1.5 of the next unit, shown as 1 with no "s".
        rate = Mathf.Floor(rate);
        text = text + "line: 1 grab every " + rate + " " + timeUnits + ((!(rate > 1f)) ? string.Empty : "s");
        return text;
    }

    /// <summary>
    /// The panel, start value and target are captured once at the start, and the pending count is
    /// zeroed, so grabs queued after this point wait for a later call.
    /// </summary>
    private IEnumerator award_pending_grabs()
    {
        uint machine_panel = m_current_machine_panel;
        int current_grab_value = m_current_grabs[m_current_machine_panel];
        int target_grab_value = current_grab_value + m_pending_grab_regeneration[m_current_machine_panel];
        m_pending_grab_regeneration[m_current_machine_panel] = 0;
        TextMesh grab_count_text_mesh = null;
        if (m_current_machine_panel == 0)
        {
            grab_count_text_mesh = m_current_grabs_text_mesh_arcade;
        }
        else if (m_current_machine_panel == 1)
        {
            grab_count_text_mesh = m_current_grabs_text_mesh_space;
        }
        if (grab_count_text_mesh == null)
        {
            yield break;
        }
        while (target_grab_value > current_grab_value)
        {
            // Counting pauses while the daily bonus popup is open, so the player sees the increase
            // after closing it.
            while (m_daily_bonus_manager.is_pop_up_active())
            {
                yield return new WaitForFixedUpdate();
            }
            current_grab_value++;
            grab_count_text_mesh.text = current_grab_value.ToString();
            float t = 0f;
            // Each increment waits at least 0.17 seconds. For example, 5 pending grabs take about
            // 0.85 seconds.
            while (t < GRAB_INCREMENT_TICK_TIME)
            {
                yield return new WaitForFixedUpdate();
                t += Time.deltaTime;
            }
        }
        // The stored count is set only once the count-up has finished, for the machine whose panel
        // showed at its start. If the coroutine is stopped early, the stored value keeps its old
        // number.
        m_current_grabs[machine_panel] = target_grab_value;
    }

    /// <summary>
    /// A press records the hit point and a release measures the swipe. Any other pointer event is
    /// ignored.
    /// </summary>
    private void swipe_input_handler(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            m_touch_start = ptr.hitInfo.point;
            return;
        }
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
        {
            return;
        }
        m_touch_end = ptr.hitInfo.point;
        Vector3 swipe_delta = m_touch_end - m_touch_start;
        // Swipes no longer than m_min_swipe_distance are ignored. For example, press at x=2 and
        // release at x=-2 give a length of 4, which is more than 3, and the negative x switches
        // from arcade to space.
        if (!(swipe_delta.magnitude > m_min_swipe_distance) || !m_machine_panel_manager)
        {
            return;
        }
        if (swipe_delta.x < 0f && (bool)m_machine_panel_manager.CurrentPanel && m_machine_panel_manager.CurrentPanel == m_arcade_panel)
        {
            m_machine_panel_manager.BringIn("SpacePanel");
            begin_panel_transition();
        }
        else
        {
            // A right swipe switches back only when the space panel is current. Any other
            // direction and panel pair does nothing.
            if (!(swipe_delta.x > 0f) || !m_machine_panel_manager.CurrentPanel || !(m_machine_panel_manager.CurrentPanel == m_space_panel))
            {
                return;
            }
            m_machine_panel_manager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
            m_machine_panel_manager.BringIn("ArcadePanel");
            begin_panel_transition();
        }
    }

    /// <summary>
    /// Attaching the swipe handler to every child button lets a swipe that starts on a button still
    /// switch panels.
    /// </summary>
    private void register_all_buttons_with_swipe_delegate()
    {
        UIButton[] buttons = GetComponentsInChildren<UIButton>();
        if (buttons != null && buttons.Length > 0)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].AddInputDelegate(swipe_input_handler);
            }
        }
        UIBtnChangePanel[] change_panel_buttons = GetComponentsInChildren<UIBtnChangePanel>();
        if (change_panel_buttons != null && change_panel_buttons.Length > 0)
        {
            for (int j = 0; j < change_panel_buttons.Length; j++)
            {
                change_panel_buttons[j].AddInputDelegate(swipe_input_handler);
            }
        }
    }

    /// <summary>
    /// Hides banners and blocks new ones from showing while this menu is open.
    /// </summary>
    private void hide_banner_ads()
    {
        AdSystemForPrizeClaw.hide_banner();
        AdSystemForPrizeClaw.set_can_show_banners(can_show: false);
    }
}
