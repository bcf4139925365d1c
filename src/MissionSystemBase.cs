/*
 * Runs the mission lists as one loop for a single scene instance: it holds the ordered lists plus
 * an optional prerequisite list appended last, tracks which list is current, and exposes the
 * current mission's text, progress and rewards. Lists report back through the end, update and
 * next-mission callbacks handed over in init. go_to_next_mission then chooses the prerequisite
 * list while it has a ready mission, otherwise the current or next regular list. post_init starts
 * or resumes using the completion count that load_instance_data sets.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class MissionSystemBase : MonoBehaviour
{
	/// <summary>
	/// Stored as Mission::version; a lower saved value, 0 when none exists, makes
	/// load_instance_data run update_version before reading anything.
	/// </summary>
	protected const float MISSION_VERSION = 1.0f;
	
    [SerializeField] protected List<MissionList> m_mission_loop;

    /// <summary>
    /// Optional; init sorts it and appends it to m_mission_loop, recording its slot in
    /// m_prereq_mission_list_index, which stays -1 without it.
    /// </summary>
    [SerializeField] protected MissionList m_prerequisite_missions;

    private static MissionSystemBase s_instance = null;

    protected int m_current_mission_loop_index;
    protected int m_current_display_loop_index;

    /// <summary>
    /// -1 after a load with no saved count; post_init then starts a fresh mission and sets it to 0.
    /// </summary>
    public int NumMissionsCompleted { get; protected set; }

    protected int m_number_of_missions_completed;
    private int m_prereq_mission_list_index = -1;
    /// <summary>
    /// While true, current_mission_loop_index returns the prerequisite list's slot instead of
    /// m_current_mission_loop_index.
    /// </summary>
    private bool m_on_prereq_mission = false;

    /// <summary>
    /// Queued by register_post_initialization_completion_action, run once at the end of post_init,
    /// then cleared, so later registrations wait for another post_init.
    /// </summary>
    private Action m_post_initialization_completion_actions;

    #region Mission_Notifications
    public Action m_mission_started_delegate;
    public Action m_mission_resumed_delegate;
    public Action m_mission_updated_delegate;
    public Action m_mission_ended_delegate;
    #endregion

    public static MissionSystemBase get_instance()
    {
        return s_instance;
    }

    /// <summary>
    /// The first instance becomes the static one; later ones only log an error and are not returned
    /// by get_instance.
    /// </summary>
    void Awake()
    {
        if(!s_instance)
        {
            s_instance = this;
        }
        else
        {
            Debug.LogError("More than one MissionSystemBase in scene!");
        }
    }

    public void init()
    {
        if(m_mission_loop != null && m_prerequisite_missions)
        {
            m_prerequisite_missions.sort_list_based_on_reach_level_prerequisite();
            m_mission_loop.Add(m_prerequisite_missions);
            // The prerequisite list takes the last slot, e.g. slot 2 after two regular lists.
            m_prereq_mission_list_index = m_mission_loop.Count - 1;
        }
        for(int i = 0; i < m_mission_loop.Count; ++i)
        {
            m_mission_loop[i].init(end_mission, call_mission_updated_delegate, go_to_next_mission);
        }
    }

    public void post_init()
    {
        // If a prerequisite mission is ready now, that list supplies the first mission.
        if(m_prereq_mission_list_index != -1)
        {
            m_mission_loop[m_prereq_mission_list_index].post_init();
            if(m_mission_loop[m_prereq_mission_list_index].more_prereq_missions_available())
            {
                m_on_prereq_mission = true;
            }
        }

        // A negative count means no saved progress, so the current mission starts fresh; otherwise
        // saved progress is resumed.
        if(NumMissionsCompleted < 0)
        {
            start_mission(current_mission_loop_index);
            NumMissionsCompleted = 0;
        }
        else
        {
            resume_mission(current_mission_loop_index);
        }

        if(m_post_initialization_completion_actions != null)
        {
            m_post_initialization_completion_actions();
            m_post_initialization_completion_actions = null;
        }
    }

    /// <summary>
    /// On failure go_to_next_mission picks a list and calls back here, so failures chain until a
    /// mission starts; the index is saved and the started notification sent only on success.
    /// </summary>
    private void start_mission(int index)
    {
        if(!m_mission_loop[index].start_mission())
        {
            go_to_next_mission();
        }
        else
        {
            SaveSystem.set_int("Mission::current_index", m_current_mission_loop_index);

            if (m_mission_started_delegate != null)
            {
                m_mission_started_delegate();
            }
        }
    }

    private void resume_mission(int index)
    {
        if (!m_mission_loop[index].resume_mission())
        {
            go_to_next_mission();
        }
        else
        {
            if (m_mission_resumed_delegate != null)
            {
                m_mission_resumed_delegate();
            }
        }
    }

    /// <summary>
    /// Invoked by a list first when a mission ends, before that list saves and advances.
    /// </summary>
    protected void end_mission()
    {
        NumMissionsCompleted++;
        if (m_mission_ended_delegate != null)
        {
            m_mission_ended_delegate();
        }
    }

    protected void call_mission_updated_delegate()
    {
        if(m_mission_updated_delegate != null)
        {
            m_mission_updated_delegate();
        }
    }

    public MissionBase get_current_mission()
    {
        return m_mission_loop[current_mission_loop_index].get_current_mission();
    }

	public bool is_current_mission_tutorial()
	{
        return m_mission_loop[current_mission_loop_index].is_tutorial_mission_list();
	}
	
    public string get_current_mission_string(bool get_long_string)
    {
        return m_mission_loop[current_mission_loop_index].get_mission_description(get_long_string);
    }

    public void get_current_mission_values(out float amount, out float completion_amount)
    {
        if(MathHelper.within(current_mission_loop_index, 0, m_mission_loop.Count))
        {
            m_mission_loop[current_mission_loop_index].get_current_mission_values(out amount, out completion_amount);
        }
        else
        {
            amount = 0f;
            completion_amount = 0f;
        }
    }

    public void get_current_mission_reward_values(out int experience, out int currency, out int consumables)
    {
        if(MathHelper.within(current_mission_loop_index, 0, m_mission_loop.Count))
        {
            m_mission_loop[current_mission_loop_index].get_current_mission_reward_values(out experience, out currency, out consumables);
        }
        else
        {
            experience = 0;
            currency = 0;
            consumables = 0;
        }
    }

    /// <summary>
    /// Progress is amount over completion amount, e.g. 3 of 4 gives 0.75; a completion amount of 0
    /// or less, or an out-of-range list index, gives 0.
    /// </summary>
    public float get_current_progress()
    {
        if(MathHelper.within(current_mission_loop_index, 0, m_mission_loop.Count))
        {
            float amount;
            float max_amount;
            m_mission_loop[current_mission_loop_index].get_current_mission_values(out amount, out max_amount);
            if(max_amount > 0f)
            {
                return amount / max_amount;
            }
        }
        return 0f;
    }

    public bool wait_until_main_panel_to_start()
    {
        if(MathHelper.within(current_mission_loop_index, 0, m_mission_loop.Count))
        {
            return m_mission_loop[current_mission_loop_index].wait_until_main_panel_to_start();
        }
        return true;
    }

    /// <summary>
    /// Prerequisite missions take priority, and more_prereq_missions_available also moves that
    /// list's cursor to the ready mission. Otherwise the current regular list decides through
    /// proceed_to_next_mission_list whether to advance.
    /// </summary>
    private void go_to_next_mission()
    {
        if(m_prereq_mission_list_index != -1 && m_mission_loop[m_prereq_mission_list_index].more_prereq_missions_available())
        {
            m_on_prereq_mission = true;
        }
        else
        {
            m_on_prereq_mission = false;
            if(m_mission_loop[m_current_mission_loop_index].proceed_to_next_mission_list())
            {
                m_current_mission_loop_index++;
                
                // Regular lists wrap before the prerequisite slot, so it is reached only through
                // the priority path. Example: lists 0 and 1 plus the prerequisite list at 2:
                // leaving list 1 gives 2, which wraps to 0.
                if(m_prereq_mission_list_index != -1 && m_current_mission_loop_index >= m_prereq_mission_list_index)
                {
                    m_current_mission_loop_index = 0;
                }
                // Set index back to beginning of loop
                else if (m_current_mission_loop_index >= m_mission_loop.Count)
                {
                    m_current_mission_loop_index = 0;
                }
            }
        }
        
        start_mission(current_mission_loop_index);
    }

    // This function is for avoiding hardcoded values
    int current_mission_loop_index
    {
        get
        {
            return (m_on_prereq_mission) ? m_prereq_mission_list_index : m_current_mission_loop_index;
        }
    }

    public void force_mission_complete_cheat()
    {
        m_mission_loop[current_mission_loop_index].force_end_current_mission_cheat();
    }

	public void quit_to_main()
	{
        m_mission_loop[current_mission_loop_index].quit_to_main();
	}

	/// <summary>
	/// Keys join Mission::s_, the scene and the name with no separator, e.g.
	/// Mission::s_1current_index. The regular list is always saved, the prerequisite list only
	/// while active.
	/// </summary>
	public void save_instance_data(int scene)
	{	
        SaveSystem.set_float("Mission::version", MISSION_VERSION);
		SaveSystem.set_int("Mission::s_" + scene + "num_miss_completed", NumMissionsCompleted);
        SaveSystem.set_int("Mission::s_" + scene + "current_index", m_current_mission_loop_index);

        m_mission_loop[m_current_mission_loop_index].save_instance_data(scene);
        if(m_on_prereq_mission)
        {
            m_mission_loop[m_prereq_mission_list_index].save_instance_data(scene);
        }
    }
	
	public void load_instance_data(int scene)
	{
        float mission_version = SaveSystem.get_float("Mission::version", 0.0f);
        if(mission_version < MISSION_VERSION)
        {
            update_version(mission_version);
        }

        NumMissionsCompleted = SaveSystem.get_int("Mission::s_" + scene + "num_miss_completed", -1);
        // With nothing saved the count becomes -1 and the loop starts at list 0.
        m_current_mission_loop_index = SaveSystem.get_int("Mission::s_" + scene + "current_index", 0);
        m_current_display_loop_index = m_current_mission_loop_index;
		
		for(int i = 0; i < m_mission_loop.Count; i++)
		{
			m_mission_loop[i].load_instance_data(scene);
		}
	}

	/// <summary>
	/// Subclasses migrate older saves here before any value is read.
	/// </summary>
	protected abstract void update_version(float old_version);

    public void register_post_initialization_completion_action(Action callback_action)
    {
        m_post_initialization_completion_actions += callback_action;
    }
}
