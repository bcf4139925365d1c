/*
 * Groups the Prize components under this object into a collection set whose tier is the smallest
 * collected count among its prizes. Trading in a tier removes one of each prize, activates the
 * associated bonus at the current trade-in level, and advances the trade-in level and rank
 * progress. A coroutine then animates a displayed rank percentage toward the new progress.
 * Trade-in level and count are saved and loaded per scene under keys built from the internal name,
 * and keys written under the older name-based scheme are migrated on load. init must run first,
 * because every other method reads the m_prizes array it fills.
 */
using UnityEngine;
using System.Collections;

public class CollectionSet : MonoBehaviour, IEnumerable
{
    /// <summary>
    /// tier_delta is the new tier minus the old cached tier, so it is negative when the tier drops.
    /// </summary>
    public delegate void TierValueChangedDelegate(int identifier, string prizeline_name, int new_tier, int tier_delta);
    public delegate void TierTradedInDelegate(string prizeline_name, int new_tier, int times_traded_in);

    public delegate void IntValueChangedHandler(int new_value);
    public delegate void Int3ValueChangedHandler(int rank_index, int rank_level, int rank_max);

    private const int COLLECTION_SET_SAVE_VERSION = 1;
	
    [SerializeField] private string m_name = "Default Collection Set name";
    /// <summary>
    /// Used only in patch_instance_data as the legacy save-key prefix when non-empty; otherwise
    /// m_name is used.
    /// </summary>
    [SerializeField] private string m_fix_name = string.Empty;
    /// <summary>
    /// Passed to ABVariables in init to look up the unlock level.
    /// </summary>
    [SerializeField] private string m_variable_name = string.Empty;
    [SerializeField] private BonusItem m_associated_bonus;
    [SerializeField] private SpriteBase m_title_sprite_prefab;
    [SerializeField] private Transform m_prize_screen_arrangement_prefab;
    [SerializeField] private bool m_is_light_set;
    public bool m_enable_rank_texture = true;

    /// <summary>
    /// Static, so one subscription receives trade-ins from every set, told apart by name.
    /// </summary>
    public static event TierTradedInDelegate on_tier_traded_in_event;
    public event TierValueChangedDelegate on_tier_value_changed_event;

    /// <summary>
    /// Clamped to the manager's rank cap when saved and loaded, but not when incremented in
    /// trade_in_tier.
    /// </summary>
    public int NumTimesTradedIn { get; private set; }

    private event IntValueChangedHandler	 m_trade_in_level_changed;
    private event Int3ValueChangedHandler m_trade_in_rank_changed;
	
    private Prize[] m_prizes;
    private SpriteBase m_trade_in_icon_prefab;
    private SpriteBase m_trade_in_icon_copy;
    private int m_identifier;
    /// <summary>
    /// Changes only in refresh_tier, so current_tier() can lag behind the prize counts until
    /// refresh_tier runs.
    /// </summary>
    private int m_cached_tier = 0;
    /// <summary>
    /// Kept at no more than one below get_max_trade_in_level() by trade_in_tier.
    /// </summary>
    private int m_trade_in_bonus_level = 0;
    private int m_current_rank_index = 0;
    /// <summary>
    /// Counts trade-ins within the current rank; reaching m_current_rank_max asks the manager to
    /// advance the rank.
    /// </summary>
    private int m_current_rank_level = 0;
    private int m_current_rank_max = 0;
    /// <summary>
    /// Stays int.MaxValue unless init finds an item on the first prize, so with a player present
    /// the set otherwise never unlocks.
    /// </summary>
    private int m_level_unlocked = int.MaxValue;

    private string m_current_display_name = string.Empty;
    private float m_current_trade_in_percent = 0;
    private float m_current_trade_in_display_percent = 0;
    /// <summary>
    /// True while the display coroutine runs; clearing it makes a running coroutine stop at its
    /// next loop step.
    /// </summary>
    private bool m_update_display_percent_lock = false;
    /// <summary>
    /// When set, the display rolls past 100 into the next rank before heading to the real percent.
    /// </summary>
    private bool m_check_for_new_target = false;
    private float m_update_target = 0.0f;
    /// <summary>
    /// Display speed in percent per second, taken from the manager for the current rank.
    /// </summary>
    private float m_roll_delta = 0;
    /// <summary>
    /// Created once and reused by every GetEnumerator call.
    /// </summary>
    private RarityEnumerator m_rarity_enumerator_instance;

