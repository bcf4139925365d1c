/*
 * Keeps an ordered set of missions with a cursor and moves that cursor by the configured behavior:
 * forward, wrapping, at random, or, in PREREQUISITES mode, dropping finished non-repeating
 * missions. MissionSystemBase supplies three callbacks through init. Missions report back through
 * end_current_mission and update_mission, which save progress under keys built from scene number
 * and list id and call those callbacks. In PREREQUISITES mode the list also listens to the
 * player's currency-spent event, so a running mission whose prerequisites lapse is skipped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class MissionList : MonoBehaviour
{
    private enum MissionListBehavior
    {
        LOOP,           // Mission list will restart once finished
        RANDOM,         // Mission are picked at random
        ALL_BEFORE_CHANGING,    // Will not go to the next mission list until all the missions inside this one are complete
		PREREQUISITES,			// Will only move onto the next mission list once all the prerequisites are met.
    }

    [SerializeField] private MissionListBehavior m_mission_behavior = MissionListBehavior.LOOP;
    [SerializeField] private int m_mission_list_id;
	[SerializeField] private bool m_tutorial_missions = false;

    /// <summary>
    /// Cursor into m_mission_list. It may equal Count once the list is exhausted or disabled, and a
    /// RANDOM load without a save sets it to -1, which at once triggers a random pick; most
    /// accessors range-check it.
    /// </summary>
    private int m_mission_index;
    private int m_number_of_missions_completed;

    /// <summary>
    /// Makes load_instance_data run once, so later calls neither overwrite progress in memory nor
    /// null slots again.
    /// </summary>
    private bool m_has_loaded;

    /// <summary>
    /// In PREREQUISITES mode finished non-repeating missions become null, which is why most
    /// accessors test the slot.
    /// </summary>
    [HideInInspector]
    [SerializeField] private List<MissionBase> m_mission_list = new List<MissionBase>();

    private System.Action m_end_mission_callback;
    private System.Action m_update_mission_callback;
    private System.Action m_go_to_next_mission_callback;

    public List<MissionBase> get_mission_list()
    {
        return m_mission_list;
    }

    /// <summary>
    /// Stores the system's end, update and next-mission callbacks, then initialises each mission.
    /// </summary>
    public void init(System.Action end_mission_callback, System.Action update_mission_callback, System.Action go_to_next_mission_callback)
    {
        m_end_mission_callback = end_mission_callback;
        m_update_mission_callback = update_mission_callback;
        m_go_to_next_mission_callback = go_to_next_mission_callback;

        for (int i = 0; i < m_mission_list.Count; ++i)
        {
            m_mission_list[i].init_mission();
        }
    }

    /// <summary>
    /// Initialises prerequisites of each non-null mission; MissionSystemBase calls this only on the
    /// prerequisite list.
    /// </summary>
    public void post_init()
    {
        for (int i = 0; i < m_mission_list.Count; ++i)
        {
            if(m_mission_list[i])
            {
                m_mission_list[i].init_prereqs();
            }
        }
    }

    public MissionBase get_current_mission()
    {
        return m_mission_list[m_mission_index];
    }

    public int get_current_mission_index()
    {
        return m_mission_index;
    }

    /// <summary>
    /// Returns true only when the mission at the cursor started. On failure the cursor advances one
    /// slot and MissionSystemBase's go_to_next_mission retries, so consecutive failures walk
    /// through the list.
    /// </summary>
    public bool start_mission()
    {	
		// An exhausted cursor ends an ALL_BEFORE_CHANGING list; every other behavior wraps, so
		// index 3 of 3 missions becomes 0.
		if(m_mission_index >= m_mission_list.Count)
		{	
			if(m_mission_behavior == MissionListBehavior.ALL_BEFORE_CHANGING)
				return false;
			else
				m_mission_index = 0;
		}

		if(!MathHelper.within(m_mission_index, 0, m_mission_list.Count))
			return false;

		if(m_mission_list[m_mission_index] && m_mission_list[m_mission_index].start_mission(end_current_mission, update_mission))
        {
            // While a prerequisite mission runs, each currency spend rechecks it;
            // end_current_mission and skip_current_mission detach this handler.
            if(is_using_prerequisites())
            {
                Player player = Player.get_instance();
                if(player)
                {
                    player.m_on_currency_spent_event += check_current_mission_prereqs;
                }
            }
            return true;
        }
        else
        {
			m_mission_index++;
			return false;
        }
    }
	
	public bool resume_mission()
	{
		// Only LOOP and PREREQUISITES wrap an exhausted cursor here; RANDOM and
		// ALL_BEFORE_CHANGING pass it unchanged to the range check.
		if(m_mission_behavior == MissionListBehavior.LOOP || m_mission_behavior == MissionListBehavior.PREREQUISITES)
		{
			if(m_mission_index >= m_mission_list.Count)
				m_mission_index = 0;
		}
			
		if(!MathHelper.within(m_mission_index, 0, m_mission_list.Count))
			return false;

        if(m_mission_list[m_mission_index] && m_mission_list[m_mission_index].resume_mission(end_current_mission, update_mission))
		{
            if(is_using_prerequisites())
            {
                Player player = Player.get_instance();
                if(player)
                {
                    player.m_on_currency_spent_event += check_current_mission_prereqs;
                }
            }
            return true;
        }
        else
        {
			m_mission_index++;
			return false;
        }
	}

    /// <summary>
    /// PREREQUISITES lets the system move on only once no mission is ready, ALL_BEFORE_CHANGING
    /// only once the cursor has passed the last mission, and the rest always.
    /// </summary>
    public bool proceed_to_next_mission_list()
    {
		if(m_mission_behavior == MissionListBehavior.PREREQUISITES)
		{
			return !more_prereq_missions_available();
		}
		else if((m_mission_behavior == MissionListBehavior.ALL_BEFORE_CHANGING) && (m_mission_index < m_mission_list.Count))
		{
			return false;
		}
		else
		{
			return true;
		}
		
	}

	/// <summary>
	/// Also moves the cursor to the first non-null mission whose prerequisites are met, so the next
	/// start_mission runs it; with none ready the cursor is unchanged.
	/// </summary>
	public bool more_prereq_missions_available()
	{
        for(int i = 0; i < m_mission_list.Count; i++)
        {
            if(m_mission_list[i] && m_mission_list[i].has_met_prerequisites())
            {
                m_mission_index = i;
                return true;
            }
        }
		return false;
	}

    /// <summary>
    /// Forwards each progress change to the system, then saves the current mission's data.
    /// </summary>
    private void update_mission()
    {
        if(m_update_mission_callback != null)
        {
            m_update_mission_callback();
        }

        if(MathHelper.within(m_mission_index, 0, m_mission_list.Count) && m_mission_list[m_mission_index])
        {
            m_mission_list[m_mission_index].save_instance_data(GameBase.get_scene_number_static(), m_mission_list_id);
        }
    }

    /// <summary>
    /// Advances like end_current_mission but counts no completion, and saves only through
    /// update_mission after the next mission is chosen.
    /// </summary>
    public void skip_current_mission()
    {
        if(MathHelper.within(m_mission_index, 0, m_mission_list.Count) && m_mission_list[m_mission_index] != null)
        {
            m_mission_list[m_mission_index].skip_mission();
        }

        if(is_using_prerequisites())
        {
            Player player = Player.get_instance();
            if(player)
            {
                player.m_on_currency_spent_event -= check_current_mission_prereqs;
            }
        }

		if(m_mission_behavior == MissionListBehavior.RANDOM)
		{
			pick_random_mission();
		}
		else if(m_mission_behavior == MissionListBehavior.PREREQUISITES)
		{
			remove_mission_from_list_if_possible(m_mission_index);
		}
		else
		{
			m_mission_index++;
		}

        if (m_go_to_next_mission_callback != null)
        {
            m_go_to_next_mission_callback();
        }

        update_mission();
    }

    /// <summary>
    /// Currency-spent handler: a mission that stops meeting its prerequisites after a spend is
    /// skipped.
    /// </summary>
    void check_current_mission_prereqs()
    {
        if(!m_mission_list[m_mission_index].has_met_prerequisites())
        {
            skip_current_mission();
        }
    }

	public void force_end_current_mission_cheat()
	{
		if(m_mission_list[m_mission_index])
			m_mission_list[m_mission_index].force_end_mission_cheat();
	}
	
	/// <summary>
	/// The finished mission is saved before the cursor moves. The cursor and completion count are
	/// saved before the system is asked for the next mission, which may start at once.
	/// </summary>
	private void end_current_mission()
	{
        if(m_end_mission_callback != null)
            m_end_mission_callback();
		
		save_mission_data(GameBase.get_scene_number_static());

        if(is_using_prerequisites())
        {
            Player player = Player.get_instance();
            if(player)
            {
                player.m_on_currency_spent_event -= check_current_mission_prereqs;
            }
        }

        if (m_mission_behavior == MissionListBehavior.RANDOM)
        {
            pick_random_mission();
        }
        else if(m_mission_behavior == MissionListBehavior.PREREQUISITES)
        {
            remove_mission_from_list_if_possible(m_mission_index);
        }
        else
        {
            m_mission_index++;
        }

        ++m_number_of_missions_completed;
		save_instance_data(GameBase.get_scene_number_static());

        if(m_go_to_next_mission_callback != null)
        {
            m_go_to_next_mission_callback();
        }
    }

    /// <summary>
    /// Draws an index other than the previous one: the int Range excludes its max, so it yields
    /// Count-1 values, and those at or above the old index shift up by one. Example: Count 5, old
    /// 2: draws 0, 1, 2, 3 become 0, 1, 3, 4.
    /// </summary>
    private void pick_random_mission()
    {
        int old_index = m_mission_index;
        m_mission_index = UnityEngine.Random.Range(0, m_mission_list.Count - 1);

        if (m_mission_index >= old_index)
        {
            m_mission_index++;
        }

        // The loop steps over locked missions and stops on the first unlocked one, or after Count
        // steps. It never lands on old_index again: it steps past it, wrapping to 0 at the end.
        for (int i = 0; m_mission_list[m_mission_index].is_mission_locked() && i < m_mission_list.Count; i++)
        {
            if (++m_mission_index >= m_mission_list.Count)
            {
                m_mission_index = 0;
            }

            if (m_mission_index == old_index && ++m_mission_index >= m_mission_list.Count)
            {
                m_mission_index = 0;
            }
        }
    }

    /// <summary>
    /// Repeating missions keep their slot; others are saved one last time and nulled so they are
    /// never offered again.
    /// </summary>
    private void remove_mission_from_list_if_possible(int index)
    {
        if(!m_mission_list[index].is_repeating())
        {
            m_mission_list[index].save_instance_data(GameBase.get_scene_number_static(), m_mission_list_id);
            m_mission_list[index] = null;
        }

        // Set the index to point anywhere possible
        m_mission_index++;
        if(m_mission_index >= m_mission_list.Count)
        {
            m_mission_index = 0;

            // After wrapping to zero, the index moves forward over null slots and stops at the
            // first mission, or at Count when every slot is null.
            while(m_mission_index < m_mission_list.Count && m_mission_list[m_mission_index] == null)
            {
                m_mission_index++;
            }
        }
    }

    /// <summary>
    /// Called by MissionSystemBase on the prerequisite list before appending it, using
    /// MissionBase's reach-level comparison.
    /// </summary>
    public void sort_list_based_on_reach_level_prerequisite()
    {
        m_mission_list.Sort(MissionBase.compare_two_missions_by_reach_level_prereq);
    }

    public string get_mission_description(bool get_long_string)
    {
        if(MathHelper.within(m_mission_index, 0, m_mission_list.Count) && m_mission_list[m_mission_index] != null)
        {
            if(get_long_string)
            {
                return m_mission_list[m_mission_index].get_mission_description_long();
            }
            else
            {
                return m_mission_list[m_mission_index].get_mission_description_short();
            }
        }

        return string.Empty;
    }

    public void get_current_mission_values(out float amount, out float completion_amount)
    {
        if(MathHelper.within(m_mission_index, 0, m_mission_list.Count) && m_mission_list[m_mission_index] != null)
        {
            m_mission_list[m_mission_index].get_current_mission_values(out amount, out completion_amount);
        }
        else
        {
            amount = 0f;
            completion_amount = 0f;
        }
    }

    public void get_current_mission_reward_values(out int experience, out int currency, out int consumables)
    {
        if(MathHelper.within(m_mission_index, 0, m_mission_list.Count) && m_mission_list[m_mission_index] != null)
        {
            m_mission_list[m_mission_index].get_current_mission_reward_values(out experience, out currency, out consumables);
        }
        else
        {
            experience = 0;
            currency = 0;
            consumables = 0;
        }
    }

    /// <summary>
    /// Defaults to true when there is no current mission.
    /// </summary>
    public bool wait_until_main_panel_to_start()
    {
        if(MathHelper.within(m_mission_index, 0, m_mission_list.Count) && m_mission_list[m_mission_index] != null)
        {
            return m_mission_list[m_mission_index].wait_until_main_panel_to_start();
        }

        return true;
    }

    public int get_times_completed()
    {
        return m_number_of_missions_completed;
    }

    public bool is_tutorial_mission_list()
    {
        return m_tutorial_missions;
    }

    public bool is_using_prerequisites()
    {
        return m_mission_behavior == MissionListBehavior.PREREQUISITES;
    }

    /// <summary>
    /// Switches to ALL_BEFORE_CHANGING and parks the cursor at Count, so start_mission returns
    /// false and proceed_to_next_mission_list returns true. The cursor is also written to the ::idx
    /// key that load_instance_data reads.
    /// </summary>
    public void disable_list()
    {
        m_mission_behavior = MissionListBehavior.ALL_BEFORE_CHANGING;
        m_mission_index = m_mission_list.Count;
        SaveSystem.set_int("GML_" + GameBase.get_scene_number_static() + "_" + m_mission_list_id + "::idx", m_mission_index);
    }

    public void quit_to_main()
    {
        if(MathHelper.within(m_mission_index, 0, m_mission_list.Count) && m_mission_list[m_mission_index] != null)
        {
            m_mission_list[m_mission_index].remove_mission_callbacks();
        }
    }

    /// <summary>
    /// Keys are built from GML_, the scene, an underscore, the list id and a suffix, e.g. scene 1,
    /// list 3 gives GML_1_3::idx and GML_1_3::times.
    /// </summary>
    public void save_instance_data(int scene)
    {
        SaveSystem.set_int("GML_" + scene + "_" + m_mission_list_id + "::idx", m_mission_index);
        SaveSystem.set_int("GML_" + scene + "_" + m_mission_list_id + "::times", m_number_of_missions_completed);
        save_mission_data(scene);
    }

    public void save_mission_data(int scene)
    {
        if(MathHelper.within(m_mission_index, 0, m_mission_list.Count) && m_mission_list[m_mission_index] != null)
        {
            m_mission_list[m_mission_index].save_instance_data(scene, m_mission_list_id);
        }
    }

    /// <summary>
    /// Missing keys keep defaults: RANDOM gets -1 and so a random pick, while other behaviors keep
    /// the in-memory cursor.
    /// </summary>
    public void load_instance_data(int scene)
    {
        if(!m_has_loaded)
        {
            m_mission_index = SaveSystem.get_int("GML_" + scene + "_" + m_mission_list_id + "::idx", m_mission_behavior == MissionListBehavior.RANDOM ? -1 : m_mission_index);
            m_number_of_missions_completed = SaveSystem.get_int("GML_" + scene + "_" + m_mission_list_id + "::times", m_number_of_missions_completed);

            if(m_mission_index < 0)
            {
                pick_random_mission();
            }

            for (int i = 0; i < m_mission_list.Count; ++i)
            {
                m_mission_list[i].load_instance_data(scene, m_mission_list_id);
				// Completed non-repeating missions are nulled after loading so PREREQUISITES lists
				// never offer them again.
				if(m_mission_behavior == MissionListBehavior.PREREQUISITES && !m_mission_list[i].is_repeating() && m_mission_list[i].has_completed_before())
				{
					m_mission_list[i] = null;
				}
            }

            m_has_loaded = true;
        }
    }
}
