// Stand-in for the A/B test service. It reaches no server, so it finds no remote variables: the game keeps its
// defaults, and the download is finished as soon as it starts.
using System;
using UnityEngine;

public class ABTestManager
{
	public static event Action OnDownloadsFinished;

	public void initialize( string advertiser_id, object options )
	{
		Debug.Log( "[ABTestManager] initialize(" + advertiser_id + "): no remote variables" );
		if( OnDownloadsFinished != null )
		{
			OnDownloadsFinished();
		}
	}
}
