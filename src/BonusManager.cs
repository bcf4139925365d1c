using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Many fields below are serialized, so their values come from the scene or prefab; the
/// initializers here are only the defaults that inspector values replace.
/// </summary>
public class BonusManager : MonoBehaviour
{
    /// <summary>
    /// Parent whose child BonusItem components become the power bonuses in init; if it is unset,
    /// the power list is empty and init logs an error.
    /// </summary>
    [SerializeField]
    private GameObject m_power_bonus_parent;
    /// <summary>
    /// Parent of the trade-in BonusItem components, collected in init the same way as the power
    /// bonuses.
    /// </summary>
    [SerializeField]
    private GameObject m_tradein_bonus_parent;
    /// <summary>
    /// Inspector table from reward type to icon, read by get_trade_in_icon_for_reward_type.
    /// </summary>
    [SerializeField]
    private TradeInRewardIconPair[] m_tradein_reward_icon_map;
    /// <summary>
    /// Filled in init; every lookup scans it from the end, so if two children share a bonus type
    /// the later one wins.
    /// </summary>
    private BonusItem[] m_power_bonuses; 
    private BonusItem[] m_tradein_bonuses; 
    /// <summary>
    /// Assigned in the inspector instead of found under a parent; init gives each of these a
    /// collection set id of -1.
    /// </summary>
    [SerializeField]
    private BonusItem[] m_special_bonuses;
    private PrizeClawManager m_prize_claw_manager;
    private Player m_player;
    /// <summary>
    /// The bomb currently dropping, ticked by update until it explodes; a second bomb cannot start
    /// meanwhile because activate_bonus refuses a type whose flag is still set.
    /// </summary>
    private BonusBomb m_bomb_in_scene;
    private delegate void bonus_logic_delegate();
    private delegate IEnumerator WaitForInputCoroutineDelegate(GameObject target);
    /// <summary>
    /// Indexed by (int)BonusTypes with BONUS_SIZE slots; a null slot means the type has no effect,
    /// and activate_bonus then returns true without charging energy.
    /// </summary>
    private bonus_logic_delegate[] m_bonus_logic;
    /// <summary>
    /// During init an entry marks a bonus type the scene owns; init_bonus then clears it, and from
    /// then on it means that power is currently running. Phase out and black hole also set each
    /// other's flag, so either one blocks both.
    /// </summary>
    private bool[] m_powers_active;
    [SerializeField]
    private UIProgressBar m_bonus_progress_bar;
    [SerializeField]
    private PackedSprite m_bonus_progress_bar_top;
    /// <summary>
    /// Energy used when a scene has no saved value in load_instance_data.
    /// </summary>
    [SerializeField]
    private int m_starting_energy = 30;
    /// <summary>
    /// Caps only the timed regeneration in update; increment_energy can push m_current_energy above
    /// it.
    /// </summary>
    [SerializeField]
    private int m_max_energy = 50;
    /// <summary>
    /// Float that trails m_current_energy while change_energy animates toward the target; update
    /// copies it over directly when no animation is running.
    /// </summary>
    private float m_current_display_energy = 0f;
    
    /// <summary>
    /// Seconds of in-game time after the first unlocked power before the unused-powers help tip
    /// appears.
    /// </summary>
    private float m_power_unlocked_timer = 300f;
    /// <summary>
    /// Accumulates real frame time; update takes one regen period off it for each energy point
    /// granted.
    /// </summary>
    private float m_energy_timer;
    /// <summary>
    /// Seconds per energy point; the default 6 gives ten points a minute, halved to 3 seconds while
    /// x2 energy runs. Replaced through set_joystick_energy_regen_time.
    /// </summary>
    private float m_joystick_energy_regen_time = 6f;
    private int m_current_energy;
    private bool m_power_unlocked = false;
    private bool m_power_unlocked_used = false;
    private bool m_can_activate_power = true;
    /// <summary>
    /// Count of power buttons that set_button_enabled reported enabled, rebuilt from zero on every
    /// update.
    /// </summary>
    private int m_highest_unlocked_power;
    /// <summary>
    /// True while a change_energy loop is running; later calls then only move m_energy_target_val
    /// and let the running loop follow it.
    /// </summary>
    private bool m_changing_energy = false;
    private int m_energy_target_val = -1;
    /// <summary>
    /// Fraction of the remaining gap the displayed energy closes each frame; 0.05 moves 5% of the
    /// way per frame.
    /// </summary>
    [SerializeField]
    private float m_change_energy_delta_value = 0.05f;
    /// <summary>
    /// Energy already taken by try_spend_energy but not yet settled by decrement_energy_to_spend.
    /// It is saved per scene, and a positive value at load is paid back, so a save made while a
    /// power is still waiting for its trigger does not lose the cost.
    /// </summary>
    private int m_energy_to_spend;
    /// <summary>
    /// One multicast Action per bonus type; handlers receive a count when that bonus fires.
    /// </summary>
    private Dictionary<BonusTypes, Action<int>> m_on_bonus_used_event = new Dictionary<BonusTypes, Action<int>>();

    // STRONG CLAW //
    private ParticleEmitter m_strong_claw_fx;
  
    // MAGNET CLAW //
    private List<MagnetSortableReference> m_magnet_claw_tagged_items = new List<MagnetSortableReference>();
    private ParticleEmitter m_magnet_claw_fx;

    // PHASE OUT //
    private ParticleEmitter m_phase_out_particle_emitter;
    /// <summary>
    /// Duration of the phase out, read from the bonus's first float in phase_out_bonus_init.
    /// </summary>
    private float m_phase_out_length;
    /// <summary>
    /// Seconds left in the phase out, counted down by its coroutine and shown by the UI timer
    /// through get_phase_out_time_remaining.
    /// </summary>
    private float m_phase_out_counter;
    
    // TOSS A PRIZE //
    private int[] m_number_of_items_in_queue = new int[(int)ItemBase.ItemType.ITEM_SIZE];
    /// <summary>
    /// Seconds the toss takes; the flight loop keeps going while elapsed time is at most this.
    /// </summary>
    private const float TOSS_A_PRIZE_DURATION = 1.25f;
    /// <summary>
    /// Peak extra height, in world units, added over the straight path; calc_tragectory also builds
    /// its slopes from this constant.
    /// </summary>
    private const float TOSS_A_PRIZE_HEIGHT = 0.5f;
    /// <summary>
    /// Landing point taken from the toss bonus's first game object in toss_a_prize_bonus_init.
    /// </summary>
    private Transform m_toss_a_prize_destination;

    // LASER SIGHT //
    private Laser m_laser;

    // ANTIGRAVITY //
    private ItemBase m_stored_item;
    /// <summary>
    /// Weight of the item held under anti-gravity, restored to it when the claw returns or drops
    /// it.
    /// </summary>
    private ItemBase.ItemWeight m_stored_item_weight = ItemBase.ItemWeight.LIGHT;

    // SPECIAL ITEMS //
    [SerializeField]
    private int m_special_item_num_extra_energy = 20;
    [SerializeField]
    private int m_special_item_num_coin_shower = 10;
    [SerializeField]
    private float m_special_item_time_between_spawns = 0.25f;
    /// <summary>
    /// Percent chance, out of 100, that a green-gem spawn is a coin. The gem chance follows it in
    /// the same roll and the rest gives a random prize: with 50 and 25, rolls 0–49 give coins,
    /// 50–74 gems and 75–99 prizes.
    /// </summary>
    [SerializeField]
    private int m_special_item_chance_to_spawn_coin = 50;
    [SerializeField]
    private int m_special_item_chance_to_spawn_gem = 25;
    [SerializeField]
    private float m_special_item_extra_xp = 25f;
    [SerializeField]
    private int m_special_item_bonus_grabs = 4;
    [SerializeField]
    private float m_special_item_fast_claw_duration = 30f;
    [SerializeField]
    private float m_special_item_fast_claw_factor = 1.5f;
    /// <summary>
    /// Seconds of fast claw left; update puts the claw speed back to 1 when it runs out, and a new
    /// white gem adds to what remains.
    /// </summary>
    private float m_special_item_fast_claw_timer = 0f;
    // The boosts add to 0 (none active reads as 1): x2 doubles, x5 multiplies by five.
    private int m_money_and_xp_multiplier = 0;
    [SerializeField]
    private float m_x2_money_and_xp_duration = 300f;
    [SerializeField]
    private float m_x5_money_and_xp_duration = 120f;
    [SerializeField]
    private float m_x2_energy_duration = 120f;
    [SerializeField]
    private float m_gem_boost_duration = 120f;
    /// <summary>
    /// Seconds left of x2 coins and XP; reaching below zero in update removes the 2 from the
    /// multiplier.
    /// </summary>
    private float m_x2_money_and_xp_timer = 0f;
    private float m_x5_money_and_xp_timer = 0f;
    /// <summary>
    /// True while the x2 boost counts in m_money_and_xp_multiplier, so a repeat activation only
    /// extends the timer and does not add 2 again.
    /// </summary>
    private bool m_x2_money_and_xp_active = false;
    private bool m_x5_money_and_xp_active = false;
    /// <summary>
    /// Seconds left of double energy regen; it runs on real frame time, unlike the other boost
    /// timers.
    /// </summary>
    private float m_x2_energy_timer = 0f;
    private bool m_x2_energy_active = false;
    /// <summary>
    /// Seconds left of gem boost, which strengthens each gem effect while m_gem_boost_active is
    /// set.
    /// </summary>
    private float m_gem_boost_timer;
    private bool m_gem_boost_active = false;
    /// <summary>
    /// Shared by the activation and the load path so both UI timers show the same label.
    /// </summary>
    private const string DOUBLE_ENERGY_REGEN_TIMER_TEXT = "x2 Energy";
    [SerializeField]
    private int m_green_gem_bonus_amount_to_spawn = 1;
    [SerializeField]
    private float m_white_gem_extra_bonus_time = 10f;
    /// <summary>
    /// Percent bonus on blue-gem energy under gem boost; 25 gives a multiplier of 1.25.
    /// </summary>
    [SerializeField]
    private float m_blue_gem_extra_energy_percentage = 25f;
    [SerializeField]
    private float m_red_gem_extra_xp_percentage = 25f;
    [SerializeField]
    private int m_purple_gem_extra_bonus_grabs = 1;

    // for not leaving power unused
    private bool m_turn_off_flick_prize = false;

    // tractor beam
    private bool m_tractor_beam_claw_in_position;
    /// <summary>
    /// Seconds the tractor beam takes to pull the target up to the grab point.
    /// </summary>
    private const float TRACTOR_BEAM_TIME_DURATION = 2f;
    private ItemBase m_tractor_beam_target;
    
    /// <summary>
    /// Bound used by both magnet loops, which run while the index is at most this value and below
    /// the list count.
    /// </summary>
    private const int MAGNET_MAX_PICKUPS = 3;
    /// <summary>
    /// Starting the countdown at this value shows the message at once; afterwards it is shown again
    /// every 45 seconds of fixed time.
    /// </summary>
    private const float WAIT_FOR_INPUT_DISPLAY_INTERVAL = 45f; // used to make sure nagging tips doesn't happen during the wait for input, but comes back if too much time has passed

    /// <summary>
    /// Serializable so an array of these can be filled in the inspector.
    /// </summary>
    [System.Serializable]
    private class TradeInRewardIconPair
    {
        public SpriteBase m_trade_in_icon;
        public BonusItemWithGenericReward.RewardTypes m_reward_type = BonusItemWithGenericReward.RewardTypes.REWARD_NONE;
    }

    /// <summary>
    /// Signature for the bonus used and bonus finished events.
    /// </summary>
    public delegate void BonusCallback(BonusTypes bonus_types);

    /// <summary>
    /// Values from BONUS_BOMB = 0 up to BONUS_SIZE - 1 index m_bonus_logic and m_powers_active;
    /// BONUS_SIZE is the count, and neither it nor BONUS_NONE may be used as an index.
    /// </summary>
    public enum BonusTypes
    {
        BONUS_NONE = -1,
        BONUS_BOMB,
        BONUS_STRONG_CLAW,
        BONUS_TRACTOR_BEAM,
        BONUS_TOSS_A_PRIZE,
        BONUS_LASER_SIGHT,
        BONUS_ANTI_GRAVITY,
        BONUS_PHASE_OUT,
        BONUS_BLACK_HOLE,
        BONUS_MAGNET_CLAW,
        BONUS_STICKY_CLAW,
        BONUS_VOLCANO,
        BONUS_INCINERATE,
        BONUS_GENERIC_REWARDS,
        BONUS_SPECIAL_ITEM_BLUE,
        BONUS_SPECIAL_ITEM_RED,
        BONUS_SPECIAL_ITEM_PURPLE,
        BONUS_SPECIAL_ITEM_GREEN,
        BONUS_SPECIAL_ITEM_WHITE,
        BONUS_X2_MONEY_AND_XP,
        BONUS_X5_MONEY_AND_XP,
        BONUS_X2_ENERGY,
        BONUS_GEM_BOOST,
        BONUS_SIZE,
    };

