// Stand-in for the install-attribution service: it sends nothing and logs each call.
using UnityEngine;

public static class AppsFlyer
{
	public static void initialize( string advertiser_id )
	{
		Debug.Log( "[AppsFlyer] initialize(" + advertiser_id + ")" );
	}

	public static void track_event( string event_name )
	{
		Debug.Log( "[AppsFlyer] track_event(" + event_name + ")" );
	}

	public static void track_event( string event_name, int value )
	{
		Debug.Log( "[AppsFlyer] track_event(" + event_name + ", " + value + ")" );
	}
}
