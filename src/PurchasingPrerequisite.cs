/*
 * Limits how many shop items of one unlock type the player is steered toward buying. init collects
 * the shop buttons of that type that have no collection set and sorts them by cost.
 * is_prerequisite_met recounts purchases against the maximum, then takes the priciest item the
 * player's level has unlocked. It is met only if that item is unpurchased, no item of the same
 * unlock level is bought, and the player can afford it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PurchasingPrerequisite : MissionPrerequisite
{
    [SerializeField] ShopItemUnlocked.UnlockTypes m_shop_item_type = ShopItemUnlocked.UnlockTypes.UNLOCK_CLAW;
    [SerializeField] int m_max_number_of_items_purchased = 2;

    List<ShopItem> m_shop_items = new List<ShopItem>();

    int m_number_of_items_purchased = 0;

    /// <summary>
    /// The item list is built here, so is_prerequisite_met stays false until init has run with a
    /// shop screen present.
    /// </summary>
    public override void init(MissionBase mission_ref)
    {
        if(GameUIManager.get_instance() && GameUIManager.get_instance().get_shop_screen())
        {
            ShopItem[] shop_buttons = GameUIManager.get_instance().get_shop_screen().get_shop_buttons();
            if(shop_buttons != null)
            {
                for(int i = 0; i < shop_buttons.Length; i++)
                {
                    if(shop_buttons[i].get_unlock_type() == m_shop_item_type && !shop_buttons[i].has_collection_set_attached())
                    {
                        m_shop_items.Add(shop_buttons[i]);
                    }
                }
            }
        }

        if(m_shop_items.Count > 1)
        {
            // sort based on cost
            m_shop_items.Sort((ShopItem x, ShopItem y) => { return x.get_currency_cost().CompareTo(y.get_currency_cost()); });
        }
        base.init(mission_ref);
    }

    public override bool is_prerequisite_met()
    {
        if(m_shop_items == null || m_shop_items.Count == 0)
        {
            return false;
        }

        Player player = Player.get_instance();
        GameUIManager ui_manager = GameUIManager.get_instance();
        if(player == null || ui_manager == null)
        {
            return false;
        }

        ShopScreen shop_screen = ui_manager.get_shop_screen();
        if(shop_screen == null)
        {
            return false;
        }

        // Once an earlier call counted the maximum, the count is never reset again, so the
        // prerequisite stays unmet for this instance's life.
        if(m_number_of_items_purchased >= m_max_number_of_items_purchased)
            return false;

        // Recounted from zero on each call; reaching the maximum mid-count returns false, e.g. max
        // 2 with two bought items.
        m_number_of_items_purchased = 0;
        for(int i = 0; i < m_shop_items.Count; i++)
        {
            if(m_shop_items[i].is_item_purchased())
            {
                if(++m_number_of_items_purchased >= m_max_number_of_items_purchased)
                    return false;
            }
        }
        
        int player_level = player.get_current_level();
        int bonus_currency = player.get_current_bonus_currency();

        // Walks from the most expensive item down and settles on the first with a positive unlock
        // level the player has reached. Example: costs 100, 200, 300 at levels 2, 5, 5, player
        // level 6, nothing bought, 250 currency: the 300 item is chosen, its peers are unbought,
        // and 250 < 300 gives false.
        for(int i = m_shop_items.Count - 1; i >= 0; i--)
        {
            if(m_shop_items[i].get_level_item_unlocks() > 0 && player_level >= m_shop_items[i].get_level_item_unlocks())
            {
                if(!m_shop_items[i].is_item_purchased())
                {
                    List<ShopItem> same_level_items = get_same_level_shop_items(m_shop_items, m_shop_items[i].get_level_item_unlocks());
                    for(int j = 0; j < same_level_items.Count; j++)
                    {
                        if(same_level_items[j].is_item_purchased())
                        {
                            return false;
                        }
                    }

                    return bonus_currency >= m_shop_items[i].get_currency_cost();
                }
                else
                {
                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns every item whose unlock level equals target as one contiguous run; the search relies
    /// on the cost-sorted list also being ordered by unlock level. An absent level gives an empty
    /// list.
    /// </summary>
    List<ShopItem> get_same_level_shop_items(List<ShopItem> shop_items, int target)
    {
        List<ShopItem> return_list = new List<ShopItem>();

        int lowerBound = 0;
        int upperBound = shop_items.Count - 1;

        // Binary search for one item inside of the loop. Much quicker
        int binary_index = 0;
        while (lowerBound <= upperBound)
        {
            binary_index = (lowerBound + upperBound) / 2;
            if (target < shop_items[binary_index].get_level_item_unlocks())
                upperBound = binary_index - 1;
            else if (target > shop_items[binary_index].get_level_item_unlocks())
                lowerBound = binary_index + 1;
            else
            {
                break;
            }
        }
        if(lowerBound > upperBound)
            return return_list;

        // From there, go upwards and downwards until the level unlock amount does not match up

        // look downwards first
        int upperBoundHolder = binary_index;
        // Narrows lowerBound to the first index whose level is not below target. Example: levels
        // 2, 5, 5, 5, 8 with target 5 end with lowerBound 1.
        while (lowerBound <= upperBoundHolder)
        {
            int tempBound = (lowerBound + upperBoundHolder) / 2;
            if (shop_items[tempBound].get_level_item_unlocks() < target)
                lowerBound = tempBound + 1;
            else
                upperBoundHolder = tempBound - 1;
        }

        // look upwards second
        int lowerBoundHolder = binary_index;
        // Narrows upperBound to the last index whose level is not above target; the same example
        // ends with upperBound 3, so indices 1 to 3 are returned.
        while (lowerBoundHolder <= upperBound)
        {
            int tempBound = (lowerBoundHolder + upperBound) / 2;
            if (target < shop_items[tempBound].get_level_item_unlocks())
                upperBound = tempBound - 1;
            else
                lowerBoundHolder = tempBound + 1;
        }

        for (int i = lowerBound; i <= upperBound; i++)
        {
            return_list.Add(shop_items[i]);
        }

        return return_list;
    }
}
