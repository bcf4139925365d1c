/*
 * Bonus button whose activation grants a chosen reward tier through BonusManager. A tier holds
 * amounts of currency, consumables, experience, energy and related values. setup_reward_types
 * classifies each tier so get_trade_in_icon_prefab can ask the manager for a matching icon, and
 * until it runs the icons come from the base class. activate_bonus hands a valid tier's amounts to
 * the manager, and display_bonus_message shows one message per granted kind; both act only when
 * the item's type is BONUS_GENERIC_REWARDS.
 */
using UnityEngine;

public class BonusItemWithGenericReward : BonusItem
{
	public enum RewardTypes
	{
		REWARD_NONE = -1,
		REWARD_CURRENCY = 0,
		REWARD_CONSUMABLE,
		REWARD_EXPERIENCE,
		REWARD_SHOP_ITEM_UNLOCK,
		REWARD_MAX_ENERGY,
		REWARD_MAX_CONSUMABLE,
		REWARD_PUZZLE,
		REWARD_ENERGY,

		REWARD_SIZE
	}

	[System.Serializable]
	class BonusRewardTier
	{
		[SerializeField] public int m_currency_amount = 0;
		[SerializeField] public int m_consumable_amount = 0;
		[SerializeField] public float m_xp_amount = 0;
		[SerializeField] public int m_energy_amount = 0;
		[SerializeField] public int m_max_energy_amount = 0;
		[SerializeField] public int m_max_consumable_amount = 0;
		[SerializeField] public ItemBase.ItemType m_spawn_item_type = ItemBase.ItemType.ITEM_NONE;
		[SerializeField] public bool m_affected_by_double_bonus = false;
		[SerializeField] public bool m_unlocks_shop_item = false;

		public BonusRewardTier() {}

		/// <summary>
		/// Field-by-field copy, so callers work on a copy of the inspector tier rather than the
		/// tier itself.
		/// </summary>
		public BonusRewardTier(BonusRewardTier rhs)
		{
			m_currency_amount = rhs.m_currency_amount;
			m_consumable_amount = rhs.m_consumable_amount;
			m_xp_amount = rhs.m_xp_amount;
			m_energy_amount = rhs.m_energy_amount;
			m_max_energy_amount = rhs.m_max_energy_amount;
			m_max_consumable_amount = rhs.m_max_consumable_amount;
			m_spawn_item_type = rhs.m_spawn_item_type;
			m_affected_by_double_bonus = rhs.m_affected_by_double_bonus;
			m_unlocks_shop_item = rhs.m_unlocks_shop_item;
		}
	}

	[SerializeField] BonusRewardTier[] m_reward_tiers;

	/// <summary>
	/// Runs parallel to m_reward_tiers, holding one classified reward kind per tier; it stays null
	/// until setup_reward_types runs.
	/// </summary>
	RewardTypes[] m_reward_types;

	public void setup_reward_types()
	{
		if (m_reward_tiers == null)
		{
			Debug.LogError("Attempting to setup reward types on bonus with no reward tiers!");
			return;
		}

		m_reward_types = new RewardTypes[m_reward_tiers.Length];

		for (int index = 0; index < m_reward_types.Length; ++index)
		{
			BonusRewardTier tier = m_reward_tiers[index];

			if (tier == null)
			{
				Debug.LogError("Got null reward tier at level " + index + " for bonus " + get_name());
				m_reward_types[index] = RewardTypes.REWARD_NONE;
			}
			else
			{
				// The first match in this order decides, so a tier with 50 currency and 10
				// experience is REWARD_CURRENCY, and a puzzle spawn type wins over any amount.
				if (tier.m_spawn_item_type == ItemBase.ItemType.ITEM_PUZZLE)
				{
					m_reward_types[index] = RewardTypes.REWARD_PUZZLE;
				}
				else if (tier.m_currency_amount > 0)
				{
					m_reward_types[index] = RewardTypes.REWARD_CURRENCY;
				}
				else if (tier.m_consumable_amount > 0)
				{
					m_reward_types[index] = RewardTypes.REWARD_CONSUMABLE;
				}
				else if (tier.m_xp_amount > 0)
				{
					m_reward_types[index] = RewardTypes.REWARD_EXPERIENCE;
				}
				else if (tier.m_max_energy_amount > 0)
				{
					m_reward_types[index] = RewardTypes.REWARD_MAX_ENERGY;
				}
				else if (tier.m_energy_amount > 0)
				{
					m_reward_types[index] = RewardTypes.REWARD_ENERGY;
				}
				else if (tier.m_max_consumable_amount > 0)
				{
					m_reward_types[index] = RewardTypes.REWARD_MAX_CONSUMABLE;
				}
				else if (tier.m_unlocks_shop_item)
				{
					m_reward_types[index] = RewardTypes.REWARD_SHOP_ITEM_UNLOCK;
				}
				else
				{
					// Reached by a tier whose amounts are all zero and which has no shop unlock.
					Debug.LogError("Could not determine reward type at level " + index + " for bonus " + get_name());
					m_reward_types[index] = RewardTypes.REWARD_NONE;
				}
			}
		}
	}

