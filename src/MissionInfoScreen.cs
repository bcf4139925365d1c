/*
 * Runs a panel showing the current mission's description, progress and rewards. init records the
 * starting scale, checks references, hides the reward labels, and lets the panel be brought in by
 * a tap on the change-panel button or by the mission-complete screen's OK event. The OK route goes
 * through check_wait_for_main_panel_and_bring_in, which can defer until the main panel becomes
 * active. bring_in asks the panel manager to show the panel, then on_bring_in fills the texts, bar
 * and rewards from the mission system and raises m_on_mission_info_bring_in, which the HUD uses to
 * refresh. While the object is active, mission updates animate the bar upward by coroutine.
 */
using UnityEngine;
using System.Collections;

public class MissionInfoScreen : MonoBehaviour
{
	[SerializeField] private UIProgressBar m_progress_bar = null;
	[SerializeField] private float m_progress_update_speed = 0.0f;
	[SerializeField] private TextMesh m_mission_text_mesh = null;
	[SerializeField] private TextMesh m_progress_text_mesh = null;
	[SerializeField] private MissionRewardsGroup m_rewards_group = null;
	[SerializeField] private Transform m_rewards_center = null;
	[SerializeField] private UIBtnChangePanel m_bring_up_mission_info_panel = null;

	private UIPanelManager m_panel_manager = null;
	private UIPanelBase m_mission_info_panel = null;

	private int m_current_experience_reward = 0;
	private int m_current_currency_reward = 0;
	private int m_current_consumables_reward = 0;

	/// <summary>
	/// Captured in init and restored on every bring-in, so any scale change made while the panel
	/// was away is undone.
	/// </summary>
	private Vector3 m_initial_scale = Vector3.one;

	/// <summary>
	/// Raised at the end of each on_bring_in, after the panel's values are filled.
	/// </summary>
	public System.Action m_on_mission_info_bring_in = null;

	public void init(MissionCompleteScreen mission_complete_screen)
	{
		m_initial_scale = transform.localScale;

		if (!m_progress_bar)
		{
			Debug.LogError("Progress bar not hooked up to MissionInfoScreen!");
		}
		if (m_progress_update_speed <= 0.0f)
		{
			Debug.LogError("Invalid progress bar speed on MissionInfoScreen!");
		}
		if (!m_mission_text_mesh)
		{
			Debug.LogError("Mission text mesh not hooked up to MissionInfoScreen!");
		}
		if (!m_progress_text_mesh)
		{
			Debug.LogError("Progress text mesh not hooked up to MissionInfoScreen!");
		}

		if (m_rewards_group)
		{
			m_rewards_group.init();
		}
		else
		{
			Debug.LogWarning("Mission rewards group not hooked up to MissionInfoScreen!");
		}

		m_panel_manager = transform.parent.GetComponent<UIPanelManager>();
		if (m_panel_manager == null)
		{
			Debug.LogWarning("Could not find panel manager for MissionInfoScreen!");
		}

		m_mission_info_panel = GetComponent<UIPanelBase>();
		if (m_mission_info_panel == null)
		{
			Debug.LogWarning("Could not find UI panel for MissionInfoScreen!");
		}

		if (m_bring_up_mission_info_panel)
		{
			m_bring_up_mission_info_panel.AddInputDelegate(bring_in);
		}

		if (mission_complete_screen)
		{
			mission_complete_screen.m_ok_pressed_event += check_wait_for_main_panel_and_bring_in;
		}
        
		MissionSystemBase mission_system = MissionSystemBase.get_instance();
		if (mission_system)
		{
			mission_system.m_mission_updated_delegate += mission_updated;
		}

		// The panel starts with all reward labels hidden until refresh_reward fills them.
		clear_reward();
	}

	private void clear_reward()
	{
		if (m_rewards_group)
		{
			m_rewards_group.clear();
		}
	}

	public void on_bring_in()
	{
		MissionSystemBase mission_system = MissionSystemBase.get_instance();
		if (mission_system)
		{
			float amount;
			float completion_amount;
			mission_system.get_current_mission_values(out amount, out completion_amount);
			// Written as "3/4", without the spaces the HUD uses.
			m_progress_text_mesh.text = amount + "/" + completion_amount;
			// A completion of zero or less sets the bar to 0; otherwise the bar is set directly,
			// which is the only place it can move down.
			if (completion_amount > 0.0f)
			{
				m_progress_bar.Value = amount / completion_amount;
			}
			else
			{
				m_progress_bar.Value = 0.0f;
			}
			
			// Cached here for refresh_reward, which runs a few lines later.
			mission_system.get_current_mission_reward_values(out m_current_experience_reward, out m_current_currency_reward, out m_current_consumables_reward);
			m_mission_text_mesh.text = mission_system.get_current_mission_string(true);
		}
        
		transform.localScale = m_initial_scale;

		refresh_reward();

		if (m_on_mission_info_bring_in != null)
		{
			m_on_mission_info_bring_in();
		}
	}

