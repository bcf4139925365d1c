/*
 * An entitlement with the fixed description "No Ads" that accepts any config value.
 * unlock_from_update writes "ADS_DISABLED_PURCHASED", while the unlocked check reads a nonzero
 * "IAB_no_ads" from PlayerPrefs.
 */
using UnityEngine;

[IAPOfferActionName("NoAds")]
public class IAPOffer_NoAds : IAPOfferActionEntitlement {
	
	public override bool initialize( string val )
	{
		return true;
	}
	
	public override void unlock_from_purchase()
	{
		unlock_internal();
	}
	
	public override bool unlock_from_update()
	{
		unlock_internal();
		
		SaveSystem.set_int( "ADS_DISABLED_PURCHASED", 1);
		return true;
	}
	
	protected override bool is_entitlement_unlocked()
	{
		return( PlayerPrefs.GetInt("IAB_no_ads", 0) != 0 );
	}
	
	public override string get_entitlement_description()
	{
		return( "No Ads" );
	}

	private void unlock_internal()
	{
	}
}