	public void display_bonus_message(int trade_in_tier)
	{
		// Messages appear in the order currency, consumables, experience, energy, max energy; max
		// consumable, the spawn item and the shop unlock get no message here.
		if (MathHelper.within(trade_in_tier, 0, m_reward_tiers.Length) && get_bonus_type() == BonusManager.BonusTypes.BONUS_GENERIC_REWARDS)
		{
			BonusRewardTier reward = new BonusRewardTier(m_reward_tiers[trade_in_tier]);

			//currency first
			if (reward.m_currency_amount > 0)
			{
				MessageManager.display_message_static(MessageManager.MessageTypes.MSG_EXTRA_COINS);
			}

			if (reward.m_consumable_amount > 0)
			{
				MessageManager.display_message_static(MessageManager.MessageTypes.MSG_EXTRA_GRABS);
			}

			if (reward.m_xp_amount > 0)
			{
				MessageManager.display_message_static(MessageManager.MessageTypes.MSG_EXTRA_XP);
			}
			
			if (reward.m_energy_amount > 0)
			{
				MessageManager.display_message_static(MessageManager.MessageTypes.MSG_BONUS_ENERGY);
			}

			if (reward.m_max_energy_amount > 0)
			{
				MessageManager.display_message_static(MessageManager.MessageTypes.MSG_ENERGY_MAX_INCREASE);
			}
		}
	}

	public override void activate_bonus(int trade_in_tier)
	{
		// With no manager, nothing is granted, not even the fallback activation.
		if (!m_bonus_manager)
		{
			Debug.LogError("Bonus Manager not setup properly!");
			return;
		}

		// An out-of-range tier or a different bonus type falls back to the plain activation the
		// base class uses.
		if (MathHelper.within(trade_in_tier, 0, m_reward_tiers.Length) && get_bonus_type() == BonusManager.BonusTypes.BONUS_GENERIC_REWARDS)
		{
			// The tier is copied before its amounts are passed on, and the final false argument is
			// the same for every tier.
			BonusRewardTier reward = new BonusRewardTier(m_reward_tiers[trade_in_tier]);

			//currency first
			m_bonus_manager.activate_bonus_with_rewards(reward.m_currency_amount,
			                                            reward.m_consumable_amount,
			                                            reward.m_xp_amount,
												        reward.m_energy_amount,
			                                            reward.m_max_energy_amount,
			                                            reward.m_max_consumable_amount,
			                                            reward.m_spawn_item_type,
			                                            reward.m_affected_by_double_bonus,
			                                            false);
		}
		else
		{
			//backup - activate bonus as normal
			m_bonus_manager.activate_bonus(m_bonus_type, !m_can_be_used_during_grab);
		}
	}

	public override int get_num_trade_in_tiers()
	{
		// A null tier list reports zero tiers.
		if (m_reward_tiers == null)
		{
			return 0;
		}

		return m_reward_tiers.Length;
	}

	public override string get_custom_description(int tier)
	{
		// Same bounds rule as the base version, returning an empty string outside the range.
		if (MathHelper.within(tier, 0, m_custom_description.Length))
		{
			return m_custom_description[tier];
		}
		
		return "";
	}

	public override string get_trade_in_text(int trade_in_tier)
	{
		if (MathHelper.within(trade_in_tier, 0, m_reward_tiers.Length))
		{
			// Shows the largest of the six amounts as text, e.g. 100 currency and 25.5 experience
			// give 100; the spawn item and shop unlock flag play no part.
			return (Mathf.Max(new float[] {m_reward_tiers[trade_in_tier].m_currency_amount,
										  m_reward_tiers[trade_in_tier].m_consumable_amount,
										  m_reward_tiers[trade_in_tier].m_xp_amount,
										  m_reward_tiers[trade_in_tier].m_energy_amount,
									      m_reward_tiers[trade_in_tier].m_max_energy_amount,
									      m_reward_tiers[trade_in_tier].m_max_consumable_amount })).ToString();
		}

		return null;
	}

	public override SpriteBase get_trade_in_icon_prefab(int trade_in_tier)
	{
		// Falls back to the base prefab when setup_reward_types hasn't run, when the tier is out
		// of range, or when no manager is set, which also logs an error.
		if (m_reward_types != null && MathHelper.within(trade_in_tier, 0, m_reward_types.Length))
		{
			if (m_bonus_manager)
			{
				return m_bonus_manager.get_trade_in_icon_for_reward_type(m_reward_types[trade_in_tier]);
			}
			else
			{
				Debug.LogError("Bonus manager not setup in bonus item: " + get_name());
			}
		}

		return base.get_trade_in_icon_prefab(trade_in_tier);
	}
}