    /// <summary>
    /// Wraps an item tagged by the magnet claw so the list can be sorted by distance, nearest
    /// first.
    /// </summary>
    private class MagnetSortableReference : IComparable<MagnetSortableReference>
    {
        public ItemBase m_magnet_item;
        /// <summary>
        /// Large default so an entry whose distance is never measured sorts after measured ones.
        /// </summary>
        private float m_distance_squared_from_grab_point = 10000f;

        public MagnetSortableReference(ItemBase item)
        {
            m_magnet_item = item;
        }

        /// <summary>
        /// Leaves the stored distance unchanged when the item has been destroyed.
        /// </summary>
        public void calc_distance(Vector3 grab_position)
        {
            if (m_magnet_item)
            {
                Vector3 diff = grab_position - m_magnet_item.transform.position;
                m_distance_squared_from_grab_point = diff.sqrMagnitude;
            }
        }

        /// <summary>
        /// Ascending comparison, so List.Sort puts the smallest squared distance first.
        /// </summary>
        public int CompareTo(MagnetSortableReference other)
        {
            return m_distance_squared_from_grab_point.CompareTo(other.m_distance_squared_from_grab_point);
        }
    }

    // singleton
    private static BonusManager s_instance = null;
    
    /// <summary>
    /// Raised by activate_bonus after a power's logic has run.
    /// </summary>
    private event BonusCallback m_bonus_used;
    /// <summary>
    /// Raised by deactivate_power when a power ends.
    /// </summary>
    private event BonusCallback m_bonus_finished_using;

    // sets instance for singleton, needed for level manager, do not remove
    public void Awake()
    {
        // The first instance to wake keeps the slot; a later one only logs an error and
        // get_instance keeps returning the first.
        if (s_instance == null)
        {
            s_instance = this;
        }
        else
        {
            Debug.LogError("More than one BonusManager in scene!");
        }
    }

    /// <summary>
    /// Returns null until some BonusManager has run Awake.
    /// </summary>
    public static BonusManager get_instance()
    {
        return s_instance;
    }

    /// <summary>
    /// Collects the bonus items, links each power and trade-in bonus to a collection set, marks
    /// which types the scene owns, then fills the logic table through init_bonus. Must run before
    /// update, activate_bonus or any lookup that reads the arrays.
    /// </summary>
    public void init(CollectionSetManager csm, Player player, PrizeClawManager prize_claw_manager)
    {
        // A new bool array starts all false, so every type begins as neither owned nor running.
        m_powers_active = new bool[(int)BonusTypes.BONUS_SIZE];
        for (int i = 0; i < m_powers_active.Length; i++)
        {
            if (m_powers_active[i])
            {
                m_powers_active[i] = false;
            }
        }
        
        // Unity objects test false when unassigned or destroyed, so a missing parent leaves an
        // empty array instead of null.
        if (m_power_bonus_parent)
        {
            m_power_bonuses = m_power_bonus_parent.GetComponentsInChildren<BonusItem>();
        }
        else
        {
            m_power_bonuses = new BonusItem[0];
        }
        if (m_tradein_bonus_parent)
        {
            m_tradein_bonuses = m_tradein_bonus_parent.GetComponentsInChildren<BonusItem>();
        }
        else
        {
            m_tradein_bonuses = new BonusItem[0];
        }
        foreach (BonusItem power in m_power_bonuses)
        {
            // Stays -1 when no collection set names this bonus type.
            int collection_set_id = -1;
            if (power)
            {
                foreach (CollectionSet set in csm.get_collection_sets())
                {
                    if (power.get_bonus_type() == set.get_associated_bonus_type())
                    {
                        collection_set_id = set.get_identifier();
                        break;
                    }
                }
                power.init(collection_set_id, this);
                // BONUS_NONE and BONUS_SIZE are outside the array range, so they are never marked.
                if (power.get_bonus_type() != BonusTypes.BONUS_NONE && power.get_bonus_type() != BonusTypes.BONUS_SIZE)
                {
                    m_powers_active[(int)power.get_bonus_type()] = true;
                }
            }
        }
        foreach (BonusItem power in m_tradein_bonuses)
        {
            int collection_set_id = -1;
            if (power)
            {
                foreach (CollectionSet set in csm.get_collection_sets())
                {
                    if (power.get_bonus_type() == set.get_associated_bonus_type())
                    {
                        collection_set_id = set.get_identifier();
                        break;
                    }
                }
                power.init(collection_set_id, this);
                if (power.get_bonus_type() != BonusTypes.BONUS_NONE && power.get_bonus_type() != BonusTypes.BONUS_SIZE)
                {
                    m_powers_active[(int)power.get_bonus_type()] = true;
                    // Generic reward trade-ins set up their reward types only after init has run
                    // on them.
                    if (power.get_bonus_type() == BonusTypes.BONUS_GENERIC_REWARDS && power is BonusItemWithGenericReward)
                    {
                        var generic_reward_power = power as BonusItemWithGenericReward;
                        generic_reward_power.setup_reward_types();
                    }
                }
            }
        }
        foreach (BonusItem bonus in m_special_bonuses)
        {
            int collection_set_id = -1;
            if (bonus)
            {
                // Special bonuses take no collection set and always pass -1.
                bonus.init(collection_set_id, this);
                if (bonus.get_bonus_type() != BonusTypes.BONUS_NONE && bonus.get_bonus_type() != BonusTypes.BONUS_SIZE)
                {
                    m_powers_active[(int)bonus.get_bonus_type()] = true;
                }
            }
        }
        m_player = player;
        m_prize_claw_manager = prize_claw_manager;

        // Built after every type is marked, because init_bonus reads those marks to decide what to
        // wire.
        m_bonus_logic = new bonus_logic_delegate[(int)BonusTypes.BONUS_SIZE];
        
        // intializes rules for bonuses themselves, checks if they are active (if we currently have the bonus type then we will activate the logic)

        // these two CAN be grabbed (double purpose) but CURRENTLY is not.
        init_bonus(BonusTypes.BONUS_BOMB, bomb_bonus_logic, null, false);
        init_bonus(BonusTypes.BONUS_TRACTOR_BEAM, tractor_beam_bonus_logic, null, false);
        init_bonus(BonusTypes.BONUS_STRONG_CLAW, strong_claw_bonus_logic, strong_claw_bonus_init, false);
        init_bonus(BonusTypes.BONUS_TOSS_A_PRIZE, toss_a_prize_bonus_logic, toss_a_prize_bonus_init, false);
        init_bonus(BonusTypes.BONUS_LASER_SIGHT, laser_sight_bonus_logic, laser_sight_bonus_init, false);
        init_bonus(BonusTypes.BONUS_ANTI_GRAVITY, anti_gravity_bonus_logic, anti_gravity_bonus_init, false);
        init_bonus(BonusTypes.BONUS_PHASE_OUT, phase_out_bonus_logic, phase_out_bonus_init, false);
        init_bonus(BonusTypes.BONUS_BLACK_HOLE, black_hole_bonus_logic, null, false);
        init_bonus(BonusTypes.BONUS_MAGNET_CLAW, magnet_claw_bonus_logic, magnet_claw_bonus_init, false);
        init_bonus(BonusTypes.BONUS_STICKY_CLAW, null, null, false);
        init_bonus(BonusTypes.BONUS_VOLCANO, null, null, false);
        init_bonus(BonusTypes.BONUS_INCINERATE, null, null, false);
        // Special items pass always_init true, so their logic is wired even when no special bonus
        // item of that type exists.
        init_bonus(BonusTypes.BONUS_SPECIAL_ITEM_BLUE, special_item_blue_logic, null, true);
        init_bonus(BonusTypes.BONUS_SPECIAL_ITEM_RED, special_item_red_logic, null, true);
        init_bonus(BonusTypes.BONUS_SPECIAL_ITEM_PURPLE, special_item_purple_logic, null, true);
        init_bonus(BonusTypes.BONUS_SPECIAL_ITEM_GREEN, special_item_green_logic, null, true);
        init_bonus(BonusTypes.BONUS_SPECIAL_ITEM_WHITE, special_item_white_logic, null, true);
        init_bonus(BonusTypes.BONUS_X2_MONEY_AND_XP, x2_money_and_xp_logic, null, true);
        init_bonus(BonusTypes.BONUS_X5_MONEY_AND_XP, x5_money_and_xp_logic, null, true);
        init_bonus(BonusTypes.BONUS_X2_ENERGY, x2_energy_logic, null, true);
        init_bonus(BonusTypes.BONUS_GEM_BOOST, gem_boost_logic, null, true);

        // Empty arrays are only reported; init still finishes.
        if (m_power_bonuses.Length <= 0)
        {
            Debug.LogError("m_power_bonuses.Length: " + m_power_bonuses.Length);
        }
        if (m_tradein_bonuses.Length <= 0)
        {
            Debug.LogError("m_tradein_bonuses.Length: " + m_tradein_bonuses.Length);
        }
        if (m_special_bonuses.Length <= 0)
        {
            Debug.LogError("m_special_bonuses.Length: " + m_special_bonuses.Length);
        }
    }

    // intializes the logic for a bonus
    private void init_bonus(BonusTypes bonus_type, bonus_logic_delegate bonus_logic_function, bonus_logic_delegate bonus_init_function, bool always_init)
    {
        // Wires the logic when the type is owned or always_init is set, then clears the flag so
        // that from here on it means "running". The init function runs after the clear, so it sees
        // the power as inactive.
        if (always_init || m_powers_active[(int)bonus_type])
        {
            m_bonus_logic[(int)bonus_type] = bonus_logic_function;
            m_powers_active[(int)bonus_type] = false;
            if (bonus_init_function != null)
            {
                bonus_init_function(); // init passes nothing
            }
        }
    }

    // finds a bonus of the given type in the special, power and trade-in bonuses
    public BonusItem get_bonus_by_bonus_type(BonusTypes bonus_type)
    {
        // Searches special, then power, then trade-in bonuses, each from its last element down,
        // and returns the first match or null.
        for (int special = m_special_bonuses.Length - 1; special >= 0; special--)
        {
            if (m_special_bonuses[special] && m_special_bonuses[special].get_bonus_type() == bonus_type)
            {
                return m_special_bonuses[special];
            }
        }

        for (int power = m_power_bonuses.Length - 1; power >= 0; power--)
        {
            if (m_power_bonuses[power] && m_power_bonuses[power].get_bonus_type() == bonus_type)
            {
                return m_power_bonuses[power];
            }
        }

        for (int trade_in = m_tradein_bonuses.Length - 1; trade_in >= 0; trade_in--)
        {
            if (m_tradein_bonuses[trade_in] && m_tradein_bonuses[trade_in].get_bonus_type() == bonus_type)
            {
                return m_tradein_bonuses[trade_in];
            }
        } 
        return null;
    }

    /// <summary>
    /// Same search limited to one array: 0 is special, 1 is power, 2 is trade-in; any other value
    /// returns null.
    /// </summary>
    private BonusItem get_bonus_by_bonus_type(BonusTypes bonus_type, int which_array)
    {
        // specific array to search based on desired bonus type
        // 0 == m_special_bonuses
        // 1 == m_power_bonuses
        // 2 == m_tradein_bonuses

        if (which_array == 0)
        {
            for (int special = m_special_bonuses.Length - 1; special >= 0; special--)
            {
                if (m_special_bonuses[special] && m_special_bonuses[special].get_bonus_type() == bonus_type)
                {
                    return m_special_bonuses[special];
                }
            }
        }
        else if (which_array == 1)
        {
            for (int power = m_power_bonuses.Length - 1; power >= 0; power--)
            {
                if (m_power_bonuses[power] && m_power_bonuses[power].get_bonus_type() == bonus_type)
                {
                    return m_power_bonuses[power];
                }
            }
        }
        else if (which_array == 2)
        {
            for (int trade_in = m_tradein_bonuses.Length - 1; trade_in >= 0; trade_in--)
            {
                if (m_tradein_bonuses[trade_in] && m_tradein_bonuses[trade_in].get_bonus_type() == bonus_type)
                {
                    return m_tradein_bonuses[trade_in];
                }
            }
        }
        return null;
    }

    // finds the collection id associated with a bonus type
    public int find_collection_set_id_for_bonus_type(BonusTypes bonus_type)
    {
        // Returns -1 both when no bonus has the type and when the bonus was linked to no set.
        BonusItem bonus = get_bonus_by_bonus_type(bonus_type);
        if (bonus)
        {
            return bonus.get_associated_collection_id();
        }
        return -1;
    }

