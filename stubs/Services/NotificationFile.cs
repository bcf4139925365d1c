// Stand-in for the notification plugin's own store (the plugin's vendor namespace, which GameBase imports): the
// scheduled notifications, one a line in a file under the data folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Prime31
{
	internal static class NotificationFile
	{
		private static string path
		{
			get { return Path.Combine( Application.persistentDataPath, "local_notifications.txt" ); }
		}

		public static List<LocalNotificationAndroid> load()
		{
			List<LocalNotificationAndroid> notifications = new List<LocalNotificationAndroid>();
			if( !File.Exists( path ))
			{
				return notifications;
			}
			foreach( string line in File.ReadAllLines( path ))
			{
				// Fire date ticks, title, body, ticker text, then user info keys and values.
				string[] fields = line.Split( '\t' );
				LocalNotificationAndroid notification = new LocalNotificationAndroid();
				notification.fireDate = new DateTime( long.Parse( fields[ 0 ] ));
				notification.alertTitle = read( fields[ 1 ] );
				notification.alertBody = read( fields[ 2 ] );
				notification.tickerText = read( fields[ 3 ] );
				if( fields[ 4 ] == "1" )
				{
					notification.userInfo = new Hashtable();
					for( int i = 5; i + 1 < fields.Length; i += 2 )
					{
						notification.userInfo[ read( fields[ i ] ) ] = read( fields[ i + 1 ] );
					}
				}
				notifications.Add( notification );
			}
			return notifications;
		}

		public static void save( List<LocalNotificationAndroid> notifications )
		{
			List<string> lines = new List<string>();
			foreach( LocalNotificationAndroid notification in notifications )
			{
				List<string> fields = new List<string>();
				fields.Add( notification.fireDate.Ticks.ToString() );
				fields.Add( write( notification.alertTitle ));
				fields.Add( write( notification.alertBody ));
				fields.Add( write( notification.tickerText ));
				fields.Add( notification.userInfo != null ? "1" : "0" );
				if( notification.userInfo != null )
				{
					foreach( DictionaryEntry entry in notification.userInfo )
					{
						fields.Add( write( entry.Key ));
						fields.Add( write( entry.Value ));
					}
				}
				lines.Add( string.Join( "\t", fields ));
			}
			File.WriteAllLines( path, lines );
		}

		// Escaped so tabs and line breaks in a text can't split the line; "-" stands for null.
		private static string write( object value )
		{
			return value == null ? "-" : Uri.EscapeDataString( value.ToString() );
		}

		private static string read( string field )
		{
			return field == "-" ? null : Uri.UnescapeDataString( field );
		}
	}
}
