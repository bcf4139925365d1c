/*
 * Completes a mission when the player buys a shop item of the configured unlock type. Starting
 * points the UI at that shop panel, registers a purchase delegate on the shop screen and pulses
 * matching buy buttons. A matching purchase fills the progress, shows an optional help tip,
 * removes the delegate and pulse, and ends the mission. Skipping removes the delegate and pulse as
 * well.
 */
using UnityEngine;

public class BuyItemMission : MissionWithIndicator
{
    [HideInInspector] [SerializeField] ShopItemUnlocked.UnlockTypes m_shop_item_bought;
    ShopScreen m_shop_screen_ref;

    [HideInInspector]
    [SerializeField] HelpTipItem.HelpItemTypes m_help_tip_to_display_upon_completion = HelpTipItem.HelpItemTypes.NONE;

    /// <summary>
    /// Returns false without touching the base mission when prerequisites are unmet.
    /// </summary>
    protected override bool start_or_resume_mission(System.Action end_mission_callback, System.Action update_mission_callback)
    {
        if(!has_met_prerequisites())
        {
            return false;
        }

        base.start_or_resume_mission(end_mission_callback, update_mission_callback);

        GameUIManager ui_manager = GameUIManager.get_instance();
        if(ui_manager)
        {
            // The shop screen is looked up once and kept, so remove_mission_callbacks can
            // unregister from the same screen later.
            if(m_shop_screen_ref == null)
            {
                m_shop_screen_ref = ui_manager.get_shop_screen();
            }
            ui_manager.set_shop_panel_to_go_to(m_shop_item_bought);
        }
        if(m_shop_screen_ref)
        {
            m_shop_screen_ref.register_shop_item_purchased_delegate(shop_item_purchased);
            m_shop_screen_ref.pulse_buy_buttons_of_type(m_shop_item_bought);
        }

        return true;
    }

    public ShopItemUnlocked.UnlockTypes get_shop_item_unlock_type()
    {
        return m_shop_item_bought;
    }

    private void resolve_mission()
    {
        GameUIManager ui_manager = GameUIManager.get_instance();
        if(ui_manager)
        {
            ui_manager.set_shop_panel_to_go_to(ShopItemUnlocked.UnlockTypes.UNLOCK_NONE);

            if(m_help_tip_to_display_upon_completion != HelpTipItem.HelpItemTypes.NONE)
            {
                ui_manager.display_help_message(m_help_tip_to_display_upon_completion);
            }
        }

        // Filling the amount before the update callback makes listeners see full progress.
        m_current_amount = m_completion_amount;
        update_mission_callback();

        // Callbacks are removed before end_mission, so no further purchase reaches this mission.
        remove_mission_callbacks();
        end_mission();
    }

    public override void remove_mission_callbacks()
    {
        if(m_shop_screen_ref)
        {
            m_shop_screen_ref.unregister_shop_item_purchased_delegate(shop_item_purchased);
            m_shop_screen_ref.stop_pulse_buy_buttons_of_type(m_shop_item_bought);
        }
    }

    /// <summary>
    /// Buy missions never report locked, so pick_random_mission's loop never steps over them.
    /// </summary>
    public override bool is_mission_locked()
    {
        return false;
    }

    public override void skip_mission()
    {
        remove_mission_callbacks();
        base.skip_mission();
    }

    void shop_item_purchased(ShopItem shop_item)
    {
        // Purchases of other unlock types are ignored and the mission stays active.
        if(m_shop_item_bought == shop_item.get_unlock_type())
        {
            resolve_mission();
        }
    }
}
