/*
 * Achievement that counts toward a target. Subclasses feed amounts from game events into
 * update_counter_progress, which clamps the count, reports percent progress to GameCircle on the
 * gated platform and calls on_complete once the target is reached. Progress and the achieved flag
 * are saved under keys built from prefix and name, and loading calls init so subclasses subscribe
 * again.
 */
using UnityEngine;

public abstract class CounterAchievement : Achievement
{
	#region Properties
    public int TargetProgress
    {
        get { return m_target_progress; }
    }
	public int CurrentProgress
	{
		get { return m_current_progress; }
	}
	#endregion

	#region Serialized data

	[SerializeField]
	protected int m_target_progress = 1;
	
	#endregion
	
	#region Instance data

	protected int m_current_progress = 0;
	
	#endregion

	#region Instanced methods

	//============================================================================
	protected void update_counter_progress(int amount)
    {
        // Kept within 0 and the target: target 10, current 8, amount 5 gives min(10,13)=10 and
        // completes it. A negative amount lowers progress but not below 0.
        m_current_progress = Mathf.Min(m_target_progress, m_current_progress + amount);
        m_current_progress = Mathf.Max(0, m_current_progress);
        // A target below 1 counts as achieved on any update.
        m_achieved = m_current_progress == m_target_progress || m_target_progress < 1;

		float progress = 0.0f;

		if(m_achieved)
		{
			progress = 100.0f;
		}
		else
		{
			// For example 3 of 8 gives 37.5.
			progress = ((float)m_current_progress / (float)m_target_progress) * 100.0f;
		}

		if(Platforms.IsAmazon && !Platforms.IsAmazonUnlocked)
		{
	        GameCircle.updateAchievementProgress(m_game_circle_id, progress);
		}
        if (m_achieved)
        {
            // on_complete runs on each update made while achieved, not only the first.
            on_complete();
        }
    }

    //============================================================================
	public override void save_instance_data(string key_prefix = null)
    {
        if (key_prefix == null)
            key_prefix = string.Empty;
        // Keys are prefix + name + suffix, so two achievements with the same name share saved
        // values.
        SaveSystem.set_int(key_prefix + m_name + "_current_progress", m_current_progress);
        SaveSystem.set_int(key_prefix + m_name + "_achieved", m_achieved ? 1 : 0);
    }

    //============================================================================
	public override void load_instance_data(string key_prefix = null)
    {
        if (key_prefix == null)
            key_prefix = string.Empty;
        m_current_progress = SaveSystem.get_int(key_prefix + m_name + "_current_progress", 0);
        m_achieved = SaveSystem.get_int(key_prefix + m_name + "_achieved", 0) == 1 ? true : false;
        // init runs after the restore so subclasses see the loaded progress and achieved flag.
        init();
    }

	#endregion
}
