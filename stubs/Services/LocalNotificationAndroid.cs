// Stand-in for the Android notification plugin's notification: when it fires, what it shows, and the data the
// game gets back from it.
using System;
using System.Collections;

public class LocalNotificationAndroid
{
	public DateTime fireDate;
	public string alertTitle;
	public string alertBody;
	public string tickerText;
	public Hashtable userInfo;
}
