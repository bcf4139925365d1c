/*
 * Bonus button holding typed prefabs that it clones on request: by position, by type, all at once,
 * or all of one type. Each call makes fresh instances, and entries without a prefab are skipped or
 * left null.
 */
using UnityEngine;

public class BonusItemWithPrefab : BonusItem 
{
	public enum BonusPrefabTypes
	{
		BP_BOMB,
		BP_MULTICLAW,
		
		BP_SIZE
	}

	[System.Serializable]
	class BonusPrefabContainer
	{
		public BonusPrefabTypes m_type;
		public GameObject m_prefab;
	}

	[SerializeField] BonusPrefabContainer[] m_bonus_prefabs = new BonusPrefabContainer[ 1 ];

	//
	//Methods
	//
	public GameObject instantiate_first_object()
	{
		if (m_bonus_prefabs.Length > 0 && m_bonus_prefabs[0].m_prefab)
		{
			return (GameObject)GameObject.Instantiate(m_bonus_prefabs[0].m_prefab);
		}

		return null;
	}

	/// <summary>
	/// An index past the end, or an entry with no prefab, returns null.
	/// </summary>
	public GameObject instantiate_object(int index)
	{
		if (m_bonus_prefabs.Length > index && m_bonus_prefabs[ index ].m_prefab)
		{
			return (GameObject)GameObject.Instantiate(m_bonus_prefabs[ index ].m_prefab);
		}

		return null;
	}

	public GameObject instantiate_object(BonusPrefabTypes bonus_prefab_type)
	{
		// The search continues past a matching entry that has no prefab, so the first matching
		// entry that has one is cloned.
		foreach(BonusPrefabContainer container in m_bonus_prefabs)
		{
			if (container.m_type == bonus_prefab_type)
			{
				if (container.m_prefab)
				{
					return (GameObject)GameObject.Instantiate(container.m_prefab);
				}
			}
		}

		return null;
	}

	public GameObject[] instantiate_all_objects()
	{
		if (m_bonus_prefabs.Length > 0)
		{
			// The result has one slot per entry, left null where an entry has no prefab.
			GameObject[] return_val = new GameObject[ m_bonus_prefabs.Length ];

			for (int index = 0; index < m_bonus_prefabs.Length; ++index)
			{
				if (m_bonus_prefabs[index].m_prefab)
				{
					return_val[index] = (GameObject)GameObject.Instantiate(m_bonus_prefabs[index].m_prefab);
				}
			}

			return return_val;
		}

		return null;
	}

	public GameObject[] instantiate_all_objects_with_type(BonusPrefabTypes bonus_prefab_type)
	{
		if (m_bonus_prefabs.Length > 0)
		{
			//get number of these things first
			int num_prefabs = 0;

			// Counting first sizes the result without gaps: entries bomb, multiclaw, bomb asked
			// for bomb give a two-element array. No match gives an empty array, while an empty
			// list gives null.
			for (int index = 0; index < m_bonus_prefabs.Length; ++index)
			{
				if (m_bonus_prefabs[index].m_type == bonus_prefab_type && m_bonus_prefabs[index].m_prefab)
				{
					num_prefabs ++;
				}
			}

			GameObject[] return_val = new GameObject[ num_prefabs ];

			//instantiate the right prefabs
			for (int index = 0, return_index = 0; index < m_bonus_prefabs.Length && return_index < num_prefabs; ++index)
			{
				if (m_bonus_prefabs[index].m_type == bonus_prefab_type && m_bonus_prefabs[index].m_prefab)
				{
					return_val[return_index ++] = (GameObject)GameObject.Instantiate(m_bonus_prefabs[index].m_prefab);
				}
			}
			
			return return_val;
		}
		
		return null;
	}
}
