/*
 * Selects and grants a daily login reward. init maps the count of consecutive days to a
 * DailyBonusItem, and give_daily_bonus uses that choice. When the screen is assigned, it shows the
 * amount with the matching icon, then adds the amount to saved coin, grab or experience values in
 * SaveSystem. hide_daily_bonus_manager closes the screen and reports whether it was open.
 */
using UnityEngine;

[System.Serializable]
public class DailyBonusItem
{
	[SerializeField] private int m_amount;
    [SerializeField] private DailyBonusManager.DailyBonusType m_bonus_type;
	
	public int get_amount() { return m_amount; }
	public DailyBonusManager.DailyBonusType get_bonus_type()
	{
		return m_bonus_type;
	}
}

public class DailyBonusManager : MonoBehaviour 
{
    public enum DailyBonusType
    {
        Coins, Grabs, Experience
    };

	[SerializeField] private GameObject m_daily_bonus_screen;
	[SerializeField] private TextMesh m_daily_bonus_text_mesh;
	[SerializeField] private PackedSprite m_icon_coins;
	[SerializeField] private PackedSprite m_icon_grabs;
	[SerializeField] private PackedSprite m_icon_xp;

	
	[SerializeField] private DailyBonusItem[] m_daily_bonus_items;
    [SerializeField] private DailyBonusItem[] m_secondary_repeating_items;

	
	private DailyBonusItem m_rewarded_item;

	/// <summary>
	/// Day 1 maps to index 0 of the primary list; later days cycle through the secondary list.
	/// Example with 7 primary and 3 secondary items: day 10 gives index 9, and (9 - 7) % 3 = 2. If
	/// neither branch matches, the previous m_rewarded_item is kept.
	/// </summary>
	public void init(int day_in_a_row)
	{
        int index = day_in_a_row - 1;
        if (m_daily_bonus_items != null && MathHelper.within(index, 0, m_daily_bonus_items.Length))
        {
            m_rewarded_item = m_daily_bonus_items[index];
        }
        else if (m_secondary_repeating_items != null && m_secondary_repeating_items.Length > 0 &&
                 index >= m_daily_bonus_items.Length)
        {
            m_rewarded_item = m_secondary_repeating_items[(index - m_daily_bonus_items.Length)%m_secondary_repeating_items.Length];
        }
	}

	public DailyBonusItem get_daily_bonus_item()
	{
		return m_rewarded_item;
	}
	
	public void give_daily_bonus(bool machine_two_unlocked)
	{
		if (m_rewarded_item != null)
		{
			if (m_daily_bonus_screen && m_daily_bonus_text_mesh)
			{
				m_daily_bonus_text_mesh.text = "x " + m_rewarded_item.get_amount();
				switch(m_rewarded_item.get_bonus_type())
				{
                    case DailyBonusType.Coins:
						if (m_icon_coins)
						{
							// Icons are only enabled here; nothing in this class turns them off.
							m_icon_coins.renderer.enabled = true;
						}
						break;
					case DailyBonusType.Grabs:
						if (m_icon_grabs)
						{
							m_icon_grabs.renderer.enabled = true;
						}
						break;
					case DailyBonusType.Experience:
						if (m_icon_xp)
						{
							m_icon_xp.renderer.enabled = true;
						}
						break;
				}
				m_daily_bonus_screen.SetActiveRecursively(true);
			}
			
			// The reward is applied even when the screen or text mesh is missing.
			switch(m_rewarded_item.get_bonus_type())
			{
                case DailyBonusType.Coins:
				    int currency_have = SaveSystem.get_int("Player::bonus_currency", 0);
				    SaveSystem.set_int("Player::bonus_currency", currency_have + m_rewarded_item.get_amount());
                    Singleton<CentralMetricsHandler>.Instance.on_currency_earned_listener(m_rewarded_item.get_amount(), "DailyBonus");
					break;
                case DailyBonusType.Grabs:
					// Scene 0 always receives grabs, and scene 1 too when machine two is unlocked;
					// a scene with no saved count (the -1 default) is skipped and reports no
					// metric.
					for (int ii = 0; ii < (machine_two_unlocked ? 2 : 1); ii++)
					{
						int grabs_have = SaveSystem.get_int("scene" + ii + "::m_current_consumable_count", -1);
						if (grabs_have >= 0)
						{
							SaveSystem.set_int("scene" + ii + "::m_current_consumable_count", grabs_have + m_rewarded_item.get_amount());
                            Singleton<CentralMetricsHandler>.Instance.on_grabs_gained_listener(m_rewarded_item.get_amount(), Player.GrabRewardType.DailyBonus);
						}
					}
					break;
                case DailyBonusType.Experience:
					for(int ii = 0; ii < (machine_two_unlocked ? 2 : 1); ii++)
					{
						// Experience goes to a separate bonus key per scene, starting from 0 when
						// none exists.
						int xp_have = SaveSystem.get_int("scene" + ii + "::bonus_xp", 0);
						SaveSystem.set_int("scene" + ii + "::bonus_xp", xp_have + m_rewarded_item.get_amount());
					}
					break;
			}
		}
	}
	
	//Returns whether or not the screen is on.
	public bool hide_daily_bonus_manager()
	{
		bool on = false;
		if (m_daily_bonus_screen)
		{
			on = m_daily_bonus_screen.active;
			m_daily_bonus_screen.SetActiveRecursively(false);
		}
		return on;
	}

    public bool is_pop_up_active()
    {
        return m_daily_bonus_screen.active;
    }
}
