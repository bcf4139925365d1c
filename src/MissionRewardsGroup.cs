/*
 * Lays out the currency, consumable and experience reward labels in a row centred on the group's
 * origin. Only positive amounts are shown, each as "x" followed by the number, in that fixed order
 * and one spacing step apart; clear hides every label.
 */
using UnityEngine;

public class MissionRewardsGroup : MonoBehaviour
{
	[SerializeField] private TextMesh m_reward_currency_amount_text_mesh = null;
	[SerializeField] private TextMesh m_reward_consumable_amount_text_mesh = null;
	[SerializeField] private TextMesh m_reward_experience_amount_text_mesh = null;
	[SerializeField] private Vector2 m_rewards_spacing = Vector2.zero;

	public void init()
	{
		if (!m_reward_currency_amount_text_mesh)
		{
			Debug.LogError("reward currency text mesh not hooked up to MissionInfoScreen!");
		}

		if (!m_reward_consumable_amount_text_mesh)
		{
			Debug.LogError("reward consumable text mesh not hooked up to MissionInfoScreen!");
		}

		if (!m_reward_experience_amount_text_mesh)
		{
			Debug.LogError("reward experience text mesh not hooked up to MissionInfoScreen!");
		}

		clear();
	}

	public void clear()
	{
		m_reward_currency_amount_text_mesh.gameObject.SetActiveRecursively(false);
		m_reward_consumable_amount_text_mesh.gameObject.SetActiveRecursively(false);
		m_reward_experience_amount_text_mesh.gameObject.SetActiveRecursively(false);
	}

	public void represent_reward(int experience, int currency, int consumables)
	{
		// The labels are counted first so the starting offset can centre the row.
		int num_rewards = 0;

		if (currency > 0)
		{
			// Zero or negative amounts leave the old text in place, but those labels are hidden
			// below.
			m_reward_currency_amount_text_mesh.text = "x" + currency.ToString();
			num_rewards += 1;
		}

		if (consumables > 0)
		{
			m_reward_consumable_amount_text_mesh.text = "x" + consumables.ToString();
			num_rewards += 1;
		}

		if (experience > 0)
		{
			m_reward_experience_amount_text_mesh.text = "x" + experience.ToString();
			num_rewards += 1;
		}

		// Start offset: three labels with spacing (2, 0) begin at (-2, 0), then (0, 0) and (2, 0);
		// a single label sits at (0, 0). The Vector2 result becomes a Vector3 with z 0.
		Vector3 position_iterator = (-0.5f * (num_rewards - 1)) * m_rewards_spacing;

		if (currency > 0)
		{
			m_reward_currency_amount_text_mesh.transform.localPosition = position_iterator;
			m_reward_currency_amount_text_mesh.gameObject.SetActiveRecursively(true);
			// The position advances only past shown labels, so hidden rewards leave no gap.
			position_iterator += new Vector3(m_rewards_spacing.x, m_rewards_spacing.y, 0.0f);
		}
		else
		{
			m_reward_currency_amount_text_mesh.gameObject.SetActiveRecursively(false);
		}

		if (consumables > 0)
		{
			m_reward_consumable_amount_text_mesh.transform.localPosition = position_iterator;
			m_reward_consumable_amount_text_mesh.gameObject.SetActiveRecursively(true);
			position_iterator += new Vector3(m_rewards_spacing.x, m_rewards_spacing.y, 0.0f);
		}
		else
		{
			m_reward_consumable_amount_text_mesh.gameObject.SetActiveRecursively(false);
		}

		if (experience > 0)
		{
			m_reward_experience_amount_text_mesh.transform.localPosition = position_iterator;
			m_reward_experience_amount_text_mesh.gameObject.SetActiveRecursively(true);
			position_iterator += new Vector3(m_rewards_spacing.x, m_rewards_spacing.y, 0.0f);
		}
		else
		{
			m_reward_experience_amount_text_mesh.gameObject.SetActiveRecursively(false);
		}
	}
}
