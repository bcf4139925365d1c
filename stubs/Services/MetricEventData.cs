// Stand-in for the metrics service's event: a name, an optional type, its data and an optional value.
using System.Collections.Generic;
using System.Text;

public class MetricEventData
{
	private string m_name;
	private string m_type;
	private Dictionary<string, string> m_data;
	private double m_value;
	private bool m_has_value;

	public MetricEventData( string name, Dictionary<string, string> data ) : this( name, null, data )
	{
	}

	public MetricEventData( string name, string type, Dictionary<string, string> data )
	{
		m_name = name;
		m_type = type;
		m_data = data;
	}

	public MetricEventData( string name, string type, Dictionary<string, string> data, double value ) : this( name, type, data )
	{
		m_value = value;
		m_has_value = true;
	}

	// "Type:Name value=V data={k=v, ...}", the form the log shows.
	public override string ToString()
	{
		string text = string.IsNullOrEmpty( m_type ) ? m_name : m_type + ":" + m_name;
		if( m_has_value )
		{
			text += " value=" + m_value;
		}
		return text + " data=" + format( m_data );
	}

	internal static string format( Dictionary<string, string> data )
	{
		StringBuilder text = new StringBuilder( "{" );
		if( data != null )
		{
			foreach( KeyValuePair<string, string> pair in data )
			{
				if( text.Length > 1 )
				{
					text.Append( ", " );
				}
				text.Append( pair.Key ).Append( '=' ).Append( pair.Value );
			}
		}
		return text.Append( '}' ).ToString();
	}
}