	public void on_dismiss()
	{
		GameUIManager game_ui_manager = GameUIManager.get_instance();
		if (game_ui_manager)
		{
			PopUpPanelManager pop_up_panel_manager = game_ui_manager.get_pop_up_panel_manager();
			if (pop_up_panel_manager)
			{
				pop_up_panel_manager.on_panel_dismiss();
			}
		}

		// Dismissal tells the pop-up panel manager, then hides the reward labels so stale rewards
		// are not shown next time.
		clear_reward();
	}

	private void mission_updated()
	{
		// An inactive screen skips updates; on_bring_in rereads every value when it is shown
		// again.
		if (gameObject.active)
		{
			MissionSystemBase mission_system = MissionSystemBase.get_instance();
			if (mission_system)
			{
				float amount;
				float completion_amount;
				mission_system.get_current_mission_values(out amount, out completion_amount);
				m_progress_text_mesh.text = amount + "/" + completion_amount;

				// Stopping all coroutines keeps a single bar animation running, so only the newest
				// goal counts; a completion of zero or less leaves the bar unchanged.
				if (completion_amount > 0.0f)
				{
                    StopAllCoroutines();
					StartCoroutine(update_progress_bar(amount / completion_amount));
				}
			}
		}
	}

	private IEnumerator update_progress_bar(float goal)
	{
		if (!m_progress_bar)
		{
			yield break;
		}

		// Only raises the bar: with value 0.5 and goal 0.25 the loop ends at once and the bar
		// stays at 0.5.
		while (m_progress_bar.Value < goal)
		{
			m_progress_bar.Value = Mathf.Min(goal, m_progress_bar.Value + Time.deltaTime * m_progress_update_speed);
			yield return new WaitForEndOfFrame();
		}
	}

	private void refresh_reward()
	{
		if (gameObject.active && m_rewards_group)
		{
			// Places the reward group at the center marker by reparenting it and copying the
			// marker's local transform.
			m_rewards_group.transform.parent = m_rewards_center.transform.parent;
			m_rewards_group.transform.localScale = m_rewards_center.transform.localScale;
			m_rewards_group.transform.localRotation = m_rewards_center.transform.localRotation;
			m_rewards_group.transform.localPosition = m_rewards_center.transform.localPosition;
			
			m_rewards_group.represent_reward(m_current_experience_reward, m_current_currency_reward, m_current_consumables_reward);
			m_rewards_group.gameObject.SetActive(true);
		}
	}

    public void bring_in()
    {
        if (m_panel_manager && m_mission_info_panel)
        {
            // The panel is brought in before on_bring_in fills it and raises the bring-in event.
            m_panel_manager.BringIn(m_mission_info_panel);

            on_bring_in();
        }
        else
        {
            Debug.LogError("Invalid panel manager or panel reference!");
        }
    }

    public void check_wait_for_main_panel_and_bring_in()
    {
        MissionSystemBase mission_system = MissionSystemBase.get_instance();
        // Defers only when the mission system asks for it and the main panel is not already
        // active; every other case brings the panel in at once.
        if (mission_system && mission_system.wait_until_main_panel_to_start())
        {
            GameUIManager game_ui_manager = GameUIManager.get_instance();
            if (game_ui_manager && !game_ui_manager.is_main_panel_active())
            {
                game_ui_manager.register_panel_change_delegate(bring_in_callback, GameUIManager.PanelChange.PANEL_MAIN);
                return;
            }
        }

        bring_in();
    }

    private void bring_in_callback()
    {
        GameUIManager game_ui_manager = GameUIManager.get_instance();
        if (game_ui_manager)
        {
            // Unregistering here makes the deferred bring-in fire only once.
            game_ui_manager.unregister_panel_change_delegate(bring_in_callback, GameUIManager.PanelChange.PANEL_MAIN);
        }

        bring_in();
    }
    
    /// <summary>
    /// Overload used as the button's input delegate; only a tap brings the panel in.
    /// </summary>
    private void bring_in(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            bring_in();
        }
    }

	public bool is_panel_up()
	{
        return m_panel_manager.CurrentPanel == m_mission_info_panel;
	}
}
