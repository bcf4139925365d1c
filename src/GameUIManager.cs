/*
 * Runs the in-game HUD as a singleton panel manager. init wires subpanels, platform-specific
 * objects, ad and grab toggles, and a table of per-panel-change callbacks. update is called every
 * frame to refresh counters, timers and mission overlays, and to track when the main panel has
 * stayed active long enough to count as active. Every panel switch goes through the overridden
 * MoveForward, MoveBack and BringIn. These call switched_to_panel, which classifies the new panel
 * by name and fires the registered callbacks. The callbacks turn ads and claw grabs on or off. Ad
 * removal, pause return, the hardware back button and the shop routing all share the current panel
 * and a few flags.
 */
using System.Collections;
using UnityEngine;

public class GameUIManager : UIPanelManager
{
    /// <summary>
    /// The free-grab alert uses a gap between these two thresholds. It turns on at 5 or fewer
    /// consumables and off only above 8, so counts of 6 to 8 leave it as it was.
    /// </summary>
    private const int    FREE_HIGHLIGHT_ACTIVATE_THRESHOLD       = 5;
    private const int    FREE_HIGHLIGHT_DEACTIVATE_THRESHOLD     = 8;
    private const string ARCADE_BACKGROUND_ABC_TEST_STRING       = "ab_test_arcade_background_index";
    /// <summary>
    /// Scale swing added at the peak of a pulse. Multiplied by 2 and by the 0.5 peak of PingPong,
    /// it gives a maximum scale of 1.2 times the base.
    /// </summary>
    private const float  PULSATING_AMPLITUDE                     = 0.2f;
    private const float  PULSATING_FREQUENCY                     = 2f;
    /// <summary>
    /// Length of one timed pulse, and the PingPong length. Each overlapping timed request adds this
    /// much time to the running pulse.
    /// </summary>
    private const float  PULSATING_DURATION                      = 0.5f;
    /// <summary>
    /// How long the main panel must stay current before is_main_panel_active reports it. See
    /// switching_to_main_active.
    /// </summary>
    private const float  DELAY_BEFORE_CONSIDER_MAIN_ACTIVE       = 0.5f;
    /// <summary>
    /// Number of visibility toggles in blink_timer_coroutine. An even count leaves the counter in
    /// the state it started in.
    /// </summary>
    private const int    NUMBER_OF_BLINKS                        = 10;

    [SerializeField] private LevelUpHUD                     m_level_up_hud                       = null;
    [SerializeField] private MissionHUD                     m_mission_hud                        = null;
    [SerializeField] private ShopScreen                     m_shop_screen                        = null;
    [SerializeField] private PrizesScreen                   m_prizes_screen                      = null;
    [SerializeField] private PuzzleScreen                   m_puzzle_screen                      = null;
    [SerializeField] private HelpScreen                     m_help_screen                        = null;
    [SerializeField] private MissionInfoScreen              m_mission_info_screen                = null;
    [SerializeField] private MissionCompleteScreen          m_mission_complete_screen            = null;
    [SerializeField] private MainSubHUDManager              m_main_sub_hud_manager               = null;
    [SerializeField] private PopUpPanelManager              m_pop_up_panel_manager               = null;
    [SerializeField] private HelpTipManager                 m_help_tip_manager                   = null;
    [SerializeField] private OptionsScreen                  m_options_screen                     = null;
    [SerializeField] private OutOfConsumablesScreen         m_out_of_consumables_screen          = null;
    [SerializeField] private UIPanel                        m_main_panel                         = null;
    [SerializeField] private TextMesh                       m_energy_count                       = null;
    [SerializeField] private TextMesh                       m_bonus_coin_count                   = null;
    [SerializeField] private PackedSprite                   m_bonus_coin_sprite                  = null;
    [SerializeField] private TimerSystem                    m_timer_system                       = null;
    [SerializeField] private GameObject                     m_ad_banner                          = null;
    [SerializeField] private Transform                      m_playhaven_button_transform         = null;
    [SerializeField] private Transform                      m_tapjoy_button_transform            = null;
    [SerializeField] private GameObject[]                   m_amazon_objects                     = null;
    [SerializeField] private GameObject[]                   m_amazon_unlocked_objects            = null;
    [SerializeField] private GameObject[]                   m_google_play_objects                = null;
    [SerializeField] private GameObject[]                   m_iphone_objects                     = null;
    /// <summary>
    /// Default upward shift for HUD items when ads are removed. An entry in
    /// m_android_remove_ads_descriptions that matches the current aspect ratio replaces it.
    /// </summary>
    [SerializeField] private float                          m_iphone_remove_ads_move_delta       = 0.062f;
    /// <summary>
    /// Per-aspect-ratio overrides for the HUD shift. set_ads_disabled uses the first matching
    /// entry.
    /// </summary>
    [SerializeField] private AndroidRemoveAdsDescription[]  m_android_remove_ads_descriptions     = null;
    [SerializeField] private GameObject                     m_darkened_background                = null;
    /// <summary>
    /// Objects moved up by the remove-ads shift. set_ads_disabled moves them only once, guarded by
    /// m_ads_moved.
    /// </summary>
    [SerializeField] private GameObject[]                   m_list_hud_items_to_move             = null;
    [SerializeField] private FreeGrabsAlert                 m_free_grabs_alert                   = null;
    [SerializeField] private GameObject                     m_iab_prefab                         = null;
    [SerializeField] private GameObject                     m_crosspromo_prefab                  = null;

    private UIActionBtn                                     m_playhaven_button                  = null;
    private Transform                                       m_hud_offer_wall_button_transform   = null;
    /// <summary>
    /// One multicast Action per PanelChange value, indexed by the enum's integer. It is created
    /// lazily by register_panel_change_delegate.
    /// </summary>
    private System.Action[]                                 m_change_panel_delegates            = null;
    /// <summary>
    /// True while the free-grab alert is on. It stops refresh_free_grabs_alert from calling
    /// activate again on every consumable change.
    /// </summary>
    private bool                                            m_free_grabs_alert_flag             = false;
    private bool                                            m_in_options                        = false;
    private bool                                            m_ads_moved                         = false;
    /// <summary>
    /// Starts true, so background darkening left on while neither mission screen is active is
    /// cleared on the first update that sees it.
    /// </summary>
    private bool                                            m_mission_info_screen_was_active    = true;

    /// <summary>
    /// Multicast run by return_from_pause. init adds set_can_show_external_ads. One-shot handlers
    /// such as show_out_of_consumables_screen_return_from_pause remove themselves when they run.
    /// </summary>
    public  System.Action                                   m_return_from_pause_action               = null;

    private bool                                            m_pulsating_coin_count_text                   = false;
    private bool                                            m_pulsating_energy_count_text                 = false;

    /// <summary>
    /// Count of pending switching_to_main_active coroutines. Only the one that finds the count at 1
    /// applies its result.
    /// </summary>
    private int                                             m_switching_coroutines_active = 0;

    /// <summary>
    /// m_main_panel_active is this frame's raw state: the main panel is current and options are
    /// closed. m_consider_main_panel_active is the delayed state that is_main_panel_active reports.
    /// </summary>
    private bool                                            m_main_panel_active = true;
    private bool                                            m_main_panel_active_last_frame = true;
    private bool                                            m_consider_main_panel_active = true;

    private TextMesh                                        m_current_grab_counter_text_mesh = null;
    private bool                                            m_blink_counter_coroutine_running = false;
    /// <summary>
    /// m_ads_permanently_removed records the saved purchase. m_ads_removed controls banner and
    /// delegate behavior in this session.
    /// </summary>
    private bool                                            m_ads_permanently_removed = false;
    private bool                                            m_ads_removed = false;
    /// <summary>
    /// Guards display_no_internet_connection_message so only one no-internet tip is queued at a
    /// time.
    /// </summary>
    private bool                                            m_no_internet_showing = false;
    private System.Action                                   m_quit_to_main_action = null;
    private bool                                            m_ads_banner_showing = false;
    /// <summary>
    /// Cleared by disable_ads.
    /// </summary>
    private bool                                            m_initial_ad_event_needed = true;

