/*
 * Shows a MissionIndicator while the mission runs. The indicator is enabled on start or resume,
 * with an error logged if none is assigned, and disabled on skip or end.
 */
using System;
using UnityEngine;

public abstract class MissionWithIndicator : MissionBase
{
    [HideInInspector]
    [SerializeField]
    protected MissionIndicator m_mission_indicator;

    protected override bool start_or_resume_mission(Action end_mission_callback, Action update_mission_callback)
    {
        base.start_or_resume_mission(end_mission_callback, update_mission_callback);

        if (m_mission_indicator)
        {
            m_mission_indicator.enable();
        }
        else
        {
            Debug.LogError("m_mission_indicator is null in mission " + m_mission_id);
        }

        // This returns false whether or not the indicator exists, leaving the result to
        // subclasses.
        return false;
    }

    public override void skip_mission()
    {
        if(m_mission_indicator)
        {
            m_mission_indicator.disable();
        }
    }

    protected override void end_mission()
    {
        // The indicator is turned off before the base end runs its callbacks and rewards.
        if(m_mission_indicator != null)
        {
            m_mission_indicator.disable();
        }
        base.end_mission();
    }
}
