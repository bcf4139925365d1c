/*
 * Shows a mission-complete panel with the finished mission's rewards when the mission system
 * reports that a mission ended, and tells listeners when the player dismisses it. init hooks the
 * OK button, the mission-ended delegate and the pause-return action. The mission-ended callback
 * caches the reward values. It then brings the panel in at once, or, if the main panel is not
 * active, waits for a main-panel change (with a one-second poll as a second route) and brings the
 * panel in 0.1 s later. bring_in sets m_waiting_for_dismiss, and ok_pressed_logic clears it and
 * raises m_ok_pressed_event.
 */
using UnityEngine;

public class MissionCompleteScreen : MonoBehaviour
{
	private const float TIME_BEFORE_MAIN_PANEL_CHECK = 1.0f;
	
	[SerializeField] private UIButton m_ok_button = null;
	[SerializeField] private MissionRewardsGroup m_current_rewards_group = null;
	[SerializeField] private Transform m_current_rewards_center = null;

	private UIPanelManager m_panel_manager = null;
    private UIPanelBase m_mission_complete_panel = null;

	private int m_current_experience_reward = 0;
	private int m_current_currency_reward = 0;
	private int m_current_consumables_reward = 0;
	
	/// <summary>
	/// True from bring_in until OK is handled; while set, returning from pause counts as pressing
	/// OK.
	/// </summary>
	private bool m_waiting_for_dismiss = false;

	/// <summary>
	/// Set while waiting for the main panel; whichever of the panel-change delegate or the delayed
	/// check runs first clears it, so the other one does nothing.
	/// </summary>
	private bool m_waiting_to_display = false;

	/// <summary>
	/// Raised on a tap of the OK button or on return from pause while the panel waits for
	/// dismissal.
	/// </summary>
	public System.Action m_ok_pressed_event = null;

	public void init(GameUIManager game_ui_manager)
	{
		if (m_ok_button == null)
		{
			Debug.LogWarning("OK button not hooked up in mission complete screen!");
		}
		else
		{
			m_ok_button.AddInputDelegate(on_input);
		}

		m_panel_manager = transform.parent.GetComponent<UIPanelManager>();
		if (m_panel_manager == null)
		{
			Debug.LogWarning("Could not find panel manager for mission complete screen!");
		}

        m_mission_complete_panel = GetComponent<UIPanelBase>();
        if (m_mission_complete_panel == null)
		{
            Debug.LogWarning("Could not find UI panel for mission complete screen!");
		}
        
        MissionSystemBase mission_system = MissionSystemBase.get_instance();

        if (mission_system)
        {
            mission_system.m_mission_ended_delegate += mission_complete_callback;
        }

		if (game_ui_manager)
		{
			game_ui_manager.m_return_from_pause_action += return_from_pause;
		}
	}

	public UIPanelBase get_panel()
	{
		return m_mission_complete_panel;
	}
	
	private void mission_complete_callback()
	{
		set_up_mission_information();
		
		GameUIManager game_ui_manager = GameUIManager.get_instance();
		if (game_ui_manager && !game_ui_manager.is_main_panel_active())
		{
			// Both routes end in main_panel_callback, which unregisters the delegate and clears
			// the flag, so the panel is brought in only once.
			m_waiting_to_display = true;
			game_ui_manager.register_panel_change_delegate(main_panel_callback, GameUIManager.PanelChange.PANEL_MAIN);
			// Invoke finds the method by its name string, so renaming
			// check_to_display_mission_complete_dialog silently stops this check.
			Invoke("check_to_display_mission_complete_dialog", TIME_BEFORE_MAIN_PANEL_CHECK);
		}
		else
		{
			bring_in();
		}
	}

	private void check_to_display_mission_complete_dialog()
	{
		if (m_waiting_to_display)
		{
			GameUIManager game_ui_manager = GameUIManager.get_instance();
			if (game_ui_manager && game_ui_manager.is_main_panel_active())
			{
				main_panel_callback();
			}
		}
	}

	private void set_up_mission_information()
	{
		MissionSystemBase mission_system = MissionSystemBase.get_instance();
		if (mission_system)
		{
			// Rewards are read now, at mission end, so refresh_rewards shows this mission's values
			// even if the display is delayed.
			mission_system.get_current_mission_reward_values(out m_current_experience_reward, out m_current_currency_reward, out m_current_consumables_reward);
		}
	}

	public void bring_in()
	{
		if (m_panel_manager && m_mission_complete_panel)
		{
			SoundManager sound_manager = SoundManager.get_instance();
			if (sound_manager)
			{
				sound_manager.play_sound(SoundItem.SoundEnum.SOUND_MISSION_COMPLETE, false);
			}
			
			m_panel_manager.BringIn(m_mission_complete_panel);
		}
		else
		{
			Debug.LogError("Invalid panel manager or panel reference!");
		}

		// Runs even when the panel could not be brought in, so the reward group is still placed
		// and filled.
		refresh_rewards();

		m_waiting_for_dismiss = true;
	}
	
	private void main_panel_callback()
	{
		m_waiting_to_display = false;
		
		GameUIManager game_ui_manager = GameUIManager.get_instance();
		if (game_ui_manager)
		{
			game_ui_manager.unregister_panel_change_delegate(main_panel_callback, GameUIManager.PanelChange.PANEL_MAIN);
		}

		// bring_in is called 0.1 s later through Invoke by name, so renaming it breaks this delay.
		Invoke("bring_in", 0.1f);
	}

	private void refresh_rewards()
	{
		// Reparents the reward group under the center marker's parent and copies its local
		// transform, so the group appears exactly where the marker sits.
		if (gameObject.active && m_current_rewards_group && m_current_rewards_center)
		{
			m_current_rewards_group.transform.parent = m_current_rewards_center.transform.parent;
			m_current_rewards_group.transform.localScale = m_current_rewards_center.transform.localScale;
			m_current_rewards_group.transform.localRotation = m_current_rewards_center.transform.localRotation;
			m_current_rewards_group.transform.localPosition = m_current_rewards_center.transform.localPosition;
			
			m_current_rewards_group.represent_reward(m_current_experience_reward, m_current_currency_reward, m_current_consumables_reward);
			m_current_rewards_group.gameObject.SetActive(true);
		}
	}

	public bool is_panel_up()
	{
        return m_panel_manager.CurrentPanel == m_mission_complete_panel;
	}

	private void return_from_pause()
	{
		// Leaving pause while the panel is up dismisses it as if OK had been tapped.
		if (m_waiting_for_dismiss)
		{
			ok_pressed_logic();
		}
	}

	public void ok_pressed_logic()
	{
		m_waiting_for_dismiss = false;
		if (m_ok_pressed_event != null)
		{
			m_ok_pressed_event();
		}
	}

	public void on_input(ref POINTER_INFO ptr)
	{
		// Only taps dismiss; other pointer events are ignored.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			ok_pressed_logic();
		}
	}
}
