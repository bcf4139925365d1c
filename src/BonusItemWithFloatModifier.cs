/*
 * Bonus button that also carries inspector-set float values, looked up by position or by type;
 * each lookup returns 1.0 when nothing matches.
 */
using UnityEngine;

public class BonusItemWithFloatModifier : BonusItem 
{
	public enum BonusFloatModifierTypes
	{
		BFM_STRONG_ARM_MULTIPLIER = 0,
		BFM_BONUS_DURATION,
		BFM_TRACTOR_STARTING_ACCURACY,
		
		BFM_SIZE
	}
	
	[System.Serializable]
	class FloatModifier
	{
		public BonusFloatModifierTypes m_type;
		public float m_modifier = 1.0f;
	}
	
	[SerializeField] FloatModifier[] m_float_modifiers = new FloatModifier[ 1 ] ;
	
	public float get_first_float()
	{
		if (m_float_modifiers.Length > 0)
		{
			return m_float_modifiers[0].m_modifier;
		}
		
		return 1.0f;
	}
	
	public float get_float_by_index(int index)
	{
		if (m_float_modifiers.Length > index)
		{
			return m_float_modifiers[ index ].m_modifier;
		}
		
		return 1.0f;
	}
	
	/// <summary>
	/// The first entry of the requested type wins, so a later entry with the same type is never
	/// read.
	/// </summary>
	public float get_float_by_type(BonusFloatModifierTypes float_modifier_type)
	{
		foreach(FloatModifier mod in m_float_modifiers)
		{
			if (mod.m_type == float_modifier_type)
			{
				return mod.m_modifier;
			}
		}
		
		return 1.0f;
	}
}
