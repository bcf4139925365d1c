/*
 * Bonus button that carries inspector-assigned scene objects tagged by type, fetched by position,
 * by type or all at once; misses return null.
 */
using UnityEngine;

public class BonusItemWithGameObject : BonusItem 
{
	public enum BonusGameObjectTypes
	{
		BP_MAGNET_HIT_BOX,
		BP_LASER,
		BP_DESTINATION,
		
		BP_SIZE
	}
	
	[System.Serializable]
	class BonusGameObjectContainer
	{
		public GameObject m_game_object;
		public BonusGameObjectTypes m_type = BonusGameObjectTypes.BP_LASER;
	}
	
	
	[SerializeField] BonusGameObjectContainer[] m_bonus_game_object = new BonusGameObjectContainer[ 1 ];
	
	//
	//Methods
	//
	public GameObject get_first_game_object()
	{
		if (m_bonus_game_object.Length > 0)
		{
			return m_bonus_game_object[0].m_game_object;
		}
		
		return null;
	}
	
	public GameObject get_game_object_by_index(int index)
	{
		if (m_bonus_game_object.Length > index)
		{
			return m_bonus_game_object[ index ].m_game_object;
		}
		
		return null;
	}
	
	/// <summary>
	/// The first container of the requested type wins, even if its object slot is empty.
	/// </summary>
	public GameObject get_game_object_by_type(BonusGameObjectTypes bonus_game_object_type)
	{
		foreach(BonusGameObjectContainer container in m_bonus_game_object)
		{
			if (container.m_type == bonus_game_object_type)
			{
				return container.m_game_object;
			}
		}
		
		return null;
	}

	/// <summary>
	/// The result lines up with the container list by index, and an empty list yields null rather
	/// than an empty array.
	/// </summary>
	public GameObject[] get_all_game_objects()
	{
		if (m_bonus_game_object.Length > 0)
		{
			GameObject[] game_objects = new GameObject[m_bonus_game_object.Length];

			for (int i = 0; i < game_objects.Length; ++i)
			{
				game_objects[i] = m_bonus_game_object[i].m_game_object;
			}

			return game_objects;
		}

		return null;
	}
}
