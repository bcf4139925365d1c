// Stand-in for the device plugin that reads the advertiser id. It answers what a device with limited ad tracking
// gives (all zeros), on the first frame update after a listener subscribes, as the plugin answers asynchronously.
using System;
using UnityEngine;

public static class DeviceUtilities
{
	private const string LIMITED_TRACKING_ID = "00000000-0000-0000-0000-000000000000";
	private static Action<string> s_listeners;
	private static bool s_requested;

	public static event Action<string> OnAdvertiserIDObtained
	{
		add
		{
			s_listeners += value;
			if( !s_requested )
			{
				s_requested = true;
				ServiceAnswer.next_frame( "DeviceUtilities", answer );
			}
		}
		remove
		{
			s_listeners -= value;
		}
	}

	private static void answer()
	{
		s_requested = false;
		Debug.Log( "[DeviceUtilities] OnAdvertiserIDObtained(" + LIMITED_TRACKING_ID + ")" );
		if( s_listeners != null )
		{
			s_listeners( LIMITED_TRACKING_ID );
		}
	}
}
