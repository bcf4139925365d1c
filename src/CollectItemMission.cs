/*
 * Counts collected items toward a mission goal, filtered by a configured item type, and for prizes
 * only those from one collection set. init_mission swaps the serialized set for the manager's
 * matching instance, and a fresh start_mission spawns a puzzle piece for puzzle missions before
 * the base start runs. start_or_resume_mission fills the game's mission-specific item queue and
 * subscribes to the static item-acquired event. Each matching pickup goes through
 * increment_mission, which unsubscribes and ends the mission once the completion amount is
 * reached. Skipping must also unsubscribe, because the handler is static-event bound.
 */
using System;
using UnityEngine;

public class CollectItemMission : MissionBase
{
    [SerializeField]
    [HideInInspector]
    private CollectionSet m_collection_set;

    [HideInInspector]
    [SerializeField]
    private ItemBase m_puzzle_piece_prefab;

    [HideInInspector]
    [SerializeField]
    private ItemBase.ItemType m_collection_item_type = ItemBase.ItemType.ITEM_PRIZE;

    public override void init_mission()
    {
        base.init_mission();
        // Only prize missions with a set do the lookup. If the manager returns null, the field
        // becomes null and every later prize-set check is skipped.
        if(m_collection_item_type == ItemBase.ItemType.ITEM_PRIZE && m_collection_set != null)
        {
            CollectionSetManager collection_manager = CollectionSetManager.get_instance();
            if(collection_manager != null)
            {
                m_collection_set = collection_manager.find_collection_set(m_collection_set);
            }
        }
    }

    public override bool start_mission(Action end_mission_callback, Action update_mission_callback)
    {
        // This runs only on a fresh start. resume_mission goes straight to
        // start_or_resume_mission, so a resumed puzzle mission spawns no piece.
        if(m_collection_item_type == ItemBase.ItemType.ITEM_PUZZLE && m_puzzle_piece_prefab != null)
        {
            PuzzleManager manager = PuzzleManager.get_instance();
            if (manager != null)
            {
                manager.spawn_specific_puzzle_piece(m_puzzle_piece_prefab.get_item_identifier(), m_puzzle_piece_prefab.get_collection_identifier());
            }
        }
        return base.start_mission(end_mission_callback, update_mission_callback);
    }

    protected override bool start_or_resume_mission(Action end_mission_callback, Action update_mission_callback)
    {
        // The base stores the callbacks and returns false. That result is ignored here, so this
        // override returns true on every path.
        base.start_or_resume_mission(end_mission_callback, update_mission_callback);
        if (m_collection_item_type == ItemBase.ItemType.ITEM_PRIZE && m_collection_set != null)
        {
            // The queue gets one entry per item still needed. For example, completion 5 and
            // current 2 give 3 entries of this set's identifier.
            populate_mission_specific_queue(m_collection_set.get_identifier(), m_collection_item_type);
        }
        else if (m_collection_item_type == ItemBase.ItemType.ITEM_SPECIAL_ITEM)
        {
            // Special items are queued with -1 in place of a set identifier, using the same
            // remaining count.
            populate_mission_specific_queue(-1, m_collection_item_type);
        }

        // Each call adds one more subscription, and remove_mission_callbacks removes one. If this
        // runs twice without a removal, each pickup is counted twice.
        ItemBase.on_item_acquired_event += new Action<ItemBase>(on_item_acquired_listener);
        return true;
    }

    private void on_item_acquired_listener(ItemBase item)
    {
        // A prize mission whose set is null falls through to the else branch, which then counts
        // any prize.
        if(m_collection_item_type == ItemBase.ItemType.ITEM_PRIZE && m_collection_set != null)
        {
            if (item.get_item_type() == ItemBase.ItemType.ITEM_PRIZE && item.get_collection_identifier() == m_collection_set.get_identifier())
            {
                increment_mission(1);
            }
        }
        else if(m_collection_item_type == ItemBase.ItemType.ITEM_ALL || m_collection_item_type == item.get_item_type())
        {
            int increment_amount = 1;
            // For coins the item identifier is the amount. For example, identifier 5 with a rank
            // value of 1.5 gives CeilToInt(7.5) = 8, and a multiplier of 2 makes 16.
            if(m_collection_item_type == ItemBase.ItemType.ITEM_COIN)
            {
                increment_amount = item.get_item_identifier();
                PrizeClawManager claw_manager = PrizeClawManager.get_instance();
                if(claw_manager != null && claw_manager.get_current_prize_claw() != null)
                {
                    increment_amount = Mathf.CeilToInt(increment_amount * claw_manager.get_current_coin_increase_rank_value());
                }

                BonusManager bonus_manager = BonusManager.get_instance();
                if (bonus_manager != null)
                {
                    increment_amount *= bonus_manager.get_money_and_xp_multiplier();
                }
            }
            
            increment_mission(increment_amount);
        }
    }

    /// <summary>
    /// Progress can overshoot the completion amount. The update callback runs before the completion
    /// check, so listeners see the final amount before the mission ends.
    /// </summary>
    private void increment_mission(int amount)
    {
        m_current_amount += amount;
        update_mission_callback();
        if(m_current_amount >= m_completion_amount)
        {
            remove_mission_callbacks();
            end_mission();
        }
    }

    private void populate_mission_specific_queue(int item_identifier, ItemBase.ItemType item_type)
    {
        GameClawz game = GameBase.get_instance() as GameClawz;
        if(game != null)
        {
            game.clear_mission_specific_items_queue();
            for(int i = 0; i < m_completion_amount - m_current_amount; i++)
            {
                game.add_item_to_mission_specific_items_queue(item_identifier, item_type);
            }
        }
    }

    public override void remove_mission_callbacks()
    {
        ItemBase.on_item_acquired_event -= new Action<ItemBase>(on_item_acquired_listener);
    }

    public override bool is_mission_locked()
    {
        return m_collection_item_type == ItemBase.ItemType.ITEM_PRIZE && m_collection_set != null && !m_collection_set.is_collection_set_unlocked();
    }

    public override void skip_mission()
    {
        remove_mission_callbacks();
    }

    public override void set_metrics_string()
    {
        m_mission_metrics_string = m_collection_item_type.ToString();
    }
}
