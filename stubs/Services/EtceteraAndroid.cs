// Stand-in for the Android helper plugin's store-review prompt: no dialog is shown, the request is logged.
using UnityEngine;

public static class EtceteraAndroid
{
	public static void askForReviewNow( string title, string message, bool is_amazon_store )
	{
		Debug.Log( "[EtceteraAndroid] askForReviewNow(" + title + ", " + message + ", amazon=" + is_amazon_store + ")" );
	}
}