    // find the specific bonus based on the powers associated collection id
    public BonusItem get_bonus_by_collection_set_id(int collection_set_id)
    {
        // Searches in the same order as the type lookup; since special bonuses are initialised
        // with -1, a query for -1 can return one of them.
        for (int special = m_special_bonuses.Length - 1; special >= 0; special--)
        {
            if (m_special_bonuses[special] && m_special_bonuses[special].get_associated_collection_id() == collection_set_id)
            {
                return m_special_bonuses[special];
            }
        }

        for (int power = m_power_bonuses.Length - 1; power >= 0; power--)
        {
            if (m_power_bonuses[power] && m_power_bonuses[power].get_associated_collection_id() == collection_set_id)
            {
                return m_power_bonuses[power];
            }
        }

        for (int trade_in = m_tradein_bonuses.Length - 1; trade_in >= 0; trade_in--)
        {
            if (m_tradein_bonuses[trade_in] && m_tradein_bonuses[trade_in].get_associated_collection_id() == collection_set_id)
            {
                return m_tradein_bonuses[trade_in];
            }
        }
        return null;
    }

    // returns icon associated with atype of trade-in reward
    public SpriteBase get_trade_in_icon_for_reward_type(BonusItemWithGenericReward.RewardTypes reward_type)
    {
        // Scans from the end so the later of duplicate reward types wins; a missing entry logs a
        // warning and returns null.
        if (m_tradein_reward_icon_map != null)
        {
            for (int scan = m_tradein_reward_icon_map.Length - 1; scan >= 0; scan--)
            {
                if (m_tradein_reward_icon_map[scan] != null && m_tradein_reward_icon_map[scan].m_reward_type == reward_type)
                {
                    return m_tradein_reward_icon_map[scan].m_trade_in_icon;
                }
            }
        }

        Debug.LogWarning("Could not find trade in icon for reward of type: " + reward_type);
        return null;
    }

    // find the bonus type associated with a specific collection id
    public BonusTypes find_bonus_type_for_collection_set_id(int collection_set_id)
    {
        // Returns BONUS_NONE when no bonus holds that collection set id.
        BonusItem bonus = get_bonus_by_collection_set_id(collection_set_id);
        if (bonus)
        {
            return bonus.get_bonus_type();
        }
        return BonusTypes.BONUS_NONE;
    }

    // grows energy bar and unlocks corresponding items, also instantly changes buttons disabled state at correct levels

    // update before GameUIManager
    public void update(GameClawz game_clawz, GameUIManager game_ui_manager)
    {
        // Reset each call and rebuilt by the loop below. m_power_unlocked stays true once any
        // power button has been enabled, which starts the help-tip countdown.
        m_highest_unlocked_power = 0;
        for (int scan = m_power_bonuses.Length - 1; scan >= 0; scan--)
        {
            // Enablement depends on affordability and on the player's level, which
            // set_button_enabled also receives; its return value decides whether the power counts
            // as unlocked.
            if (m_power_bonuses[scan] && m_power_bonuses[scan].set_button_enabled((m_power_bonuses[scan].get_bonus_cost() <= m_current_energy), m_player.get_current_level()))
            {
                m_highest_unlocked_power++;
                m_power_unlocked = true;
            }
        }
        for (int scan = m_tradein_bonuses.Length - 1; scan >= 0; scan--)
        {
            if (m_tradein_bonuses[scan])
            {
                m_tradein_bonuses[scan].set_button_enabled((m_tradein_bonuses[scan].get_bonus_cost() <= m_current_energy), m_player.get_current_level());
            }
        }
        // this could be put elsewhere, but bombs could be utilized like powers in future implementation
        if (m_bomb_in_scene)
        {
            // The bomb is ticked here until it explodes; then the cover colliders turn on for 2
            // seconds and the power ends. A destroyed bomb tests false from the next frame, which
            // stops the ticking.
            m_bomb_in_scene.update();
            if (m_bomb_in_scene.did_explode())
            {
                StartCoroutine(activate_cover_collider(2));
                Destroy(m_bomb_in_scene.gameObject);
                deactivate_power(BonusTypes.BONUS_BOMB);
            }
        }
       
        // increment energy
        m_energy_timer += Time.deltaTime;
        // At most one point is granted per frame, and the leftover time carries over. With a 6
        // second period and 60 frames a second, a point arrives about every 360 frames; at full
        // energy the timer still resets but nothing is added.
        if (m_energy_timer > get_energy_regen_time())
        {
            m_energy_timer -= get_energy_regen_time();
            if (m_current_energy < m_max_energy)
            {
                ++m_current_energy;
                if (m_bonus_progress_bar_top)
                {
                    m_bonus_progress_bar_top.PlayAnim(0);
                }

                // added so value changes are visible and not instantaneious (unless that is desired somehow?)
                if (m_changing_energy)
                {
                    // An animation is already running, so this call only moves its target to the
                    // new value.
                    StartCoroutine(change_energy(m_current_energy));
                }
                else
                {
                    // Without a running animation the display jumps straight to the new value.
                    game_ui_manager.pulsate_energy_text(true);
                    m_current_display_energy = m_current_energy;
                    update_progress_bar(m_current_energy);
                }
            }
        }

        // timers for things that affect bonus manager
        if (m_special_item_fast_claw_timer > 0f)
        {
            // Uses in-game delta time, so a changed game speed changes how long the fast claw
            // lasts.
            m_special_item_fast_claw_timer -= GameClawz.get_in_game_delta_time();
            
            // remove effects when timer is over
            if (m_special_item_fast_claw_timer <= 0f)
            {
                if (m_prize_claw_manager)
                {
                    m_prize_claw_manager.set_fast_claw_factor(1f);
                }
            }
        }
        // Runs until the help tip has been shown or a power has been used; either sets
        // m_power_unlocked_used, which is saved across scenes.
        if (m_power_unlocked && !m_power_unlocked_used)
        {
            m_power_unlocked_timer -= GameClawz.get_in_game_delta_time();
            if (m_power_unlocked_timer < 0f)
            {
                game_ui_manager.display_help_message(HelpTipItem.HelpItemTypes.NOT_USE_POWERS);
                m_power_unlocked_used = true;
            }
        }

        if (m_x2_money_and_xp_timer > 0f)
        {
            m_x2_money_and_xp_timer -= GameClawz.get_in_game_delta_time();
            if (m_x2_money_and_xp_timer < 0f)
            {
                m_x2_money_and_xp_active = false;
                // Removes exactly what activation added, so overlapping x2 and x5 unwind
                // correctly. For example, with both active the value is 2 + 5 = 7. When x2
                // ends it drops to 5, and when x5 ends it returns to 0 (read as 1).
                m_money_and_xp_multiplier -= 2;
            }
        }

        if (m_x5_money_and_xp_timer > 0f)
        {
            m_x5_money_and_xp_timer -= GameClawz.get_in_game_delta_time();
            if (m_x5_money_and_xp_timer < 0f)
            {
                m_x5_money_and_xp_active = false;
                m_money_and_xp_multiplier -= 5;
            }
        }

        // The boost ends when the timer passes zero; the timer is then clamped to 0 so the UI
        // shows no leftover negative time.
        if (m_gem_boost_timer > 0f)
        {
            m_gem_boost_timer -= GameClawz.get_in_game_delta_time();
            if (m_gem_boost_timer < 0f)
            {
                m_gem_boost_timer = 0f;
                m_gem_boost_active = false;
            }
        }

        // Counted with Time.deltaTime, so double regen lasts its full duration in real time
        // whatever the game speed.
        if (m_x2_energy_active)
        {
            m_x2_energy_timer -= Time.deltaTime;
            if (m_x2_energy_timer < 0f)
            {
                m_x2_energy_timer = 0f;
                m_x2_energy_active = false;
            }
        }
    }

    // save out the current amount of energy for a particular scene
    public void save_instance_data(int scene)
    {
        // The help-tip flag is saved once for all scenes; every other key carries the scene
        // number.
        SaveSystem.set_int("BonusManager::power_unlocked_used", m_power_unlocked_used ? 1 : 0);
        SaveSystem.set_int("BonusManager::scene_" + scene + "::current_mana", m_current_energy);
        SaveSystem.set_int("BonusManager::scene_" + scene + "::maximum_mana", m_max_energy);
        foreach (BonusItem bonus in m_power_bonuses)
        {
            // Only power bonuses save their own data; trade-in and special bonuses do not.
            bonus.save_instance_data(scene);
        }
        // Saves how many items of each type are still waiting in spawn_item_when_able so the load
        // path can queue them again.
        for (int scan = 0; scan < m_number_of_items_in_queue.Length; scan++)
        {
            SaveSystem.set_int("BonusManager::scene_" + scene + "::num_items[" + scan + "]", m_number_of_items_in_queue[scan]);
        }

        SaveSystem.set_float("BonusManager::scene_" + scene + "::x2_money_and_xp_timer", m_x2_money_and_xp_timer);
        SaveSystem.set_float("BonusManager::scene_" + scene + "::x5_money_and_xp_timer", m_x5_money_and_xp_timer);
        SaveSystem.set_float("BonusManager::scene_" + scene + "::x2_mana_timer", m_x2_energy_timer);
        SaveSystem.set_float("BonusManager::scene_" + scene + "::gem_boost_timer", m_gem_boost_timer);

        // Energy paid but not yet settled by a running power; load_instance_data returns it to the
        // player.
        SaveSystem.set_int("BonusManager::scene_" + scene + "::mana_to_spend", m_energy_to_spend);
    }

    // load in the current amount of energy for a particular scene
    public void load_instance_data(int scene)
    {
        // Restores the player's energy and boosts for a scene. The order matters: current energy
        // is read before the unsettled cost is refunded on top of it.
        m_power_unlocked_used = SaveSystem.get_int("BonusManager::power_unlocked_used", 0 ) == 0 ? false : true;
        m_current_energy = SaveSystem.get_int("BonusManager::scene_" + scene + "::current_mana", m_starting_energy);
        // Refunds energy that was paid for a power still waiting for its trigger at save time,
        // then zeroes the pending count. For example 20 saved energy with 10 pending loads as 30.
        m_energy_to_spend = SaveSystem.get_int("BonusManager::scene_" + scene + "::mana_to_spend", m_energy_to_spend);
        if (m_energy_to_spend > 0)
        {
            increment_energy(m_energy_to_spend);
        }
        m_energy_to_spend = 0;
        // Keeps whichever maximum is larger, the saved one or the serialized one.
        m_max_energy = Mathf.Max(SaveSystem.get_int("BonusManager::scene_" + scene + "::maximum_mana", m_max_energy), m_max_energy);
        m_current_display_energy = m_current_energy;
        // This count is rebuilt by update on the next call, so adding to it here has no lasting
        // effect on its own.
        foreach (BonusItem bonus in m_power_bonuses)
        {
            bonus.load_instance_data(scene);
            if (bonus.get_bonus_cost() <= m_current_energy && m_player.get_current_level() >= bonus.get_level_unlocked())
            {
                m_highest_unlocked_power++;
            }
        }

        update_progress_bar(m_current_energy);

        // Restarts one spawn coroutine per saved pending item; false leaves the counter alone
        // because it was just loaded with that count.
        for (int scan = 0; scan < m_number_of_items_in_queue.Length; scan++)
        {
            m_number_of_items_in_queue[scan] = SaveSystem.get_int("BonusManager::scene_" + scene + "::num_items[" + scan + "]", 0);
            for (int j = 0; j < m_number_of_items_in_queue[scan]; j++)
            {
                StartCoroutine(spawn_item_when_able((ItemBase.ItemType)scan, false));
            }
        }
        GameUIManager game_ui_manager = GameUIManager.get_instance();

        // Restored multipliers are added to the current value, which starts at 0. Loading twice in
        // one session without the timers expiring in between would add them again.
        m_x2_money_and_xp_timer = SaveSystem.get_float("BonusManager::scene_" + scene + "::x2_money_and_xp_timer", 0f);
        if (m_x2_money_and_xp_timer > 0f)
        {
            if (game_ui_manager)
            {
                game_ui_manager.add_timer(get_x2_money_and_xp_timer, "x2 Coin/EXP");
            }
            m_money_and_xp_multiplier += 2;
            m_x2_money_and_xp_active = true;
        }

        m_x5_money_and_xp_timer = SaveSystem.get_float("BonusManager::scene_" + scene + "::x5_money_and_xp_timer", 0f);
        if (m_x5_money_and_xp_timer > 0f)
        {
            if (game_ui_manager)
            {
                game_ui_manager.add_timer(get_x5_money_and_xp_timer, "x5 Coin/EXP");
            }
            m_money_and_xp_multiplier += 5;
            m_x5_money_and_xp_active = true;
        }
        
        // Clamped at zero so a negative saved value cannot start the x2 energy boost.
        m_x2_energy_timer = Mathf.Max(SaveSystem.get_float("BonusManager::scene_" + scene + "::x2_mana_timer", 0f), 0f);
        if (m_x2_energy_timer > 0f)
        {
            if (game_ui_manager)
            {
                game_ui_manager.add_timer(get_x2_energy_timer, DOUBLE_ENERGY_REGEN_TIMER_TEXT );
            }
            m_x2_energy_active = true;
        }

        m_gem_boost_timer = Mathf.Max(SaveSystem.get_float("BonusManager::scene_" + scene + "::gem_boost_timer", 0f), 0f);
        if (m_gem_boost_timer > 0f)
        {
            if (game_ui_manager)
            {
                game_ui_manager.add_timer(get_gem_boost_timer, "Gem Boost");
            }
            m_gem_boost_active = true;
        }
    }
    