    /// <summary>
    /// Shared state for pulses on one text. Overlapping pulse requests on the same data set extend
    /// the first coroutine instead of starting a second animation that fights over the scale.
    /// </summary>
    public class PulsatingTextCoroutineDataSet
    {
        /// <summary>
        /// Number of pulse coroutines running on this data set. Only the first one animates.
        /// </summary>
        public int      m_pulsating_coroutines_active = 0;
        /// <summary>
        /// Scale captured when the first pulse starts. It is restored when that pulse ends.
        /// </summary>
        public Vector3  m_pulsating_base_scale = Vector3.one;
        public float    m_pulse_start = 0.0f;
        public float    m_pulse_end = 0.0f;
    };

    private PulsatingTextCoroutineDataSet   m_pulsate_consumable_text_data      = new PulsatingTextCoroutineDataSet();
    private PulsatingTextCoroutineDataSet   m_pulsate_coin_count_text_data      = new PulsatingTextCoroutineDataSet();
    private PulsatingTextCoroutineDataSet   m_pulsate_energy_count_text_data    = new PulsatingTextCoroutineDataSet();

    /// <summary>
    /// Shop tab requested by set_shop_panel_to_go_to. bring_in_shop_panel casts it to int to index
    /// SHOP_PANEL_NAMES.
    /// </summary>
    private ShopItemUnlocked.UnlockTypes    m_shop_panel_to_go_to               = ShopItemUnlocked.UnlockTypes.UNLOCK_NONE;

    /// <summary>
    /// Seconds to regenerate one consumable, used to turn the game's consumable timer into a 0 to 1
    /// fill. It stays 60 if init gets a null game.
    /// </summary>
    private float                           m_online_regen_time_per_consumable  = 60.0f;

    /// <summary>
    /// Shop panel names indexed by the integer value of a ShopItemUnlocked.UnlockTypes value, and
    /// by get_shop_panel_name.
    /// </summary>
    private readonly string[]               SHOP_PANEL_NAMES     = { "ShopPanelFrames", "ShopPanelClaws", "ShopPanelJoysticks", "ShopPanelMachines" };

    #region Awake and Init

    private static GameUIManager s_instance  = null;

    public static GameUIManager get_instance()
    {
        return s_instance;
    }

    /// <summary>
    /// Keeps the first instance as the singleton. A later instance only logs an error; it does not
    /// replace s_instance and is not destroyed.
    /// </summary>
    private void Awake()
    {
        if (!s_instance)
        {
            s_instance  = this;
        }
        else
        {
            Debug.LogError("More than one GameUIManager in scene!");
        }
    }

    /// <summary>
    /// Call once after Awake. The order of the steps matters. Subpanels are initialized before the
    /// panel-change callbacks are registered. Objects for other platforms are destroyed before the
    /// banner is shown. The mission screens wait for the mission system's own initialization. The
    /// player argument is dereferenced for the level-up HUD even though the earlier null check only
    /// guards the event subscription.
    /// </summary>
    public void init(GameBase game, Player player, LevelManager level_manager, PuzzleManager puzzle_manager, System.Action quit_to_main_action)
    {
        if (game != null)
        {
            // Used by update to compute the consumable regen fill.
            m_online_regen_time_per_consumable = game.get_online_time_per_consumable();
        }
        else
        {
            Debug.LogError("Null GameBase passed to GameUIManager::init()!");
        }

        if (player != null)
        {
            // Each consumable change re-evaluates the free-grab alert.
            player.on_consumables_changed_event += on_consumables_changed_listener;
        }

        if (m_main_sub_hud_manager)
        {
            m_main_sub_hud_manager.init(this);
        }
        else
        {
            Debug.LogError("Main SubHUD is not connected to GameUIManager!");
        }

        if (m_pop_up_panel_manager)
        {
            m_pop_up_panel_manager.init(this);
        }
        else
        {
            Debug.LogError("Pop Up Panel Manager is not connected to GameUIManager!");
        }

        if (m_level_up_hud)
        {
            m_level_up_hud.init(player.get_xp_ratio(), player.get_current_level(), level_manager);
        }
        else
        {
            Debug.LogError("LevelUpHUD is not connected to GameUIManager!");
        }

        if (m_shop_screen)
        {
            m_shop_screen.init(this, level_manager, player);
        }
        else
        {
            Debug.LogError("ShopScreen is not connected to GameUIManager!");
        }

        if (m_prizes_screen)
        {
            m_prizes_screen.init(this, puzzle_manager, player);
        }
        else
        {
            Debug.LogError("PrizesScreen is not connected to GameUIManager!");
        }

        if (m_puzzle_screen)
        {
            m_puzzle_screen.init(puzzle_manager);
        }
        else
        {
            Debug.LogError("PuzzleScreen is not connected to GameUIManager!");
        }

        if (!m_bonus_coin_count)
        {
            Debug.LogError("Bonus coin count text not hooked up to GameUIManager!");
        }

        if (m_free_grabs_alert == null)
        {
            Debug.LogError("m_free_grabs_alert not hooked up to GameUIManager!");
        }

        m_quit_to_main_action = quit_to_main_action;

        if (m_help_screen)
        {
            m_help_screen.init();
        }

        if (m_help_tip_manager)
        {
            m_help_tip_manager.init();
        }

        if (m_out_of_consumables_screen)
        {
            m_out_of_consumables_screen.init();
        }

        // Every UIButton press is routed to button_pressed for metrics tracking.
        UIButton.register_button_pressed_delegate(button_pressed);

        // Banner policy: ads are shown on the main, shop and quit-to-main changes and hidden on
        // prize, puzzle and help. set_ads_disabled later swaps the main and quit-to-main entries.
        register_panel_change_delegate(enable_ads, GameUIManager.PanelChange.PANEL_MAIN);
        register_panel_change_delegate(enable_ads, GameUIManager.PanelChange.PANEL_SHOP);
        register_panel_change_delegate(disable_ads, GameUIManager.PanelChange.PANEL_PRIZE);
        register_panel_change_delegate(disable_ads, GameUIManager.PanelChange.PANEL_PUZZLE);
        register_panel_change_delegate(disable_ads, GameUIManager.PanelChange.PANEL_HELP);
        register_panel_change_delegate(enable_ads, GameUIManager.PanelChange.PANEL_QUIT_TO_MAIN);

        // Claw grabs are allowed only on the main panel. Every other listed change, including the
        // options sub panel, blocks them.
        register_panel_change_delegate(enable_grabs, GameUIManager.PanelChange.PANEL_MAIN);
        register_panel_change_delegate(disable_grabs, GameUIManager.PanelChange.PANEL_SHOP);
        register_panel_change_delegate(disable_grabs, GameUIManager.PanelChange.PANEL_PRIZE);
        register_panel_change_delegate(disable_grabs, GameUIManager.PanelChange.PANEL_PUZZLE);
        register_panel_change_delegate(disable_grabs, GameUIManager.PanelChange.PANEL_HELP);
        register_panel_change_delegate(disable_grabs, GameUIManager.PanelChange.PANEL_OPTIONS);
        register_panel_change_delegate(disable_grabs, GameUIManager.PanelChange.PANEL_QUIT_TO_MAIN);

        // m_ads_removed is set true only by load_instance_data and set_ads_disabled. This branch
        // therefore applies a purchase already loaded before init.
        if (m_ads_removed)
        {
            set_ads_disabled();
        }

        // Runs on every switch to the main panel, after the ad and grab callbacks registered
        // above, because multicast delegates run in the order they were added.
        register_panel_change_delegate(check_link_priorities, GameUIManager.PanelChange.PANEL_MAIN);
        // A failed interstitial falls back to the out-of-consumables popup.
        AdSystem.OnInterstitialFailedEvent += show_out_of_consumables_screen;

        // First destroy the objects that don't belong to Amazon or Google Play, then
        //  destroy whatever belongs to Google Play
        if (Platforms.IsAmazon)
        {
            // Each call destroys the objects in its first array, except any that also appear in
            // the second (kept) array. An object listed in several platform groups therefore
            // survives when it belongs to the kept group.
            if (!Platforms.IsAmazonUnlocked)
            {
                destroy_gameobjects_in_array(m_amazon_unlocked_objects, m_amazon_objects);
                destroy_gameobjects_in_array(m_google_play_objects, m_amazon_objects);
                destroy_gameobjects_in_array(m_iphone_objects, m_amazon_objects);
            }
            else
            {
                destroy_gameobjects_in_array(m_google_play_objects, m_amazon_unlocked_objects);
                destroy_gameobjects_in_array(m_iphone_objects, m_amazon_unlocked_objects);
                destroy_gameobjects_in_array(m_amazon_objects, m_amazon_unlocked_objects);
            }
        }
        else
        {
		    destroy_gameobjects_in_array(m_amazon_objects, m_google_play_objects);
		    destroy_gameobjects_in_array(m_iphone_objects, m_google_play_objects);
        }

	    // Each return from pause re-evaluates whether external banners may show, based on whether
	    // the main panel is active.
	    m_return_from_pause_action += set_can_show_external_ads;

        MissionSystemBase mission_system = MissionSystemBase.get_instance();
        if (mission_system)
        {
            // initialize_mission_screens runs after the mission system finishes its own
            // initialization, not here.
            mission_system.register_post_initialization_completion_action(initialize_mission_screens);
        }

        AdSystemForPrizeClaw.set_can_show_banners(true);
        AdSystemForPrizeClaw.show_banner();

	    // Sets the alert to match the current consumable count before any change event arrives.
	    refresh_free_grabs_alert();
    }

