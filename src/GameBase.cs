/*
 * A single GameBase instance regenerates a per-scene consumable for the player. While the game
 * runs, a countdown grants one unit each time it expires. On resume, the static methods count the
 * whole units earned since a stored logoff time and then store a new logoff time. init must run
 * before update, because it sets the countdown interval and the run counter. Rates come from A/B
 * variables or per-scene PlayerPrefs overrides and are turned into seconds by one shared unit
 * conversion. check_versioning compares the saved version with s_version and runs any registered
 * callbacks when they differ.
 */
using UnityEngine;
using Prime31;

public abstract class GameBase : MonoBehaviour
{
    [SerializeField] protected string m_game_name;
    [SerializeField] protected string m_consumable_name;
    [SerializeField] protected int m_consumable_limit = 40;
    [SerializeField] protected int m_consumable_start = 80;

    static float s_play_haven_interstitial_time = 5f;

    /// <summary>
    /// Both statics default to second (0), which gives a conversion factor of 1.
    /// </summary>
    private static TimeUnits s_online_time_unit;
    private static TimeUnits s_offline_time_unit;

    /// <summary>
    /// Declaration order matters: the numeric value is used as a power of 60, so second gives 1,
    /// minute gives 60 and hour gives 3600.
    /// </summary>
    public enum TimeUnits
    {
        second,
        minute,
        hour
    }

    public static bool s_is_quitting_to_main = false;

    protected UnityEngine.Camera m_main_camera = null;

    /// <summary>
    /// Counts down in real seconds and is reset to m_consumable_timer_start_val each time it
    /// expires.
    /// </summary>
    protected float m_consumable_timer;
    protected float m_consumable_timer_start_val;

    protected int m_number_of_runs;
    protected int m_scene_number;

    protected static float s_version = 1.1f;
    public delegate void UpdateVersionDelegate(float from_version, float to_version);
    protected UpdateVersionDelegate m_update_version_event;

    public static GameBase get_instance()
    {
        return s_instance;
    }

    public static float get_play_haven_interstitial_display_time() { return s_play_haven_interstitial_time; }

	void Awake()
	{
        // Uses Unity's object-to-bool conversion, so a destroyed instance also counts as absent. A
        // second instance logs an error but does not replace the first.
        if (s_instance == false)
        {
            s_instance = this;
        }
        else
        {
            Debug.LogError("More than one GameBase in scene!");
        }
	}

    public virtual void init(int scene_number)
    {
	    m_scene_number = scene_number;

        m_consumable_timer_start_val = calculate_online_consumable_rate_in_seconds();
        m_consumable_timer = m_consumable_timer_start_val;

        // The stored count is read before it is incremented, so the first session sees 0, which is
        // what is_first_session tests.
        m_number_of_runs = PlayerPrefs.GetInt("GameBase::number_of_runs", 0);
        PlayerPrefs.SetInt("GameBase::number_of_runs", m_number_of_runs + 1);

        // Looks only on this GameObject, so this is null when no Camera is attached here.
        m_main_camera = gameObject.GetComponent<UnityEngine.Camera>();
    }

    public virtual void update(Player player)
    {
        // Skips pausing and near-zero time scales, which would otherwise divide by zero or produce
        // huge steps.
        if (Time.timeScale >= 0.01f)
        {
            // Dividing the scaled delta by timeScale recovers real time. For example, timeScale
            // 0.5 with deltaTime 0.01 subtracts 0.02.
            m_consumable_timer -= Time.deltaTime / Time.timeScale;

            if (m_consumable_timer <= 0)
            {
                // Resets to a full interval instead of carrying over the overshoot, so at most one
                // unit is granted per frame.
                m_consumable_timer = m_consumable_timer_start_val;
                if (player)
                    player.increment_current_consumable(1, true, Player.GrabRewardType.OnlineRegen);
            }
        }
    }

    public float calculate_online_consumable_rate_in_seconds()
    {
        return calculate_consumable_rate_in_seconds(get_online_time_per_consumable(), get_online_time_unit());
    }

