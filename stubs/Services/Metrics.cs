// Stand-in for the metrics service. Nothing is sent: each tracked event at or above the threshold is logged with
// its data and the global data. The threshold belongs to the instance the game creates (the studio's
// Singleton<Metrics>); each new instance becomes the current one. With no instance every event is logged.
using System.Collections.Generic;
using UnityEngine;

public class Metrics
{
	private static Metrics s_current;
	private static Dictionary<string, string> s_global_data = new Dictionary<string, string>();

	private MetricsLevel m_metrics_level;

	public Metrics()
	{
		s_current = this;
	}

	// Events below this level are dropped.
	public MetricsLevel MetricsLevel
	{
		get { return m_metrics_level; }
		set
		{
			m_metrics_level = value;
			Debug.Log( "[Metrics] MetricsLevel = " + (int)value );
		}
	}

	public static void initialize( string advertiser_id, bool first_run, bool test_mode )
	{
		Debug.Log( "[Metrics] initialize(" + advertiser_id + ", first_run=" + first_run + ", test_mode=" + test_mode + ")" );
	}

	// Sent with every later event.
	public static void add_global_event_data( string key, string value )
	{
		s_global_data[ key ] = value;
	}

	public static void track_event( MetricEventData event_data, MetricsLevel level )
	{
		if( s_current != null && level < s_current.m_metrics_level )
		{
			return;
		}
		Debug.Log( "[Metrics] track_event(" + level + ") " + event_data + " global=" + MetricEventData.format( s_global_data ));
	}
}
