/*
 * Met only while the configured shop item is set, still unpurchased, and affordable from the
 * player's bonus currency; a missing player means unmet.
 */
using UnityEngine;

public class ItemPurchasedPrerequisite : MissionPrerequisite
{
    [SerializeField] ShopItem m_shop_item;

    public override bool is_prerequisite_met()
    {
        Player player = Player.get_instance();
        if(!player)
            return false;

        return m_shop_item && (!m_shop_item.is_item_purchased() && player.get_current_bonus_currency() >= m_shop_item.get_currency_cost());
    }
}