    /// <summary>
    /// GetComponentsInChildren also includes a Prize on this object itself; each prize gets this
    /// set through init.
    /// </summary>
    public void init(int id)
    {
        m_identifier = id;
        m_prizes = gameObject.GetComponentsInChildren<Prize>();
        for (int i = 0; i < m_prizes.Length; ++i)
        {
            if (m_prizes[i])
            {
                m_prizes[i].init(this);
            }
        }

        // The unlock level is read only if the first prize has an item; otherwise m_level_unlocked
        // keeps its default.
        if(m_prizes.Length > 0)
        {
            if(m_prizes[0] && m_prizes[0].get_item())
            {
                m_level_unlocked = ABVariables.get_prizeline_level_unlocked(m_variable_name);
            }
        }
    }

    /// <summary>
    /// Caches one instance per prefab: if the prefab for the requested level matches the last one,
    /// the earlier copy is returned rather than a new one. For example, if levels 0 and 1 share a
    /// prefab, both calls return the same object.
    /// </summary>
    public SpriteBase get_trade_in_icon_copy(int trade_in_level)
    {
        if(m_trade_in_icon_prefab == m_associated_bonus.get_trade_in_icon_prefab(trade_in_level))
        {
            return m_trade_in_icon_copy;
        }

        m_trade_in_icon_prefab = m_associated_bonus.get_trade_in_icon_prefab(trade_in_level);
        if(m_trade_in_icon_prefab == null)
        {
            return null;
        }

        m_trade_in_icon_copy = Instantiate(m_trade_in_icon_prefab) as SpriteBase;
        return m_trade_in_icon_copy;
    }

    /// <summary>
    /// Each call creates a new instance that the caller owns.
    /// </summary>
    public SpriteBase get_title_sprite_copy()
    {
        if (m_title_sprite_prefab == null)
        {
            UnityEngine.Debug.LogError("Attempted to produce a copy of a null prefab reference!");
            return null;
        }

        return Instantiate(m_title_sprite_prefab) as SpriteBase;
    }
	
	public Transform get_prize_screen_arrangement_copy()
	{
		if (m_prize_screen_arrangement_prefab == null)
        {
            UnityEngine.Debug.LogError("Attempted to produce a copy of a null prefab reference!");
            return null;
        }
		
		return Instantiate(m_prize_screen_arrangement_prefab) as Transform;
	}

    public bool is_light()    { return m_is_light_set; }

    public string get_name()         { return m_name; }
    /// <summary>
    /// For example, identifier 3 gives "CS3", which is the middle part of the save keys.
    /// </summary>
    public string get_internal_name(){ return "CS" + m_identifier; }
    public int    get_identifier()   { return m_identifier; }
    public BonusItem get_associated_bonus()
    {
        return m_associated_bonus;
    }

    public BonusManager.BonusTypes get_associated_bonus_type()
    {
        if(m_associated_bonus == null)
        {
            Debug.LogError("Bonus Type for Collection Type was not set properly!");
        }
        
        return m_associated_bonus.get_bonus_type();
    }
    public Prize[] get_prizes() { return m_prizes; }

    /// <summary>
    /// Handlers added here are invoked by trade_in_tier when the bonus level changes.
    /// </summary>
    public void register_trade_in_level_changed_handler(IntValueChangedHandler cb)
    {
        m_trade_in_level_changed += cb;
    }
    public void register_trade_in_rank_changed_handler(Int3ValueChangedHandler cb)
    {
        m_trade_in_rank_changed += cb;
    }

    public int current_tier()          { return m_cached_tier; }
    public int current_trade_in_level(){ return m_trade_in_bonus_level; }
    
    /// <summary>
    /// Raises the event only on a change. For example, cached 2 and computed 1 gives delta -1.
    /// </summary>
    public void refresh_tier()
    {
        int new_tier = calc_current_tier();
        if (m_cached_tier != new_tier)
        {
            int delta = new_tier - m_cached_tier;
            
            m_cached_tier = new_tier;
            if (on_tier_value_changed_event != null)
            {
                on_tier_value_changed_event(m_identifier, m_name, new_tier, delta);
            }
        }
    }

