/*
 * Holds the configuration, progress, rewards and save logic shared by all mission types. A caller
 * runs init_mission and then either start_mission, which clears progress and grants starting
 * supplies, or resume_mission, which keeps loaded progress. Both store the caller's end and update
 * callbacks through start_or_resume_mission, which subclasses override to hook their own triggers.
 * Subclasses report progress with update_mission_callback and finish with end_mission. end_mission
 * counts the completion, clears progress, calls the end callback, gives rewards and raises the
 * static completed event. One description text holds brace and parenthesis blocks that select its
 * long and short forms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class MissionBase : MonoBehaviour
{
    /// <summary>
    /// The event gets the metrics string and the configured xp, coin, grab and energy rewards.
    /// </summary>
    public delegate void MissionCompletedDelegate(string mission_type, int xp_value, int coin_value, int grab_value, int energy_value);
    public static event MissionCompletedDelegate on_mission_completed_event;

    /// <summary>
    /// These are the line widths passed to UnityHelper.format_string for the long and short
    /// descriptions when automatic line breaks are on.
    /// </summary>
    private const int MAX_DESCRIPTION_LONG_LINE_LENGTH = 26;
    private const int MAX_DESCRIPTION_SHORT_LINE_LENGTH = 21;

    [HideInInspector]
    [SerializeField]
    protected int m_mission_id = -1;
    [HideInInspector]
    [SerializeField]
    protected int m_completion_amount = 1;
    [HideInInspector]
    [SerializeField]
    protected int m_xp_value = 0;
    [SerializeField]
    [HideInInspector]
    protected int m_coin_value = 0;
    [HideInInspector]
    [SerializeField]
    protected int m_grab_value = 0;
    [HideInInspector]
    [SerializeField]
    protected int m_energy_value = 0;

    [SerializeField]
    [HideInInspector]
    protected bool m_use_automatic_line_breaks = true;
    [HideInInspector]
    [SerializeField]
    protected bool m_wait_for_main_panel_to_start = true;
    [HideInInspector]
    [SerializeField]
    protected bool m_is_repeating;
    [SerializeField]
    [HideInInspector]
    protected bool m_use_starting_supplies = false;
    [HideInInspector]
    [SerializeField]
    protected int m_start_supplies_coins = 0;
    [HideInInspector]
    [SerializeField]
    protected int m_start_supplies_energy = 0;
    [SerializeField]
    [HideInInspector]
    protected ItemBase m_start_supplies_item = null;
    [SerializeField]
    [HideInInspector]
    protected List<MissionPrerequisite> m_prerequisite_list;
    [SerializeField]
    protected string m_mission_description = string.Empty;

    /// <summary>
    /// This is runtime progress toward m_completion_amount. It is saved and loaded per scene and
    /// mission list, and it is cleared on start and after each completion.
    /// </summary>
    protected int m_current_amount = 0;
    protected int m_times_completed = 0;
    protected string m_mission_metrics_string = string.Empty;
    private Action m_end_mission_callback;
    private Action m_update_mission_callback;

    public void init_mission_id(int mission_id)
    {
        m_mission_id = mission_id;
    }

    public virtual void init_mission()
    {
        // The C# literal is the text \total, which is replaced in place by the completion amount.
        // A second call finds no placeholder left to replace.
        m_mission_description = m_mission_description.Replace("\\total", m_completion_amount.ToString());
    }

    public void init_prereqs()
    {
        // A null or empty list needs no setup. Each prerequisite otherwise gets this mission
        // passed to its init.
        if (m_prerequisite_list == null || m_prerequisite_list.Count == 0)
        {
            return;
        }
        for (int i = 0; i < m_prerequisite_list.Count; i++)
        {
            m_prerequisite_list[i].init(this);
        }
    }

    public virtual bool start_mission(Action end_mission_callback, Action update_mission_callback)
    {
        set_metrics_string();
        // A fresh start drops saved progress. Starting supplies, when the mission uses them, are
        // given on every start, including repeats.
        m_current_amount = 0;
        if (m_use_starting_supplies)
        {
            // Starting supplies give no xp or grabs, only coins, energy and an optional item
            // spawned from a prefab.
            give_reward(0, m_start_supplies_coins, 0, m_start_supplies_energy, m_start_supplies_item);
        }
        return start_or_resume_mission(end_mission_callback, update_mission_callback);
    }

    public virtual bool resume_mission(Action end_mission_callback, Action update_mission_callback)
    {
        set_metrics_string();
        return start_or_resume_mission(end_mission_callback, update_mission_callback);
    }

    protected virtual bool start_or_resume_mission(Action end_mission_callback, Action update_mission_callback)
    {
        m_end_mission_callback = end_mission_callback;
        m_update_mission_callback = update_mission_callback;
        // Overrides call this first to store the callbacks, then return their own result.
        return false;
    }

    protected void reset_mission()
    {
        m_current_amount = 0;
    }

    /// <summary>
    /// This is null-safe, so missions started without an update callback can still report progress.
    /// </summary>
    protected void update_mission_callback()
    {
        if(m_update_mission_callback != null)
        {
            m_update_mission_callback();
        }
    }

    public virtual bool is_mission_locked()
    {
        return false;
    }

    public void force_end_mission_cheat()
    {
        // The order matters. Listeners get a last progress update, the triggers are detached so no
        // late event ends the mission a second time, and then the mission completes as usual.
        update_mission_callback();
        remove_mission_callbacks();
        end_mission();
    }

    protected virtual void end_mission()
    {
        // The count goes up and progress is reset before the end callback runs, so the callback
        // already sees zero progress and a higher completion count.
        ++m_times_completed;
        reset_mission();
        if (m_end_mission_callback != null)
        {
            m_end_mission_callback();
        }
        // Rewards use the configured values. The metrics string comes from set_metrics_string at
        // the last start or resume.
        give_reward(m_xp_value, m_coin_value, m_grab_value, m_energy_value, null);
        if(on_mission_completed_event != null)
        {
            on_mission_completed_event(m_mission_metrics_string, m_xp_value, m_coin_value, m_grab_value, m_energy_value);
        }
    }

    /// <summary>
    /// Each reward part is given only when positive. Currency, grabs and xp need a Player instance,
    /// energy goes through BonusManager, and a non-null item prefab is spawned through Spawner.
    /// </summary>
    private void give_reward(int xp_value, int currency_value, int consumable_value, int energy_value, ItemBase item_base_value)
    {
        Player player = Player.get_instance();
        if (player != null && currency_value > 0)
        {
            bool success = player.change_current_bonus_currency(currency_value, false, false, "MissionReward", string.Empty);
            if(!success)
            {
                Debug.LogWarning("Mission reward for " + gameObject.name + " changed currency invalidly!");
            }
        }
        if (player != null && consumable_value > 0)
        {
            player.increment_current_consumable(consumable_value, false, Player.GrabRewardType.Mission);
        }
        if(player != null && xp_value > 0)
        {
            player.gain_xp(xp_value, false);
        }
        if (energy_value > 0)
        {
            BonusManager bonus = BonusManager.get_instance();
            if (bonus != null)
            {
                bonus.increment_energy(energy_value);
            }
        }
        if(item_base_value != null)
        {
            Spawner spawner = Spawner.get_instance();
            if(spawner != null)
            {
                spawner.spawn_from_prefab(item_base_value);
            }
        }
    }

    public abstract void remove_mission_callbacks();

    public string get_mission_description_long()
    {
        if (m_use_automatic_line_breaks)
        {
            // The long form strips the brace characters and cuts whole parenthesis blocks, and the
            // short form does the reverse. For example, "Grab {three big}(3) prizes" gives "Grab
            // three big prizes" as the long form and "Grab 3 prizes" as the short form.
            return UnityHelper.format_string(format_mission_string(m_mission_description, "{}", "()"), MAX_DESCRIPTION_LONG_LINE_LENGTH);
        }
        else
        {
            return format_mission_string(m_mission_description, "{}", "()");
        }
    }

    public string get_mission_description_short()
    {
        if (m_use_automatic_line_breaks)
        {
            return UnityHelper.format_string(format_mission_string(m_mission_description, "()", "{}"), MAX_DESCRIPTION_SHORT_LINE_LENGTH);
        }
        else
        {
            return format_mission_string(m_mission_description, "()", "{}");
        }
    }

    /// <summary>
    /// Every character of keep_escape_characters is deleted on its own. remove_escape_characters
    /// supplies an opener at index 0 and a closer at index 1, and each opener-to-closer span is
    /// cut.
    /// </summary>
    private string format_mission_string(string source, string keep_escape_characters, string remove_escape_characters)
    {
        string result = source;
        // remove escape leftovers
        for (int i = 0; i < keep_escape_characters.Length; i++)
        {
            result = result.Replace(keep_escape_characters[i].ToString(), string.Empty);
        }
        // remove blocks
        int start_remove_char;
        // The loop stops when there is no closer after the opener. It finds the first opener and
        // the first closer after it, so text nested within gives unexpected cuts.
        while((start_remove_char = result.IndexOf(remove_escape_characters[0])) > -1)
        {
            int end_remove_char;
            if ((end_remove_char = result.IndexOf(remove_escape_characters[1], start_remove_char)) < 0)
            {
                break;
            }
            // The cut includes both the opener and the closer, hence the +1.
            result = result.Remove(start_remove_char, (end_remove_char - start_remove_char + 1));
        }
        return result;
    }

    public int get_mission_identifier()
    {
        return m_mission_id;
    }

    public bool is_repeating()
    {
        return m_is_repeating;
    }

    public bool has_met_prerequisites()
    {
        // An empty list counts as met. One unmet prerequisite is enough to return false.
        for (int i = 0; i < m_prerequisite_list.Count; i++)
        {
            if(!m_prerequisite_list[i].is_prerequisite_met())
            {
                return false;
            }

        }
        return true;
    }

    public float get_current_mission_progress()
    {
        // A completion amount of zero or less returns 0 instead of dividing. For example, 3 of 4
        // gives 0.75.
        if (m_completion_amount > 0)
        {
            return m_current_amount / (float)m_completion_amount;
        }
        return 0;
    }

    public void get_current_mission_values(out float amount, out float completion_amount)
    {
        amount = (float)m_current_amount;
        completion_amount = (float)m_completion_amount;
    }

    public void get_current_mission_reward_values(out int experience, out int currency, out int consumables)
    {
        experience = m_xp_value;
        currency = m_coin_value;
        consumables = m_grab_value;
    }

    public bool wait_until_main_panel_to_start()
    {
        return m_wait_for_main_panel_to_start;
    }

    public bool has_completed_before()
    {
        return m_times_completed > 0;
    }

    public LevelPrerequisite get_level_prerequisite()
    {
        if (m_prerequisite_list == null || m_prerequisite_list.Count == 0)
        {
            return null;
        }
        // The first LevelPrerequisite in the list wins. A non-empty list without one logs an error
        // and returns null.
        for (int i = 0; i < m_prerequisite_list.Count; i++)
        {
            if (m_prerequisite_list[i] is LevelPrerequisite)
            {
                return m_prerequisite_list[i] as LevelPrerequisite;
            }

        }
        Debug.LogError("Could not find level prereq");
        return null;
    }

    /// <summary>
    /// The Comparison-style signature fits List.Sort. Either side may pass a null prerequisite on
    /// to LevelPrerequisite.compare_level_prerequisites.
    /// </summary>
    public static int compare_two_missions_by_reach_level_prereq(MissionBase a, MissionBase b)
    {
        return LevelPrerequisite.compare_level_prerequisites(a.get_level_prerequisite(), b.get_level_prerequisite());
    }

    public virtual void save_instance_data(int scene, int mission_list_id)
    {
        // Missions with the default id of -1 are neither saved nor loaded.
        if (m_mission_id > -1)
        {
            // Keys combine scene, list and mission id. For example, scene 2, list 1 and mission 7
            // give "MGM::s_2::lst_1:msn_7:curr".
            SaveSystem.set_int("MGM::s_" + scene + "::lst_" + mission_list_id + ":msn_" + m_mission_id + ":curr", m_current_amount);
            SaveSystem.set_int("MGM::s_" + scene + "::lst_" + mission_list_id + ":msn_" + m_mission_id + ":tim_cmpl", m_times_completed);
        }
    }

    public virtual void load_instance_data(int scene, int mission_list_id)
    {
        if (m_mission_id > -1)
        {
            // The values already in memory are passed as the second argument to get_int.
            m_current_amount = SaveSystem.get_int("MGM::s_" + scene + "::lst_" + mission_list_id + ":msn_" + m_mission_id + ":curr", m_current_amount);
            m_times_completed = SaveSystem.get_int("MGM::s_" + scene + "::lst_" + mission_list_id + ":msn_" + m_mission_id + ":tim_cmpl", m_times_completed);
        }
    }

    public virtual void set_metrics_string()
    {
        // The runtime type name is used here. CollectItemMission overrides this with its item
        // type.
        m_mission_metrics_string = this.GetType().ToString();
    }

    public abstract void skip_mission();
}
