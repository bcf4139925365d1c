using UnityEngine;

public class MissionSystemPrizeClaw : MissionSystemBase
{
	const int PREVIOUS_NON_TUTORIAL_MISSION_START_INDEX = 6;
	const int TUTORIAL_MISSION_LIST_INDEX = 0;

    public static MissionSystemPrizeClaw get_instance_prize_claw()
    {
        return MissionSystemBase.get_instance() as MissionSystemPrizeClaw;
    }

    protected override void update_version(float old_version)
    {
        // The version is written first, so the conversion runs at most once.
        SaveSystem.set_float("Mission::version", MISSION_VERSION);

        if(SaveSystem.has_key("MissionManager::INSTANCE_DATA_VERSION"))
        {
            // Convert save to new system
            SaveSystem.delete_key("MissionManager::INSTANCE_DATA_VERSION");
            SaveSystem.delete_key("MissionManager::global_mission_id");
            UnityHelper.delete_bitarray_with_prefix("MissionManager::global_completion_status_");

            // Convert for experimental mission loop
            if (SaveSystem.get_int("MissionManager::scene_" + 0 + "::normal_mission_id", 0) >= PREVIOUS_NON_TUTORIAL_MISSION_START_INDEX) 
            {
                // if the player had progressed passed the tutorial in the last version, skip it
                if(m_mission_loop[TUTORIAL_MISSION_LIST_INDEX].is_tutorial_mission_list())
					m_mission_loop[TUTORIAL_MISSION_LIST_INDEX].disable_list();

                // Loading the save data is done upon opening the machine, so this can only apply to the machine the player was previously on
                SaveSystem.set_int("GML_" + (Mathf.Abs(GameBase.get_scene_number_static() - 1)) + "_" + TUTORIAL_MISSION_LIST_INDEX + "::idx", int.MaxValue);
            }

			// The old format kept data for scenes 0 and 1, so the keys are removed for both.
			for(int i = 0; i < 2; i++)
			{
            SaveSystem.delete_key("MissionManager::scene_" + i + "::normal_mission_id");
            SaveSystem.delete_key("MissionManager::scene_" + i + "::prerequisite_mission");
            SaveSystem.delete_key("MissionManager::scene_" + i + "::num_times_missions_reset");
            UnityHelper.delete_bitarray_with_prefix("MissionManager::scene_" + i + "::normal_completion_status_");
            UnityHelper.delete_bitarray_with_prefix("MissionManager::scene_" + i + "::prereq_completion_status_");
			}
        }
    }
}