    /// <summary>
    /// Tier is the minimum count over non-null prizes. Counts 3, 1 and 2 give tier 1; an array of
    /// only nulls gives 0.
    /// </summary>
    private int calc_current_tier()
    {
        if (m_prizes.Length <= 0)
        {
            UnityEngine.Debug.LogError("No prizes in collection set!");
            return 0;
        }
        int smallest_num_collected = int.MaxValue;
        foreach (Prize prize in m_prizes)
        {
            if (prize == null)
            {
                continue;
            }
            
            if (prize.get_num_collected() < smallest_num_collected)
            {
                smallest_num_collected = prize.get_num_collected();
            }
        }
        if(smallest_num_collected == int.MaxValue)
        {
            return 0;
        }
        return smallest_num_collected;
    }

    /// <summary>
    /// Only the first prize of the given rarity is incremented. The cached tier is not refreshed
    /// here.
    /// </summary>
    public void increment_prize_collected(CollectionSetManager.RarityTypes prize_rarity, int amount)
    {
        foreach (Prize prize in m_prizes)
        {
            if (prize.get_rarity_type() == prize_rarity)
            {
                prize.increment_num_collected(amount);
                return;
            }
        }
        UnityEngine.Debug.LogError("increment_prize_collected Prize not found: " + get_name() + "::" + prize_rarity.ToString());
    }

