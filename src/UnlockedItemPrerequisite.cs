/*
 * Met when the shop screen holds any button of the configured unlock type that is neither
 * level-locked nor purchased; a missing UI manager, shop screen or button array counts as unmet.
 */
using UnityEngine;

public class UnlockedItemPrerequisite : MissionPrerequisite
{
    [SerializeField] ShopItemUnlocked.UnlockTypes m_shop_item_type;

    public override bool is_prerequisite_met()
    {
        GameUIManager ui_manager = GameUIManager.get_instance();
        if(ui_manager)
        {
            ShopScreen shop_screen = ui_manager.get_shop_screen();
            if(shop_screen)
            {
                ShopItem[] shop_buttons = shop_screen.get_shop_buttons();
                if(shop_buttons != null)
                {
                    for(int i = 0; i < shop_buttons.Length; i++)
                    {
                        // The first qualifying button ends the search with true.
                        if(shop_buttons[i].get_unlock_type() == m_shop_item_type && !shop_buttons[i].is_item_level_locked() && !shop_buttons[i].is_item_purchased())
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }
}