    /// <summary>
    /// Initializes in dependency order. The complete screen comes first because the info screen is
    /// given it, and the HUD is given the info screen. A missing complete screen only warns, and
    /// the info screen is then passed null.
    /// </summary>
    public void initialize_mission_screens()
    {
        if (m_mission_complete_screen)
        {
            m_mission_complete_screen.init(this);
        }
        else
        {
            Debug.LogWarning("MissionCompleteScreen is not connected to GameUIManager!");
        }

        if (m_mission_info_screen)
        {
            m_mission_info_screen.init(m_mission_complete_screen);
        }
        else
        {
            Debug.LogError("MissionInfoScreen is not connected to GameUIManager!");
        }

        if (m_mission_hud)
        {
            m_mission_hud.init(m_mission_info_screen);
        }
        else
        {
            Debug.LogError("MissionHUD is not connected to GameUIManager!");
        }
    }

    #endregion Awake and Init

    #region Functions

    #region Updates

    /// <summary>
    /// Per-frame driver, called by the game with its current systems. Any of the arguments may be
    /// null; each block that needs one checks it first. The main-panel check must run before the
    /// subscreen updates so that is_main_panel_active reflects this frame.
    /// </summary>
    public void update(Player player, BonusManager bonus_mgr, GameBase game, JoystickManager joystick_manager)
    {
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Menu))
        {
            hardware_button_pressed();
        }

        // Update is_main_panel_active
        if (m_main_panel)
        {
            // Options opening on top of the main panel counts as not active.
            m_main_panel_active = (curPanel == m_main_panel && !is_options_panel_active());
        }

        if (m_main_panel_active)
        {
            // On the first frame the main panel becomes active, a delayed coroutine is started
            // instead of setting the flag at once, so brief visits don't count.
            if (!m_main_panel_active_last_frame)
            {
                StartCoroutine(switching_to_main_active());
            }
        }
        else
        {
            // Leaving the main panel clears the delayed flag at once, with no delay.
            m_consider_main_panel_active = false;
        }

        m_main_panel_active_last_frame = m_main_panel_active;

        if (m_mission_hud)
        {
            m_mission_hud.update();
        }

        if (m_prizes_screen)
        {
            m_prizes_screen.update();
        }

        if (m_puzzle_screen)
        {
            m_puzzle_screen.update();
        }

        if (m_help_screen)
        {
            m_help_screen.update();
        }

        if (m_timer_system)
        {
            m_timer_system.update();
        }

        // Uses the delayed flag, so performance monitoring starts only after the main panel has
        // been active for the delay period.
        if (is_main_panel_active())
        {
            PerformanceMonitor.update();
        }

        if (m_out_of_consumables_screen)
        {
            m_out_of_consumables_screen.update();
        }

	    // Keeps the darkened background in step with the mission screens. The complete screen also
	    // forces the main panel back in. The info screen sets a flag so the background is turned
	    // off exactly once after it closes, not on every frame.
	    if (m_mission_complete_screen && m_mission_info_screen && m_darkened_background)
	    {
		    if (m_mission_complete_screen.gameObject.active)
		    {
			    // Compared lower-cased, so any panel whose name contains "main" in any case counts
			    // as the main panel here.
			    if (curPanel != null && !curPanel.name.ToLower().Contains("main"))
			    {
				    BringIn("MainPanel");
			    }
			    if (!m_darkened_background.active)
			    {
				    m_darkened_background.active = true;
			    }
		    }
		    else if (m_mission_info_screen.gameObject.active)
		    {
			    m_mission_info_screen_was_active = true;
			    if (!m_darkened_background.active)
			    {
				    m_darkened_background.active = true;
			    }
		    }
			else if (m_mission_info_screen_was_active && m_darkened_background.active)
			{
				m_darkened_background.active = false;
				m_mission_info_screen_was_active = false;
			}
	    }

        if (joystick_manager != null && joystick_manager.get_current_consumable_counter() != null && player != null)
        {
	        joystick_manager.get_current_consumable_counter().text  = player.get_current_consumable_display_count().ToString();
        }

        if (joystick_manager != null && game != null)
        {
            // Fill is the fraction of the regen period already elapsed. Example: a timer of 15
            // with a regen time of 60 gives 1 - 0.25 = 0.75.
            float fill_amount = 1.0f - (game.get_consumable_timer() / m_online_regen_time_per_consumable);
            joystick_manager.set_current_consumable_timer(fill_amount);
        }

        if (m_bonus_coin_count != null && player != null)
        {
            // Update bonus display count
            m_bonus_coin_count.text = player.get_current_bonus_display_currency().ToString();
        }

        // Update the energy count text
        if (m_energy_count != null && bonus_mgr != null)
        {
            int current_display_energy = bonus_mgr.get_current_display_energy();
            int max_display_energy     = bonus_mgr.get_max_display_energy();

            // Shown as "current/max", for example "3/10".
            m_energy_count.text = current_display_energy.ToString() + "/" + max_display_energy.ToString();
        }
    }

    /// <summary>
    /// Destroys each non-null entry of gameobject_array unless the same object is in
    /// objects_to_keep. A null objects_to_keep keeps nothing.
    /// </summary>
    private void destroy_gameobjects_in_array(GameObject[] gameobject_array, GameObject[] objects_to_keep)
    {
        for (int i = 0; i < gameobject_array.Length; ++i)
        {
            if (gameobject_array[i] && !is_object_in_array(gameobject_array[i], objects_to_keep))
            {
                Destroy(gameobject_array[i]);
            }
        }
    }

    /// <summary>
    /// Compares by reference with Unity's == operator. Returns false for a null array.
    /// </summary>
    private bool is_object_in_array(GameObject game_object, GameObject[] game_object_array)
    {
        if (game_object_array != null)
        {
            for (int i = 0; i < game_object_array.Length; ++i)
            {
                if (game_object_array[i] == game_object)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Coroutine that yields until the delayed main-panel check passes, polling at the end of each
    /// frame.
    /// </summary>
    public IEnumerator wait_until_main_panel_is_active()
    {
        while (!is_main_panel_active())
        {
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Like wait_until_main_panel_is_active, but also waits until the sub HUD stops showing its
    /// arrow.
    /// </summary>
    public IEnumerator wait_until_main_panel_is_active_and_no_arrow_menus()
    {
        while (!is_main_panel_active() || m_main_sub_hud_manager.is_showing_arrow())
        {
            yield return new WaitForEndOfFrame();
        }
    }
    #endregion Updates

    #region GameUIManager Specific Functionality

    /// <summary>
    /// Both overloads are ignored silently when no TimerSystem is assigned.
    /// </summary>
    public void add_timer(float time, string title)
    {
        if (m_timer_system)
        {
            m_timer_system.add_timer(time, title);
        }
    }

    public void add_timer(TimerSystem.GetTimeDelegate get_time_delegate, string title)
    {
        if (m_timer_system)
        {
            m_timer_system.add_timer(get_time_delegate, title);
        }
    }

    public void gain_xp(float new_ratio, LevelManager level_mgr, int current_level)
    {
        if (m_level_up_hud)
        {
            m_level_up_hud.update_progress_bar_yielding(new_ratio, level_mgr, current_level);
        }
    }

    public void turn_off_darkened_background()
    {
        if (m_darkened_background && m_darkened_background.active)
        {
            m_darkened_background.active = false;
        }
    }

    #endregion GameUIManager Specific Functionality

    #region OptionsScreen Stuff

    /// <summary>
    /// Marks options as open. From the next update on, the main panel counts as inactive.
    /// set_options_panel_active(false) and the hardware back path clear the mark.
    /// </summary>
    public void init_options_screen()
    {
        if (m_options_screen)
        {
            m_main_sub_hud_manager.stop_waiting_for_hud_hide();
            m_options_screen.init();
            m_in_options  = true;
        }
    }

    public void show_achievement_wall()
    {
	    // Shown only when Platforms.IsAmazon is true and Platforms.IsAmazonUnlocked is false;
	    // otherwise nothing happens.
	    if (Platforms.IsAmazon && !Platforms.IsAmazonUnlocked)
	    {
		    GameCircle.showAchievementsOverlay();
	    }
    }

    #endregion OptionsScreen Stuff

    #region Getters and Setters

    public PrizesScreen get_prizes_screen()
    {
        return m_prizes_screen;
    }

    public void stop_mission_pulsating()
    {
        if (m_main_sub_hud_manager)
        {
            m_main_sub_hud_manager.stop_pulsating();
        }
    }

    public MissionHUD get_mission_hud()
    {
        return m_mission_hud;
    }

    public MissionCompleteScreen get_mission_complete_screen()
    {
        return m_mission_complete_screen;
    }

    public MissionInfoScreen get_mission_info_screen()
    {
        return m_mission_info_screen;
    }

    /// <summary>
    /// True if either mission screen's GameObject is active. Unassigned screens count as not up.
    /// </summary>
    public bool is_mission_screen_up()
    {
        if ((m_mission_complete_screen && m_mission_complete_screen.gameObject.active) ||
            (m_mission_info_screen && m_mission_info_screen.gameObject.active))
        {
            return true;
        }

        return false;
    }

    public PopUpPanelManager get_pop_up_panel_manager()
    {
        return m_pop_up_panel_manager;
    }

    public ShopScreen get_shop_screen()
    {
        return m_shop_screen;
    }

    /// <summary>
    /// Requires both the current panel to be the main panel and the delayed flag, which update and
    /// switching_to_main_active maintain. Options state is not checked directly here, but opening
    /// options clears the flag.
    /// </summary>
    public bool is_main_panel_active()
    {
	    return (curPanel == m_main_panel) && m_consider_main_panel_active;
    }

    public bool is_options_panel_active()
    {
        return m_in_options;
    }

    public void set_options_panel_active(bool options_active)
    {
        m_in_options  = options_active;
    }

    public void set_consider_main_panel_active(bool new_val)
    {
        m_consider_main_panel_active  = new_val;
    }

    #endregion Getters and Setters

    #region Gameplay Open Animations

    #region Text pulsating Functions

    /// <summary>
    /// Timed pulse on the current joystick's consumable counter. It does nothing if no joystick
    /// manager or counter exists.
    /// </summary>
    public void pulsate_consumable_text()
    {
        JoystickManager joystick_mgr  = JoystickManager.get_instance();

        if (joystick_mgr && joystick_mgr.get_current_consumable_counter())
        {
            StartCoroutine(pulsate_text_coroutine(joystick_mgr.get_current_consumable_counter().transform, m_pulsate_consumable_text_data, true, null));
        }
    }

    /// <summary>
    /// Pulses until end_pulsate_coin_count_text clears the flag. The coroutine polls
    /// is_coin_count_pulsing each frame.
    /// </summary>
    public void pulsate_coin_count_text()
    {
        m_pulsating_coin_count_text  = true;
        StartCoroutine(pulsate_text_coroutine(m_bonus_coin_count.transform, m_pulsate_coin_count_text_data, false, is_coin_count_pulsing));
    }

    public void end_pulsate_coin_count_text()
    {
        m_pulsating_coin_count_text  = false;
    }

    public bool is_coin_count_pulsing()
    {
        return m_pulsating_coin_count_text;
    }

    /// <summary>
    /// With use_time true, this is a single timed pulse. With false, it pulses until
    /// end_pulsate_energy_count_text is called.
    /// </summary>
    public void pulsate_energy_text(bool use_time)
    {
        if (!use_time)
        {
            m_pulsating_energy_count_text  = true;
        }

        StartCoroutine(pulsate_text_coroutine(m_energy_count.transform, m_pulsate_energy_count_text_data, use_time, is_energy_count_pulsing));
    }

    public void end_pulsate_energy_count_text()
    {
        m_pulsating_energy_count_text  = false;
    }

    public bool is_energy_count_pulsing()
    {
        return m_pulsating_energy_count_text;
    }

    /// <summary>
    /// Timed pulse on any transform. Callers should pass the same data set for the same transform
    /// so overlapping requests merge.
    /// </summary>
    public void pulsate_text(Transform pulsatee, PulsatingTextCoroutineDataSet data_set_to_use)
    {
        StartCoroutine(pulsate_text_coroutine(pulsatee, data_set_to_use, true, null));
    }

    public delegate bool GetIsPulsatingDelegate();
    /// <summary>
    /// Pulses for as long as is_pulsing returns true. The timed flag is still passed, so the pulse
    /// also continues until the timed end is reached.
    /// </summary>
    public void pulsate_text(Transform pulsatee, PulsatingTextCoroutineDataSet data_set_to_use, GetIsPulsatingDelegate is_pulsing)
    {
        if (is_pulsing != null)
        {
            StartCoroutine(pulsate_text_coroutine(pulsatee, data_set_to_use, true, is_pulsing));
        }
        else
        {
            Debug.LogError("GameUIManager::pulsate_text() passed a null delegate!");
        }
    }

    /// <summary>
    /// Only the first coroutine on a data set animates. A later one, started while the first is
    /// running, only pushes m_pulse_end back by 0.5 s and exits at once without touching the scale.
    /// Scale is 1 + 0.4 * PingPong(elapsed * 2, 0.5). It rises from 1.0 to 1.2 over 0.25 s and
    /// falls back over the next 0.25 s; for example, 0.125 s in gives 1.1.
    /// </summary>
    private IEnumerator pulsate_text_coroutine(Transform pulsatee, PulsatingTextCoroutineDataSet data_set_to_use, bool use_time, GetIsPulsatingDelegate is_pulsing)
    {
        ++data_set_to_use.m_pulsating_coroutines_active;

        // The count check comes after the increment, so the first request sees 1 and any
        // overlapping request sees 2 or more.
        if (data_set_to_use.m_pulsating_coroutines_active == 1)
        {
            data_set_to_use.m_pulsating_base_scale = pulsatee.localScale;
            data_set_to_use.m_pulse_start = Time.time;
            data_set_to_use.m_pulse_end = Time.time + PULSATING_DURATION;

            while ((use_time && (Time.time < data_set_to_use.m_pulse_end)) ||
                   (!use_time && is_pulsing != null && is_pulsing()))
            {
                // The wait comes before the scale is set, so the first frame keeps the captured
                // base scale.
                yield return new WaitForEndOfFrame();

                float ping_pong_value = 1.0f + PULSATING_AMPLITUDE * 2.0f * Mathf.PingPong((Time.time - data_set_to_use.m_pulse_start) * PULSATING_FREQUENCY, PULSATING_DURATION);
                pulsatee.localScale = (ping_pong_value * data_set_to_use.m_pulsating_base_scale);
            }
        }
        else
        {
            data_set_to_use.m_pulse_end += PULSATING_DURATION;
        }

        // By now any overlapping requests have already decremented, so the animating coroutine
        // sees 1 again and restores the base scale.
        if (data_set_to_use.m_pulsating_coroutines_active == 1)
        {
            pulsatee.localScale = data_set_to_use.m_pulsating_base_scale;
        }

        --data_set_to_use.m_pulsating_coroutines_active;
    }

    /// <summary>
    /// Starts animation 0 only when not already animating, so repeated calls don't restart it.
    /// </summary>
    public void set_coin_sprite_animating(bool animating)
    {
        if (m_bonus_coin_sprite)
        {
            if (animating)
            {
                if (m_bonus_coin_sprite && !m_bonus_coin_sprite.IsAnimating())
                {
                    m_bonus_coin_sprite.PlayAnim(0);
                }
            }
            else
            {
                m_bonus_coin_sprite.StopAnim();
            }
        }
    }

    /// <summary>
    /// Applies the main-panel state after the delay. When switches overlap, earlier coroutines find
    /// the count above 1 and skip. Only the last pending one writes, and it writes the state at
    /// that moment, not the state when it started.
    /// </summary>
    private IEnumerator switching_to_main_active()
    {
        ++m_switching_coroutines_active;

        yield return new WaitForSeconds(DELAY_BEFORE_CONSIDER_MAIN_ACTIVE);

        if (m_switching_coroutines_active == 1)
        {
            m_consider_main_panel_active  = m_main_panel_active;
        }

        --m_switching_coroutines_active;
    }
    #endregion Text pulsating Functions

    #endregion Gameplay Open Animations

    #region Arbitrary Panel Change Delegates

    /// <summary>
    /// Adds to the multicast for that panel change. Registering the same delegate twice makes it
    /// run twice. PANEL_SIZE is the array length, not a slot, so it is ignored.
    /// </summary>
    public void register_panel_change_delegate(System.Action panel_delegate, GameUIManager.PanelChange panel_that_activates_call)
    {
        if (m_change_panel_delegates == null)
        {
            m_change_panel_delegates = new System.Action[(int)GameUIManager.PanelChange.PANEL_SIZE];
        }

        if (panel_that_activates_call != GameUIManager.PanelChange.PANEL_SIZE)
        {
            m_change_panel_delegates[(int)panel_that_activates_call] += panel_delegate;
        }
    }

    /// <summary>
    /// Removes one registration of the delegate. Calls made before any registration, or with
    /// PANEL_SIZE, do nothing.
    /// </summary>
    public void unregister_panel_change_delegate(System.Action panel_delegate, GameUIManager.PanelChange panel_that_activates_call)
    {
        if (m_change_panel_delegates != null && panel_that_activates_call != GameUIManager.PanelChange.PANEL_SIZE)
        {
            m_change_panel_delegates[(int)panel_that_activates_call] -= panel_delegate;
        }
    }

    public void activate_panel_change_delegate(GameUIManager.PanelChange panel_that_activates_call)
    {
        // Clamps the index to 11, the last slot of the 12-entry array, which holds PANEL_PUZZLE.
        // No PanelChange value can index past the end.
        int index = Mathf.Min((int)panel_that_activates_call, 11); // Max index of m_change_panel_delegates for security

        if (m_change_panel_delegates != null && m_change_panel_delegates[index] != null)
        {
            m_change_panel_delegates[index]();
        }
    }

    /// <summary>
    /// Fires the generic callbacks first, then the one for the panel's kind, chosen by name
    /// substring in the order Main, Menu, Prize, Help, Shop, Puzzle. Only the first match fires.
    /// Leaving the main panel hides the sub HUD at once.
    /// </summary>
    private void switched_to_panel(UIPanelBase new_panel)
    {
        activate_panel_change_delegate(PanelChange.PANEL_ALL_NOT_SUB);
        activate_panel_change_delegate(PanelChange.PANEL_ALL);

        if (new_panel.name.Contains("Main"))
        {
            activate_panel_change_delegate(PanelChange.PANEL_MAIN);

            if (m_main_sub_hud_manager)
            {
                m_main_sub_hud_manager.restart_animating();
            }
        }
        else
        {
            m_main_sub_hud_manager.hide_hud_immediate();

            if (new_panel.name.Contains("Menu"))
            {
                activate_panel_change_delegate(PanelChange.PANEL_QUIT_TO_MAIN);
            }
            else if (new_panel.name.Contains("Prize"))
            {
                activate_panel_change_delegate(PanelChange.PANEL_PRIZE);

                // The prize screen jumps to its collection set only when a jump was requested
                // beforehand.
                if (m_prizes_screen && m_prizes_screen.can_jump())
                {
                    m_prizes_screen.show_collection_set();
                }
            }
            else if (new_panel.name.Contains("Help"))
            {
                activate_panel_change_delegate(PanelChange.PANEL_HELP);
                m_help_screen.check_arrow_hide();
            }
            else if (new_panel.name.Contains("Shop"))
            {
                activate_panel_change_delegate(PanelChange.PANEL_SHOP);
            }
            else if (new_panel.name.Contains("Puzzle"))
            {
                activate_panel_change_delegate(PanelChange.PANEL_PUZZLE);
            }
        }

        // Clears the jump request after every switch, so a requested jump applies to the next
        // panel switch only.
        m_prizes_screen.set_can_jump(false);
    }

    /// <summary>
    /// A null sub panel means the sub panel closed. The change is then handled as a switch back to
    /// the current top-level panel, and the sub-panel callbacks are not fired.
    /// </summary>
    public void switched_to_sub_panel(UIPanelBase new_panel)
    {
        if (new_panel == null)
        {
            switched_to_panel(curPanel);
            return;
        }

        activate_panel_change_delegate(PanelChange.PANEL_SUB);
        activate_panel_change_delegate(PanelChange.PANEL_ALL);

        if (new_panel.name.Contains("Mission"))
        {
            activate_panel_change_delegate(PanelChange.PANEL_SUB_MISSION_MENU);
        }
        else if (new_panel.name.Contains("Hideable"))
        {
            activate_panel_change_delegate(PanelChange.PANEL_SUB_MENU);
        }
        else if (new_panel.name.Contains("Options"))
        {
            // Opening options drops the delayed main-panel flag immediately, before update would
            // notice.
            set_consider_main_panel_active(false);
            activate_panel_change_delegate(PanelChange.PANEL_OPTIONS);
        }
    }
    #endregion Arbitrary Panel Change Delegates

    #region Help Messages

    /// <summary>
    /// Ignored while a blink is already running, so toggles from two coroutines never interleave.
    /// </summary>
    public void blink_counter()
    {
        if (!m_blink_counter_coroutine_running)
        {
            StartCoroutine(blink_timer_coroutine());
        }
    }

    /// <summary>
    /// Defaults to a 2 second delay before the tip appears.
    /// </summary>
    public void display_help_message(HelpTipItem.HelpItemTypes help_item_type)
    {
        display_help_message(help_item_type, 2.0f);
    }

    public void display_help_message(HelpTipItem.HelpItemTypes help_item_type, float time)
    {
        if (m_help_tip_manager)
        {
            StartCoroutine(display_help_message_coroutine(help_item_type, time));
        }
    }

    /// <summary>
    /// Waits the delay, then while any pop-up is up, waits for it to be dismissed and waits the
    /// delay again. Example: with a 2 s delay and a pop-up open, it waits 2 s, then until the
    /// pop-up is dismissed, then 2 s more, then checks again.
    /// </summary>
    private IEnumerator display_help_message_coroutine(HelpTipItem.HelpItemTypes help_item_type, float time)
    {
        yield return new WaitForSeconds(time);

        while(m_pop_up_panel_manager.CurrentPanel != null)
        {
            yield return StartCoroutine(m_pop_up_panel_manager.wait_until_pop_up_is_dismissed());

            yield return new WaitForSeconds(time);
        }

        m_help_tip_manager.bring_in_help_tip(help_item_type, m_pop_up_panel_manager);
    }

    /// <summary>
    /// Toggles the current counter's renderer ten times, every 0.2 s (the amplitude constant is
    /// used as the wait), for about 2 s in total. If no joystick manager exists it only clears the
    /// running flag.
    /// </summary>
    private IEnumerator blink_timer_coroutine()
    {
        m_blink_counter_coroutine_running  = true;

        JoystickManager joystick_mgr       = JoystickManager.get_instance();
        if (joystick_mgr)
        {
            m_current_grab_counter_text_mesh  = joystick_mgr.get_current_consumable_counter();
            for (int i = 0; i < NUMBER_OF_BLINKS; ++i)
            {
                m_current_grab_counter_text_mesh.renderer.enabled  = !m_current_grab_counter_text_mesh.renderer.enabled;

                yield return new WaitForSeconds(PULSATING_AMPLITUDE);
            }
        }

        m_blink_counter_coroutine_running  = false;
    }

    #endregion Help Messages

    #region Claw Grab enable/disable

    /// <summary>
    /// Registered for PANEL_MAIN in init, so link button priorities are re-checked on every return
    /// to the main panel.
    /// </summary>
    public void check_link_priorities()
    {
        LinkBtnManager link_mgr = LinkBtnManager.get_instance();
        if(link_mgr)
        {
            link_mgr.check_for_new_priority();
        }
    }

    /// <summary>
    /// enable_grabs and disable_grabs are the panel-change callbacks that allow or block claw
    /// grabs. Each only warns if no PrizeClawManager instance exists.
    /// </summary>
    public void enable_grabs()
    {
        PrizeClawManager claw_mgr  = PrizeClawManager.get_instance();
        if (claw_mgr != null)
        {
            claw_mgr.set_grab_allowed(true);
        }
        else
        {
            Debug.LogWarning("Could not find prize claw manager!");
        }
    }

    public void disable_grabs()
    {
        PrizeClawManager claw_mgr  = PrizeClawManager.get_instance();
        if (claw_mgr != null)
        {
            claw_mgr.set_grab_allowed(false);
        }
        else
        {
            Debug.LogWarning("Could not find prize claw manager!");
        }
    }

    #endregion Claw Grab enable/disable

    #region Ad Stuff

    /// <summary>
    /// Runs through a coroutine, so the check happens at the end of the frame, after the panel
    /// switch that triggered it.
    /// </summary>
    public void enable_ads()
    {
	    StartCoroutine(delayed_enable_ads());
    }

	public IEnumerator delayed_enable_ads()
	{
		yield return new WaitForEndOfFrame();

		// Skips if ads are removed and the main panel is current, or if the banner is already
		// marked showing. When ads are removed elsewhere (the shop is still registered), the flag
		// is set but no banner is requested.
		if ((m_ads_removed && curPanel.name.ToLower().Contains("main")) || m_ads_banner_showing)
			yield break;

		m_ads_banner_showing = true;

		if (!m_ads_removed)
		{
			AdSystemForPrizeClaw.show_banner();
		}
	}

    /// <summary>
    /// Hides the in-scene banner object and the internal ad display, and clears the showing flag.
    /// The external banner is hidden only when ads are not removed, because set_ads_disabled
    /// already handled that case.
    /// </summary>
    public void disable_ads()
    {
        m_initial_ad_event_needed  = false;

        if (m_ad_banner && m_ad_banner.active)
        {
            m_ad_banner.SetActiveRecursively(false);
            InternalAdSystem.set_allow_display(false);
        }

	    m_ads_banner_showing = false;

	    if (!m_ads_removed)
	    {
		    AdSystemForPrizeClaw.hide_banner();
	    }
    }

    /// <summary>
    /// Applies a remove-ads purchase. The flag is saved before the m_ads_moved check, so a repeat
    /// call still records it but does not swap callbacks again or move the HUD twice. Afterward,
    /// returning to the main panel hides ads, and the banner's space is given back by moving the
    /// listed HUD items up.
    /// </summary>
    public void set_ads_disabled()
    {
        SaveSystem.set_int("ADS_DISABLED_PURCHASED", 1);
        m_ads_permanently_removed = true;

        if (m_ads_moved)
        {
            return;
        }

        m_ads_removed = true;

        // When the shop is open, the showing flag is left as it is.
        if (!is_shop_open())
        {
            m_ads_banner_showing = false;
        }

        AdSystemForPrizeClaw.disable_ads();
        // Replaces the enable callbacks for main and quit-to-main with disable on main. The enable
        // callback registered for the shop stays.
        unregister_panel_change_delegate(enable_ads, GameUIManager.PanelChange.PANEL_MAIN);
        unregister_panel_change_delegate(enable_ads, GameUIManager.PanelChange.PANEL_QUIT_TO_MAIN);
        register_panel_change_delegate(disable_ads, GameUIManager.PanelChange.PANEL_MAIN);
        m_ad_banner.SetActiveRecursively(false);

        InternalAdSystem internal_ADs  = InternalAdSystem.get_instance();

        if (!internal_ADs)
        {
	        Debug.LogWarning("No instance of InternalAdSystem?");
        }
        else
        {
	        internal_ADs.remove_ads_purchased();
        }

        float new_remove_ads_move_delta  = m_iphone_remove_ads_move_delta;
        MPTKAspectRatio current_aspect_ratio  = AspectRatios.GetAspectRatio();

        // The first description whose aspect ratio matches wins. Example: a matching entry with
        // upward_move_delta 0.08 moves every listed item up 0.08 in local units instead of the
        // default 0.062.
        foreach (AndroidRemoveAdsDescription description in m_android_remove_ads_descriptions)
        {
            if (description.aspect_ratio == current_aspect_ratio)
            {
                new_remove_ads_move_delta = description.upward_move_delta;
                break;
            }
        }

        foreach (GameObject defaultMove_obj in m_list_hud_items_to_move)
        {
          Vector3 newPos  = defaultMove_obj.transform.localPosition + (Vector3.up * new_remove_ads_move_delta);
          defaultMove_obj.transform.localPosition  = newPos;
        }

	    m_ads_moved  = true;
    }

    public bool are_ads_permanently_removed()
    {
        return m_ads_permanently_removed;
    }
    #endregion Ad Stuff

    #region Save and Load Functions

    public void save_instance_data(int scene)
    {
        if (m_shop_screen)
        {
            m_shop_screen.save_instance_data(scene);
        }

        if (m_prizes_screen)
        {
            m_prizes_screen.save_instance_data(scene);
        }
    }

    /// <summary>
    /// Reads the saved purchase flag: any nonzero value means ads are removed. The session flag
    /// starts equal to it, and the banner is requested only when ads are not removed.
    /// </summary>
    public void load_instance_data(int scene)
    {
        m_ads_permanently_removed  = (SaveSystem.get_int("ADS_DISABLED_PURCHASED", 0) == 0) ? false : true;
        m_ads_removed              = m_ads_permanently_removed;

        GameClawz claw_game  = GameBase.get_instance() as GameClawz;

        if (!m_ads_removed)
        {
	        AdSystemForPrizeClaw.show_banner();
        }

        if (m_shop_screen)
        {
            m_shop_screen.load_instance_data(scene, m_ads_removed);
        }

        if (m_prizes_screen)
        {
            m_prizes_screen.load_instance_data(scene);
        }
    }

    #endregion Save and Load Functions

    #region Return From Pause Functions

    /// <summary>
    /// Runs every registered pause-return action and then allows a new no-internet tip.
    /// </summary>
    public void return_from_pause()
    {
        if (m_return_from_pause_action != null)
        {
            m_return_from_pause_action();
        }

        m_no_internet_showing  = false;
    }

    /// <summary>
    /// External banners are allowed only if the main panel was active on the last update.
    /// </summary>
    private void set_can_show_external_ads()
    {
        AdSystemForPrizeClaw.set_can_show_banners(m_main_panel_active);
    }

    /// <summary>
    /// Queues a one-shot: the next return from pause shows the out-of-consumables popup.
    /// </summary>
    public void show_out_of_consumables_screen_after_pause()
    {
        m_return_from_pause_action += show_out_of_consumables_screen_return_from_pause;
    }

    private void show_out_of_consumables_screen_return_from_pause()
    {
        // Unsubscribes before showing, so the popup appears on one pause return only.
        m_return_from_pause_action -= show_out_of_consumables_screen_return_from_pause;
        show_out_of_consumables_screen();
    }
    #endregion Return From Pause Functions

    #region Quit To Main Methods

    /// <summary>
    /// Hides the banner and uninitializes the shop when leaving to the main menu.
    /// </summary>
    public void quit_to_main()
    {
        AdSystemForPrizeClaw.hide_banner();

        if (m_shop_screen)
        {
            m_shop_screen.uninit();
        }
    }

    #endregion Quit To Main Methods

    #region Virtual Functions

    /// <summary>
    /// MoveForward and MoveBack report the panel now current after the base manager moves, so the
    /// panel-change callbacks fire on history navigation as well.
    /// </summary>
    public override bool MoveForward()
    {
        bool return_val = base.MoveForward();

        switched_to_panel(curPanel);

        return return_val;
    }

    public override bool MoveBack()
    {
        bool return_val = base.MoveBack();

        switched_to_panel(curPanel);

        return return_val;
    }

    /// <summary>
    /// Closes the shop's overlay states before the base switch, so no purchase flow is left open
    /// behind the new panel. Callbacks then fire for the requested panel.
    /// </summary>
    public override void BringIn(UIPanelBase panel, MENU_DIRECTION dir)
    {
        if (curPanel.name.Contains("ShopPanel"))
        {
            // This is wrapped for getting out of the cannot afford screen quickly before switching to another panel
            m_shop_screen.deactivate_cannot_afford_screen();
            m_shop_screen.cancel_purchase_item();
            m_shop_screen.deactivate_purchase_successful();
        }

        base.BringIn(panel, dir);

        switched_to_panel(panel);
    }
    #endregion Virtual Functions

    #region MainSubHUD Stuff

    public MainSubHUDManager get_main_sub_hud_manager()
    {
        return m_main_sub_hud_manager;
    }

    #endregion MainSubHUD Stuff

    #region OutOfConsumablesScreen Stuff

    public void show_out_of_consumables_screen()
    {
        // Not shown while a shop panel is current, nor when no screen is assigned.
        if (m_out_of_consumables_screen && !curPanel.name.Contains("ShopPanel"))
        {
            m_out_of_consumables_screen.show_respawn_popup();
        }
    }

    #endregion OutOfConsumablesScreen Stuff

    #region PlayHaven interstitial

    /// <summary>
    /// Subscribes one callback to two sources, a claw dropping an item and an item being acquired.
    /// Whichever fires first triggers the interstitial.
    /// </summary>
    public void wait_to_show_play_haven_interstitial()
    {
        // Subscribe to be able to show the interstitial after item acquisition
        PrizeClawManager claw_mgr = PrizeClawManager.get_instance();

        if (claw_mgr)
        {
            claw_mgr.register_claw_event_handler(show_play_haven_interstitial_callback, PrizeClawManager.ClawEventEnum.CLAW_DROPPED_ITEM);
        }

        ItemBase.on_item_acquired_event += show_play_haven_interstitial_itembase_callback;
    }

    public void show_play_haven_interstitial_itembase_callback(ItemBase item)
    {
        show_play_haven_interstitial_callback();
    }

    /// <summary>
    /// Unsubscribes both sources before scheduling, so at most one interstitial follows each call
    /// to wait_to_show_play_haven_interstitial. It then uses Unity's Invoke to call the named
    /// method one second later.
    /// </summary>
    public void show_play_haven_interstitial_callback()
    {
        // Unsubscribe so the interstitial won't show up after every item thereafter
        PrizeClawManager claw_mgr = PrizeClawManager.get_instance();

        if (claw_mgr)
        {
            claw_mgr.unregister_claw_event_handler(show_play_haven_interstitial_callback, PrizeClawManager.ClawEventEnum.CLAW_DROPPED_ITEM);
        }

        ItemBase.on_item_acquired_event -= show_play_haven_interstitial_itembase_callback;

        Invoke("show_play_haven_interstitial", 1.0f);
    }

    /// <summary>
    /// Serializable so the inspector can list a HUD shift for each aspect ratio.
    /// </summary>
    [System.Serializable]
    private class AndroidRemoveAdsDescription
    {
        public MPTKAspectRatio aspect_ratio = MPTKAspectRatio.RATIO_DEVICE_DEFAULT;
        public float upward_move_delta = 0.0f;
    }
    #endregion PlayHaven interstitial

    #region Free Grab Alert
    private void on_consumables_changed_listener()
    {
        refresh_free_grabs_alert();
    }

    /// <summary>
    /// Example: 5 consumables turns the alert on; rising to 7 leaves it on; reaching 9 turns it
    /// off; dropping to 6 leaves it off; 5 turns it on again. Above 8, deactivate is called on
    /// every change even when the alert is already off.
    /// </summary>
    private void refresh_free_grabs_alert()
    {
        Player player = Player.get_instance();
        if (player == null)
            return;

        int current_consumable_count  = player.get_current_consumable_count();
        if (current_consumable_count > FREE_HIGHLIGHT_DEACTIVATE_THRESHOLD)
        {
            m_free_grabs_alert.deactivate();
            m_free_grabs_alert_flag = false;
        }
        else if (current_consumable_count <= FREE_HIGHLIGHT_ACTIVATE_THRESHOLD && !m_free_grabs_alert_flag)
        {
            m_free_grabs_alert.activate();
            m_free_grabs_alert_flag = true;
        }
    }
    #endregion Free Grab Alert

    #region Offer Wall
    /// <summary>
    /// Always clears the free-grab alert first. With Platforms.IsAmazonUnlocked it routes to the
    /// shop. Otherwise it needs a reachable network to show an incentivized video, and shows the
    /// no-internet tip if there is none.
    /// </summary>
    public void show_tapjoy()
    {
        m_free_grabs_alert.deactivate();

        if (Platforms.IsAmazonUnlocked)
        {
            bring_in_shop_panel();
            return;
        }

        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // Without the button transform, it returns to the main panel before showing the video.
            if (m_tapjoy_button_transform == null)
            {
                BringIn("MainPanel");
            }

            CentralMetricsHandler.Instance.refresh_global_game_data();
            // Clears this static flag before the video, so resuming from the video does not start
            // a new session.
            SessionManager.start_new_session_on_resume = false;
            // The placement depends on the platform, the Amazon flag and an A/B variable.
            if (Platforms.platform == Platform.STANDALONE && !Platforms.IsAmazon && ABVariables.STANDALONE_APPLOVIN_ENABLED.Value)
            {
                AdSystem.show_incentivized("standalone_video_incentivized");
            }
            else
            {
                AdSystem.show_incentivized("default_incentivized");
            }
        }
        else
        {
            display_no_internet_connection_message();
        }
    }
    #endregion Offer Wall

    #region PlayHaven
    /// <summary>
    /// Shows the "more_games" interstitial when the network is reachable, and the no-internet tip
    /// otherwise. A missing button transform first brings in the main panel.
    /// </summary>
    public void show_playhaven()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (m_playhaven_button_transform == null)
            {
                BringIn("MainPanel");
            }

            CentralMetricsHandler.Instance.refresh_global_game_data();
            AdSystem.show_interstitial("more_games");
        }
        else
        {
            display_no_internet_connection_message();
        }
    }

    public void end_playhaven()
    {
        reenable_playhaven_button();
    }

    /// <summary>
    /// Polls each frame until timeout_time elapses. It stops early if the button is already
    /// enabled, and otherwise re-enables it when time runs out.
    /// </summary>
    private IEnumerator playhaven_timeout_coroutine(float timeout_time)
    {
        float end_time  = Time.time + timeout_time;
        while (Time.time < end_time)
        {
            yield return new WaitForEndOfFrame();

            if (m_playhaven_button && m_playhaven_button.controlIsEnabled)
            {
                yield break;
            }
        }

        reenable_playhaven_button();
    }

    private void reenable_playhaven_button()
    {
        if (m_playhaven_button)
        {
            m_playhaven_button.controlIsEnabled = true;
        }
    }
    #endregion Playhaven

    /// <summary>
    /// Queues the tip with no delay, though it still waits behind any open pop-up. It subscribes a
    /// handler that lowers the guard when this tip is dismissed.
    /// </summary>
    public void display_no_internet_connection_message()
    {
        if (!m_no_internet_showing)
        {
            m_no_internet_showing = true;

            display_help_message(HelpTipItem.HelpItemTypes.NO_INTERNET_CONNECTION, 0.0f);

            HelpTipManager.s_help_tip_dismissed_event += internet_connection_pop_up_closed;
        }
    }

    #region Hardware Back Button
    /// <summary>
    /// Back or menu key handling. The menu panel quits to main. Another top-level panel closes its
    /// pop-up, or else returns to main. On the main panel, the key closes, in priority order, the
    /// respawn popup, a pop-up (with mission and help-tip handling), the sub HUD, and otherwise
    /// opens the menu panel. ToString on a Unity object includes its name, which is what the
    /// substring checks match.
    /// </summary>
    public void hardware_button_pressed()
    {
        if (curPanel)
        {
            if (curPanel.ToString().Contains("MenuPanel") && m_quit_to_main_action != null)
            {
                m_quit_to_main_action();
            }
            else if (!curPanel.ToString().Contains("MainPanel"))
            {
                if (m_pop_up_panel_manager && m_pop_up_panel_manager.CurrentPanel != null)
                {
                    // This code is a bit out of place as the help screens dismiss manually so we cannot rely on the dismiss
                    // functionality to let the help tip manager know when a help tip has been dismissed
                    if (m_help_tip_manager != null)
                    {
                        // The help tip is told it was dismissed before the pop-up manager
                        // dismisses it.
                        HelpTipItem help_tip  = m_pop_up_panel_manager.CurrentPanel.GetComponent<HelpTipItem>();
                        if (help_tip != null)
                        {
                            m_help_tip_manager.dismissed_help_tip(help_tip);
                        }
                    }

                    m_pop_up_panel_manager.Dismiss();
                }
                else
                {
                    if (curPanel.name.ToLower().Contains("shop") && m_shop_screen)
                    {
                        m_shop_screen.shop_dismissed();
                    }

                    BringIn("MainPanel");
                }
            }
            else if(curPanel.ToString().Contains("MainPanel"))
            {
                if(m_out_of_consumables_screen && m_out_of_consumables_screen.gameObject.active)
                {
                    m_out_of_consumables_screen.dismiss_respawn_popup();
                }
                else if (m_pop_up_panel_manager && m_pop_up_panel_manager.CurrentPanel != null)
                {
                    if (m_mission_complete_screen && m_mission_complete_screen.is_panel_up())
                    {
                        // A mission-complete pop-up is handled as if OK were pressed, so its
                        // reward logic runs before the dismiss.
                        m_mission_complete_screen.ok_pressed_logic();
                        m_pop_up_panel_manager.on_panel_dismiss_with_ok();
                    }
                    else if (m_mission_info_screen && m_mission_info_screen.is_panel_up())
                    {
                        m_mission_info_screen.on_dismiss();
                        turn_off_darkened_background();
                    }
                    // This code is a bit out of place as the help screens dismiss manually so we cannot rely on the dismiss
                    // functionality to let the help tip manager know when a help tip has been dismissed
                    else if (m_help_tip_manager != null)
                    {
                        HelpTipItem help_tip  = m_pop_up_panel_manager.CurrentPanel.GetComponent<HelpTipItem>();
                        if (help_tip != null)
                        {
                            m_help_tip_manager.dismissed_help_tip(help_tip);
                        }
                    }

                    m_pop_up_panel_manager.Dismiss();
                }
                else if (m_main_sub_hud_manager && m_main_sub_hud_manager.CurrentPanel != null)
                {
                    m_main_sub_hud_manager.Dismiss();
                    // Closing a sub HUD panel also clears the options mark, so the main panel can
                    // become active again.
                    set_options_panel_active(false);
                }
                else
                {
                    BringIn("MenuPanel");
                }
            }
        }
    }
    #endregion Hardware Back Button

    #region Shop Panel Stuff

    /// <summary>
    /// Case-insensitive match on "shop". It is false when there is no current panel.
    /// </summary>
    public bool is_shop_open()
    {
        return (curPanel && curPanel.name.ToLower().Contains("shop"));
    }

    public void bring_in_shop_panel()
    {
        // When the requested unlock type passes the range check, its integer indexes
        // SHOP_PANEL_NAMES. The request is not cleared on this path, so later calls reopen the
        // same tab until set_shop_panel_to_go_to changes it. Any other value resets it and opens
        // the IAP panel.
        if (MathHelper.within_inclusive((int)m_shop_panel_to_go_to, (int)ShopItemUnlocked.UnlockTypes.UNLOCK_BACKGROUND, (int)ShopItemUnlocked.UnlockTypes.UNLOCK_MACHINE_FRAMES))
        {
            if (m_shop_screen)
            {
                m_shop_screen.shop_open_set_up();
            }

            BringIn(SHOP_PANEL_NAMES[(int)m_shop_panel_to_go_to]);
            return;
        }

        m_shop_panel_to_go_to = ShopItemUnlocked.UnlockTypes.UNLOCK_NONE;
        BringIn("ShopPanelIAP");
    }

    public void set_shop_panel_to_go_to(ShopItemUnlocked.UnlockTypes unlock_type)
    {
        m_shop_panel_to_go_to = unlock_type;
    }

    /// <summary>
    /// Returns an empty string when the index fails the bounds check.
    /// </summary>
    public string get_shop_panel_name(int index)
    {
        if (MathHelper.within(index, 0, SHOP_PANEL_NAMES.Length))
        {
            return SHOP_PANEL_NAMES[index];
        }
        else
        {
            return string.Empty;
        }
    }
    #endregion Shop Panel Stuff

    #region Prevent Video Stuff

    public void check_for_internet_connection()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            display_no_internet_connection_message();
        }
    }

    #endregion Prevent Video Stuff

    #region No Internet Connection

    /// <summary>
    /// Ignores dismissals of other tip types. Only the no-internet tip lowers the guard and removes
    /// this handler.
    /// </summary>
    private void internet_connection_pop_up_closed(HelpTipItem.HelpItemTypes help_tip_type)
    {
        if (help_tip_type == HelpTipItem.HelpItemTypes.NO_INTERNET_CONNECTION)
        {
            m_no_internet_showing = false;
            HelpTipManager.s_help_tip_dismissed_event -= internet_connection_pop_up_closed;
        }
    }

    #endregion No Internet Connection

    #region Button Pressed Delegate

    /// <summary>
    /// Metrics only; it does not change panels. The first match wins. Exact-name checks come before
    /// the broad Contains("MenuButton"), which catches any remaining button whose name contains
    /// that text.
    /// </summary>
    public void button_pressed(GameObject button)
    {
        if (button.name.Contains("FreeGrabsButton"))
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed("Menu", "FreeGrabsButton");
        }
        else if (button.name == "HelpButton")
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed("Menu", "HelpButton");
        }
        else if (button.name == "ShopButton")
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed(string.Empty, "ShopButton");
        }
        else if (button.name == "GoToClawsShopButton")
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed("Shop", "ClawsShopButton");
        }
        else if (button.name == "GoToIAPShopButton")
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed("Shop", "IAPShopButton");
        }
        else if (button.name == "GoToJoystickShopButton")
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed("Shop", "JoystickShopButton");
        }
        else if (button.name == "GoToMachinesShopButton")
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed("Shop", "MachinesShopButton");
        }
        else if (button.name == "GoToFramesShopButton")
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed("Shop", "FramesShopButton");
        }
        else if (button.name == "ButtonsButton")
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed(string.Empty, "MenuButton");
        }
        else if (button.name.Contains("MoreGamesButton"))
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed(string.Empty, "MoreGamesButton");
        }
        else if (button.name == "OptionsButton")
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed("Menu", "OptionsButton");
        }
        else if (button.name == "SwitchToPrizesButton")
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed("Menu", "PrizeButton");
        }
        else if (button.name.Contains("MenuButton"))
        {
            CentralMetricsHandler.Instance.track_ui_button_pressed("Menu", "SwitchMachineButton");
        }
    }
    #endregion Button Pressed Delegate
    #endregion Functions

    #region PanelChange Enum
    /// <summary>
    /// The integer values index m_change_panel_delegates. PANEL_SIZE (12) is the array length, not
    /// a real change. A new value added before it gets a slot, but activate_panel_change_delegate
    /// clamps indexes to 11.
    /// </summary>
    public enum PanelChange
    {
        PANEL_MAIN,
        PANEL_PRIZE,
        PANEL_SHOP,
        PANEL_HELP,
        PANEL_QUIT_TO_MAIN,
        PANEL_SUB_MISSION_MENU,
        PANEL_OPTIONS,
        PANEL_SUB_MENU,
        PANEL_ALL_NOT_SUB,
        PANEL_SUB,
        PANEL_ALL,
        PANEL_PUZZLE,
        PANEL_SIZE
    };
    #endregion PanelChange Enum
}
