/*
 * An entitlement whose config value serves only as its description. unlock_from_update writes the
 * "machine_two_unlocked" save flag, and the unlocked check reads that key through PlayerPrefs,
 * treating any nonzero value as owned.
 */
using UnityEngine;

[IAPOfferActionName("Machine")]
public class IAPOffer_Machine : IAPOfferActionEntitlement {
	
	[SerializeField]
	private string m_machine_name = string.Empty; 
	
	public override bool initialize( string val )
	{
		m_machine_name = val;
		return true;
	}
	
	public override void unlock_from_purchase()
	{
		unlock_internal();
	}
	
	public override bool unlock_from_update()
	{
		SaveSystem.set_int("machine_two_unlocked", 1);
		unlock_internal();
		return true;
	}
	
	protected override bool is_entitlement_unlocked()
	{
		return( PlayerPrefs.GetInt("machine_two_unlocked", 0) != 0 );
	}
	
	public override string get_entitlement_description()
	{
		return( m_machine_name );
	}

	private void unlock_internal()
	{
		
	}
}