    /// <summary>
    /// Rolls a rarity through the manager and returns the first non-null prize of that rarity, or
    /// null if the set has none.
    /// </summary>
    public Prize find_random_prize()
    {
        CollectionSetManager.RarityTypes roll = CollectionSetManager.compute_rarity_type();
        foreach (Prize prize in m_prizes)
        {
            if (prize == null)
            {
                continue;
            }
            
            if (prize.get_rarity_type() == roll)
            {
                return prize;
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the cached tier, so refresh_tier must have run for the guard to reflect the current
    /// counts.
    /// </summary>
    public void trade_in_tier()
    {
        if (current_tier() <= 0)
        {
            return;
        }

        decrement_tier();
            
        if (m_associated_bonus)
        {
            // The bonus is activated with the level before this trade-in raises it.
            m_associated_bonus.activate_bonus(m_trade_in_bonus_level);
        }
            
        ++NumTimesTradedIn;
        if (on_tier_traded_in_event != null)
        {
            on_tier_traded_in_event(m_name, current_tier(), NumTimesTradedIn);
        }

        // For example, with 3 trade-in tiers and level 2, Min(3, 2) keeps level 2 and no handler
        // fires.
        int new_bonus_level = Mathf.Min(m_trade_in_bonus_level + 1, get_max_trade_in_level() - 1);
        if (m_trade_in_bonus_level != new_bonus_level && m_trade_in_level_changed != null)
        {
            m_trade_in_level_changed(new_bonus_level);
        }
        m_trade_in_bonus_level = new_bonus_level;
        
        
        // For example, level 4 of max 5 becomes 5, which reaches the max and triggers a
        // rank-advance attempt.
        int new_rank_level = Mathf.Min(m_current_rank_level + 1, m_current_rank_max);
        if(new_rank_level == m_current_rank_max)
        {
            CollectionSetManager mgr = CollectionSetManager.get_instance();
            // Because m_current_rank_max is an out argument, it is overwritten whenever the
            // manager exists, even if the call returns false.
            if(mgr && mgr.try_advancing_rank(ref m_current_rank_index, out m_current_rank_max))
            {
                new_rank_level = 0;
                if (m_trade_in_rank_changed != null)
                {
                    // Setting the level here makes the check below see no change, so handlers get
                    // exactly one rank-change call.
                    m_current_rank_level = new_rank_level;
                    m_trade_in_rank_changed(m_current_rank_index, new_rank_level, m_current_rank_max);
                }
            }
        }

        if (new_rank_level != m_current_rank_level && m_trade_in_rank_changed != null)
        {
            m_current_rank_level = new_rank_level;
            m_trade_in_rank_changed(m_current_rank_index, new_rank_level, m_current_rank_max);
        }
        else
        {
            m_current_rank_level = new_rank_level;
        }

        // For example, level 2 of max 5 gives 40.
        m_current_trade_in_percent = ((float)m_current_rank_level / (float)m_current_rank_max) * 100.0f;
        // If a display coroutine is already running, this new one only adjusts that coroutine's
        // target and exits.
        StartCoroutine(update_display_percent_coroutine());
    }

    public string get_trade_in_rank_display_string()
    {
        // For example, the name "Gold" with a display of 7.9 gives "Gold (07%)".
        return m_current_display_name + " (" + get_trade_in_display_percentage() + "%)";
    }

    /// <summary>
    /// Snaps the display to the real percent and releases the lock, which stops a running coroutine
    /// at its next step. It then reloads the rank name and roll speed.
    /// </summary>
    public void update_display_percentage()
    {
        m_update_display_percent_lock = false;
        m_current_trade_in_display_percent = m_current_trade_in_percent;

        CollectionSetManager mgr = CollectionSetManager.get_instance();
        if(mgr)
        {
            m_roll_delta = mgr.get_rank_roll_delta(m_current_rank_index);
            m_current_display_name = mgr.get_rank_name(m_current_rank_index);
        }
    }

    private string get_trade_in_display_percentage()
    {
        // Floors the value and pads it to at least two digits, so 7.9 gives "07" and 100 gives
        // "100".
        return Mathf.FloorToInt(m_current_trade_in_display_percent).ToString("00");
    }

    private IEnumerator update_display_percent_coroutine()
    {
        // A second call does not start another animation. It either lowers the running target to
        // the new percent or flags the running loop to roll over at 100.
        if(m_update_display_percent_lock)
        {
            if(m_update_target > m_current_trade_in_percent)
            {
                m_update_target = m_current_trade_in_percent;
            }
            else
            {
                m_check_for_new_target = true;
            }

            yield break;
        }

        m_update_display_percent_lock = true;
        CollectionSetManager cset_mgr = CollectionSetManager.get_instance();
        // Without a manager, the lock is released and the display is left unchanged.
        if (cset_mgr)
        {
            // A percent of 0.5 or less is treated as a rank rollover. The display first climbs to
            // 100, then restarts at 0 with the new rank's name and speed, then rises to the real
            // percent.
            m_check_for_new_target = (m_current_trade_in_percent <= 0.5f);
            m_update_target = m_check_for_new_target ? 100.0f : m_current_trade_in_percent;
            while (m_current_trade_in_display_percent < m_update_target)
            {
                // Exits when update_display_percentage has cleared the lock; the lock is already
                // false, so the final release is not needed.
                if(m_update_display_percent_lock == false)
                    yield break;

                // Frame-rate independent: a roll delta of 50 with a 0.02 s frame adds 1 percent.
                m_current_trade_in_display_percent += m_roll_delta * Time.deltaTime;
                if(m_check_for_new_target && m_current_trade_in_display_percent >= 100)
                {
                    m_current_display_name = cset_mgr.get_rank_name(m_current_rank_index);
                    m_roll_delta = cset_mgr.get_rank_roll_delta(m_current_rank_index);

                    m_update_target = m_current_trade_in_percent;
                    m_current_trade_in_display_percent = 0;
                    m_check_for_new_target = false;
                }
                yield return new WaitForEndOfFrame();
            }

            m_check_for_new_target = false;
            // Snaps to the exact value, because the last step can overshoot the target.
            m_current_trade_in_display_percent = m_current_trade_in_percent;
            m_current_display_name = cset_mgr.get_rank_name(m_current_rank_index);
            m_roll_delta = cset_mgr.get_rank_roll_delta(m_current_rank_index);
        }
        m_update_display_percent_lock = false;
    }
	
	/// <summary>
	/// Returns 0 with a warning when no bonus is assigned.
	/// </summary>
	public int get_max_trade_in_level()
	{
		if (m_associated_bonus)
        {
			return m_associated_bonus.get_num_trade_in_tiers();
		}
		
		UnityEngine.Debug.LogWarning("No associated bonus to get tier from for collection set " + m_name);
	
		return 0;
	}

    /// <summary>
    /// Removing one of every non-null prize lowers the minimum count, and so the tier, by one once
    /// refresh_tier runs.
    /// </summary>
    private void decrement_tier()
    {
        if(current_tier() <= 0)
        {
            return;
        }

        foreach (Prize prize in m_prizes)
        {
            if (prize == null)
            {
                continue;
            }
            
            prize.decrement_num_collected(1);
        }
    }

    /// <summary>
    /// Returns the first non-null match; the rarity enumerator relies on this for its Current
    /// value.
    /// </summary>
    public Prize find_prize_with_rarity(CollectionSetManager.RarityTypes rarity_type)
    {
        foreach (Prize prize in m_prizes)
        {
            if (prize == null)
            {
                continue;
            }
            
            if (prize.get_rarity_type() == rarity_type)
            {
                return prize;
            }
        }

        return null;
    }

    /// <summary>
    /// Forwards to each prize; this is separate from the two-argument overload, which migrates this
    /// set's own keys.
    /// </summary>
    public void patch_instance_data(int scene_number)
	{
		for (int i = 0; i < m_prizes.Length; ++i)
        {
            if (m_prizes[i])
            {
                m_prizes[i].patch_instance_data(scene_number);
            }
        }
	}

    public void save_instance_data(int scene_number, CollectionSetManager collection_set_mgr)
    {
        for (int i = 0; i < m_prizes.Length; ++i)
        {
            if (m_prizes[i])
            {
                m_prizes[i].save_instance_data(scene_number);
            }
        }

        // trade in level
        SaveSystem.set_int("scene" + scene_number + "::" + get_internal_name() + "::m_trade_in_bonus_level", m_trade_in_bonus_level);
        // Keys take the form "scene2::CS3::m_num_times_traded_in". The stored count is clamped to
        // the manager's rank cap.
        SaveSystem.set_int("scene" + scene_number + "::" + get_internal_name() + "::m_num_times_traded_in", Mathf.Min(NumTimesTradedIn, collection_set_mgr.get_trade_in_rank_cap()));
    }

    public void load_instance_data(int scene_number, CollectionSetManager collection_set_mgr)
    {
        for (int i = 0; i < m_prizes.Length; ++i)
        {
            if (m_prizes[i])
            {
                // Prizes load first so that refresh_tier below computes the tier from the saved
                // counts.
                m_prizes[i].load_instance_data(scene_number);
            }
        }

        // A missing version key reads as 0, which triggers the migration from the old key names.
        int version = SaveSystem.get_int("COLLECTION_SET_SAVE_VERSION", 0);
        if (version < COLLECTION_SET_SAVE_VERSION)
        {
            patch_instance_data(version, scene_number);
        }

        // The in-memory values are the defaults when a key is absent.
        m_trade_in_bonus_level = SaveSystem.get_int("scene" + scene_number + "::" + get_internal_name() + "::m_trade_in_bonus_level", m_trade_in_bonus_level);
        NumTimesTradedIn = Mathf.Min(SaveSystem.get_int("scene" + scene_number + "::" + get_internal_name() + "::m_num_times_traded_in", NumTimesTradedIn), collection_set_mgr.get_trade_in_rank_cap());
        refresh_tier();
        if(collection_set_mgr)
        {
            // Rank index, level and max are rebuilt from the trade-in count rather than saved
            // directly.
            m_current_rank_index = collection_set_mgr.setup_tier_rank_and_get_index(NumTimesTradedIn, out m_current_rank_level, out m_current_rank_max);
            // The display percent is left alone until update_display_percentage or the coroutine
            // runs.
            m_current_trade_in_percent = ((float)m_current_rank_level / (float)m_current_rank_max) * 100.0f;
        }
        else
        {
            Debug.LogWarning("Collection Set " + m_name + " got null CollectionSetManager");
        }
    }

    /// <summary>
    /// For version 0, copies values from name-based keys to internal-name keys and deletes the old
    /// keys. This happens only if the old bonus-level key exists. For example, a set named "Gems"
    /// with identifier 3 in scene 1 moves "scene1::Gems::…" to "scene1::CS3::…".
    /// </summary>
    public void patch_instance_data(int from_version, int scene_number)
    {
        if (from_version == 0)
        {
            string old_key_name = m_fix_name.Length > 0 ? m_fix_name : get_name();
            if (SaveSystem.has_key("scene" + scene_number + "::" + old_key_name + "::m_trade_in_bonus_level"))
            {
                m_trade_in_bonus_level = SaveSystem.get_int("scene" + scene_number + "::" + old_key_name + "::m_trade_in_bonus_level", m_trade_in_bonus_level);
                NumTimesTradedIn = SaveSystem.get_int("scene" + scene_number + "::" + old_key_name + "::m_num_times_traded_in", NumTimesTradedIn);

                SaveSystem.delete_key("scene" + scene_number + "::" + old_key_name + "::m_trade_in_bonus_level");
                SaveSystem.delete_key("scene" + scene_number + "::" + old_key_name + "::m_num_times_traded_in");

                SaveSystem.set_int("scene" + scene_number + "::" + get_internal_name() + "::m_trade_in_bonus_level", m_trade_in_bonus_level);
                SaveSystem.set_int("scene" + scene_number + "::" + get_internal_name() + "::m_num_times_traded_in", NumTimesTradedIn);
            }
        }
    }
	
	public GameObject get_prize_game_object_by_index(int prize_index)
	{
		Prize prize = get_prize_script_by_index(prize_index);
		if (prize)
		{
            return prize.gameObject;
		}
		
		return null;
	}
	
	public Prize get_prize_script_by_index(int prize_index)
    {
        // Returns null for any index that MathHelper.within rejects.
        if(!MathHelper.within(prize_index, 0, m_prizes.Length))
        {
            return null;
        }
		
		return m_prizes[prize_index];
	}

    public GameObject get_prize_game_object_by_name(string name)
    {
        Prize prize = get_prize_script_by_name(name);
        
        if (prize)
        {
            return prize.gameObject;
        }
        
        return null;
    }
    
    public Prize get_prize_script_by_name(string name)
    {
        foreach (Prize prize in m_prizes)
        {
            // Returns the first prize whose name matches exactly.
            if(prize.get_name() == name)
            {
                return prize;
            }
        }
        return null;
    }

    /// <summary>
    /// A set counts as unlocked once the player's level reaches m_level_unlocked; with no player it
    /// is always unlocked.
    /// </summary>
    public bool is_collection_set_unlocked()
    {
        Player player = Player.get_instance();
        if(player)
        {
            return (player.get_current_level() >= m_level_unlocked);
        }
        return true;
    }

    public int get_collection_set_unlock_level()
    {
        return m_level_unlocked;
    }

    public bool is_same_collection_set(CollectionSet other)
    {
        // Sets match only through a shared non-null arrangement prefab; a set without one never
        // matches, not even itself.
        return m_prize_screen_arrangement_prefab != null && m_prize_screen_arrangement_prefab == other.m_prize_screen_arrangement_prefab;
    }

    //--------------------------------------------------------------------------------
    // Implementation of IEnumerable that we are using to offer a view of the
    // different rarity types that this might find
    //--------------------------------------------------------------------------------
    public IEnumerator GetEnumerator()
    {
        // Because one enumerator is shared, two simultaneous enumerations of the same set share
        // one position.
        if(m_rarity_enumerator_instance == null)
        {
            m_rarity_enumerator_instance = new RarityEnumerator(this);
        }
        else
        {
            m_rarity_enumerator_instance.Reset();
        }
        return m_rarity_enumerator_instance;
    }

    private class RarityEnumerator : IEnumerator
    {
        private CollectionSet m_set_instance = null;
        /// <summary>
        /// Starts at -1 so that the first MoveNext lands on enum value 0.
        /// </summary>
        private CollectionSetManager.RarityTypes m_current_rarity =
                (CollectionSetManager.RarityTypes)(-1);
        
        public RarityEnumerator(CollectionSet set_instance)
        {
            m_set_instance = set_instance;
        }

        /// <summary>
        /// Steps through each integer rarity value from 0 up to VERY_RARE.
        /// </summary>
        public bool MoveNext()
        {
            ++m_current_rarity;
            return m_current_rarity <= CollectionSetManager.RarityTypes.VERY_RARE;
        }

        public void Reset()
        {
            m_current_rarity = (CollectionSetManager.RarityTypes)(-1);
        }

        public object Current
        {
            get
            {
                // Null when the set has no prize of the current rarity.
                return m_set_instance.find_prize_with_rarity(m_current_rarity);
            }
        }
    };
}
