/*
 * Counter achievement advanced by the shop screen's buy event for one configured unlock type. It
 * subscribes in init and unsubscribes on completion or on quit, looking up the UI manager and shop
 * screen each time and skipping the step when either is absent.
 */
using UnityEngine;

public class BuyShopItemAchievement : CounterAchievement
{
	#region Serialized Data

	[SerializeField]
	private ShopItemUnlocked.UnlockTypes m_shop_item_type_to_buy = ShopItemUnlocked.UnlockTypes.UNLOCK_SIZE;
	
	#endregion

	#region Inherited Methods

	//============================================================================
	protected override void init()
	{
		if(GameUIManager.get_instance())
        {
            ShopScreen shopScreen = GameUIManager.get_instance().get_shop_screen();

            if (shopScreen)
            {
				// init runs from load_instance_data, so this subscribes on every load; the amount
				// each buy event passes goes straight into update_counter_progress.
				shopScreen.register_on_buy_shop_item_event(update_counter_progress, m_shop_item_type_to_buy);
            }
         }
	}

	//============================================================================
	protected override void on_complete()
	{
		if(GameUIManager.get_instance())
		{
			ShopScreen shopScreen = GameUIManager.get_instance().get_shop_screen();
			
			if (shopScreen)
			{
				shopScreen.unregister_on_buy_shop_item_event(update_counter_progress, m_shop_item_type_to_buy);
			}
		}
		// The icon loads after unsubscribing, and only on the gated platform.
		load_completed_icon();
    }

	//============================================================================
	public override void on_application_quit ()
	{
		if(GameUIManager.get_instance())
		{
			ShopScreen shopScreen = GameUIManager.get_instance().get_shop_screen();
			
			if (shopScreen)
			{
				shopScreen.unregister_on_buy_shop_item_event(update_counter_progress, m_shop_item_type_to_buy);
			}
		}
	}

	#endregion
}
