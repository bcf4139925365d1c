/*
 * Owns the scene's collection sets and trade-in ranks, and is reached through a static single
 * instance set in Awake. init gathers the child CollectionSet components and sorts them by name,
 * so an array index doubles as the set id used by the lookups here. It also records each set's
 * unlock level and migrates saved data when the stored version is older. post_init then subscribes
 * to each set's tier changes. Prize creation picks an eligible set at random and hands a Prize to
 * the Spawner, while increment_prize updates counts and raises on_prize_collected_event; a tier
 * increase raises on_prize_line_collected_event and starts a coroutine that later opens the prizes
 * panel.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollectionSetManager : MonoBehaviour
{
    /// <summary>
    /// Cumulative upper bounds for a 0 to 99 roll, one per RarityTypes value in order, so each
    /// rarity covers 20 of the 100 outcomes.
    /// </summary>
    private static int[] s_prize_percent_chance = new int[] {20, 40, 60, 80, 100};
	private static CollectionSetManager s_instance = null;
	/// <summary>
	/// Written per scene in init; a stored value lower than this triggers patch_instance_data.
	/// </summary>
	private const float s_collection_set_version = 1.0f;

    /// <summary>
    /// Consecutive ranks, each spanning m_num_trade_in_tiers trade-ins; totals are walked through
    /// them in array order.
    /// </summary>
    [SerializeField] private TradeInRank[] m_trade_in_ranks;
    private CollectionSet[] m_collection_sets;
    private Spawner m_spawner_ref;
    private bool m_has_displayed_prize_line_collected_help = false, m_has_displayed_prize_menu_help = false;
    /// <summary>
    /// m_trade_in_rank_cap uses -1 to mean not yet computed by get_trade_in_rank_cap.
    /// </summary>
    private int m_last_collection_set_id = 0, m_trade_in_rank_cap = -1;
    /// <summary>
    /// Parallel to m_collection_sets: the player level needed for the set at the same index.
    /// </summary>
    private int[] m_collection_set_level_unlocked;
    /// <summary>
    /// Scratch list refilled on every find_random_collection_set call; it is created in init, so
    /// random selection returns null before init has run.
    /// </summary>
    private List<int> m_unlocked_collection_sets_indices;
    public static event Action<Prize, int> on_prize_collected_event;
    public static event Action<string, int> on_prize_line_collected_event;

    // Use this for initialization
    private void Awake()
	{
		// A second instance logs an error and leaves the first one as the instance returned by
		// get_instance.
		if(!s_instance)
		{
			s_instance = this;
		}
		else
		{
			Debug.LogError("More than one CollectionSetManager in scene!");
		}
	}

	public static CollectionSetManager get_instance()
	{
		return s_instance;
	}
	
	public void init(Spawner spawner, GameBase game_base)
	{
		m_spawner_ref = spawner;
		m_collection_sets = gameObject.GetComponentsInChildren<CollectionSet>();
        // Sorting by GameObject name fixes the order, and each set receives its position as its
        // id; increment_prize, find_collection_set and the id-based lookups index the array with
        // that same number.
        Array.Sort(m_collection_sets,
            delegate(CollectionSet cset1, CollectionSet cset2)
            {
                return cset1.name.CompareTo(cset2.name);
            }
                  );
        m_collection_set_level_unlocked = new int[m_collection_sets.Length];
        m_unlocked_collection_sets_indices = new List<int>(m_collection_sets.Length);
		for(int ii = 0; ii < m_collection_sets.Length; ii++)
		{
            // Null entries are skipped and keep the default unlock level of 0.
            if (m_collection_sets[ii])
            {
                m_collection_sets[ii].init(ii);
                m_collection_set_level_unlocked[ii] = m_collection_sets[ii].get_collection_set_unlock_level();
            }
		}
        if (game_base)
        {
            // The version key includes the scene number, so each scene migrates on its own.
            // Example: a never-saved scene reads the 0.0 default, which is below 1.0, so the key
            // is written and patch_instance_data runs; a stored value above 1.0 is only
            // overwritten, with no patch.
            float stored_prize_version = SaveSystem.get_float("s_" + game_base.get_scene_number() + "::CSM_Version", 0.0f);
            if (stored_prize_version != s_collection_set_version)
            {
                SaveSystem.set_float("s_" + game_base.get_scene_number() + "::CSM_Version", s_collection_set_version);
                if (stored_prize_version < s_collection_set_version)
                {
                    patch_instance_data(game_base.get_scene_number());
                }
            }
        }
	}

    /// <summary>
    /// Must run after init, because it walks the array built there; each call adds another
    /// subscription to every set's event.
    /// </summary>
    public void post_init()
    {
        foreach (CollectionSet cset in m_collection_sets)
        {
            if (cset)
            {
                cset.on_tier_value_changed_event += on_prize_line_collected;
            }
        }
    }

    private void on_prize_line_collected(int set_idx, string prizeline_name, int new_tier, int tier_delta)
    {
        // Only tier increases are reported; drops and zero changes are ignored.
        if (tier_delta > 0)
        {
            if (on_prize_line_collected_event != null)
            {
                on_prize_line_collected_event(prizeline_name, new_tier);
            }
            
            // The flag is set only after the tip is shown, so a missing GameUIManager leaves it
            // false and the tip is tried again on the next increase.
            if (!m_has_displayed_prize_line_collected_help && new_tier > 0)
            {
                GameUIManager gui_mgr = GameUIManager.get_instance();
                if (gui_mgr)
                {
                    gui_mgr.display_help_message(HelpTipItem.HelpItemTypes.NOT_SPEND_FIRST_PRIZELINE);
                    m_has_displayed_prize_line_collected_help = true;
                }
                else
                {
                    Debug.LogWarning("Tried to display help for spending a prize line but could not get GameUIManager reference!");
                }
            }
            // Started for every tier increase, so several increases in a row queue several
            // coroutines.
            StartCoroutine(display_message_after_wait(MessageManager.MessageTypes.MSG_COLLECTION_BONUS, set_idx));
        }
    }

    public CollectionSet[] get_collection_sets()
    {
        return m_collection_sets;
    }

	/// <summary>
	/// Example: a roll of 45 fails the 20 and 40 bounds and passes 60, giving index 2, UNCOMMON.
	/// The int overload of Random.Range excludes 100 and the last bound is 100, so the loop always
	/// returns before the fallback.
	/// </summary>
	public static RarityTypes compute_rarity_type()
	{
		int roll = UnityEngine.Random.Range(0, 100);
		for(int ii = 0; ii < (int)RarityTypes.SIZE; ii++) 
		{
			if (roll < s_prize_percent_chance[ii])
			{
				return (RarityTypes)ii;
			}
		}
		return RarityTypes.VERY_COMMON;
	}
	
	/// <summary>
	/// use_limit is passed straight to the spawner; choose_light_items restricts the random pick to
	/// sets whose is_light is true.
	/// </summary>
	public GameObject create_random_prize(bool use_limit, bool choose_light_items)
	{
		if (!m_spawner_ref)
		{
			Debug.LogError ("No spawner reference in CollectionSetManager!");
			return null;
		}
		
		CollectionSet c_set = find_random_collection_set(choose_light_items);
        if (!c_set)
        {
            return null;
        }
		return m_spawner_ref.spawn_prize(c_set.find_random_prize(), use_limit);
	}

    public GameObject create_random_prize_of_rarity(RarityTypes rarity)
    {
        if (!m_spawner_ref)
        {
            Debug.LogError("No spawner reference in CollectionSetManager!");
            return null;
        }

        CollectionSet c_set = find_random_collection_set(false);
        if (!c_set)
        {
            return null;
        }

        return m_spawner_ref.spawn_prize(c_set.find_prize_with_rarity(rarity), true);
    }

    public GameObject create_prize_with_name(string prize_name)
    {
        if (!m_spawner_ref)
        {
            Debug.LogError("No spawner reference in CollectionSetManager!");
            return null;
        }

        // Both loops run from the end, so when several prizes share a name the one in the
        // highest-indexed set, then at the highest prize index, is spawned; no match returns null.
        for (int jj = m_collection_sets.Length - 1; jj >= 0; jj--)
        {
            if(!m_collection_sets[jj])
            {
                continue;
            }

            Prize[] prize_list = m_collection_sets[jj].get_prizes();
            for (int kk = prize_list.Length - 1; kk >= 0; kk--)
            {
                if(!prize_list[kk])
                {
                    continue;
                }

                if (prize_list[kk].get_name() == prize_name)
                {
                    return m_spawner_ref.spawn_prize(prize_list[kk], true);
                }
            }
        }
        return null;
    }

    public GameObject create_prize_with_collection_id_and_prize_rarity(int collection_id, RarityTypes rarity)
    {
        if (!m_spawner_ref)
        {
            Debug.LogError("No spawner reference in CollectionSetManager!");
            return null;
        }
        // collection_id is used directly as an array index, matching the name-sorted order from
        // init.
        if (MathHelper.within(collection_id, 0, m_collection_sets.Length))
        {
            Prize prize = m_collection_sets[collection_id].find_prize_with_rarity(rarity);
            if (prize)
            {
                return m_spawner_ref.spawn_prize(prize, true);
            }
        }
        return null;
    }

	private CollectionSet find_random_collection_set(bool light_only)
	{
		Player player = Player.get_instance();
		if (!player || m_unlocked_collection_sets_indices == null)
		{
		    return null;
		}

        // Cleared and refilled on each call rather than allocating a new list.
        m_unlocked_collection_sets_indices.Clear();
        int cur_level = player.get_current_level();
        for (int ii = 0; ii < m_collection_set_level_unlocked.Length; ii++)
        {
            // A set is eligible once the player's current level reaches its unlock level; with
            // light_only it must also report is_light.
            if (cur_level >= m_collection_set_level_unlocked[ii])
            {
                if (!light_only || m_collection_sets[ii].is_light())
                {
                    m_unlocked_collection_sets_indices.Add(ii);
                }
            }
        }

        if (m_unlocked_collection_sets_indices.Count == 0)
        {
            Debug.LogWarning("Unable to find a random collection!");
            return null;
        }

        // Picks uniformly among the eligible indices, since the int Random.Range upper bound is
        // exclusive.
        int rand_idx = m_unlocked_collection_sets_indices[UnityEngine.Random.Range(0, m_unlocked_collection_sets_indices.Count)];
        if (null != m_collection_sets[rand_idx])
        {
            return m_collection_sets[rand_idx];
        }
		Debug.LogWarning("Unable to find a random collection!");
		return null;
	}
	
	public CollectionSet find_collection_set(int collection_set_id)
	{
		if (!MathHelper.within(collection_set_id, 0, m_collection_sets.Length)) 
		{
			return null;
		}
		
		return find_collection_script_with_id(collection_set_id);
	}

    /// <summary>
    /// Matches through is_same_collection_set rather than by reference, returning this manager's
    /// instance or null.
    /// </summary>
    public CollectionSet find_collection_set(CollectionSet collection_set)
    {
        for (int ii = 0; ii < m_collection_sets.Length; ii++)
        {
            if (m_collection_sets[ii].is_same_collection_set(collection_set))
            {
                return m_collection_sets[ii];
            }
        }

        return null;
    }

	public int find_collection_set_tier(int collection_set_id)
	{
		CollectionSet c_set = find_collection_set(collection_set_id);
		if (c_set)
		{
			return c_set.current_tier();
		}
		
		// Unknown ids report tier 0.
		return 0;
	}
	
	public int setup_tier_rank_and_get_index(int total_trade_ins, out int rank_level, out int rank_max)
	{
		if (m_trade_in_ranks == null)
		{
			// -1 in all three results signals that no ranks are configured.
			rank_level = -1;
			rank_max = -1;
            return -1;
		}
		// Each rank's size is subtracted from total_trade_ins until the remainder fits inside a
		// rank. Example with ranks of 3 and 5 tiers: 6 trade-ins leaves 3 after the first rank, 3
		// < 5, so rank_level 3, rank_max 5 and index 1 are returned.
		int last_rank_max = 1;
		for (int ii = 0; ii < m_trade_in_ranks.Length; ii++)
		{
			last_rank_max = m_trade_in_ranks[ii].m_num_trade_in_tiers;
			if (total_trade_ins < last_rank_max)
			{
				rank_level = total_trade_ins;
				rank_max = last_rank_max;
                return ii;
			}
			total_trade_ins -= last_rank_max;
		}
		//We're beyond the ranks, but we'll let his count grow
		if (m_trade_in_ranks.Length > 0)
		{
			// Past the last rank the player is shown as a full final rank: with ranks of 3 and 5,
			// 9 trade-ins give rank_level 5, rank_max 5 and index 1.
			last_rank_max = m_trade_in_ranks[m_trade_in_ranks.Length - 1].m_num_trade_in_tiers;
			rank_level = last_rank_max;
			rank_max = last_rank_max;
            return m_trade_in_ranks.Length - 1;
		}
        else
        {
            rank_level = -1;
            rank_max = -1;
            return -1;
        }
	}

    public int get_trade_in_rank_cap()
    {
        // Sums the tier counts of every non-null rank once and caches the result, e.g. ranks of 3
        // and 5 give 8; later edits to m_trade_in_ranks are not picked up.
        if (m_trade_in_rank_cap == -1)
        {
            m_trade_in_rank_cap = 0;
            for (int ii = m_trade_in_ranks.Length - 1; ii >= 0; ii--)
            {
                if (m_trade_in_ranks[ii] != null)
                {
                    m_trade_in_rank_cap += m_trade_in_ranks[ii].m_num_trade_in_tiers;
                }
            }
        }
        return m_trade_in_rank_cap;
    }

	private bool can_advance_rank(int rank_index)
	{
		return (m_trade_in_ranks != null && MathHelper.within(rank_index, 0, m_trade_in_ranks.Length - 1));
	}
	
	/// <summary>
	/// On success rank_index moves to the next rank and rank_max is that rank's size; otherwise
	/// rank_index is unchanged and rank_max reports the current rank's size.
	/// </summary>
	public bool try_advancing_rank(ref int rank_index, out int rank_max)
	{
		if (can_advance_rank(rank_index))
		{
			rank_index += 1;
			rank_max = m_trade_in_ranks[rank_index].m_num_trade_in_tiers;
			return true;
		}
	    rank_max = m_trade_in_ranks[rank_index].m_num_trade_in_tiers;
		return false;
	}
	
	public string get_rank_name(int rank_index)
	{
		// Out-of-range indices or a missing rank array give null.
		return (m_trade_in_ranks != null && MathHelper.within(rank_index, 0, m_trade_in_ranks.Length)) ? 
			m_trade_in_ranks[rank_index].m_rank_name : null;
	}
	
	public float get_rank_roll_delta(int rank_index)
	{
		// Out-of-range indices give a neutral delta of 1.0, matching the TradeInRank default.
		return (m_trade_in_ranks != null && MathHelper.within(rank_index, 0, m_trade_in_ranks.Length)) ? 
			m_trade_in_ranks[rank_index].m_roll_delta : 1.0f;
	}
	
	public void increment_prize(int collection_id, RarityTypes prize_rarity, int amount)
	{
        // The menu help is shown on the first call even if the collection id later turns out to be
        // invalid.
        if (!m_has_displayed_prize_menu_help)
        {
            GameUIManager gui = GameUIManager.get_instance();
            gui.get_main_sub_hud_manager().show_menu_and_tool_tips(MainSubHUDManager.Arrows.Help, HelpTipItem.HelpItemTypes.HELP_SCREEN);
            m_has_displayed_prize_menu_help = true;
        }
		if (m_collection_sets.Length <= 0)
        {
            Debug.LogError("No collection sets set up!");
            return;
        }
		
		CollectionSet collection_scr = find_collection_script_with_id(collection_id);
		if (collection_scr != null)
		{
			// Recorded only for ids that resolve to a set, so get_last_collection_set_id keeps the
			// last valid id passed here.
			m_last_collection_set_id = collection_id;
			collection_scr.increment_prize_collected(prize_rarity, amount);
			// The event carries the set's prize of that rarity together with the raw amount.
			Prize collected_prize = collection_scr.find_prize_with_rarity(prize_rarity);
			if (on_prize_collected_event != null)
			{
				on_prize_collected_event(collected_prize, amount);
			}
		} 
		else 
		{
			Debug.LogWarning("increment_prize() collection type not found " + collection_id);
		}
	}
	
	/// <summary>
	/// Runs from init only when the stored version is older; each set migrates its own saved data.
	/// </summary>
	private void patch_instance_data(int scene_number)
	{
		for (int ii = 0; ii < m_collection_sets.Length; ii++)
		{
			if(m_collection_sets[ii])
			{
				m_collection_sets[ii].patch_instance_data(scene_number);
			}
		}
	}
	
	public void save_instance_data(int scene_number)
	{
		for (int ii = m_collection_sets.Length - 1; ii >= 0; ii--)
		{
			if(m_collection_sets[ii])
			{
				m_collection_sets[ii].save_instance_data(scene_number, this);
			}
		}
        // The prize-line help flag is stored per scene, while the menu help key has no scene
        // number and is shared by all scenes.
        SaveSystem.set_int("scene" + scene_number + "::m_has_displayed_prize_line_collected_help", m_has_displayed_prize_line_collected_help ? 1 : 0);
        SaveSystem.set_int("scene::m_has_displayed_prize_menu_help", m_has_displayed_prize_menu_help ? 1 : 0);
	}
	
	public void load_instance_data(int scene_number)
	{
		for (int ii = m_collection_sets.Length - 1; ii >= 0; ii--)
		{
			if(m_collection_sets[ii])
			{
				m_collection_sets[ii].load_instance_data(scene_number, this);
			}
		}
        // Absent keys read as 0, so both help tips show again on a fresh save.
        m_has_displayed_prize_line_collected_help = (SaveSystem.get_int("scene" + scene_number + "::m_has_displayed_prize_line_collected_help", 0) != 0);
        m_has_displayed_prize_menu_help = (SaveSystem.get_int("scene::m_has_displayed_prize_menu_help", 0) != 0);
	}

    /// <summary>
    /// Same lookup as find_collection_script_with_id, but it logs a warning when the index is out
    /// of range.
    /// </summary>
    public CollectionSet find_collection_script(int collection_index)
    {
        if (!MathHelper.within(collection_index, 0, m_collection_sets.Length))
        {
            Debug.LogWarning("collection_set_index is out of bounds.");
            return null;
        }
		return m_collection_sets[collection_index];

    }

	public CollectionSet find_collection_script_with_id(int collection_id)
	{
		if(MathHelper.within(collection_id, 0, m_collection_sets.Length))
		{
			return m_collection_sets[collection_id];
		}
		return null;			
	}

    public int get_last_collection_set_id()
    {
        return m_last_collection_set_id;
    }

    [Serializable]
    public class TradeInRank
    {
        public string m_rank_name;
        public int m_num_trade_in_tiers;
        /// <summary>
        /// Read by get_rank_roll_delta.
        /// </summary>
        public float m_roll_delta = 1;
    }

    public enum RarityTypes
    {
        /// <summary>
        /// SIZE is the count of rarities and bounds the roll loop; the order must line up with
        /// s_prize_percent_chance and with the per-rarity arrays indexed by cast.
        /// </summary>
        VERY_COMMON, COMMON, UNCOMMON, RARE, VERY_RARE, SIZE
    };

    /// <summary>
    /// Waits 2.1 s, then until no pop-up panel is showing, then until the message queue is empty.
    /// It shows the message with its sound, waits for the message to clear and for the main panel,
    /// and finally opens the prizes panel on set_idx. Without a GameUIManager or pop-up manager it
    /// ends at once; without a MessageManager it skips the message but still opens the panel.
    /// </summary>
    private IEnumerator display_message_after_wait(MessageManager.MessageTypes msgID, int set_idx)
    {
        GameUIManager gui_mgr = GameUIManager.get_instance();
        if (gui_mgr)
        {
            PopUpPanelManager pop_mgr = gui_mgr.get_pop_up_panel_manager();
            if (pop_mgr)
            {
                yield return new WaitForSeconds(2.1f);
                while (pop_mgr.CurrentPanel != null)
                {
                    // Polls once per fixed update until the condition clears.
                    yield return new WaitForFixedUpdate();
                }
                MessageManager msg_mgr = MessageManager.get_instance();
                if (msg_mgr)
                {
                    while (msg_mgr.get_message_counter() > 0)
                    {
                        yield return new WaitForFixedUpdate();
                    }
                    MessageManager.display_message_static(msgID);
                    if (SoundManager.get_instance())
                    {
                        SoundManager.get_instance().play_sound(SoundItem.SoundEnum.SOUND_COLLECTION_SET_COMPLETE, false);
                    }
					
					while(msg_mgr.get_message_counter() > 0)
					{
						yield return new WaitForFixedUpdate();
					}
                }
                while (!gui_mgr.is_main_panel_active())
                {
                    yield return new WaitForFixedUpdate();
                }
				
				if(gui_mgr.get_prizes_screen())
				{
					gui_mgr.get_prizes_screen().set_can_jump(true);
					gui_mgr.get_prizes_screen().set_show_collection_set(set_idx);
	                gui_mgr.BringIn("PrizesPanel");
	                gui_mgr.get_prizes_screen().on_bring_in();
	                gui_mgr.get_prizes_screen().pulsate_current_trade_button();
				}
            }
        }
    }
}
