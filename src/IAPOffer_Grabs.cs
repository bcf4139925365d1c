/*
 * Reads its config value as a grab count for get_num_consumables; if the value isn't an integer,
 * initialize returns false and the count becomes 0.
 */
using UnityEngine;

[IAPOfferActionName("Grabs")]
public class IAPOffer_Grabs : IAPOfferActionConsumable {
	[SerializeField]
	private int m_num_grabs = 0;
	
	public override bool initialize( string val )
	{
		return int.TryParse(val, out m_num_grabs);
	}
	
	public override void unlock_from_purchase()
	{
	}
	
	public override int get_num_consumables()
	{
		return( m_num_grabs );
	}
}
