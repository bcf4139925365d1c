/*
 * Tracks how many of one prize the player holds within its parent CollectionSet. It persists that
 * count under a key built from the set identifier and the prize index. init must run first, since
 * every count change calls refresh_tier on the parent and the save keys read the parent's
 * identifier. Changes also notify handlers registered through
 * register_num_collected_changed_handler with the new count.
 */
using UnityEngine;

public class Prize : MonoBehaviour
{
    public delegate void IntValueChangedHandler(int new_value);

	[SerializeField] private ItemBase m_item_base;
	[SerializeField] private CollectionSetManager.RarityTypes m_rarity = CollectionSetManager.RarityTypes.COMMON;
	[SerializeField] private string m_name = "Default Prize Name";
	[SerializeField] private string m_description = "Default Prize Description";

    [SerializeField] private string m_corrupted_name_fix = string.Empty;
	
    private CollectionSet m_parent_collection;
    private int m_num_collected = 0;
    /// <summary>
    /// Taken from the item base's identifier in init; it stays -1 when no item base is assigned,
    /// and that -1 then appears in the save key.
    /// </summary>
    private int m_prize_index = -1;
    private event IntValueChangedHandler m_num_collected_changed;

    public void init(CollectionSet parent_collection_set)
    {
        if (m_item_base)
        {
            m_prize_index = m_item_base.get_item_identifier();
        } 
        else
        {
            Debug.LogError("Prize (" + name + ") not hooked up to an item base!");
        }
        m_parent_collection = parent_collection_set;
    }

    public int get_num_collected()
    {
        return m_num_collected;
    }

    public void register_num_collected_changed_handler(IntValueChangedHandler handler)
    {
        m_num_collected_changed += handler;
    }

    /// <summary>
    /// A negative result is logged but kept; handlers receive the new count before the parent tier
    /// is refreshed.
    /// </summary>
    public void increment_num_collected(int increment_number)
    {
        m_num_collected += increment_number;
        if (m_num_collected < 0)
        {
            Debug.LogError("increment_num_collected made num_collected go negative!");
        }
        if (m_num_collected_changed != null)
        {
            m_num_collected_changed(m_num_collected);
        }
		m_parent_collection.refresh_tier();
    }

    public void decrement_num_collected(int decrement_number)
    {
        m_num_collected -= decrement_number;
        if (m_num_collected < 0)
        {
            Debug.LogError("decrement_num_collected made num_collected go negative!");
        }
        if (m_num_collected_changed != null)
        {
            m_num_collected_changed(m_num_collected);
        }
		m_parent_collection.refresh_tier();
	}

	public CollectionSetManager.RarityTypes get_rarity_type()
	{
		return m_rarity;
	}
    public string get_name()
    {
        return m_name;
    }

    public ItemBase get_item()
    {
        return m_item_base;
    }
	
	public string get_prize_description()
	{
		return m_description;
	}

    public int get_collection_id()
    {
        return m_parent_collection.get_identifier();
    }

    public CollectionSet get_collection_set()
    {
        return m_parent_collection;
    }

    public int get_index_in_collection_set()
    {
        return m_prize_index;
    }
	
	/// <summary>
	/// Moves a count saved under a name-based key to the id-based key. When m_corrupted_name_fix is
	/// set, its key is tried first; if it holds a value, that key is deleted and the m_name key is
	/// left as it is. Otherwise the m_name key is read and deleted if present. Example: an old key
	/// holding 4 ends with the new key set to 4; if neither key exists, nothing is written.
	/// </summary>
	public void patch_instance_data(int scene_number)
	{
        int prev_num = -1;
        if (m_corrupted_name_fix.Length > 0)
        {
            prev_num = SaveSystem.get_int("scene" + scene_number + "::" + m_parent_collection.get_name() + "::" + m_corrupted_name_fix + "::m_num_collected", -1);
        }
        if (prev_num < 0)
        {
            prev_num = SaveSystem.get_int("scene" + scene_number + "::" + m_parent_collection.get_name() + "::" + m_name 
												+ "::m_num_collected", -1);
            if (prev_num >= 0)
            {
                SaveSystem.delete_key("scene" + scene_number + "::" + m_parent_collection.get_name() + "::" + m_name
                                                    + "::m_num_collected");
            }
        }
        else
        {
            SaveSystem.delete_key("scene" + scene_number + "::" + m_parent_collection.get_name() + "::" + m_corrupted_name_fix + "::m_num_collected");
        }
		if (prev_num >= 0)
		{
            SaveSystem.set_int("s_"+scene_number+"::CS"+m_parent_collection.get_identifier()+"::P"+m_prize_index+"::num_collected", prev_num);
		}
	}
    /// <summary>
    /// Missing keys give 0; the count is assigned directly, so no handler fires and the parent tier
    /// is not refreshed.
    /// </summary>
    public void load_instance_data(int scene_number)
    {
        m_num_collected = SaveSystem.get_int("s_"+scene_number+"::CS"+m_parent_collection.get_identifier()+"::P"+m_prize_index+"::num_collected", 0);
    }

    public void save_instance_data(int scene_number)
    {
        SaveSystem.set_int("s_"+scene_number+"::CS"+m_parent_collection.get_identifier()+"::P"+m_prize_index+"::num_collected", m_num_collected);
    }
}