    public float calculate_offline_consumable_rate_in_seconds()
    {
        return calculate_consumable_rate_in_seconds(get_offline_time_per_consumable(), get_offline_time_unit());
    }

    public static float calculate_consumable_rate_in_seconds(float rate, TimeUnits unit)
    {
        // Example: a rate of 5 in minutes gives 60^1 × 5 = 300 seconds per unit.
        return Mathf.Pow(60, (int)unit) * rate;
    }

    public float get_online_time_per_consumable()
    {
        return ABVariables.ONLINE_REGEN_RATE.Value;
    }

    public static TimeUnits get_online_time_unit()
    {
        return s_online_time_unit;
    }

	public float get_offline_time_per_consumable() 
    {
        // A per-scene PlayerPrefs value overrides the A/B default. regen_consumables and
        // check_regen_consumables read the same key.
        return PlayerPrefs.GetFloat("scene" + get_scene_number() + "::consumable_offline_regen_rate", get_default_offline_time_per_consumable());
    }
	public static float get_default_offline_time_per_consumable()
    {
        return ABVariables.OFFLINE_REGEN_RATE.Value;
    }

	public static GameBase.TimeUnits get_offline_time_unit() 
    {
        return s_offline_time_unit;
    }

    public string get_game_name()
    {
        return m_game_name;
    }
    public string get_consumable_name()
    {
        return m_consumable_name;
    }
    public int get_consumable_limit()
    {
        return ABVariables.STARTING_GRAB_LIMIT.Value;
    }
    public int get_consumable_start()
    {
        return ABVariables.STARTING_GRAB_AMOUNT.Value;
    }
    public float get_consumable_timer()
    {
        return m_consumable_timer;
    }

    public UnityEngine.Camera get_main_camera() { return m_main_camera; }
    static GameBase s_instance = null;
    public int get_number_of_runs() { return m_number_of_runs; }
    public int get_scene_number() { return m_scene_number; }

    /// <summary>
    /// Returns 0 when no instance exists.
    /// </summary>
    public static int get_scene_number_static() { if (s_instance) return s_instance.get_scene_number(); return 0; }

    public virtual bool is_first_session() { return m_number_of_runs == 0; }

    public void check_versioning()
    {
        float save_file_version = SaveSystem.get_float("game_version", 0f);
        // This is an exact float comparison. A missing save reads as 0, so the first run triggers
        // an update from 0 to s_version.
        if (save_file_version != s_version)
        {
            update_version(save_file_version, s_version);
            SaveSystem.set_float("game_version", s_version);
        }
    }

    /// <summary>
    /// Callbacks accumulate, so registering the same one twice makes it run twice.
    /// </summary>
    public void register_update_version_delegate(UpdateVersionDelegate callback) 
        { m_update_version_event += callback; }

    // Derived classes need to each handle after updates as well, so mark this as virtual
    protected virtual void update_version(float from_version, float to_version)
    {
        // Overrides must call the base version, or registered callbacks will not run.
        if (m_update_version_event != null)
            m_update_version_event(from_version, to_version);
    }

    /// <summary>
    /// Repeats the calculation in regen_consumables without changing any saved state. It returns
    /// true when at least one whole unit has built up.
    /// </summary>
    public static bool check_regen_consumables(int scene)
    {
        TimeHelper.TimeStruct last_logoff_struct = new TimeHelper.TimeStruct();
        TimeHelper.TimeStruct cur_time = TimeHelper.get_current_time_struct();

        last_logoff_struct.top_half = PlayerPrefs.GetInt("scene" + scene + "::last_logoff_top", 0);
        last_logoff_struct.bottom_half = PlayerPrefs.GetInt("scene" + scene + "::last_logoff_bot", 0);

        // With no saved logoff time, both halves read 0 and the current time is used, so the
        // elapsed time is about zero and nothing accrues.
        if (last_logoff_struct.top_half == 0 && last_logoff_struct.bottom_half == 0)
        {
            last_logoff_struct = cur_time;
        }

        // Update consumables
        float total_sec = TimeHelper.get_time_difference_in_seconds(last_logoff_struct);

        float regen_rate = PlayerPrefs.GetFloat("scene" + scene + "::consumable_offline_regen_rate", GameBase.get_default_offline_time_per_consumable());
        regen_rate = calculate_consumable_rate_in_seconds(regen_rate, GameBase.get_offline_time_unit());

        // Example: 650 seconds at 300 seconds per unit gives 2, so this returns true. Max(0)
        // clamps a negative result if the clock moved backwards.
        return Mathf.Max(0, (int)(total_sec / regen_rate)) > 0;
    }