    /// <summary>
    /// Maps energy onto the bar over a fixed 0 to 100 range: 30 energy fills 0.3 of it, and
    /// anything from 100 up fills it completely.
    /// </summary>
    private void update_progress_bar(float current_energy)
    {
        if (m_bonus_progress_bar)
        {
            float progress_value = Mathf.Min(current_energy, 100f) / 100f;
            m_bonus_progress_bar.Value = Mathf.Min(progress_value, 1f);
        }
    }

    // Register or unregister for the event.
    public void register_bonus_used_handler(BonusCallback cb)
    {
        m_bonus_used += cb;
    }
    public void unregister_bonus_used_handler(BonusCallback cb)
    {
        m_bonus_used -= cb;
    }

    /// <summary>
    /// Missing keys come back from TryGetValue as a null delegate, and += on null yields the new
    /// handler, so both branches end with the handler added to that type's chain.
    /// </summary>
    public void register_on_bonus_used_event(Action<int> bonus_used_action, BonusTypes bonus_type)
    {
        Action<int> action_to_invoke;
        if (!m_on_bonus_used_event.TryGetValue(bonus_type, out action_to_invoke))
        {
            action_to_invoke += bonus_used_action;
            m_on_bonus_used_event.Add(bonus_type, action_to_invoke);
        }
        else
        {
            action_to_invoke += bonus_used_action;
            m_on_bonus_used_event[bonus_type] = action_to_invoke;
        }
    }

    /// <summary>
    /// Removing the last handler leaves null stored under the key; invokers check for null before
    /// calling.
    /// </summary>
    public void unregister_on_bonus_used_event(Action<int> bonus_used_action, BonusTypes bonus_type)
    {
        Action<int> action_to_invoke;
        if (m_on_bonus_used_event.TryGetValue(bonus_type, out action_to_invoke))
        {
            action_to_invoke -= bonus_used_action;
            m_on_bonus_used_event[bonus_type] = action_to_invoke;
        }
    }

    public void register_bonus_finished_using_handler(BonusCallback cb)
    {
        m_bonus_finished_using += cb;
    }
    public void unregister_bonus_finished_using_handler(BonusCallback cb)
    {
        m_bonus_finished_using -= cb;
    }

    // activates a bonus still; remembering where it stopped at
    // called when a button for a bonus is pressed
    public bool activate_bonus(GameObject game_object)
    {
        // Button path: it passes false for check_can_activate_power, so the m_can_activate_power
        // and claw-manager gates are skipped and only cost and the running flag can refuse.
        BonusItem bonus = game_object.GetComponent<BonusItem>();
        if (bonus)
        {
            return activate_bonus(bonus.get_bonus_type(), false);
        }
        Debug.LogError("Trying to called activate_bonus with an object that doesn't have component BonusItem!");
        return false;
    }

    /// <summary>
    /// Returns false when blocked, unknown, unaffordable or already running. It returns true after
    /// running the logic, and also true without charging anything when the type has no logic slot.
    /// </summary>
    public bool activate_bonus(BonusTypes bonus_type, bool check_can_activate_power)
    {
        SoundManager sound_manager = SoundManager.get_instance();
        // Callers passing true are held back while a waiting or timed power has turned
        // m_can_activate_power off, or while the claw manager refuses.
        if (check_can_activate_power)
        {
            // must remove this if we want to allow trade ins during power usage
            if (!m_can_activate_power || ((m_prize_claw_manager) && (!m_prize_claw_manager.can_activate_power())))
            {
                return false;
            }
        }

        BonusItem bonus = get_bonus_by_bonus_type(bonus_type);
        if (bonus == null)
        {
            return false;
        }

        
        // Cost checks and effects need a player, so activation stops here without one.
        if (!m_player)
        {
            return false;
        }
        
        // check if transaction is valid
        if (bonus.get_bonus_cost() > m_current_energy)
        {
            Debug.Log("Can't afford power. Bonus Cost = " + bonus.get_bonus_cost() + "Player's coins = " + m_player.get_current_bonus_currency());
            if (sound_manager)
            {
                sound_manager.play_sound(SoundItem.SoundEnum.SOUND_NO_ENERGY, false);
            }
            return false;
        }

        // Also requires init to have built the logic table; before that, this branch is skipped
        // and the call reports success.
        if (m_bonus_logic != null && bonus_type != BonusTypes.BONUS_SIZE && bonus_type != BonusTypes.BONUS_NONE) // bonus names are numbered from 0 to (bonus_size - 1)
        {
            if (m_bonus_logic[(int)bonus_type] != null)
            {
                // if bonus is already activated, do NOT allow this to be activated twice
                if (m_powers_active[(int)bonus_type])
                {
                    return false;
                }

                // spend consumable
                if (!try_spend_energy(bonus.get_bonus_cost()))
                {
                    Debug.LogError("failed spending energy!");
                }

                // checks BonusManager::BonusTypes for function names
                m_bonus_logic[(int)bonus_type]();

                // send out event for bonus being used
                if (m_bonus_used != null)
                {
                    // Raised after the logic, so listeners already see the power's flag and
                    // effects in place.
                    m_bonus_used(bonus_type);
                }
            }
        }
        return true;
    }

    // called when a reward is received from prizelines with energy grants
    public void activate_bonus_with_rewards(int currency_amount, int consumable_amount, float xp_amount, int energy_amount, int max_energy_amount, int max_consumable_amount, ItemBase.ItemType spawn_item_type, bool affected_by_doubling, bool can_callback)
    {
        // Applies every part of a prizeline reward at once; amounts of zero leave that part
        // unchanged, and negative energy values are ignored by the increment calls.
        m_player.change_current_bonus_currency(currency_amount, affected_by_doubling, can_callback, "PrizelineReward");
        m_player.increment_current_consumable(consumable_amount, false, Player.GrabRewardType.Prizeline);
        m_player.gain_xp(xp_amount, affected_by_doubling);
        increment_energy(energy_amount);
        increment_energy_maximum(max_energy_amount);
        m_player.increment_max_consumable_limit(max_consumable_amount);
        // The zero value of ItemType means no item; any other type is queued to spawn once
        // spawning is allowed.
        if (spawn_item_type != default(ItemBase.ItemType))
        {
            StartCoroutine(spawn_item_when_able(spawn_item_type, true));
        }
    }

    // queues up a new item to spawn
    private IEnumerator spawn_item_when_able(ItemBase.ItemType spawn_item_type, bool increment_counter)
    {
        // Waits in a one-per-item coroutine until spawning is allowed, then spawns and takes the
        // item off the pending count that save_instance_data writes.
        GameUIManager game_ui_manager = GameUIManager.get_instance();

        if (increment_counter)
        {
            // The load path passes false, because the counter was already restored from the save.
            ++m_number_of_items_in_queue[(int)spawn_item_type];
        }
        // add to to-do list aka skip if queues are not empty (queue of one operation)
        if (game_ui_manager)
        {
            // wait until prize isn't using power, no parachute, etc
            while (!can_spawn_or_grab_item() || (!game_ui_manager.CurrentPanel || !game_ui_manager.CurrentPanel.name.ToLower().Contains("main")))
            {
                yield return new WaitForEndOfFrame();
            }
        }

        Spawner spawner = Spawner.get_instance();
        if (spawner)
        {
            spawner.spawn_random_item_of_type(spawn_item_type, false);
        }
        // Decremented even if no Spawner exists, so a pending count never stays stuck.
        --m_number_of_items_in_queue[(int)spawn_item_type];
    }

    /// <summary>
    /// Black hole and phase out each set both flags, so checking either would catch both; both are
    /// tested anyway.
    /// </summary>
    public bool can_spawn_or_grab_item()
    {
        if (m_powers_active[(int)BonusTypes.BONUS_BLACK_HOLE])
            return false;
        if (m_powers_active[(int)BonusTypes.BONUS_PHASE_OUT])
            return false;
        return true;
    }

    /// <summary>
    /// Uses scaled WaitForSeconds, so a changed time scale changes the delay.
    /// </summary>
    private IEnumerator delayed_deactivate_power(BonusTypes power_type, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        deactivate_power(power_type);
    }

    /// <summary>
    /// Central place where a power stops: clears its running flag so it can be bought again, then
    /// raises the finished event.
    /// </summary>
    private void deactivate_power(BonusTypes power_type)
    {
        m_powers_active[(int)power_type] = false;
        if (m_bonus_finished_using != null)
        {
            m_bonus_finished_using(power_type);
        }
    }

    // security check to disable joystick only during certain bonus usage
    public bool is_joystick_disabled()
    {
        // Tractor beam and toss a prize both wait for a tap on a prize, which is why the joystick
        // is turned off while either runs.
        return (m_powers_active[(int)BonusTypes.BONUS_TRACTOR_BEAM] || m_powers_active[(int)BonusTypes.BONUS_TOSS_A_PRIZE]);
    }
        
    // call this when purchasing a bonus
    public bool try_spend_energy(int energy_cost)
    {
        // A cost of zero always succeeds. On success the cost is counted as pending until the
        // power settles it, and the display animates toward the new total.
        if (energy_cost <= m_current_energy)
        {
            m_energy_to_spend += energy_cost;
            m_current_energy -= energy_cost;
            StartCoroutine(change_energy(m_current_energy));
            return true;
        }
        return false;
    }

    // increments the player's energy
    public void increment_energy(int energy)
    {
        // Negative amounts add nothing, and no maximum applies, so rewards can lift energy past
        // m_max_energy.
        m_current_energy += Mathf.Max(energy, 0);
        StartCoroutine(change_energy(m_current_energy));
    }
    
    // increments the player's max energy limit
    public void increment_energy_maximum(int max_increment)
    {
        // Negative increments are ignored, so the maximum never shrinks here.
        m_max_energy += Mathf.Max(max_increment, 0);
    }

    public int get_current_display_energy()
    {
        // Floors the animated value, so a bar rising from 20 to 30 shows 29 until the animation
        // finishes.
        return Mathf.FloorToInt(m_current_display_energy);
    }
        
    public int get_max_display_energy()
    {
        return m_max_energy;
    }
    
    public void set_joystick_energy_regen_time( float duration_seconds )
    {
        // Sets the regen period used by get_energy_regen_time; the x2 boost halves whatever value
        // is set here.
        m_joystick_energy_regen_time = duration_seconds;
    }

    // fancy flashing energy
    private IEnumerator change_energy(int target_val)
    {
        // The target is stored before the running check, so a second call during an animation
        // redirects the loop already running.
        m_energy_target_val = target_val;
        if (m_changing_energy)
        {
            yield break;
        }
        m_changing_energy = true;

        GameUIManager game_ui_manager = GameUIManager.get_instance();      
        game_ui_manager.pulsate_energy_text(false);
        while (true)
        {
            // Each frame closes a fixed fraction of the gap. From 30 down to 20 at 0.05, the first
            // step is 0.5 to 29.5, then 0.475, and so on; a fall stops once the floor reaches the
            // target and a rise once the ceiling does. A zero gap counts as positive, because
            // Mathf.Sign(0) is 1.
            float delta = m_energy_target_val - m_current_display_energy;
            if ((Mathf.Sign(delta) < 0f && Mathf.FloorToInt(m_current_display_energy) == m_energy_target_val) ||
                (Mathf.Sign(delta) > 0f && Mathf.CeilToInt(m_current_display_energy) == m_energy_target_val))
            {
                break;
            }
            // The step never exceeds the remaining gap, so the display cannot overshoot the
            // target.
            m_current_display_energy += Mathf.Sign(delta) * (Mathf.Min(m_change_energy_delta_value * Mathf.Abs(delta), Mathf.Abs(delta)));
            update_progress_bar(m_current_display_energy);
            yield return new WaitForEndOfFrame();
        }
        // Snaps to the exact target, since the loop stops while the value is still slightly off.
        m_current_display_energy = m_energy_target_val;
        game_ui_manager.end_pulsate_energy_count_text();
        m_changing_energy = false;
    }

    // called before a bomb position drops in and explodes, after the bomb explodes
    public IEnumerator activate_cover_collider(float time)
    {
        // The three cover objects are found by name on each call and must exist. Their colliders
        // turn on for the given seconds of scaled time, then off.
        GameObject cover = GameObject.Find("TopBack");
        GameObject cover_left = GameObject.Find("TopLeft");
        GameObject cover_top = GameObject.Find("Top");
        cover.collider.enabled = true;
        cover_left.collider.enabled = true;
        cover_top.collider.enabled = true;

        yield return new WaitForSeconds(time);

        cover.collider.enabled = false;
        cover_left.collider.enabled = false;
        cover_top.collider.enabled = false;

    }

