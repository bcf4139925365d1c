/*
 * Counter achievement advanced by item-collected events for one configured item type; it
 * subscribes only while not achieved and unsubscribes on completion or on quit.
 */
using UnityEngine;

public class ItemCollectionAchievement : CounterAchievement
{
	#region Serialized Data

	[SerializeField]
	private ItemBase.ItemType m_item_type = ItemBase.ItemType.ITEM_SIZE;
	
	#endregion

	#region Inherited Methods

	//============================================================================
	protected override void init()
	{
		// init runs from load_instance_data, so an achievement restored as achieved never
		// subscribes.
		if(!m_achieved)
		{
			ItemBase.register_on_item_collected_event(update_counter_progress, m_item_type);
		}
	}

	//============================================================================
	protected override void on_complete()
	{
		// Register and unregister use the same handler and type, so the removal matches the
		// earlier registration.
		ItemBase.unregister_on_item_collected_event(update_counter_progress, m_item_type);
		load_completed_icon();
    }

	//============================================================================
	public override void on_application_quit ()
	{
		ItemBase.unregister_on_item_collected_event(update_counter_progress, m_item_type);
	}

	#endregion
}
