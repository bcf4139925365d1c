/*
 * Counter achievement that adds one per ended mission. A parameterless wrapper fits the mission
 * system's delegate to update_counter_progress; it subscribes only while not achieved and
 * unsubscribes on completion or quit.
 */
using UnityEngine;

public class MissionCompleteAchievement : CounterAchievement
{
	#region Inherited Methods

	//============================================================================
	protected override void init()
	{
		if(!m_achieved)
		{
			MissionSystemBase missionSystem = MissionSystemBase.get_instance();
			if(missionSystem)
			{
				// The delegate takes no arguments, so C# binds the parameterless private overload
				// here and in both removals below.
				missionSystem.m_mission_ended_delegate += update_counter_progress;
			}
		}
	}

	//============================================================================
	protected override void on_complete()
	{
		MissionSystemBase missionSystem = MissionSystemBase.get_instance();
		if(missionSystem)
		{
			missionSystem.m_mission_ended_delegate -= update_counter_progress;
		}
		load_completed_icon();
    }

	//============================================================================
	public override void on_application_quit ()
	{
		MissionSystemBase missionSystem = MissionSystemBase.get_instance();
		if(missionSystem)
		{
			missionSystem.m_mission_ended_delegate -= update_counter_progress;
		}
	}

	#endregion

	#region Private Methods

	//============================================================================
	private void update_counter_progress()
	{
		// Each ended mission counts as one, so a target of N needs N ended missions.
		update_counter_progress(1);
	}

	#endregion
}
