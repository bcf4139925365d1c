/*
 * Counter achievement whose progress follows the player's level. init completes it at once when
 * the current level already meets the target, and otherwise seeds progress and listens for level
 * gains.
 */
using UnityEngine;

public class PlayerLevelUpAchievement : CounterAchievement
{
	#region Inherited Methods

	//============================================================================
	protected override void init()
	{
		if(!m_achieved)
		{
			Player player = Player.get_instance();
			if(player)
			{
				int player_level = player.get_current_level();
				if(player_level >= m_target_progress)
				{
					// Passing the level as the amount overshoots and the clamp caps it: level 12,
					// target 10, current 0 gives min(10,12)=10 and completes it.
					update_counter_progress(player_level);
				}
				else
				{
					// Progress starts at the current level; saved progress above it is kept.
					if(player_level != m_current_progress)
					{
						m_current_progress = Mathf.Max(m_current_progress, player_level);
					}
					// Each event adds the amount it passes, so gains are summed rather than read
					// back from the player.
					player.on_gained_levels_event += update_counter_progress;
				}
			}
			else
			{
				// With no player nothing subscribes, and progress stays as loaded.
				Debug.LogWarning("Could not register "+m_name+" achievement");
			}
		}
	}

	//============================================================================
	protected override void on_complete()
	{
		Player player = Player.get_instance();
		if(player)
		{
			player.on_gained_levels_event -= update_counter_progress;
		}
		load_completed_icon();
    }

	//============================================================================
	public override void on_application_quit ()
	{
		Player player = Player.get_instance();
		if(player)
		{
			player.on_gained_levels_event -= update_counter_progress;
		}
	}
	//============================================================================
	#endregion
}