    // bomb_bonus_logic.cs
    private void bomb_bonus_logic()
    {
        m_power_unlocked_used = true;

        // Searches only the power list, and the bomb bonus there must be a BonusItemWithPrefab for
        // the cast to hold.
        BonusItemWithPrefab bomb_bonus = (BonusItemWithPrefab)get_bonus_by_bonus_type(BonusTypes.BONUS_BOMB, 1);
        if (bomb_bonus)
        {
            GameObject bomb_go = bomb_bonus.instantiate_first_object();
            if (bomb_go)
            {
                BonusBomb hex_bomb = bomb_go.GetComponent<BonusBomb>();
                if (hex_bomb)
                {
                    if (m_prize_claw_manager)
                    {
                        PrizeClaw prize_claw = m_prize_claw_manager.get_current_prize_claw();
                        if (prize_claw)
                        {
                            // The bomb settles its cost as soon as it is placed, and is marked
                            // running until update sees it explode.
                            decrement_energy_to_spend(BonusTypes.BONUS_BOMB);
                            m_powers_active[(int)BonusTypes.BONUS_BOMB] = true;

                            Singleton<CentralMetricsHandler>.Instance.track_power_usage("Bomb");
                            // place bomb where claw is
                            hex_bomb.transform.position = prize_claw.get_grab_position().position;      // so hexBomb doesn't have to look for anything
                            // spawn a little higher than where the claw is, so doesn't explode too early
                            Vector3 pos = hex_bomb.transform.position;
                            // Lowers the start point by 90% of the claw's drop distance; with a
                            // drop distance of 4, the bomb starts 3.6 units below the grab
                            // position.
                            pos.y -= prize_claw.get_drop_distance() * 0.9f;

                            hex_bomb.init(pos);
                            // update watches this reference to learn when the bomb has exploded.
                            m_bomb_in_scene = hex_bomb;
                        }
                    }
                    SoundManager sound_manager = SoundManager.get_instance();
                    if (sound_manager)
                    {
                        sound_manager.play_sound(SoundItem.SoundEnum.SOUND_BOMB_POWER, false);
                    }

                    // used to get an event when bomb explodes (do experience points or notify player of consumable being used)
                    Action<int> bonus_activate_action;
                    // Listeners for the bomb receive a count of 1.
                    if (m_on_bonus_used_event.TryGetValue(BonusTypes.BONUS_BOMB, out bonus_activate_action))
                    {
                        // 1 meaning 1 bomb being used (for now)
                        if (bonus_activate_action != null)
                        {
                            bonus_activate_action(1);
                        }
                    }
                }
                else
                {
                    // A prefab without a BonusBomb is destroyed again at once.
                    Destroy(bomb_go);
                }
            }
        }
    }

    // intializes strong claw
    private void strong_claw_bonus_init()
    {
        // Requires a strong claw float-modifier bonus with a particle emitter child, which is
        // moved under the claw so it follows it.
        BonusItemWithFloatModifier strong_claw_bonus = (BonusItemWithFloatModifier)get_bonus_by_bonus_type(BonusTypes.BONUS_STRONG_CLAW, 1);
        m_strong_claw_fx = strong_claw_bonus.GetComponentInChildren<ParticleEmitter>();
        if (m_prize_claw_manager)
        {
            m_strong_claw_fx.transform.parent = m_prize_claw_manager.get_claw_parent_transform();
            m_strong_claw_fx.transform.localPosition = Vector3.zero;
        }
    }

    // bonus_strong_claw_logic.cs
    private void strong_claw_bonus_logic()
    {
        // hide until next prize is grabbed
        m_power_unlocked_used = true;
        // Without a claw manager nothing happens, not even the running flag, yet the energy has
        // already been charged by activate_bonus.
        if (m_prize_claw_manager)
        {
            BonusItemWithFloatModifier strong_claw_bonus = (BonusItemWithFloatModifier)get_bonus_by_bonus_type(BonusTypes.BONUS_STRONG_CLAW, 1);
            if (strong_claw_bonus)
            {
                m_powers_active[(int)BonusTypes.BONUS_STRONG_CLAW] = true;
                Singleton<CentralMetricsHandler>.Instance.track_power_usage("StrongClaw");

                m_prize_claw_manager.activate_strong_claw();
                MessageManager.display_message_static(MessageManager.MessageTypes.MSG_BONUS_STRONG_GRIP_POWER_USED);
            }
            SoundManager sound_manager = SoundManager.get_instance();
            if (sound_manager)
            {
                sound_manager.play_sound(SoundItem.SoundEnum.SOUND_IRON_GRIP_POWER, false);
            }
            if (m_strong_claw_fx)
            {
                m_strong_claw_fx.emit = true;
            }            
            // The cost stays pending until the claw grabs, and the handler removes itself after
            // that first grab.
            m_prize_claw_manager.register_claw_event_handler(decrement_strong_claw_energy, PrizeClawManager.ClawEventEnum.CLAW_GRABBED);
        }
    }

    // strong claw call back
    private void decrement_strong_claw_energy()
    {
        // One-shot: settles the strong claw cost and unregisters, so later grabs do not subtract
        // it again.
        decrement_energy_to_spend(BonusTypes.BONUS_STRONG_CLAW);
        m_prize_claw_manager.unregister_claw_event_handler(decrement_strong_claw_energy, PrizeClawManager.ClawEventEnum.CLAW_GRABBED);
    }

    // called by prize claw if it grabs anything
    public void disable_strong_claw_bonus()
    {
        if (m_strong_claw_fx)
        {
            m_strong_claw_fx.emit = false;
        }
        // Subscribes to the static item-acquired event; the listener removes itself, so it reacts
        // to one item only.
        ItemBase.on_item_acquired_event += strong_claw_item_collected_listener;
    }

    // delayed turn off of strong claw bonus depending on whether the prize claw resets the item bank on retrun (qtes)
    private void strong_claw_item_collected_listener(ItemBase item)
    {
        // Removed first, so only one acquisition ends the power. On quit to main the power ends at
        // once; otherwise it ends after 0.5 seconds.
        ItemBase.on_item_acquired_event -= strong_claw_item_collected_listener;
        if (GameBase.s_is_quitting_to_main)
        {
            deactivate_power(BonusTypes.BONUS_STRONG_CLAW);
        }
        else
        {
            StartCoroutine(delayed_deactivate_power(BonusTypes.BONUS_STRONG_CLAW, 0.5f));
        }
    }

    // bonus_tractor_beam_logic.cs
    // basic info: The only usage of TRACTOR BEAM is to attempt to grab the item without using the grab mechanic (auto grabbed)
    private void tractor_beam_bonus_logic()
    {
        // Grabbing is turned off until the beam finishes or is cancelled, and the power then waits
        // for a tap on a prize through wait_for_input_coroutine.
        m_powers_active[(int)BonusTypes.BONUS_TRACTOR_BEAM] = true;
        Singleton<CentralMetricsHandler>.Instance.track_power_usage("TractorBeam");
        if (m_prize_claw_manager)
        {
            // Whichever event comes first wins: lowering the claw cancels with a refund, while
            // returning or dropping an item ends the power normally. Every path unregisters all
            // three handlers.
            m_prize_claw_manager.set_grab_allowed(false);
            m_prize_claw_manager.enable_tractor_beam(true); // shows ray to target
            // depending on what the prize claw does first, either an incomplete tractor beam or a completed one
            m_prize_claw_manager.register_claw_event_handler(disable_without_using_tractor_beam_bonus, PrizeClawManager.ClawEventEnum.CLAW_LOWERING);
            m_prize_claw_manager.register_claw_event_handler(disable_tractor_beam_bonus, PrizeClawManager.ClawEventEnum.CLAW_RETURNED);
            m_prize_claw_manager.register_claw_event_handler(disable_tractor_beam_bonus, PrizeClawManager.ClawEventEnum.CLAW_DROPPED_ITEM);
        }
        StartCoroutine(wait_for_input_coroutine(tractor_beam_bonus_coroutine, MessageManager.MessageTypes.MSG_BONUS_FLICK_POWER_USED));
    }

    // to turn off function if nothing is selected / prize claw does a grab before power is finished being used (also used with m_turn_off_flick_prize)
    private void disable_without_using_tractor_beam_bonus()
    {
        // Cancel path: it stops the wait for a tap, clears the flag directly without raising the
        // finished event, and refunds the cost. Decrementing the pending count and then adding the
        // same amount back undoes both halves of the charge.
        m_turn_off_flick_prize = true;
        m_powers_active[(int)BonusTypes.BONUS_TRACTOR_BEAM] = false;
        m_prize_claw_manager.enable_tractor_beam(false);
        int energy_cost = decrement_energy_to_spend(BonusTypes.BONUS_TRACTOR_BEAM);
        increment_energy(energy_cost);
        unregister_tractor_beam_bonus();
    }

    // called when one of the 3 events turn it off
    private void disable_tractor_beam_bonus()
    {
        // Normal end: hides the beam, raises the finished event through deactivate_power, and lets
        // the claw grab again.
        m_prize_claw_manager.enable_tractor_beam(false);
        deactivate_power(BonusTypes.BONUS_TRACTOR_BEAM);
        unregister_tractor_beam_bonus();
    }

    // shared event to unregister
    private void unregister_tractor_beam_bonus()
    {
        if (m_prize_claw_manager)
        {
            // Grabbing is allowed again here, on both the cancel and the normal path.
            m_prize_claw_manager.set_grab_allowed(true);
            m_prize_claw_manager.unregister_claw_event_handler(disable_without_using_tractor_beam_bonus, PrizeClawManager.ClawEventEnum.CLAW_LOWERING);
            m_prize_claw_manager.unregister_claw_event_handler(disable_tractor_beam_bonus, PrizeClawManager.ClawEventEnum.CLAW_RETURNED);
            m_prize_claw_manager.unregister_claw_event_handler(disable_tractor_beam_bonus, PrizeClawManager.ClawEventEnum.CLAW_DROPPED_ITEM);
        }
    }

    // intializes phase out bonus data
    private void phase_out_bonus_init()
    {
        // Requires the phase out bonus in the power list as a float-modifier bonus; its first
        // float is the length in seconds.
        BonusItemWithFloatModifier phase_out_bonus = (BonusItemWithFloatModifier)get_bonus_by_bonus_type(BonusTypes.BONUS_PHASE_OUT, 1);
        if (phase_out_bonus)
        {
            m_phase_out_length = phase_out_bonus.get_first_float();
            m_phase_out_particle_emitter = phase_out_bonus.GetComponentInChildren<ParticleEmitter>();
        }
    }

    // bonus_phase_out_logic.cs - BEHAVIOR SCRIPT
    // Buy this power to turnoff spawners and clear the field of view/prize claw so you can practice grabbing.
    private void phase_out_bonus_logic()
    {
        // Setting the black hole flag as well blocks both powers and item spawning;
        // phase_out_bonus_reset clears both.
        m_powers_active[(int)BonusTypes.BONUS_PHASE_OUT] = true;
        m_powers_active[(int)BonusTypes.BONUS_BLACK_HOLE] = true;
        Singleton<CentralMetricsHandler>.Instance.track_power_usage("PhaseOut");
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_BONUS_PHASE_OUT_POWER_USED);

        // update spawner to stop spawning
        GameClawz game_clawz = (GameClawz)GameBase.get_instance();
        if (game_clawz)
        {
            game_clawz.set_spawning_paused(true);
        }

        if (m_phase_out_particle_emitter)
        {
            m_phase_out_particle_emitter.emit = true;
        }
        // Phase out settles its cost at once, since nothing waits for a claw event.
        decrement_energy_to_spend(BonusTypes.BONUS_PHASE_OUT);

