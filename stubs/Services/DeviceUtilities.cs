// Stand-in for the device plugin that reads the advertiser id. It answers what a device with limited ad tracking
// gives (all zeros), on the first frame update after a listener subscribes, as the plugin answers asynchronously.
using System;
using UnityEngine;

public static class DeviceUtilities
{
	private const string LIMITED_TRACKING_ID = "00000000-0000-0000-0000-000000000000";
	private static Action<string> s_listeners;
	// The pending request; the engine's null check also covers one destroyed by a reset.
	private static AdvertiserIdRequest s_request;

	public static event Action<string> OnAdvertiserIDObtained
	{
		add
		{
			s_listeners += value;
			if( s_request == null )
			{
				s_request = new GameObject( "DeviceUtilities" ).AddComponent<AdvertiserIdRequest>();
			}
		}
		remove
		{
			s_listeners -= value;
		}
	}

	// Answers the pending request on its first update and goes away.
	private class AdvertiserIdRequest : MonoBehaviour
	{
		void Update()
		{
			s_request = null;
			Destroy( gameObject );
			Debug.Log( "[DeviceUtilities] OnAdvertiserIDObtained(" + LIMITED_TRACKING_ID + ")" );
			if( s_listeners != null )
			{
				s_listeners( LIMITED_TRACKING_ID );
			}
		}
	}
}
