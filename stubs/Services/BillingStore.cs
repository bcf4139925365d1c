// Stand-in for the device's billing store (Google Play billing). It never takes money: every purchase answers
// unpaid (on the next frame update, as the store answers after the call returns), and it reports nothing owned.
// Only a test's own call may set the two switches below.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class BillingStore
{
	// Tests only: purchases are approved.
	public static bool s_approve_purchases;
	// Tests only: products reported as owned.
	public static List<string> s_owned_products = new List<string>();

	public static void purchase( string product_id, Action<string> on_approved, Action<string, string> on_failed )
	{
		Debug.Log( "[BillingStore] purchase(" + product_id + ")" );
		if( s_approve_purchases )
		{
			ServiceAnswer.next_frame( "BillingStore", () => on_approved( product_id ));
		}
		else
		{
			ServiceAnswer.next_frame( "BillingStore", () => on_failed( product_id, "Purchase not paid: the store stand-in takes no payment" ));
		}
	}

	public static List<string> get_owned_products()
	{
		return new List<string>( s_owned_products );
	}
}