        StartCoroutine(phase_out_bonus_coroutine());
    }

    // phase out coroutine
    private IEnumerator phase_out_bonus_coroutine()
    {
        // Callers that check m_can_activate_power are held back for the first 2 seconds while the
        // field is cleared.
        m_can_activate_power = false;
        yield return new WaitForSeconds(2f);
        Spawner spawner = Spawner.get_instance();
        if (spawner)
        {
            spawner.destroy_all(true, false, false, false);
        }
        if (m_phase_out_particle_emitter)
        {
            m_phase_out_particle_emitter.emit = false;
        }
        m_can_activate_power = true;
        GameUIManager game_ui_manager = GameUIManager.get_instance();
        if (game_ui_manager)
        {
            game_ui_manager.add_timer(get_phase_out_time_remaining, "Phase Out");
        }

        // The UI timer registered above reads this counter, so it has to be set before the
        // countdown starts.
        m_phase_out_counter = m_phase_out_length;

        // Decremented by in-game delta each fixed step, so a changed game speed shortens or
        // lengthens the phase out.
        while (m_phase_out_counter > 0f)
        {
            yield return new WaitForFixedUpdate(); // makes sure timer speeds up if game speed is changed
            m_phase_out_counter -= GameClawz.get_in_game_delta_time();
        }

        // After a further half second, spawning resumes and the world is refilled.
        yield return new WaitForSeconds(0.5f);
        phase_out_bonus_reset();
    }

    // for the UI timer
    private float get_phase_out_time_remaining()
    {
        return m_phase_out_counter;
    }

    // called when power is done
    private void phase_out_bonus_reset()
    {
        // Clears both flags set at activation; only the phase out end raises the finished event.
        GameClawz game_clawz = (GameClawz)GameBase.get_instance();
        if (game_clawz)
        {
            game_clawz.set_spawning_paused(false);
            game_clawz.fill_world(m_player, CollectionSetManager.get_instance());
        }
        m_powers_active[(int)BonusTypes.BONUS_BLACK_HOLE] = false;
        deactivate_power(BonusTypes.BONUS_PHASE_OUT);
    }

    // BEHAVIOR SCRIPT
    // Puts all objects into the camera view, scales toward black hole and rotates
    // replaces destroy all so that puzzle pieces aren't destroyed
    private void black_hole_bonus_logic()
    {
        // Settles its cost at once and blocks phase out and spawning by setting both flags until
        // the coroutine ends.
        decrement_energy_to_spend(BonusTypes.BONUS_BLACK_HOLE);
        m_powers_active[(int)BonusTypes.BONUS_BLACK_HOLE] = true;
        m_powers_active[(int)BonusTypes.BONUS_PHASE_OUT] = true;
        Singleton<CentralMetricsHandler>.Instance.track_power_usage("BlackHole");
        StartCoroutine(black_hole_bonus_coroutine(((GameClawz)GameBase.get_instance()), Spawner.get_instance()));
    }

    // black hole coroutine
    private IEnumerator black_hole_bonus_coroutine(GameClawz game_clawz, Spawner spawner)
    {
        // Used when no black hole bonus is found in the power list.
        float black_hole_duration = 1f;
        GameObject black_hole_mesh = null;

        m_can_activate_power = false;
        if (game_clawz && spawner)
        {
            game_clawz.set_spawning_paused(true);
            // Items in the spawner are made non-interactive for the effect; spawning is paused
            // until the end.
            spawner.set_all_objects_interactive(false);

            // Puzzle pieces are lifted 200 units and unparented so the spawner's shrink and spin
            // do not carry them along; they are parented back after the reset.
            List<ItemBase> puzzle_pieces = spawner.get_objects_by_type(ItemBase.ItemType.ITEM_PUZZLE);
            for (int scan = puzzle_pieces.Count - 1; scan >= 0; scan--)
            {
                if (puzzle_pieces[scan])
                {
                    puzzle_pieces[scan].transform.position += Vector3.up * 200f;
                    puzzle_pieces[scan].transform.parent = null;
                }
            }

            BonusItemWithFloatModifier bonus_item_with_float = (BonusItemWithFloatModifier)get_bonus_by_bonus_type(BonusTypes.BONUS_BLACK_HOLE, 1);
            if (bonus_item_with_float)
            {
                // The bonus's first float sets how long the spawner takes to shrink; the child
                // named with "Mesh" is the visible hole.
                black_hole_duration = bonus_item_with_float.get_first_float();
                foreach (Transform child in bonus_item_with_float.transform)
                {
                    if (child.name.Contains("Mesh"))
                    {
                        black_hole_mesh = child.gameObject;
                    }
                }
                if (black_hole_mesh)
                {
                    black_hole_mesh.gameObject.active = true;
                    black_hole_mesh.transform.parent = spawner.transform;
                    // Grows the mesh from scale 1 to 4 over about half a second of in-game time,
                    // turning 4 degrees a frame.
                    for (float t = 0f; t < 1f; t += GameClawz.get_in_game_delta_time() * 2f)
                    {
                        black_hole_mesh.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 4f, t);
                        black_hole_mesh.transform.Rotate(0f, 4f, 0f);
                        yield return new WaitForEndOfFrame();
                    }
                }
            }

            // Shrinks the spawner toward zero over black_hole_duration seconds; with 2, t rises by
            // half the in-game delta each frame. A duration of 0 gives an infinite step, so the
            // loop ends after its first frame.
            float inverse_duration = 1f / black_hole_duration;
            for (float t = 0f; t < 1f; t += GameClawz.get_in_game_delta_time() * inverse_duration)
            {
                 spawner.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 0.0001f, t);
                 spawner.transform.Rotate(0f, 4f, 0f);
                 yield return new WaitForEndOfFrame();
            }

            if (black_hole_mesh)
            {
                black_hole_mesh.gameObject.active = false;
            }
            spawner.destroy_all(true, true, true, false);

            // Rotation and scale go back to identity before the objects are reset, so new items
            // are placed at normal size.
            spawner.transform.localRotation = Quaternion.identity;
            spawner.transform.localScale = Vector3.one; // helps keep things working

            foreach (ItemBase item in puzzle_pieces)
            {
                item.transform.parent = spawner.transform;
            }
            // The reset runs on its own; the loop below waits for it before the field is made
            // redeemable and refilled.
            spawner.reset_instantiated_objects();


            if (black_hole_mesh)
            {
                black_hole_mesh.transform.parent = bonus_item_with_float.transform;
            }

            while (spawner.get_reset_instantiated_objects_running())
            {
                yield return new WaitForEndOfFrame();
            }
            spawner.set_all_objects_redeemable(true);
            game_clawz.set_spawning_paused(false);
            game_clawz.fill_world(m_player, CollectionSetManager.get_instance());
        }
        // Clears the partner flag set at activation, then ends the black hole and lets other
        // powers activate again.
        m_powers_active[(int)BonusTypes.BONUS_PHASE_OUT] = false;
        deactivate_power(BonusTypes.BONUS_BLACK_HOLE);
        m_can_activate_power = true;
    }

    // toss a prize: waits for the player to pick a prize, then flings it to the destination
    private void toss_a_prize_bonus_logic()
    {
        // Only marks the power running; the cost is settled later in toss_a_prize_coroutine once a
        // prize has been tapped.
        m_power_unlocked_used = true;
        m_powers_active[(int)BonusTypes.BONUS_TOSS_A_PRIZE] = true;
        Singleton<CentralMetricsHandler>.Instance.track_power_usage("FlickAPrize");
        StartCoroutine(wait_for_input_coroutine(toss_a_prize_coroutine, MessageManager.MessageTypes.MSG_BONUS_FLICK_POWER_USED));
    }
   
    // intializes toss a prize
    private void toss_a_prize_bonus_init()
    {
        // Uses the three-array lookup, so the toss bonus may be in any list, and it must be a
        // BonusItemWithGameObject.
        BonusItemWithGameObject toss_a_prize_bonus = (BonusItemWithGameObject)get_bonus_by_bonus_type(BonusTypes.BONUS_TOSS_A_PRIZE);
        if (toss_a_prize_bonus)
        {
            m_toss_a_prize_destination = toss_a_prize_bonus.get_first_game_object().transform;
        }
    }

    // intializes laser power
    private void laser_sight_bonus_init() 
    {
        // The lowering handler stays registered for the whole session; disable_laser_sight does
        // nothing while the laser power is not running.
        if (m_prize_claw_manager)
        {
            m_prize_claw_manager.register_claw_event_handler(disable_laser_sight, PrizeClawManager.ClawEventEnum.CLAW_LOWERING);
        }

        BonusItemWithGameObject laser_sight_bonus = (BonusItemWithGameObject)get_bonus_by_bonus_type(BonusTypes.BONUS_LASER_SIGHT, 1);
        if (laser_sight_bonus)
        {
            GameObject laser_go = laser_sight_bonus.get_first_game_object();
            if (laser_go)
            {
                m_laser = laser_go.GetComponent<Laser>();
                if (m_laser)
                {
                    m_laser.init();
                    disable_laser_sight();
                }
            }
        }
    }

    // bonus_laser_logic
    private void laser_sight_bonus_logic()
    {
        // The cost stays pending until the claw starts lowering and disable_laser_sight settles
        // it.
        m_power_unlocked_used = true;
        if (m_laser)
        {
            m_laser.set_laser_enabled(true);
        }
        m_powers_active[(int)BonusTypes.BONUS_LASER_SIGHT] = true;
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_BONUS_LASER_POWER_USED);
        Singleton<CentralMetricsHandler>.Instance.track_power_usage("Laser");
        SoundManager sound_manager = SoundManager.get_instance();
        if (sound_manager)
        {
            sound_manager.play_sound(SoundItem.SoundEnum.SOUND_LASER_POWER, false);
        }
    }

    // disables laser when claw starts lowering
    private void disable_laser_sight()
    {
        // Settles the cost and ends the power only if the laser was actually running, so every
        // lowering of the claw can safely call it.
        if (m_powers_active[(int)BonusTypes.BONUS_LASER_SIGHT])
        {
            if (m_laser)
            {
                m_laser.set_laser_enabled(false);
            }
            decrement_energy_to_spend(BonusTypes.BONUS_LASER_SIGHT);
            deactivate_power(BonusTypes.BONUS_LASER_SIGHT);
        }
    }

    // intializes magnet claw data
    private void magnet_claw_bonus_init()
    {
        // Requires a magnet claw bonus in the power list; its particle emitter is moved under the
        // claw so it follows it.
        BonusItem magnet_claw_bonus = get_bonus_by_bonus_type(BonusTypes.BONUS_MAGNET_CLAW, 1);
        m_magnet_claw_fx = magnet_claw_bonus.GetComponentInChildren<ParticleEmitter>();
        if (m_prize_claw_manager)
        {
            // These handlers stay registered for the session and act only while the magnet flag is
            // set.
            m_prize_claw_manager.register_claw_event_handler(disable_magnet_claw_returned, PrizeClawManager.ClawEventEnum.CLAW_RETURNED);
            m_prize_claw_manager.register_claw_event_handler(disable_magnet_claw_dropped, PrizeClawManager.ClawEventEnum.CLAW_DROPPED_ITEM);
            m_prize_claw_manager.register_claw_event_handler(magnet_claw_attach_tagged_items, PrizeClawManager.ClawEventEnum.CLAW_GRABBED);
            if (m_magnet_claw_fx)
            {
                m_magnet_claw_fx.transform.parent = m_prize_claw_manager.get_claw_parent_transform();
                m_magnet_claw_fx.transform.localPosition = Vector3.zero;
            }
        }
        disable_magnet_claw_dropped();
    }

    // bonus_magnet_claw_logic
    private void magnet_claw_bonus_logic()
    {
        m_power_unlocked_used = true;
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_BONUS_MAGNET_CLAW_POWER_USED);
        // While set, register_magnet_claw_hit records the items the claw touches, for
        // magnet_claw_attach_tagged_items to pull on the next grab.
        m_powers_active[(int)BonusTypes.BONUS_MAGNET_CLAW] = true;
        Singleton<CentralMetricsHandler>.Instance.track_power_usage("MagnetClaw");
        BonusItemWithGameObject magnet_claw_bonus = (BonusItemWithGameObject)get_bonus_by_bonus_type(BonusTypes.BONUS_MAGNET_CLAW, 1);
        if ((magnet_claw_bonus) && (magnet_claw_bonus.get_first_game_object()))
        {
            magnet_claw_bonus.get_first_game_object().active = true;
        }
        if (m_magnet_claw_fx)
        {
            m_magnet_claw_fx.emit = true;
        }
        SoundManager sound_manager = SoundManager.get_instance();
        if (sound_manager)
        {
            sound_manager.play_sound(SoundItem.SoundEnum.SOUND_MAGNET_POWER, false);
        }
    }

    // when prize claw returns
    private void disable_magnet_claw_returned()
    {
        // Claw back at the top: ends the power and releases tagged items after a 1.5 second resize
        // delay.
        disable_magnet_claw(1.5f, true);
    }

    // when prize claw drops item
    private void disable_magnet_claw_dropped()
    {
        // Item dropped: releases tagged items after 0.75 seconds but leaves the power running.
        disable_magnet_claw(0.75f, false);
    }

    // magnet claw disable
    private void disable_magnet_claw(float time_before_resize, bool deactivate)
    {
        // with no bonus, or attached item, and no items to grab, do nothing
        if (!m_powers_active[(int)BonusTypes.BONUS_MAGNET_CLAW])
        {
            return;
        }

        // Only the returned path turns off the effect, ends the power and hides the magnet object.
        if (deactivate)
        {
            if (m_magnet_claw_fx)
            {
                m_magnet_claw_fx.emit = false;
            }
            deactivate_power(BonusTypes.BONUS_MAGNET_CLAW);

            BonusItemWithGameObject magnet_claw_bonus = (BonusItemWithGameObject)get_bonus_by_bonus_type(BonusTypes.BONUS_MAGNET_CLAW, 1);
            if ((magnet_claw_bonus) && (magnet_claw_bonus.get_first_game_object()))
            {
                magnet_claw_bonus.get_first_game_object().active = false;
            }
        }
        
        // Releases indices 0 up to MAGNET_MAX_PICKUPS, as far as the list reaches, then empties
        // the list for the next grab.
        for (int i = 0; i <= MAGNET_MAX_PICKUPS && i < m_magnet_claw_tagged_items.Count; ++i)
        {
            turn_off_magnet_claw_on_object(m_magnet_claw_tagged_items[i].m_magnet_item, time_before_resize);
        }
        m_magnet_claw_tagged_items.Clear();
    }

    /// <summary>
    /// Undoes what the attach step changed: the item goes back under the spawner with gravity on,
    /// zero velocity and zero drag, and the magnet pull ends.
    /// </summary>
    private void turn_off_magnet_claw_on_object(ItemBase item, float time_before_resize)
    {
        if (item)
        {
            item.transform.parent = Spawner.get_instance().transform;
            item.rigidbody.velocity = Vector3.zero;
            item.rigidbody.useGravity = true;
            item.rigidbody.angularDrag = 0f;
            item.rigidbody.drag = 0f; 
            item.set_magnet_pull(false);
            item.cancel_resize();
            item.reset_collision(time_before_resize);
        }
    }

    // used by item_base to check if it should fly
    public bool is_magnet_claw_enabled()
    {
        return m_powers_active[(int)BonusTypes.BONUS_MAGNET_CLAW];
    }

    // intializes antigravity data
    private void anti_gravity_bonus_init()
    {
        // The handlers stay registered for the session and act only while the anti-gravity flag is
        // set.
        if (m_prize_claw_manager)
        {
            m_prize_claw_manager.register_claw_event_handler(anti_gravity_bonus_change_weight, PrizeClawManager.ClawEventEnum.CLAW_GRABBED);
            m_prize_claw_manager.register_claw_event_handler(anti_gravity_bonus_reset_weight, PrizeClawManager.ClawEventEnum.CLAW_RETURNED);
            m_prize_claw_manager.register_claw_event_handler(anti_gravity_bonus_reset_weight, PrizeClawManager.ClawEventEnum.CLAW_DROPPED_ITEM);
        }
    }

    // anti_gravity_bonus_logic
    private void anti_gravity_bonus_logic()
    {
        // Only arms the power; its cost is settled on the next grab in
        // anti_gravity_bonus_change_weight.
        m_powers_active[(int)BonusTypes.BONUS_ANTI_GRAVITY] = true;
    }

    // changes weight of grabbed item to lighter
    private void anti_gravity_bonus_change_weight()
    {
        // Settles the cost when the grab happens, even if the claw is holding nothing.
        if (m_powers_active[(int)BonusTypes.BONUS_ANTI_GRAVITY])
        {
            decrement_energy_to_spend(BonusTypes.BONUS_ANTI_GRAVITY);
            PrizeClaw claw = m_prize_claw_manager.get_current_prize_claw();
            if (claw)
            {
                m_stored_item = claw.get_held_item();
                if (m_stored_item)
                {
                    m_stored_item_weight = m_stored_item.get_item_weight();
                    // Moves the weight one step down the enum, stopping at the zero value: a
                    // weight stored as 2 becomes 1, and 0 stays 0.
                    ItemBase.ItemWeight new_weight = (ItemBase.ItemWeight)Mathf.Max((int)m_stored_item_weight - 1, 0);
                    m_stored_item.set_item_weight(new_weight);
                }
            }
        }
    }

    // resets weight of released item back to normal
    private void anti_gravity_bonus_reset_weight()
    {
        // Both returning and dropping restore the stored weight and end the power; the stored item
        // is cleared so a later release cannot restore it twice.
        if (m_powers_active[(int)BonusTypes.BONUS_ANTI_GRAVITY])
        {
            deactivate_power(BonusTypes.BONUS_ANTI_GRAVITY);
            if (m_stored_item)
            {
                m_stored_item.set_item_weight(m_stored_item_weight);
                m_stored_item = null;
            }
        }
    }

    // extra energy
    private void special_item_blue_logic()
    {
        // With gem boost the energy becomes (int)(20 × 1.25) = 25 at the defaults; the cast
        // truncates any fraction.
        float multiplier = 1;
        if (m_gem_boost_active)
        {
            multiplier = get_extra_bonus_energy_multiplier();
        }
        increment_energy((int)(m_special_item_num_extra_energy * multiplier));
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_GEM_COLLECTED);
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_BONUS_ENERGY);
        m_powers_active[(int)BonusTypes.BONUS_SPECIAL_ITEM_BLUE] = false;
    }

    // coin shower
    private void special_item_green_logic()
    {
        // Special item flags are cleared right away, since these effects are instant and never
        // block a repeat.
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_GEM_COLLECTED);
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_COIN_SHOWER);
        m_powers_active[(int)BonusTypes.BONUS_SPECIAL_ITEM_GREEN] = false;
        StartCoroutine(special_item_green_coroutine());
    }

    // green boom boom pow
    private IEnumerator special_item_green_coroutine()
    {
        Spawner spawner = Spawner.get_instance();
        CollectionSetManager collection_set_manager = CollectionSetManager.get_instance();

        // iteration boost from gem boost power
        int boost_amount = 0;
        if (m_gem_boost_active)
        {
            boost_amount = m_green_gem_bonus_amount_to_spawn;
        }

        if (spawner)
        {
            // Spawns 10 items at the defaults, or 11 under gem boost, one every 0.25 seconds;
            // without a Spawner nothing spawns at all.
            for (int scan = 0; scan < (m_special_item_num_coin_shower + boost_amount); scan++)
            {
                // One roll in 0–99 per spawn; subtracting the coin chance places the gem range
                // directly above the coin range.
                int rand = UnityEngine.Random.Range(0, 100);
                if (rand < m_special_item_chance_to_spawn_coin)
                {
                    spawner.spawn_random_item_of_type(ItemBase.ItemType.ITEM_COIN, false);
                }
                else if ((rand - m_special_item_chance_to_spawn_coin) < m_special_item_chance_to_spawn_gem)
                {
                    spawner.spawn_random_item_of_type(ItemBase.ItemType.ITEM_SPECIAL_ITEM, false);
                }
                else
                {
                    if (collection_set_manager)
                    {
                        collection_set_manager.create_random_prize(false, false);
                    }
                }
                yield return new WaitForSeconds(m_special_item_time_between_spawns);
            }
        }
    }

    // red money and xp boost
    private void special_item_red_logic()
    {
        // With gem boost 25 XP becomes 25 × 1.25 = 31.25, passed on as a float.
        float multiplier = 1;
        if (m_gem_boost_active)
        {
            multiplier = get_extra_bonus_xp_multiplier();
        }
        Player player = Player.get_instance();
        if (player)
        {
            player.gain_xp(m_special_item_extra_xp * multiplier, false);
        }
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_GEM_COLLECTED);
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_EXTRA_XP);
        m_powers_active[(int)BonusTypes.BONUS_SPECIAL_ITEM_RED] = false;
    }

    // purple grab add on
    private void special_item_purple_logic()
    {
        // bonus from gem boost
        int total_grab_credit_boost = 0;
        // Grants 4 grabs, or 5 under gem boost at the defaults.
        if (m_gem_boost_active)
        {
            total_grab_credit_boost = m_purple_gem_extra_bonus_grabs;
        }

        Player player = Player.get_instance();
        if (player)
        {
            player.increment_current_consumable(m_special_item_bonus_grabs + total_grab_credit_boost, false, Player.GrabRewardType.Gem);
        }
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_GEM_COLLECTED);
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_EXTRA_GRABS);
        m_powers_active[(int)BonusTypes.BONUS_SPECIAL_ITEM_PURPLE] = false;
    }

    // white fast prize claw
    private void special_item_white_logic()
    {
        // additional time based on gem boost power
        float total_duration_extension = 0f;
        // Gives 30 seconds of fast claw, or 40 under gem boost, added to whatever time is left.
        if (m_gem_boost_active)
        {
            total_duration_extension = m_white_gem_extra_bonus_time;
        }

        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_GEM_COLLECTED);
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_FAST_CLAW);
        m_special_item_fast_claw_timer += m_special_item_fast_claw_duration + total_duration_extension;
        if (m_prize_claw_manager)
        {
            // The speed factor is set at once; update resets it to 1 when the timer runs out.
            m_prize_claw_manager.set_fast_claw_factor(m_special_item_fast_claw_factor);
        }
        GameUIManager game_ui_manager = GameUIManager.get_instance();
        if (game_ui_manager)
        {
            game_ui_manager.add_timer(get_fast_claw_timer, "Fast Claw");
        }
    }

    // uigm calls this every frame to calc the remaining time
    public float get_fast_claw_timer()
    {
        return m_special_item_fast_claw_timer;
    }

    // iteration enhancement power
    public void gem_boost_logic()
    {
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_GEM_BOOST);
        // Repeat pickups extend the timer rather than restart it.
        m_gem_boost_timer += m_gem_boost_duration;
        GameUIManager game_ui_manager = GameUIManager.get_instance();
        if (game_ui_manager)
        {
            game_ui_manager.add_timer(get_gem_boost_timer, "Gem Boost");
        }
        m_gem_boost_active = true;
    }

    public float get_gem_boost_timer()
    {
        return m_gem_boost_timer;
    }

    /// <summary>
    /// Percent to multiplier: 25 becomes 1.25.
    /// </summary>
    private float get_extra_bonus_energy_multiplier()
    {
        return ((m_blue_gem_extra_energy_percentage / 100f) + 1);
    }

    private float get_extra_bonus_xp_multiplier()
    {
        return ((m_red_gem_extra_xp_percentage / 100f) + 1);
    }

    // x2 coins xp power
    private void x2_money_and_xp_logic()
    {
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_BONUS_COINS_XP);
        // Repeat activations add 300 seconds to the timer but add to the multiplier only the first
        // time, so two in a row give 600 seconds at x2, not x4.
        m_x2_money_and_xp_timer += m_x2_money_and_xp_duration;
        if (!m_x2_money_and_xp_active)
        {
            GameUIManager game_ui_manager = GameUIManager.get_instance();
            if (game_ui_manager)
            {
                game_ui_manager.add_timer(get_x2_money_and_xp_timer, "x2 Coin/EXP");
            }
            m_money_and_xp_multiplier += 2;
        }
        m_x2_money_and_xp_active = true;
    }

    // x5 coins xp power
    private void x5_money_and_xp_logic()
    {
        MessageManager.display_message_static(MessageManager.MessageTypes.MSG_BONUS_COINS_XP);
        // Same rule as x2: the 120 seconds stack, while the 5 is added once while active.
        m_x5_money_and_xp_timer += m_x5_money_and_xp_duration;
        if (!m_x5_money_and_xp_active)
        {
            GameUIManager game_ui_manager = GameUIManager.get_instance();
            if (game_ui_manager)
            {
                game_ui_manager.add_timer(get_x5_money_and_xp_timer, "x5 Coin/EXP");
            }
            m_money_and_xp_multiplier += 5;
        }
        m_x5_money_and_xp_active = true;
    }

    // current coin and xp multiplier, never below 1
    public int get_money_and_xp_multiplier()
    {
        return Mathf.Max(m_money_and_xp_multiplier, 1);
    }

    // time for ui timer
    public float get_x2_money_and_xp_timer()
    {
        return m_x2_money_and_xp_timer;
    }

    // time for ui timer
    public float get_x5_money_and_xp_timer()
    {
        return m_x5_money_and_xp_timer;
    }

    // x2 energy power
    private void x2_energy_logic()
    {
        // Stacks duration like the other boosts; only the first activation registers a UI timer.
        m_x2_energy_timer += m_x2_energy_duration;
        if (!m_x2_energy_active)
        {
            GameUIManager game_ui_manager = GameUIManager.get_instance();
            if (game_ui_manager)
            {
                game_ui_manager.add_timer(get_x2_energy_timer, DOUBLE_ENERGY_REGEN_TIMER_TEXT);
            }
        }
        m_x2_energy_active = true;
    }

    public float get_x2_energy_timer()
    {
        return m_x2_energy_timer;
    }

    // how to allow change in regen
    public float get_energy_regen_time()
    {
       // 6 seconds per point normally, 3 while x2 energy runs.
       return (m_x2_energy_active ? 0.5f : 1f) * m_joystick_energy_regen_time;
    }

    /// <summary>
    /// Settles a pending cost by the bonus's current cost and returns that amount, or 0 when no
    /// bonus has the type; the tractor beam cancel uses the return to refund.
    /// </summary>
    public int decrement_energy_to_spend(BonusTypes bonus_type)
    {
        int energy_cost = 0;
        BonusItem bonus = get_bonus_by_bonus_type(bonus_type);
        if (bonus)
        {
            energy_cost = bonus.get_bonus_cost();
            m_energy_to_spend -= energy_cost;
        }
        return energy_cost;
    }

    // magnet power
    // when picking up item, the item needs to know if it should be magneted instead of collected
    public void register_magnet_claw_hit(ItemBase item)
    {
        // Tags are only recorded while the magnet is running; the same item can be added more than
        // once.
        if (m_powers_active[(int)BonusTypes.BONUS_MAGNET_CLAW])
        {
            m_magnet_claw_tagged_items.Add(new MagnetSortableReference(item));
        }
    }

    // fly items to main grabbed item distance is calculated by distance squared from grab position
    private void magnet_claw_attach_tagged_items()
    {
        // exits on condition that bonus is no longer active or player is interuppted (some quit window, etc)
        if (m_powers_active[(int)BonusTypes.BONUS_MAGNET_CLAW] && m_prize_claw_manager)
        {
            // Energy is settled once per activation, at the grab that pulls the tagged items.
            decrement_energy_to_spend(BonusTypes.BONUS_MAGNET_CLAW);
            // The magnet cost is settled even if nothing was tagged.
            Vector3 grab_position = m_prize_claw_manager.get_grab_position();
            foreach (MagnetSortableReference magnet_ref in m_magnet_claw_tagged_items)
            {
                magnet_ref.calc_distance(grab_position);
            }
            // Nearest first, so the items pulled are the ones closest to the grab position.
            m_magnet_claw_tagged_items.Sort();

            PrizeClaw prize_claw = m_prize_claw_manager.get_current_prize_claw();
            if (prize_claw)
            {
                // don't want to count the main item as going to the top like a magnetted item
                prize_claw.get_held_item().set_collected_at_top(false);
                // The held item is excluded, yet it still uses one of the loop's slots when it
                // appears within that range.
                for (int scan = 0; scan <= MAGNET_MAX_PICKUPS && scan < m_magnet_claw_tagged_items.Count; ++scan)
                {
                    // don't magnet the main item!
                    if(prize_claw.get_held_item() != m_magnet_claw_tagged_items[scan].m_magnet_item)
                    {
                        // Each pulled item is registered as held, floats with heavy drag and
                        // halved collision, and is drawn toward the main held item.
                        m_prize_claw_manager.register_held_item(m_magnet_claw_tagged_items[scan].m_magnet_item, false);
                        m_magnet_claw_tagged_items[scan].m_magnet_item.rigidbody.useGravity = false;
                        m_magnet_claw_tagged_items[scan].m_magnet_item.rigidbody.drag = 10f;
                        m_magnet_claw_tagged_items[scan].m_magnet_item.rigidbody.angularDrag = 10f;
                        m_magnet_claw_tagged_items[scan].m_magnet_item.halve_collision();
                        m_magnet_claw_tagged_items[scan].m_magnet_item.magneto_to_this(prize_claw.get_held_item().gameObject);
                    }
                }
            }
        }
    }

    // This couroutine waits for the user to make a flick input to trigger the power
    private IEnumerator wait_for_input_coroutine(WaitForInputCoroutineDelegate wait_for_input_coroutine_delegate, MessageManager.MessageTypes message_type_to_display_constantly)
    {
        // Waits for a tap on an object, then hands it to the given coroutine. A cancel through
        // m_turn_off_flick_prize ends the wait without a target.
        GameObject raycast_target = null;
        bool waiting_for_target = true;
        GameUIManager game_ui_manager = GameUIManager.get_instance();
        float time = WAIT_FOR_INPUT_DISPLAY_INTERVAL; // so it doesn't turn off right away after wait for input starts
        // Whichever path ends the wait restores this: the cancel branch below, the toss at its
        // start, or the tractor beam at its end.
        m_can_activate_power = false; // stop using powers
        while (waiting_for_target && !m_turn_off_flick_prize)
        {
            // The message is shown at once and then every 45 seconds of fixed time, as long as no
            // target has been chosen.
            if (time >= WAIT_FOR_INPUT_DISPLAY_INTERVAL)
            {
                MessageManager.display_message_static(message_type_to_display_constantly);
                time = 0f;
            }
            // Taps count only on the main panel, or when there is no UI manager, and only for the
            // first touch as it begins.
            if (!game_ui_manager || (game_ui_manager && game_ui_manager.is_main_panel_active()))
            {
                if ((m_prize_claw_manager.can_activate_power()) && (InputHelper.get_touch_count() > 0) && (InputHelper.get_touch_phase(0) == TouchPhase.Began))
                {
                    Ray ray = InputHelper.get_screen_point_to_ray();
                    RaycastHit raycast_hit;
                
                    // Layer mask 1 limits the ray to layer 0, Unity's Default layer; any collider
                    // hit there becomes the target.
                    if (Physics.Raycast(ray, out raycast_hit, Mathf.Infinity, 1))
                    {
                        raycast_target = raycast_hit.collider.gameObject;
                        waiting_for_target = false;
                        break;
                    }
                }
            }
            yield return new WaitForFixedUpdate();
            time += Time.fixedDeltaTime; // double checked comment: uses fixed update time bc of test where slowing down time broke some continuity
        }
        // The cancel path re-enables powers and clears the cancel flag, so the next activation
        // starts waiting normally.
        if (m_turn_off_flick_prize)
        {
            m_can_activate_power = true;
            m_turn_off_flick_prize = false;
        }
        else if (wait_for_input_coroutine_delegate != null)
        {
            // Runs only after a real hit, so the follow-up coroutine always receives a target.
            StartCoroutine(wait_for_input_coroutine_delegate(raycast_target));
        }
    }

    // tosses a prize that is picked up by flicking
    // This couroutine flings the item in the air to get added to its destination item bank
    private IEnumerator toss_a_prize_coroutine(GameObject prize_to_toss)
    {
        // Powers are re-enabled as soon as a prize has been chosen, not after the toss finishes.
        m_can_activate_power = true;

       SoundManager sound_mgr = SoundManager.get_instance();
        if (sound_mgr != null)
        {
            sound_mgr.play_sound(SoundItem.SoundEnum.SOUND_FLING_POWER, false);

        }

        if (prize_to_toss != null)
        {
            // Settles the toss cost once a prize is known and records the collection, with
            // "(Clone)" stripped from the name.
            decrement_energy_to_spend(BonusTypes.BONUS_TOSS_A_PRIZE);
            ItemBase item_base = prize_to_toss.GetComponent<ItemBase>();
            if (item_base != null)
            {
                Singleton<CentralMetricsHandler>.Instance.track_item_collection(item_base.name.Replace("(Clone)", string.Empty), item_base, "Flick", item_base.get_collection_name());
            }
            // Kinematic while flying so physics does not fight the scripted path; it is released
            // again after landing if the prize still exists.
            prize_to_toss.rigidbody.isKinematic = true;
            Vector3 start_position = prize_to_toss.transform.position;
            // only gets used if the destination is a different height than the thing being tossed
            float height_diff = m_toss_a_prize_destination.position.y - start_position.y;
            // Uses frame time; the loop stops once elapsed time passes 1.25 seconds, so the last
            // placed frame can fall just short of the destination.
            for (float cur_time = 0f; cur_time <= TOSS_A_PRIZE_DURATION; cur_time += Time.deltaTime)
            {
                // to prevent bugs if being flicked while players interupt the game ie quitting game when minigame is lost?
                if (!prize_to_toss)
                {
                    break; // exits the function. assumes unexpected/unnecessary to continue
                }
                // Fraction of the flight from 0 to about 1. The arc height is added on top of a
                // straight lerp, so at 0.25 of the way the prize is a quarter along and, with
                // calc_tragectory's numbers, 0.21875 units higher.
                float scaled_time = cur_time / TOSS_A_PRIZE_DURATION;
                float additional_height = calc_tragectory(scaled_time, 0, TOSS_A_PRIZE_HEIGHT, height_diff);
                prize_to_toss.transform.position = Vector3.Lerp(start_position, m_toss_a_prize_destination.position, scaled_time) + Vector3.up * additional_height;
                yield return new WaitForEndOfFrame();
            }
            if (prize_to_toss)
            {
                prize_to_toss.rigidbody.isKinematic = false;
            }
        }
        // Ends the power whether or not a prize flew, which also turns the joystick back on.
        deactivate_power(BonusTypes.BONUS_TOSS_A_PRIZE);
    }

    // two-segment curve from start up to max and down to end, with a tangent at the outer ends of the segments
    private float calc_tragectory(float time_over_duration, float start, float max, float end)
    {
        float normal_time = 0;
        float segment_start = 0;
        float y1 = 0;
        float y0 = 0;
        float height_of_variance = 0;
        float velocity_curve = 0;
        float acceleration_packed = 0;
        float velocity_packed = 0;

        // The first half of the flight maps to segment 0 and the second half to segment 1, each
        // running over a local time from 0 to 1.
        float normalized_time = 2f * time_over_duration;
        if (normalized_time < 1f)
        {
            segment_start = 0;
            y0 = start;
            y1 = max;
            height_of_variance = TOSS_A_PRIZE_HEIGHT * 1.5f;
            velocity_curve = 0f;
        }
        else
        {
            segment_start = 1;
            y0 = max;
            y1 = end;
            height_of_variance = 0;
            velocity_curve = -TOSS_A_PRIZE_HEIGHT * 1.5f;            
        }
        normal_time = normalized_time - segment_start;
        // The bump terms measure how far the chosen slope values depart from the straight line
        // between y0 and y1, and vanish when they match.
        acceleration_packed = height_of_variance - (y1 - y0);
        velocity_packed = -velocity_curve - (y1 - y0);

        // Cubic form that hits y0 at local time 0 and y1 at local time 1. With start 0 and max
        // 0.5, local time 0.5 gives 0.25 + 0.25 × (0.25 × 0.5 − 0.5 × 0.5) = 0.21875.
        return (1f - normal_time) * y0 + normal_time * y1 + normal_time * (1 - normal_time) * (acceleration_packed * (1f - normal_time) + velocity_packed * normal_time);
	}
    
    // used to know when the tractor beam's claw has ended the summon sequence
    public void tractor_beam_bonus_claw_in_position()
    {
        // Callback for go_to_position; the tractor beam coroutine waits for this flag before it
        // pulls.
        m_tractor_beam_claw_in_position = true;
    }

    // use the tractor beam to auto-grab
    public IEnumerator tractor_beam_bonus_coroutine(GameObject target)
    {
        // Settles the cost, moves the claw over the target, waits for it to arrive and a further
        // 0.75 seconds, pulls the target to the grab point, then forces a grab and sends the claw
        // home.
        if (target)
        {
            m_tractor_beam_target = target.GetComponent<ItemBase>();
            decrement_energy_to_spend(BonusTypes.BONUS_TRACTOR_BEAM);
            m_tractor_beam_claw_in_position = false;
            BonusItemWithFloatModifier bonus_item_with_float = (BonusItemWithFloatModifier)get_bonus_by_bonus_type(BonusTypes.BONUS_TRACTOR_BEAM, 1);
            if (bonus_item_with_float && m_prize_claw_manager)
            {
                // move claw to it
                m_prize_claw_manager.go_to_position(target.transform.position, tractor_beam_bonus_claw_in_position);
                // Non-kinematic while the claw travels, then kinematic for the scripted pull.
                target.rigidbody.isKinematic = false;
                while (!m_tractor_beam_claw_in_position)
                {
                    yield return new WaitForFixedUpdate();
                }
                yield return new WaitForSeconds(0.75f);
                target.rigidbody.isKinematic = true;
                // With a 2 second duration, t rises by half the fixed step each physics step; at a
                // 0.02 step that is 100 steps.
                float time_multiplier = 1f / TRACTOR_BEAM_TIME_DURATION;
                Vector3 start_pos = target.transform.position;
                Vector3 end_pos = m_prize_claw_manager.get_grab_position();
                ParticleEmitter beam_fx = bonus_item_with_float.GetComponentInChildren<ParticleEmitter>();
                if (beam_fx)
                {
                    beam_fx.transform.position = end_pos;
                    beam_fx.emit = true;
                }
                for (float t = 0f; t < 1f; t += Time.fixedDeltaTime * time_multiplier)
                {
                    target.transform.position = Vector3.Lerp(start_pos, end_pos, t);
                    yield return new WaitForFixedUpdate();
                }
                // then auto-grab
                target.rigidbody.isKinematic = false;
                if (beam_fx)
                {
                    beam_fx.emit = false;
                }
            }
            // Also reached when no tractor beam bonus is found in the power list, in which case
            // the target is attached where it lies, without the pull.
            ItemBase item_base = target.GetComponent<ItemBase>();
            PrizeClaw current_claw = m_prize_claw_manager.get_current_prize_claw();
            m_prize_claw_manager.set_force_grab();
            if ((item_base) && (current_claw))
            {
                current_claw.attach_object(item_base);
                current_claw.select_grab_item(false);
                item_base.start_grabbed_coroutines(current_claw.get_grab_position(), 0.4f);
            }
            // Sending the claw home raises the CLAW_RETURNED event that activation registered,
            // which is what ends the power.
            m_prize_claw_manager.return_to_basket();
            m_tractor_beam_target = null;       // no items is targetted anymore
        }
        // Restores power activation, which wait_for_input_coroutine turned off; this also runs
        // when no target was given.
        m_can_activate_power = true;
    }

    // needed for tractor beam since it reveals the item when acquired for dramatic effect
    public ItemBase get_tractor_beam_target()
    {
        // Null except while the tractor beam coroutine is working on a target.
        return m_tractor_beam_target;
    }
}
