/*
 * Reads its config value as a coin count for get_num_consumables; if the value isn't an integer,
 * initialize returns false and the count becomes 0.
 */
using UnityEngine;

[IAPOfferActionName("Coins")]
public class IAPOffer_Coins : IAPOfferActionConsumable {
	[SerializeField]
	private int m_num_coins = 0;
	
	public override bool initialize( string val )
	{
		return int.TryParse(val, out m_num_coins);
	}
	
	public override void unlock_from_purchase()
	{
	}
	
	public override int get_num_consumables()
	{
		return( m_num_coins );
	}
}