    public static int regen_consumables(Player player, int scene, out int regened_consumables)
    {
        TimeHelper.TimeStruct last_logoff_struct = new TimeHelper.TimeStruct();
        TimeHelper.TimeStruct cur_time = TimeHelper.get_current_time_struct();

        last_logoff_struct.top_half = PlayerPrefs.GetInt("scene" + scene + "::last_logoff_top", 0);
        last_logoff_struct.bottom_half = PlayerPrefs.GetInt("scene" + scene + "::last_logoff_bot", 0);

        if (last_logoff_struct.top_half == 0 && last_logoff_struct.bottom_half == 0)
        {
            last_logoff_struct = cur_time;
        }

        // Update consumables
        float total_sec = TimeHelper.get_time_difference_in_seconds(last_logoff_struct);

        float regen_rate = PlayerPrefs.GetFloat("scene" + scene + "::consumable_offline_regen_rate", GameBase.get_default_offline_time_per_consumable());
        regen_rate = calculate_consumable_rate_in_seconds(regen_rate, GameBase.get_offline_time_unit());

        // Truncation drops the leftover seconds, because the logoff stamp is reset to the current
        // time below.
        regened_consumables = Mathf.Max(0, (int)(total_sec / regen_rate));

        int max_consumables = SaveSystem.get_int("scene" + scene + "::max_consumables", 20);

        // A missing count defaults to the maximum (20 if no maximum is saved), so an unsaved scene
        // gains nothing.
        int current_consumables = SaveSystem.get_int("scene" + scene + "::m_current_consumable_count", max_consumables);

        // Regeneration happens only when the count is from 0 up to but not including the maximum.
        // Otherwise the reported gain is 0.
        if (current_consumables >= 0 && current_consumables < max_consumables)
        {
            if (player)
            {
                // The gain is measured as the change in the player's count, so any limit applied
                // inside increment_current_consumable shows up in the reported amount.
                int begin_consumables = player.get_current_consumable_count();
                player.increment_current_consumable(regened_consumables, true, Player.GrabRewardType.OfflineRegen);
                current_consumables = player.get_current_consumable_count();
                regened_consumables = current_consumables - begin_consumables;
            }
            else
            {
                // Example: max 20, current 17 and 5 earned gives 3, so the count becomes 20.
                regened_consumables = Mathf.Min(max_consumables - current_consumables, regened_consumables);
                current_consumables += regened_consumables;
                SaveSystem.set_int("scene" + scene + "::m_current_consumable_count", current_consumables);
                Singleton<CentralMetricsHandler>.Instance.on_grabs_gained_listener(regened_consumables, Player.GrabRewardType.OfflineRegen);
            }
        }
        else
        {
            regened_consumables = 0;
        }

        // The stamp is updated on every call, even when nothing was granted, so time spent at the
        // maximum is not saved up.
        PlayerPrefs.SetInt("scene" + scene + "::last_logoff_top", cur_time.top_half);
        PlayerPrefs.SetInt("scene" + scene + "::last_logoff_bot", cur_time.bottom_half);
        // Returns the count after regeneration. In the skipped branch this is the saved count,
        // unchanged.
        return current_consumables;
    }
}
