/*
 * Completes when BonusManager reports that a bonus of the configured type has finished being used.
 * The handler is registered on start or resume, and removed on completion or skip. The indicator
 * handling comes from MissionWithIndicator.
 */
using System;
using UnityEngine;

public class UsePowerMission : MissionWithIndicator
{
    [HideInInspector]
    [SerializeField]
    private BonusManager.BonusTypes m_power_to_use = BonusManager.BonusTypes.BONUS_NONE;

    protected override bool start_or_resume_mission(Action end_mission_callback, Action update_mission_callback)
    {
        base.start_or_resume_mission(end_mission_callback, update_mission_callback);

        BonusManager bonus_manager = BonusManager.get_instance();
        if (bonus_manager)
        {
            // This returns true only when a BonusManager exists to register with.
            bonus_manager.register_bonus_finished_using_handler(new BonusManager.BonusCallback(on_bonus_used));
            return true;
        }
        return false;
    }
    public void on_bonus_used(BonusManager.BonusTypes bonus_type)
    {
        if(bonus_type == m_power_to_use)
        {
            // Any finished bonus of the matching type completes the mission in one step.
            m_current_amount = m_completion_amount;
            update_mission_callback();
            remove_mission_callbacks();
            end_mission();
        }
    }

    public override void remove_mission_callbacks()
    {
        BonusManager bonus_manager = BonusManager.get_instance();
        if (bonus_manager)
        {
            bonus_manager.unregister_bonus_finished_using_handler(new BonusManager.BonusCallback(on_bonus_used));
        }
    }

    public override void skip_mission()
    {
        remove_mission_callbacks();
        // The handler is removed first, and then the base skip disables the indicator.
        base.skip_mission();
    }
}
