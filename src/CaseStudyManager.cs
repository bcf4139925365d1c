/*
 * Abstract singleton, kept across scene loads, that owns the CaseStudy components on its children.
 * Awake registers the instance and calls init, which initialises each study and subscribes to the
 * shared new-case event; the static getters load every study's profile case on first use before
 * answering. Subclasses decide what each new-case event does.
 */
using UnityEngine;

public abstract class CaseStudyManager : MonoBehaviour
{
	#region Static properties

	public static CaseStudyManager Instance
	{
	    get { return s_instance; }
	}

	protected static CaseStudyManager s_instance = null;

	#endregion

	#region Serialized data

	#endregion

	#region Instance data

	protected CaseStudy[] m_all_case_studies;
	protected bool m_loaded_case_study_manager = false;

	#endregion

	#region Inherited methods

	//============================================================================
	private void Awake()
	{
		// A duplicate logs and returns before init, so it never subscribes and is not destroyed.
		if (!s_instance)
		{
			s_instance = this;
			// Keeps this object across scene loads, so the studies are initialised once per run.
			DontDestroyOnLoad(this);
		}
		else
		{
			Debug.LogError("More than one Case Study Manager in scene!");
			return;
		}

		init();
	}

	#endregion

	#region Instanced methods

	//============================================================================
	protected virtual void init()
	{
		m_all_case_studies = gameObject.GetComponentsInChildren<CaseStudy>();
		for(int i = 0; i < m_all_case_studies.Length; ++i)
		{
			m_all_case_studies[i].init();
		}
		// Added once, so each event is tracked once whatever the number of studies.
		CaseStudy.on_new_ab_case_event += on_case_study_event;
	}

	//============================================================================
	protected void load_case_study_manager()
	{
		// The flag is set only after the loop, and later calls return at once.
		if(m_loaded_case_study_manager)
		{
			return;
		}
		for(int i = 0; i < m_all_case_studies.Length; ++i)
		{
			m_all_case_studies[i].load_profile_case();
		}
		m_loaded_case_study_manager = true;
	}

	//============================================================================
	protected abstract void on_case_study_event(string event_name, string parameter);

	//============================================================================
	public static CaseStudy get_case_study(string case_name)
	{
		if(s_instance)
		{
			// The first lookup triggers loading of all studies.
			if(!s_instance.m_loaded_case_study_manager)
			{
				s_instance.load_case_study_manager();
			}
			for(int i = 0; i < s_instance.m_all_case_studies.Length; ++i)
			{
				// Case-insensitive; the first matching study wins, and null comes back when there
				// is no instance or no match.
				if(s_instance.m_all_case_studies[i].get_case_study_name().ToLower() == case_name.ToLower())
				{
					return s_instance.m_all_case_studies[i];
				}
			}
		}
		return null;
	}

	//============================================================================
	public static CaseStudy[] get_all_case_studies()
	{
		if(s_instance)
		{
			if(!s_instance.m_loaded_case_study_manager)
			{
				s_instance.load_case_study_manager();
			}
			// Returns the internal array itself, so changes by callers affect the manager.
			return s_instance.m_all_case_studies;
		}
		return null;
	}

	//============================================================================
	public static Case get_current_case_study_case(string case_name)
	{
		CaseStudy my_case_study = get_case_study(case_name);
		if(my_case_study)
		{
			// Null when the study is filtered out by platform or holds no case.
			return my_case_study.get_selected_case();
		}
		return null;
	}
	
	#endregion
}
