/*
 * Holds the per-level table that sets how much XP each level needs and what reward it grants, and
 * applies those rewards on request. activate_level_effect reads a level's entry and pays out
 * coins, grabs, energy or max energy through the player or BonusManager, or spawns a prize or
 * puzzle piece. It then may activate the second machine and fires store-unlock messages queued for
 * the following level. Those messages are queued beforehand through register_level_item_unlocks,
 * which lazily builds one slot per table level. The level cap is simply the table length.
 */
using System;
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Claimed by the first Awake; later instances only log an error.
    /// </summary>
    private static LevelManager s_instance = null;

    /// <summary>
    /// SIZE equals the count of the values before it and sizes the display hookup array.
    /// </summary>
    public enum LevelUpRewards
    {
        COINS,
        GRABS,
        ENERGY,
        MAX_ENERGY,
        SPAWN_A_PRIZE,
        SPAWN_A_PUZZLE_PIECE,
        UNLOCK_MACHINE_TWO,
        MAX_LEVEL,

        SIZE
    }

    /// <summary>
    /// One entry per level: the reward type, the XP needed to advance, and the amount used by the
    /// count-based rewards.
    /// </summary>
    [Serializable]
    private class LevelUpInfo
    {
        public LevelManager.LevelUpRewards level_reward_bonus = LevelManager.LevelUpRewards.COINS;
        public float xp_to_next_level = 1.0f;
        public int amount_gained_if_applicable = 1;
    }

    /// <summary>
    /// Pairs a reward type with its display sprite; get_bonus_icon uses the first entry whose type
    /// matches.
    /// </summary>
    [Serializable]
    private class LevelUpItemInfo
    {
        public LevelManager.LevelUpRewards level_reward_bonus = LevelManager.LevelUpRewards.COINS;
        public PackedSprite display_sprite = null;
    }

    [SerializeField]
    private LevelUpInfo[] m_level_up_info = new LevelUpInfo[1];

    [SerializeField]
    private LevelUpItemInfo[] m_level_up_display_hookups = new LevelUpItemInfo[(int)LevelUpRewards.SIZE];


    /// <summary>
    /// Index i holds the handlers that fire when level i + 1 is reached.
    /// </summary>
    public UnlockedItemMessage[] m_level_items_unlock = null;
    /// <summary>
    /// The flags stop each unlock type from adding its handler to the event more than once per
    /// level.
    /// </summary>
    public class UnlockedItemMessage
    {
        public bool m_have_registered_for_claw = false;
        public bool m_have_registered_for_joystick = false;
        public bool m_have_registered_for_background = false;
        public bool m_have_registered_for_machine = false;
        public System.Action m_item_unlocked_event = null;
    }

    public void Awake()
    {
        if (!s_instance)
        {
            s_instance = this;
        }
        else
        {
            Debug.LogError("More than one LevelManager in scene!");
        }
    }

    public static LevelManager get_instance()
    {
        return s_instance;
    }

    public void init()
    {
       
    }

    /// <summary>
    /// Example: registering level 3 with UNLOCK_CLAW adds display_unlock_claw_message to slot 2. A
    /// second identical call finds the flag set and adds nothing, and unlock types without a branch
    /// leave the slot unchanged.
    /// </summary>
    public void register_level_item_unlocks(int level, ShopItemUnlocked.UnlockTypes unlock_type)
    {
        if( m_level_items_unlock == null )
        {
            // Sized from m_level_up_info on the first call, so the level table decides how many
            // levels can queue messages.
            m_level_items_unlock = new UnlockedItemMessage[m_level_up_info.Length];
            for( int i = 0; i < m_level_items_unlock.Length; ++i )
            {
                m_level_items_unlock[i] = new UnlockedItemMessage();
            }
        }
        
        if (MathHelper.within(level - 1, 0, m_level_items_unlock.Length))
        {
            if( unlock_type == ShopItemUnlocked.UnlockTypes.UNLOCK_CLAW )
            {
                if( !m_level_items_unlock[level - 1].m_have_registered_for_claw )
                {
                    m_level_items_unlock[level - 1].m_have_registered_for_claw = true;
                    m_level_items_unlock[level - 1].m_item_unlocked_event += this.display_unlock_claw_message;
                }
            }
            else if( unlock_type == ShopItemUnlocked.UnlockTypes.UNLOCK_JOYSTICK )
            {
                if( !m_level_items_unlock[level - 1].m_have_registered_for_joystick )
                {
                    m_level_items_unlock[level - 1].m_have_registered_for_joystick = true;
                    m_level_items_unlock[level - 1].m_item_unlocked_event += this.display_unlock_joystick_message;
                }
            }
            else if( unlock_type == ShopItemUnlocked.UnlockTypes.UNLOCK_BACKGROUND )
            {
                if( !m_level_items_unlock[level - 1].m_have_registered_for_background )
                {
                    m_level_items_unlock[level - 1].m_have_registered_for_background = true;
                    m_level_items_unlock[level - 1].m_item_unlocked_event += this.display_unlock_background_message;
                }
            }
            else if( unlock_type == ShopItemUnlocked.UnlockTypes.UNLOCK_MACHINE_FRAMES )
            {
                if( !m_level_items_unlock[level - 1].m_have_registered_for_machine )
                {
                    m_level_items_unlock[level - 1].m_have_registered_for_machine = true;
                    m_level_items_unlock[level - 1].m_item_unlocked_event += this.display_unlock_machine_message;
                }
            }
        }
    }

    public int get_level_cap()
    {
        return this.m_level_up_info.Length;
    }

    public float get_xp_to_next( int current_level )
    {
        // The level itself is range-checked here against 1 and length + 1, instead of level - 1
        // against 0 and length as elsewhere; failing levels log an error and return 0.
        if( !MathHelper.within( current_level, 1, this.m_level_up_info.Length + 1 ) )
        {
            Debug.LogError("current level, " + current_level + ", is out of bounds");
            return 0;
        }

        return this.m_level_up_info[current_level - 1].xp_to_next_level;
    }

    public PackedSprite get_bonus_icon( int level )
    {
        // Looks up the level's reward type, then the first hookup with that type; returns null if
        // none matches or the level fails the range check.
        if (MathHelper.within(level - 1, 0, this.m_level_up_info.Length) )
        {
            foreach( LevelUpItemInfo info in this.m_level_up_display_hookups )
            {
                if( this.m_level_up_info[level - 1].level_reward_bonus == info.level_reward_bonus )
                {
                    return info.display_sprite;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// level selects the table entry applied; the second-machine check and the unlock messages use
    /// level + 1.
    /// </summary>
    public void activate_level_effect( Player player_ref, int level )
    {
        // Shared by the two energy cases.
        BonusManager bonus_manager = null;
        if( MathHelper.within( level - 1, 0, this.m_level_up_info.Length ) )
        {
            switch( this.m_level_up_info[level - 1].level_reward_bonus )
            {
                case LevelUpRewards.COINS:
                    // Player-based rewards and their messages are skipped when no player is given.
                    if( player_ref )
                    {
                        player_ref.change_current_bonus_currency(this.m_level_up_info[level - 1].amount_gained_if_applicable, false, false, "LevelReward", string.Empty);
                        MessageManager.display_message_static( MessageManager.MessageTypes.MSG_EXTRA_COINS );
                    }
                    break;
                case LevelUpRewards.GRABS:
                    if( player_ref )
                    {
                        player_ref.increment_current_consumable(this.m_level_up_info[level - 1].amount_gained_if_applicable, false, Player.GrabRewardType.LevelUp);
                        MessageManager.display_message_static( MessageManager.MessageTypes.MSG_EXTRA_GRABS );
                    }
                    break;
                case LevelUpRewards.ENERGY:
                    bonus_manager = BonusManager.get_instance();
                    if( bonus_manager )
                    {
                        bonus_manager.increment_energy(this.m_level_up_info[level - 1].amount_gained_if_applicable);
                        MessageManager.display_message_static( MessageManager.MessageTypes.MSG_BONUS_ENERGY );
                    }
                    break;
                case LevelUpRewards.MAX_ENERGY:
                    bonus_manager = BonusManager.get_instance();
                    if( bonus_manager )
                    {
                        bonus_manager.increment_energy_maximum(this.m_level_up_info[level - 1].amount_gained_if_applicable);
                        MessageManager.display_message_static( MessageManager.MessageTypes.MSG_ENERGY_MAX_INCREASE );
                    }
                    break;
                // Spawn rewards show no message here and do not use amount_gained_if_applicable.
                case LevelUpRewards.SPAWN_A_PRIZE:
                {
                    CollectionSetManager collection_manager = CollectionSetManager.get_instance();
                    if( collection_manager )
                    {
                        collection_manager.create_random_prize( false, false );
                    }
                    break;
                }
                case LevelUpRewards.SPAWN_A_PUZZLE_PIECE:
                {
                    PuzzleManager puzzle_manager = PuzzleManager.get_instance();
                    if( puzzle_manager )
                    {
                        puzzle_manager.spawn_puzzle_piece(false);
                    }
                    break;
                }
            }

            // Example: if SPACE_MACHINE_UNLOCK_LEVEL holds 5, applying level 4's entry activates
            // the second machine.
            if (level + 1 == ABVariables.SPACE_MACHINE_UNLOCK_LEVEL.Value)
            {
                GameClawz game = (GameClawz)GameBase.get_instance();
                if (game)
                {
                    game.activate_second_machine();
                }
            }

            // Fires the messages registered for the level just reached, stored in slot level.
            this.display_store_item_unlocked(level + 1);
        }
    }
    
    private void display_unlock_claw_message()
    {
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_NEW_CLAW_AVAILABLE);
    }

    private void display_unlock_background_message()
    {
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_NEW_FRAME_AVAILABLE);
    }

    private void display_unlock_joystick_message()
    {
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_NEW_JOYSTICK_AVAILABLE);
    }

    private void display_unlock_machine_message()
    {
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_NEW_MACHINE_ITEM_AVAILABLE);
    }

    private void display_store_item_unlocked( int level )
    {
        // Does nothing before any registration, for a rejected level, or when no handler was
        // added; otherwise each queued handler runs in the order it was added.
        if (this.m_level_items_unlock != null
         && MathHelper.within(level - 1, 0, this.m_level_items_unlock.Length)
         && this.m_level_items_unlock[level - 1].m_item_unlocked_event != null)
        {
            this.m_level_items_unlock[level - 1].m_item_unlocked_event();
        }
    }

};
