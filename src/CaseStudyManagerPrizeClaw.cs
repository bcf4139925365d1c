/*
 * Concrete manager that, straight after the base init, loads every study and registers each chosen
 * case's metrics value as global metrics data. New-case events are tracked as custom metric
 * events.
 */
using UnityEngine;

public class CaseStudyManagerPrizeClaw : CaseStudyManager
{
	#region Static properties
	
	public static CaseStudyManager PrizeClawInstance
	{
	    // Null when the singleton is a different subclass.
	    get { return s_instance as CaseStudyManagerPrizeClaw; }
	}
	#endregion

	#region Inherited methods

	//============================================================================
	protected override void init()
	{
		base.init();

		// base.init has already subscribed, so cases drawn during this load also reach
		// on_case_study_event.
		pass_cases_to_metrics_manager();
	}

	#endregion

	#region Instanced methods

	//============================================================================
	private void pass_cases_to_metrics_manager()
	{
		// Runs during Awake, so all studies load here rather than on first lookup, and their
		// condition hooks are evaluated at this point.
		load_case_study_manager();
		for(int i = 0; i < m_all_case_studies.Length; ++i)
		{
			// The study is already loaded, so both get_selected_case calls return the same case.
			if(m_all_case_studies[i].get_selected_case() != null)
			{
				Metrics.add_global_event_data(m_all_case_studies[i].get_metrics_key(), 
				                              m_all_case_studies[i].get_selected_case().m_metrics_value);
			}
		}
	}

	//============================================================================
	protected override void on_case_study_event(string event_name, string parameter)
	{
		Metrics.track_event(new MetricEventData(event_name, parameter, null), MetricsLevel.CUSTOM);
	}
	#endregion
}
