// Stand-in for the Android notification plugin. Scheduled notifications are kept in a file, as the phone keeps
// them across a restart; one whose fire date has passed counts as received.
using System;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

public static class LocalNotificationsAndroid
{
	public static void ScheduleLocalNotification( LocalNotificationAndroid notification )
	{
		Debug.Log( "[LocalNotificationsAndroid] ScheduleLocalNotification(" + notification.fireDate + ", " + notification.alertBody + ")" );
		List<LocalNotificationAndroid> notifications = NotificationFile.load();
		notifications.Add( notification );
		NotificationFile.save( notifications );
	}

	public static LocalNotificationAndroid[] GetAllRecievedLocalNotifications()
	{
		return keep( true ).ToArray();
	}

	// Drops the notifications still waiting to fire.
	public static void CancelAllLocalNotifications()
	{
		NotificationFile.save( keep( true ));
	}

	// Drops the notifications that have fired.
	public static void ClearLocalNotifications()
	{
		NotificationFile.save( keep( false ));
	}

	// The saved notifications that have fired (fired = true) or are still waiting (fired = false).
	private static List<LocalNotificationAndroid> keep( bool fired )
	{
		List<LocalNotificationAndroid> kept = new List<LocalNotificationAndroid>();
		foreach( LocalNotificationAndroid notification in NotificationFile.load() )
		{
			if(( notification.fireDate <= DateTime.Now ) == fired )
			{
				kept.Add( notification );
			}
		}
		return kept;
	}
}
