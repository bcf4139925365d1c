/*
 * Counter achievement advanced by bonus-used events for one configured bonus type. It subscribes
 * only while not achieved and unsubscribes on completion or quit, looking up BonusManager each
 * time and skipping the step when it is absent.
 */
using UnityEngine;

public class UsePowerAchievement : CounterAchievement
{
	#region Serialized Data

	/// <summary>
	/// The same type is passed to register and unregister, so the removal matches the registration.
	/// </summary>
	[SerializeField]
	private BonusManager.BonusTypes m_bonus_type = BonusManager.BonusTypes.BONUS_SIZE;
	
	#endregion

	#region Inherited Methods
	//============================================================================
	protected override void init()
	{
		if(!m_achieved)
		{
			BonusManager bonusManager = BonusManager.get_instance();
			if(bonusManager)
			{
				bonusManager.register_on_bonus_used_event(update_counter_progress, m_bonus_type);
			}
		}
	}

	//============================================================================
	protected override void on_complete()
	{
		BonusManager bonusManager = BonusManager.get_instance();
		if(bonusManager)
		{
			bonusManager.unregister_on_bonus_used_event(update_counter_progress, m_bonus_type);
		}
		// The icon loads after unsubscribing, and only on the gated platform.
		load_completed_icon();
    }

	//============================================================================
	public override void on_application_quit ()
	{
		BonusManager bonusManager = BonusManager.get_instance();
		if(bonusManager)
		{
			bonusManager.unregister_on_bonus_used_event(update_counter_progress, m_bonus_type);
		}
	}

	#endregion
}
