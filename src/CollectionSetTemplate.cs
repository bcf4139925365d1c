/*
 * Holds the inspector references for one collection set's display: name, trade-in rank and level
 * text, per-rarity counts and trade buttons, and a level lock icon. Each getter logs an error when
 * its reference is unassigned but still returns it. The lock icon stays until the player's level
 * reaches level_unlocked; check_level_locked has the shape of the player's level-gained handler
 * and removes itself once the set is unlocked.
 */
using UnityEngine;

public class CollectionSetTemplate: MonoBehaviour 
{
	#region Public Accessors
	public int level_unlocked{ 
		get{ return m_level_unlocked; }
		set{ m_level_unlocked = value; }
	}
	#endregion
	
	private int m_level_unlocked;
    /// <summary>
    /// Local x shift applied to the arrangement while the lock icon is shown.
    /// </summary>
    private const float LEVEL_LOCKED_X_OFFSET = 0.5f;
	
	[SerializeField] private TextMesh m_name_text_mesh;
	[SerializeField] private TextMesh m_trade_in_rank_text_mesh;
	[SerializeField] private TextMesh m_trade_in_level_text_mesh;
	/// <summary>
	/// Indexed by RarityTypes value, so element order must follow the enum; the same holds for
	/// m_prize_trade_buttons.
	/// </summary>
	[SerializeField] private TextMesh[] m_prize_count_text_meshes;
	[SerializeField] private GameObject m_trade_in_icon_pos;
	[SerializeField] private UIBtnChangePanel m_trade_in_button;
    [SerializeField] private UIBtnChangePanel m_locked_trade_in_button;
	[SerializeField] private PrizeTradeInButton[] m_prize_trade_buttons;
	
    [SerializeField] private GameObject m_level_locked_icon;
	[SerializeField] private TextMesh m_level_locked_text_mesh;
	[SerializeField] private GameObject m_arrangement_parent;
	
	public TextMesh get_name_text_mesh()
	{
		if(!m_name_text_mesh)
		{
			Debug.LogError("m_name_text_mesh not hooked up in CollectionSetTemplate.");
		}
		return m_name_text_mesh;
	}

	public TextMesh get_trade_in_rank_text_mesh()
	{
		if(!m_trade_in_rank_text_mesh)
		{
			Debug.LogError("m_trade_in_rank_text_mesh not hooked up in CollectionSetTemplate.");
		}
		return m_trade_in_rank_text_mesh;
	}
    public TextMesh get_trade_in_level_text_mesh()
    {
        if (!m_trade_in_level_text_mesh)
        {
            Debug.LogError("m_trade_in_level_text_mesh not hooked up in CollectionSetTemplate.");
        }
        return m_trade_in_level_text_mesh;
    }

    public UIBtnChangePanel get_trade_in_button()
    {
        if (!m_trade_in_button)
        {
            Debug.LogError("m_trade_in_button is not hooked up in CollectionSetTemplate.");
        }
        return m_trade_in_button;
    }

    public UIBtnChangePanel get_locked_trade_in_button()
    {
        if (!m_locked_trade_in_button)
        {
            Debug.LogError("m_locked_trade_in_button is not hooked up in CollectionSetTemplate.");
        }
        return m_locked_trade_in_button;
    }

	/// <summary>
	/// Returns null for a missing or empty array and for a rarity that fails the range check.
	/// </summary>
	public TextMesh get_prize_count_text_from_rarity(CollectionSetManager.RarityTypes rarity)
	{
		if(m_prize_count_text_meshes == null || m_prize_count_text_meshes.Length == 0)
		{
			Debug.LogError("m_prize_count_text_meshes isn't set up in CollectionSetTemplate.");
			return null;
		}
		return MathHelper.within((int)rarity, 0, m_prize_count_text_meshes.Length) ? 
			m_prize_count_text_meshes[(int)rarity] : null;
	}
    public GameObject get_trade_in_icon_pos()
    {
        if (!m_trade_in_icon_pos)
        {
            Debug.LogError("m_trade_in_icon_pos is not hooked up in CollectionSetTemplate.");
        }
        return m_trade_in_icon_pos;
    }

	public PrizeTradeInButton get_prize_trade_in_btn_from_rarity(CollectionSetManager.RarityTypes rarity)
	{
		if(m_prize_trade_buttons == null || m_prize_trade_buttons.Length == 0)
		{
			Debug.LogError("m_prize_count_text_meshes isn't set up in CollectionSetTemplate.");
			return null;
		}
		return MathHelper.within((int)rarity, 0, m_prize_trade_buttons.Length) ? 
			m_prize_trade_buttons[(int)rarity] : null;
	}

    public TextMesh get_level_locked_text_mesh()
    {
        if (!m_level_locked_text_mesh)
        {
            Debug.LogError("m_level_locked_text_mesh not hooked up in CollectionSetTemplate.");
        }
        return m_level_locked_text_mesh;
    }

	/// <summary>
	/// Does nothing unless both the arrangement parent and the icon are assigned. Turning the icon
	/// on translates the arrangement by LEVEL_LOCKED_X_OFFSET in local space from wherever it is,
	/// so two calls shift it by 1.0 in total. Turning it off snaps back to the local origin and
	/// marks ForceDeactivate to stay disabled.
	/// </summary>
	public void toggle_level_locked_icon(bool on)
	{
		if (!m_arrangement_parent)
		{
			return;
		}
	
		if (!m_level_locked_icon)
		{
			return;
		}
        if (on)
        {
			m_arrangement_parent.transform.Translate(LEVEL_LOCKED_X_OFFSET, 0, 0);
        }
        else
        {
			m_arrangement_parent.transform.localPosition = Vector3.zero;
			ForceDeactivate fd = m_level_locked_icon.GetComponent<ForceDeactivate>();
			if (fd)
			{
				fd.stay_disabled = true;
			}
        }
		
		m_level_locked_icon.SetActiveRecursively(on);
	}
	
	/// <summary>
	/// Example: with level_unlocked 5, a new_level of 4 leaves the icon in place, while 5 or more
	/// hides it and unsubscribes, so later level-ups no longer reach this template.
	/// </summary>
	public void check_level_locked(int new_level)
	{
		if (m_level_unlocked <= new_level)
        {
			toggle_level_locked_icon(false);
			Player pr = Player.get_instance();
			if (pr)
			{
				pr.on_level_gained_event-=check_level_locked;
			}
        }
	}

    public GameObject get_arrangement_parent()
    {
        if (!m_arrangement_parent)
        {
            Debug.LogError("m_arrangement_parent is not hooked up in CollectionSetTemplate.");
        }
        return m_arrangement_parent;
    }
}
