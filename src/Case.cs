/*
 * One selectable variant of a CaseStudy: its saved id, its weight in the 0 to 99 draw, a lookup
 * name and the value reported to metrics.
 */
using UnityEngine;

public class Case : MonoBehaviour
{
	[SerializeField]
	public int m_playerpref_id = 0;
	[SerializeField]
	public int m_proc_chance = 0;
	[SerializeField]
	public string m_parameter_name = string.Empty;
	[SerializeField]
	public string m_metrics_value = string.Empty;
	
	//============================================================================
	public bool matches_parameter_name(string parameter_name)
	{
		// Case-insensitive compare; a null argument throws when ToLower is called on it.
		return m_parameter_name.ToLower() == parameter_name.ToLower();
	}
}
